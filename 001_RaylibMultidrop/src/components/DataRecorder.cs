/*
 * Writes measurement logs as tab-separated text through a StreamWriter with AutoFlush off, so text
 * reaches the stream when the writer's buffer fills or on Dispose. WriteFileHeaders writes three
 * header rows from FileHeaders, and WriteData then adds one row per LineData. DataReader parses
 * this layout back, and Headers and LineData are the plain records both classes pass around.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Raylib.Multidrop.components
{
    class DataRecorder : IDisposable
    {

        private Stream s;
        private Char _separator;

        public Char Separator
        {
            get { return _separator; }
            set { _separator = value; }
        }


        internal Headers FileHeaders
        {
            get { return _headers; }
            set { _headers = value; }
        }
        private Headers _headers;


        public char[] SeparatorList
        {
            get { return _separatorList; }
            set { _separatorList = value; }
        }
        char[] _separatorList = { '\t', ';' };

        protected StreamWriter SharedWriter { get; set; }

        public DataRecorder(Stream s)
        {
            this.s = s;
            _separator = SeparatorList[0];
            SharedWriter = new StreamWriter(s);
            SharedWriter.AutoFlush = false;
        }

        internal virtual void WriteFileHeaders()
        {
            // Nothing is written while FileHeaders is null.
            if (FileHeaders != null)
            {
                StringBuilder builder = new StringBuilder();
                foreach (String header in FileHeaders.DeviceNameHeaders)
                {
                    builder.Append('\t');
                    builder.Append(header);
                }
                builder.AppendLine();
                // Written with CultureTools.GetDateTimePatternForHeader, the exact pattern DataReader
                // parses it with.
                builder.Append(FileHeaders.StartTime.ToString(tools.CultureTools.GetDateTimePatternForHeader()));
                foreach (String header in FileHeaders.CommandHeaders)
                {
                    builder.Append('\t');
                    builder.Append(header);
                }
                builder.AppendLine();
                builder.Append(Properties.Strings.Time);
                // The loop runs over CommandHeaders, so Unit needs at least as many entries as
                // there are commands, one unit per command column.
                for (int i = 0; i < FileHeaders.CommandHeaders.Length; i++)
                {
                    builder.Append('\t');
                    builder.Append(FileHeaders.Unit[i]);
                }
                builder.AppendLine();
                SharedWriter.Write(builder.ToString());
            }
        }

        internal virtual void WriteData(LineData data)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(data.TimeString.Replace(" ", "  "));
            for (int i = 0; i < data.Length; i++)
            {
                // The format string supplies the column's tab itself. AppendFormat uses the
                // current culture, so a decimal comma may appear, which DataReader turns back into
                // a dot. With Values {1.234, 5} and Formatting {DEFAULT}, Length is 1 and only
                // "\t1.23" or "\t1,23" is added.
                builder.AppendFormat(data.Formatting[i], data.Values[i]);
            }
            builder.AppendLine();
            SharedWriter.Write(builder.ToString());
        }


        public void Dispose()
        {
            try
            {
                // Disposing the writer flushes its buffered text first, so write errors show up
                // here.
                SharedWriter.Dispose();
            }
            catch (Exception)
            {
                // The buffered lines could not be written, so the file misses them.
                tools.Log.Error(Properties.Strings.LogLineErrorWritingLogfile);
            }
        }


        internal class Headers
        {
            public Headers()
            {
            }

            public DateTime StartTime { get; set; }
            public String[] DeviceNameHeaders { get; set; }
            public String[] CommandHeaders { get; set; }
            public String[] Unit { get; set; }
        }

        internal class LineData
        {
            public const String UNFORMATTED = "\t{0}";
            public const String DEFAULT = "\t{0:F2}";
            public LineData()
            {
            }

            public String TimeString { get; set; }
            public double[] Values { get; set; }
            public String[] Formatting { get; set; }
            /// <summary>
            /// A value without a format string, or a format without a value, is not written.
            /// </summary>
            public int Length { get { return Math.Min(Values.Length, Formatting.Length); } }
        }
    }
}
