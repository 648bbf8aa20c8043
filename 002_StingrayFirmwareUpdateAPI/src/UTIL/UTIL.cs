/*
 * Static helpers for reading parameter files, converting hex text and bytes, and interpolating
 * values. Parameter files are read with ReadTextDataFile or ReadCsvDataFile into cleaned lines,
 * one slot per file line, and that array is then passed to the SearchParam overloads, which find a
 * line by its leading name, split the rest on commas and convert the fields. The byte helpers turn
 * hex strings into bytes and back, and pack integers into four bytes in either order. The only
 * shared state is the three message prefixes used for thrown exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UTIL
{
    /// <summary>
    /// 基礎的PDU與Char資料轉換功能
    /// </summary>
    public class UTIL
    {
        /// <summary>
        /// Prefix for SearchParam failures: a missing key, a field that is not a number, or array
        /// bounds that do not fit; the key name is appended.
        /// </summary>
        private static string SearchParamError    = "Can not initialize the variable - ";
        /// <summary>
        /// Prefixes for the two file readers' exceptions; the file name is appended and the
        /// original exception is not attached.
        /// </summary>
        private static string ReadTextDataFileError    = "Read Text Data File Error - ";
        private static string ReadCsvDataFileError    = "Read CSV Data File Error - ";

        public UTIL()
        {

        }
        /// <summary>
        /// Reads the file twice, first counting lines to size the array and then filling it. Any
        /// failure, including a missing file, is rethrown as an ApplicationException with the file
        /// name.
        /// </summary>
        public static string[] ReadTextDataFile(string FileName)
        {
            try
            {
                StreamReader sr;
                string data;
                string[] lines;
                //-- read lines number --
                int lc = 0;
                sr = new StreamReader(FileName);
                while((data = sr.ReadLine()) != null) 
                {
                     lc += 1;
                }
                sr.Close();
                //-- read lines --
                int li = 0;
                // One slot per file line, so a line that is blank or only a comment still takes a
                // slot as an empty string.
                lines = new string[lc];
                sr = new StreamReader(FileName);
                while((data = sr.ReadLine()) != null) 
                {
                    // Spaces are removed before the comment is cut, so spaces inside a value
                    // vanish too: "Gain = 1 5 ; note" becomes "Gain=15".
                    data = data.Replace(" ", "");
                    data = data.Replace("\t", "");
                    //-- earse comment --
                    int idx = data.IndexOf(';');
                    if (idx < 0)
                    {
                        lines[li] = data;
                    }
                    else
                    {
                        // Keeps only the text before the first ';'.
                        lines[li] = data.Remove(idx, data.Length - idx);
                    }
                    li += 1;
                }
                sr.Close();
                return lines;
            }
            catch
            {
                throw new ApplicationException(ReadTextDataFileError + FileName);
            }
        }
        /// <summary>
        /// Same two-pass read as ReadTextDataFile, but tabs become commas instead of being removed,
        /// so tab-separated columns later split as comma fields.
        /// </summary>
        public static string[] ReadCsvDataFile(string FileName)
        {
            try
            {
                StreamReader sr;
                string data;
                string[] lines;
                //-- read lines number --
                int lc = 0;
                sr = new StreamReader(FileName);
                while((data = sr.ReadLine()) != null) 
                {
                     lc += 1;
                }
                sr.Close();
                //-- read lines --
                int li = 0;
                lines = new string[lc];
                sr = new StreamReader(FileName);
                while((data = sr.ReadLine()) != null) 
                {
                    data = data.Replace(" ", "");
                    // Example: "Key\t1\t2" becomes "Key,1,2"; the name passed to SearchParam must
                    // then include the comma ("Key,") or the split yields a leading empty field
                    // that fails number conversion.
                    data = data.Replace("\t", ",");
                    //-- earse comment --
                    int idx = data.IndexOf(';');
                    if (idx < 0)
                    {
                        lines[li] = data;
                    }
                    else
                    {
                        lines[li] = data.Remove(idx, data.Length - idx);
                    }
                    li += 1;
                }
                sr.Close();
                return lines;
            }
            catch
            {
                throw new ApplicationException(ReadCsvDataFileError + FileName);
            }
        }
        /// <summary>
        /// Finds the first line that starts with name, removes that prefix and splits the rest on
        /// commas. With the line "Gain=1,2" and name "Gain=", it returns {"1","2"}. The first match
        /// wins, so "Gain" also matches an earlier "GainMax" line. An empty remainder gives a
        /// single empty field.
        /// </summary>
        private static string[] SearchLineString(ref string[] lines, string name)
        {
            int i;
            //--Find Key Word--
            for (i = 0; i < lines.Length; i++) 
            {
                if (lines[i].StartsWith(name))
                {
                    break;
                }
            }
            // The loop reaches lines.Length only when no line matched.
            if (i == lines.Length)
            {
                throw new ApplicationException(SearchParamError + name);
            }
            //--Find String--
            string val = lines[i].Remove(0, name.Length);
            return val.Split(',');
        }
        private static double[] SearchLine(ref string[] lines, string name)
        {
            int i;
            string[] fields;
            double[] vals = new double[]{0};
            //--Find String--
            fields = SearchLineString(ref lines, name);
            //--Find Double--
            vals = new double[fields.Length];
            try
            {
                for (i = 0; i < fields.Length; i++)
                {
                    vals[i] = Convert.ToDouble(fields[i]);
                }
            }
            catch
            {
                throw new ApplicationException(SearchParamError + name);
            }
            return vals;
        }
        /// <summary>
        /// Takes the first value; extra fields on the line are ignored.
        /// </summary>
        public static void SearchParam(ref string[] lines, string name, ref double data)
        {
            double[] vals = SearchLine(ref lines, name);
            data = vals[0];
        }
        /// <summary>
        /// Fewer values than requested here and in the other fixed-count overloads gives an
        /// IndexOutOfRangeException, not the ApplicationException.
        /// </summary>
        public static void SearchParam(ref string[] lines, string name, ref double data1, ref double data2)
        {
            double[] vals = SearchLine(ref lines, name);
            data1 = vals[0];
            data2 = vals[1];
        }
        public static void SearchParam(ref string[] lines, string name, ref double data1, ref double data2, ref double data3)
        {
            double[] vals = SearchLine(ref lines, name);
            data1 = vals[0];
            data2 = vals[1];
            data3 = vals[2];
        }
        /// <summary>
        /// Copies count values into data starting at data[index], after checking both that the
        /// destination has room and that the line has enough values. Example: data of length 5 with
        /// index 3 and count 3 needs 6 slots and fails. Every failure, including a missing key,
        /// comes out as an ApplicationException with the key name.
        /// </summary>
        public static void SearchParam(ref string[] lines, string name, ref double[] data, int index, int count)
        {
            try
            {
                if (data.Length < index + count)
                {
                    throw new ApplicationException();
                }
                double[] vals = SearchLine(ref lines, name);
                if (vals.Length < count)
                {
                    throw new ApplicationException();
                }
                for (int i = 0; i < count; i++)
                {
                    data[i + index] = vals[i];
                }
            }
            catch
            {
                throw new ApplicationException(SearchParamError + name);
            }
        }
        /// <summary>
        /// Returns every value on the line, however many there are.
        /// </summary>
        public static void SearchParam(ref string[] lines, string name, out double[] data)
        {
            data = SearchLine(ref lines, name);
        }
        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer with ties to even (2.5 gives 2, 3.5 gives
        /// 4). A value outside int range throws OverflowException, which is not wrapped.
        /// </summary>
        public static void SearchParam(ref string[] lines, string name, ref int data)
        {
            double[] vals = SearchLine(ref lines, name);
            data = Convert.ToInt32(vals[0]);
        }
        public static void SearchParam(ref string[] lines, string name, ref int data1, ref int data2)
        {
            double[] vals = SearchLine(ref lines, name);
            data1 = Convert.ToInt32(vals[0]);
            data2 = Convert.ToInt32(vals[1]);
        }
        public static void SearchParam(ref string[] lines, string name, ref int data1, ref int data2, ref int data3)
        {
            double[] vals = SearchLine(ref lines, name);
            data1 = Convert.ToInt32(vals[0]);
            data2 = Convert.ToInt32(vals[1]);
            data3 = Convert.ToInt32(vals[2]);
        }
        public static void SearchParam(ref string[] lines, string name
                                       , ref int data1, ref int data2, ref int data3, ref int data4)
        {
            double[] vals = SearchLine(ref lines, name);
            data1 = Convert.ToInt32(vals[0]);
            data2 = Convert.ToInt32(vals[1]);
            data3 = Convert.ToInt32(vals[2]);
            data4 = Convert.ToInt32(vals[3]);
        }
        /// <summary>
        /// Integer form of the bounded array copy, with the same checks and the same rounding.
        /// </summary>
        public static void SearchParam(ref string[] lines, string name, ref int[] data, int index, int count)
        {
            try
            {
                if (data.Length < index + count) 
                {
                    throw new ApplicationException();
                }
                double[] vals = SearchLine(ref lines, name);
                if (vals.Length < count)    
                {
                    throw new ApplicationException();
                }
                for (int i = 0; i < count; i++)
                {
                    data[i + index] = Convert.ToInt32(vals[i]);
                }
            }
            catch
            {
                throw new ApplicationException(SearchParamError + name);
            }
        }
        /// <summary>
        /// Converts each value with the same rounding; the array length equals the number of
        /// fields.
        /// </summary>
        public static void SearchParam(ref string[] lines, string name, out int[] data)
        {
            double[] vals = SearchLine(ref lines, name);
            int[] datas = new int[vals.Length];
            for (int i = 0; i < vals.Length; i++)
            {
                datas[i] = Convert.ToInt32(vals[i]);
            }
            data = datas;
        }
        /// <summary>
        /// A value that rounds below zero, or above uint range, throws OverflowException.
        /// </summary>
        public static void SearchParam(ref string[] lines, string name, out uint[] data)
        {
            double[] vals = SearchLine(ref lines, name);
            uint[] datas = new uint[vals.Length];
            for (int i = 0; i < vals.Length; i++)
            {
                datas[i] = Convert.ToUInt32(vals[i]);
            }
            data = datas;
        }
        /// <summary>
        /// Returns the first field as raw text, already stripped of spaces and tabs by the file
        /// reader.
        /// </summary>
        public static void SearchParam(ref string[] lines, string name, ref string str)
        {
            string[] fields = SearchLineString(ref lines, name);
            str = fields[0];
        }
        /// <summary>
        /// Returns all fields as strings, without conversion.
        /// </summary>
        public static void SearchParam(ref string[] lines, string name, out string[] strs)
        {
            strs = SearchLineString(ref lines, name);
        }

        /// <summary>
        /// 16進位字串轉成整數
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static uint String2UInt(string str)
        {
            // Reads digits from the right, giving position i the weight 16^i. Only uppercase '0'
            // to 'F' match. Any other character adds nothing but still uses up its position: "1A"
            // gives 16 + 10 = 26, while "1a" gives 16.
            char[] table = new char[16] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
                                         'A', 'B', 'C', 'D', 'E', 'F' };
            int i, j;
            uint result = 0;
            str = str.Replace(" ", "");
            char[] cStr = str.ToCharArray();
            for (i = 0; i < cStr.Length; i++)
            {
                for (j = 0; j < 16; j++)
                {
                    if (cStr[cStr.Length - i - 1].Equals(table[j]))
                    {
                        break;
                    }
                }
                // j is 16 only when the character matched no table entry.
                if (j != 16)
                {
                    result = (uint)(result + (j << (i * 4)));
                }
            }
            return result;
        }

        /// <summary>
        /// Convert HEX string to a Byte
        /// </summary>
        /// <param name="str">Hex string,MUST BE 2 characters</param>
        /// <returns></returns>
        public static byte Str2Byte(string str)
        {
            // Reads exactly the first two characters after upper-casing, and "" returns 0. A
            // one-character string throws on str[1]. A non-hex character counts as -1: "G1" gives
            // -16 + 1 = -15, which the mask turns into 241.
            string tablestr = "0123456789ABCDEF";

            int value = 0;
            if (str == "")
                return (0);

            str = str.ToUpper();
            value = (tablestr.IndexOf(str[0]) * 16 + tablestr.IndexOf(str[1]));

            return (byte)(0x00FF & value);
        }
        /// <summary>
        /// 將一字串解至多個Bytes,每兩字元一個Byte
        /// </summary>
        /// <param name="str">一字串</param>
        /// <returns></returns>
        public static byte[] Str2Bytes(string str)
        {
            // Pairs characters into bytes after removing spaces and upper-casing. With an odd
            // length, the last byte takes its high nibble from the last character and a low nibble
            // of zero: "ABC" gives {0xAB, 0xC0}. An empty string returns null, not an empty array.
            string tablestr = "0123456789ABCDEF";

            if (str == "")
                return null;

            str = str.Replace(" ","").ToUpper();
            // Rounds up: 3 characters give 2 bytes.
            byte[] datas = new byte[(str.Length + 1) / 2];
            int i=0, j=0;
            for (i = 0; i < datas.Length; i++)
            {
                datas[i] = (byte)(((tablestr.IndexOf(str[j++]) * 16) & 0xFF));
                // Stops after an odd trailing character so str[j] is not read past the end.
                if (j == str.Length) break;
                datas[i] += (byte)(((tablestr.IndexOf(str[j++])) & 0xFF));
            }
            return datas;
        }
        /// <summary>
        /// 將多個字串解至一個Bytes,或巢狀字串陣列至多個Bytes
        /// </summary>
        /// <param name="strs">字串陣列</param>
        /// <returns></returns>
        public static byte[] Str2Bytes(ref string[] strs)
        {
            // Concatenates all elements before pairing, so a byte can span elements: {"A","B"}
            // gives {0xAB}. A null array returns null. An empty array gives a zero-length result,
            // unlike the single-string overload.
            string tablestr = "0123456789ABCDEF";

            if (strs == null)
                return null;
            string str;
            int i, j;
            byte[] datas;
            str = string.Concat(strs).Replace(" ", "").ToUpper();
            datas = new byte[(str.Length + 1) / 2];
            for (i = 0, j=0; i < datas.Length; i++)
            {
                datas[i] = (byte)(((tablestr.IndexOf(str[j++]) * 16) & 0xFF));
                if (j == str.Length) break;
                datas[i] += (byte)(((tablestr.IndexOf(str[j++])) & 0xFF));
            }
            return datas;
        }
        /// <summary>
        /// Convert a Byte to a 2-character HEX string
        /// </summary>
        /// <param name="data">a byte data</param>
        /// <returns></returns>
        public static string Byte2Str(byte data)
        {
            return data.ToString("X2");
        }
        /// <summary>
        /// Convert bytes to string array
        /// </summary>
        /// <param name="data">bytes</param>
        /// <param name="index">start offset</param>
        /// <param name="count">byte count</param>
        /// <returns></returns>
        public static string[] Bytes2Strs(ref byte[] data, int index, int count)
        {
            // Clamps the end to the array length: with 4 bytes, index 2 and count 5, the result
            // has two strings. An index past the end makes the size negative, and the array
            // allocation throws OverflowException.
            int i;
            int end = index + count;
            if (end > data.Length)
            {   //byte length 
                end = data.Length;
            }
            string[] result = new string[end- index];
            for (i = index; i < end; i++)
            {
                result[i - index] = data[i].ToString("X2");
            }
            return result;
        }
        /// <summary>
        /// Convert bytes to string array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string[] Bytes2Strs(ref byte[] data)
        {
            return Bytes2Strs(ref data, 0, data.Length);
        }
        public static string Bytes2Str(ref byte[] data, int index, int count)
        {
            // Joins with single spaces: {0x0A, 0xFF} gives "0A FF".
            return string.Join(" ", Bytes2Strs(ref data, index, count));
        }
        public static string Bytes2Str(ref byte[] data)
        {
            return Bytes2Str(ref data, 0, data.Length);
        }
        /// <summary>
        /// Convert an Integer to Bytes(Little Format)
        /// </summary>
        /// <param name="data">Integer data</param>
        /// <returns></returns>
        public static byte[] Int2BytesLF(int data)
        {
            // Least significant byte first: 0x12345678 gives {0x78, 0x56, 0x34, 0x12}. Negative
            // values keep their two's complement bytes.
            byte[] bytes = new byte[4];
            bytes[0] = (byte)(data & 0x000000FF);
            bytes[1] = (byte)((data >> 8) & 0x000000FF);
            bytes[2] = (byte)((data >> 16) & 0x000000FF);
            bytes[3] = (byte)((data >> 24) & 0x000000FF);
            return bytes;
        }
        /// <summary>
        /// Convert an Integer to Bytes(Middle Format)
        /// </summary>
        /// <param name="data">Integer data</param>
        /// <returns></returns>
        public static byte[] Int2BytesMF(int data)
        {
            // Most significant byte first: 0x12345678 gives {0x12, 0x34, 0x56, 0x78}.
            byte[] bytes = new byte[4];
            bytes[3] = (byte)(data & 0x000000FF);
            bytes[2] = (byte)((data >> 8) & 0x000000FF);
            bytes[1] = (byte)((data >> 16) & 0x000000FF);
            bytes[0] = (byte)((data >> 24) & 0x000000FF);
            return bytes;
        }
        /// <summary>
        /// Convert Bytes(Middle Format) into an Integer
        /// </summary>
        /// <param name="bytes">Bytes array</param>
        /// <returns></returns>
        public static int Bytes2IntMF(byte[] bytes)
        {
            // Treats the last byte as least significant and walks backward, so only the last four
            // bytes count. Shorter arrays leave the high bytes zero: {0x12, 0x34} gives 0x1234. A
            // top byte of 0x80 or more makes the result negative.
            byte[] br = new byte[4];
            int i = 0;
            for (i = 0; i < bytes.Length && i < 4; i++)
            {
                br[i] = bytes[bytes.Length - 1 - i];
            }
            return ((br[3]) << 24) + ((br[2]) << 16) + ((br[1]) << 8) + br[0];
        }
        /// <summary>
        /// Convert Bytes(Little Format) into an Integer
        /// </summary>
        /// <param name="bytes">Bytes array</param>
        /// <returns></returns>
        public static int Bytes2IntLF(byte[] bytes)
        {
            // First byte least significant. Only the first four bytes are used, and missing bytes
            // count as zero.
            byte[] br = new byte[4];
            int i = 0;
            for (i = 0; i < bytes.Length && i < 4; i++)
            {
                br[i] = bytes[i];
            }
            return ((br[3]) << 24) + ((br[2]) << 16) + ((br[1]) << 8) + br[0];
        }
        /// <summary>
        /// 線性內插法
        ///   for example:
        ///     interp_xarray=[0,1,2,3,4];
        ///     interp_yarray=[0,10,20,30,40];
        ///     interp_xvalue=2.4; (must be in the range of xarray)
        ///     interp_yvalue=linterp(xarray,yarray,xvalue) 
        ///                  =interp_yarray[3]-((interp_xvalue-interp_xarray[3])*a)
        ///                  =30-((2.4-3)*(40-30)/(4-3))=31
        /// </summary>
        /// <param name="xarray">x陣列</param>
        /// <param name="yarray">y陣列</param>
        /// <param name="xvalue">要求x的值</param>
        /// <returns></returns>
        public static double linterp(int[] xarray, double[] yarray, double xvalue)
        {
            // Widens x to double and delegates. The y array is used as given.
            int i;
            double[] tmpxarray = new double[xarray.Length];
            for (i = 0; i < xarray.Length; i++)
            {
                tmpxarray[i] = xarray[i];
            }
            return linterp(tmpxarray, yarray, xvalue);
        }
        /// <summary>
        /// 線性內插法
        ///   for example:
        ///     interp_xarray=[0,1,2,3,4];
        ///     interp_yarray=[0,10,20,30,40];
        ///     interp_xvalue=2.4; (must be in the range of xarray)
        ///     interp_yvalue=linterp(xarray,yarray,xvalue) 
        ///                  =interp_yarray[3]-((interp_xvalue-interp_xarray[3])*a)
        ///                  =30-((2.4-3)*(40-30)/(4-3))=31
        /// </summary>
        /// <param name="xarray">x陣列</param>
        /// <param name="yarray">y陣列</param>
        /// <param name="xvalue">要求x的值</param>
        /// <returns></returns>
        public static double linterp(double[] xarray, int[] yarray, double xvalue)
        {
            // y is copied using xarray.Length, so y needs at least as many elements as x.
            int i;
            double[] tmpyarray = new double[xarray.Length];
            for (i = 0; i < xarray.Length; i++)
            {
                tmpyarray[i] = yarray[i];
            }
            return linterp(xarray, tmpyarray, xvalue);
        }
        /// <summary>
        /// 線性內插法
        ///   for example:
        ///     interp_xarray=[0,1,2,3,4];
        ///     interp_yarray=[0,10,20,30,40];
        ///     interp_xvalue=2.4; (must be in the range of xarray)
        ///     interp_yvalue=linterp(xarray,yarray,xvalue) 
        ///                  =interp_yarray[3]-((interp_xvalue-interp_xarray[3])*a)
        ///                  =30-((2.4-3)*(40-30)/(4-3))=31
        /// </summary>
        /// <param name="xarray">x陣列</param>
        /// <param name="yarray">y陣列</param>
        /// <param name="xvalue">要求x的值</param>
        /// <returns></returns>
        public static double linterp(int[] xarray, int[] yarray, double xvalue)
        {
            int i;
            double[] tmpxarray = new double[xarray.Length];
            // Both copies are sized by xarray.Length, so yarray must be at least that long.
            double[] tmpyarray = new double[xarray.Length];
            for (i = 0; i < xarray.Length; i++)
            {
                tmpxarray[i] = xarray[i];
                tmpyarray[i] = yarray[i];
            }
            return linterp(tmpxarray, tmpyarray, xvalue); 
        }
        /// <summary>
        /// 線性內插法
        ///   for example:
        ///     interp_xarray=[0,1,2,3,4];
        ///     interp_yarray=[0,10,20,30,40];
        ///     interp_xvalue=2.4; (must be in the range of xarray)
        ///     interp_yvalue=linterp(xarray,yarray,xvalue) 
        ///                  =interp_yarray[3]-((interp_xvalue-interp_xarray[3])*a)
        ///                  =30-((2.4-3)*(40-30)/(4-3))=31
        /// </summary>
        /// <param name="xarray">x陣列</param>
        /// <param name="yarray">y陣列</param>
        /// <param name="xvalue">要求x的值</param>
        /// <returns></returns>
        public static double linterp(double[] xarray, double[] yarray, double xvalue)
        {
            // With fewer than two points, the single y value is returned. An empty yarray throws.
            if (xarray.Length < 2)
            {
                return yarray[0];
            }
            double result;
            double slope;
            int i;
            //-- fix n --
            for (i = xarray.Length - 2; i > 0; i--)
            {
                if (xvalue > xarray[i])
                {
                    break;
                }
            }
            if (i == 0)
            {
                // Same straight line as the first segment, measured back from its right end: x=-1
                // gives 10 - 10*2 = -10.
                slope = (yarray[1] - yarray[0]) / (xarray[1] - xarray[0]);
                result = yarray[1] - (slope * (xarray[1] - xvalue));
            }
            else
            {
                // Equal neighboring x values divide by zero, which with doubles gives infinity or
                // NaN instead of an exception.
                slope = (yarray[i+1] - yarray[i]) / (xarray[i+1] - xarray[i]);
                result = yarray[i] + (slope * (xvalue - xarray[i]));
            }
            return result;
        }
        /// <summary>
        /// 延遲ms毫秒（由呼叫方真正的等待絕對時間）
        /// </summary>
        /// <param name="ms">要延遲的毫秒</param>
        public static void delay_ms(double ms)
        {
            // Spins the calling thread until the wall clock passes start plus ms, so the thread
            // stays busy the whole time. Zero or a negative ms returns after one check. It follows
            // DateTime.Now, so a system clock change shortens or lengthens the wait.
            DateTime st = DateTime.Now;
            DateTime dt;
            do
            {
                dt = st.AddMilliseconds(ms);
            }
            while (dt.CompareTo(DateTime.Now) > 0);
        }
        public static DateTime DelayEndTime(double delay_ms)
        {
            // A negative delay yields a deadline one year ahead, which works as no deadline.
            if (delay_ms < 0)
            {   //Set end time 1 year later
                return DateTime.Now.AddYears(1);
            }
            else
            {   //Use current time add delay_ms
                // A zero delay yields the current time, which counts as already reached.
                return DateTime.Now.AddMilliseconds(delay_ms);
            }
        }
    }
}
