/*
 * Reads back the text files DataRecorder writes: three header rows, then one row per sample, with
 * a tab or a semicolon between columns. A caller reads the first row with ReadLine and passes it
 * to ParseFileHeaders, which reads the next two rows itself. Later rows are checked with
 * IsDataLine and parsed with ParseDataLine. All reads share one StreamReader over the given
 * stream.
 */
using System;
using System.Globalization;
using System.IO;

namespace Raylib.Multidrop.components
{
    class DataReader : IDisposable
    {
        static CultureInfo ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;
        private Stream s;
        private char _separator;

        internal DataRecorder.Headers FileHeaders
        {
            get { return _headers; }
            set { _headers = value; }
        }
        private DataRecorder.Headers _headers;

        public char Separator
        {
            get { return _separator; }
            set { _separator = value; }
        }

        public char[] SeparatorList
        {
            get { return _separatorList; }
            set { _separatorList = value; }
        }
        char[] _separatorList = { '\t', ';' };

        protected StreamReader SharedReader { get; set; }

        public DataReader(Stream s)
        {
            this.s = s;
            _separator = SeparatorList[0];
            SharedReader = new StreamReader(s);
        }

        internal DataRecorder.Headers ParseFileHeaders(String line)
        {
            // Column 0 of each header row is a label or blank and is dropped; the first row gives
            // device names, the second the start time and command names, the third the units.
            String[] columns = line.Split(_separatorList);
            DataRecorder.Headers header = new DataRecorder.Headers();
            header.DeviceNameHeaders = new String[columns.Length - 1];
            Array.Copy(columns, 1, header.DeviceNameHeaders, 0, columns.Length - 1);
            columns = ReadLine().Split(_separatorList);
            header.StartTime = DateTime.ParseExact(columns[0], tools.CultureTools.GetDateTimePatternForHeader(), null, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal);
            header.CommandHeaders = new String[columns.Length - 1];
            Array.Copy(columns, 1, header.CommandHeaders, 0, columns.Length - 1);
            FileHeaders = header;
            columns = ReadLine().Split(_separatorList);
            header.Unit = new string[columns.Length - 1];
            Array.Copy(columns, 1, header.Unit, 0, columns.Length - 1);
            return header;
        }

        internal String ReadLine()
        {
            if (SharedReader.EndOfStream)
                return null;
            String line = String.Empty;
            while ((line = SharedReader.ReadLine()) == String.Empty) ;
            return line;
        }

        internal bool IsDataLine(String line)
        {
            // A line starting with a tab is a header row, such as the device name row, whose first
            // column is blank.
            return line != null && line != String.Empty && !line.StartsWith("\t");
        }

        internal DataRecorder.LineData ParseDataLine(String line)
        {
            DataRecorder.LineData data = new DataRecorder.LineData();
            String[] columns = line.Split(_separatorList);
            data.Values = new double[columns.Length - 1];
            data.TimeString = columns[0];
            for (int i = 1; i < columns.Length; i++)
            {
                // A decimal comma becomes a dot before parsing with the invariant culture, so
                // columns "12:00:01", "3,25", "4" give TimeString "12:00:01" and Values {3.25, 4}.
                columns[i] = columns[i].Replace(',', '.');
                data.Values[i - 1] = double.Parse(columns[i], ci);
            }
            return data;
        }

        public void Dispose()
        {
            SharedReader.Dispose();
        }
    }
}
