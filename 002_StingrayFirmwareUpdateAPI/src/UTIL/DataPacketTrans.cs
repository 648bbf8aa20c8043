/*
 * Converts between marshaled struct bytes, hex text, fixed-length byte fields and Base64
 * binary-serialized objects. Each struct conversion copies through a temporary unmanaged buffer
 * sized by Marshal.SizeOf and frees it in a finally block, so the buffer is released even when
 * marshaling throws. The text-carrying pair puts the struct bytes first and UTF-8 text after them,
 * and the reader splits at the same SizeOf boundary. StringToBytes(string) parses what
 * BytesToString writes, and the UTF-8 hex functions wrap that pair.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices; //for marshal 
using System.IO; //fileStream
using System.Runtime.Serialization.Formatters.Binary; //对象系列化

namespace UTIL
{
    public class DataPacketTrans
    {
        /// 将结构或类转到byte数组
        public static byte[] StructToBytes(Object obj, string text)
        {
            // Text is encoded as UTF-8 and appended after the struct, so the output length is
            // SizeOf(obj) plus the byte count of the text, not its character count.
            byte[] textBytes = UTF8Encoding.UTF8.GetBytes(text);

            int structsize = Marshal.SizeOf(obj);
            int bufsize = textBytes.Length + structsize;

            IntPtr buffer = Marshal.AllocCoTaskMem(bufsize);
            try
            {
                Marshal.StructureToPtr(obj, buffer, false);
                // IntPtr addition places the text right after the struct bytes; for a 12-byte
                // struct and text "AB" the result is 14 bytes, with the text at offsets 12 and 13.
                Marshal.Copy(textBytes, 0, (buffer + structsize), textBytes.Length);

                byte[] bytes = new byte[bufsize];
                Marshal.Copy(buffer, bytes, 0, bufsize);

                return bytes;
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }

        /// byte数组转结构体
        public static Object BytesToStruct(byte[] buf, Type type, out string text)
        {
            Object rtn;

            // Only the first SizeOf(type) bytes are marshaled into the struct; a buf shorter than
            // that makes Marshal.Copy throw.
            int size = Marshal.SizeOf(type);
            IntPtr buffer = Marshal.AllocCoTaskMem(size);
            try
            {
                Marshal.Copy(buf, 0, buffer, size);
                rtn = Marshal.PtrToStructure(buffer, type);

                // Everything after the struct boundary is read as UTF-8 text; when buf is exactly
                // the struct size, textLength is zero and text comes back empty.
                int textLength = buf.Length - size;
                byte[] textBytes = new byte[textLength];
                Array.Copy(buf, size, textBytes, 0, textLength);

                text = UTF8Encoding.UTF8.GetString(textBytes);

                return rtn;
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }


        ///▉ 将结构或类转到byte数组
        public static Byte[] StructToBytes(Object obj)
        {
            int size = Marshal.SizeOf(obj);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(obj, buffer, false);
                Byte[] bytes = new Byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        ///▉ byte数组转结构体
        public static Object BytesToStruct(Byte[] buf, int len, Type type)
        {
            // len bytes are taken from the start of buf, so len must not exceed buf.Length or
            // Marshal.Copy throws; PtrToStructure then reads the layout of type from the buffer.
            IntPtr buffer = Marshal.AllocHGlobal(len);
            try
            {
                Marshal.Copy(buf, 0, buffer, len);
                return Marshal.PtrToStructure(buffer, type);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        /// <summary>
        /// Fills the existing object rtn in place instead of creating one; this PtrToStructure
        /// overload needs a formatted class, and a boxed struct passed here makes it throw
        /// ArgumentException.
        /// </summary>
        public static void BytesToStruct(Byte[] buf, int len, Object rtn)
        {
            IntPtr buffer = Marshal.AllocHGlobal(len);
            try
            {
                Marshal.Copy(buf, 0, buffer, len);
                Marshal.PtrToStructure(buffer, rtn);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        public static void BytesToStruct(Byte[] buf, Object rtn)
        {
            BytesToStruct(buf, buf.Length, rtn);
        }
        /// <summary>
        /// 对应的end方法
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Object BytesToStruct(Byte[] buf, Type type)
        {
            return BytesToStruct(buf, buf.Length, type);
        }

        /// <summary>
        /// 16进制字符串转换成Utf8
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string HexStringToString(string input)
        {
            // Input is hex text, not plain text: "414243" becomes bytes 41 42 43 and then the
            // UTF-8 string "ABC"; odd length or non-hex pairs throw from StringToBytes.
            byte[] bytes = StringToBytes(input);
            return UTF8Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        ///  Utf8转16进制字符串
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string StringToHexString(string input)
        {
            string output = "";
            byte[] bytes = UTF8Encoding.UTF8.GetBytes(input);
            for (int i = 0; i < bytes.Length; i++)
            {
                output += bytes[i].ToString("X2").ToUpper();
            }
            return output;
        }

        /// <summary>
        /// 把字符串转换成定长（len）字节数组，不足的补0，多余的截断
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static byte[] StringToBytes(string str, int len)
        {
            byte b0 = 0;
            if (string.IsNullOrEmpty(str))
                str = string.Empty;
            byte[] newBytes = new byte[len];
            // Encoding.Default is the platform's default encoding rather than UTF-8, so the bytes
            // per character depend on the system, and truncation at len can split a multi-byte
            // character.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
            // Copies up to len bytes and pads the rest with zero: "AB" with len 4 gives 41 42 00
            // 00, and "ABCDE" with len 3 gives 41 42 43; null input yields all zeros.
            for (int i = 0; i < len; i++)
            { newBytes[i] = i < bytes.Length ? bytes[i] : b0; }
            return newBytes;
        }

        /// <summary>
        /// 从16进制字符串转换到字节数组
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte[] StringToBytes(string input)
        {
            int inputLen = input.Length;
            // Each output byte needs exactly two hex digits, so an odd length is rejected before
            // any parsing.
            if (inputLen % 2 != 0)
            {
                throw new Exception("The length of input string is wrong, it should be even!");
            }
            byte[] outputBytes = new byte[inputLen/2];
            for(int i = 0; i < inputLen/2; i ++)
            {
                string hbyte = input.Substring(i * 2, 2);
                // HexNumber accepts either letter case, so "0aFF" yields 0x0A, 0xFF; it also
                // permits leading and trailing whitespace inside a pair, while a pair such as "0G"
                // throws.
                if (!byte.TryParse(hbyte, System.Globalization.NumberStyles.HexNumber, null, out outputBytes[i]))
                {
                    throw new Exception("The string <" + hbyte + "> can't be converted into HEX bytes!");
                }
            }
            return outputBytes;
        }
        
        /// <summary>
        /// 从字节数组转换成16进制字符串
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string BytesToString(byte[] input)
        {
            StringBuilder hex = new StringBuilder();
            // X2 pads to two uppercase digits, so {0x0A, 0xFF} gives "0AFF", which
            // StringToBytes(string) parses back to the same bytes; an empty array gives an empty
            // string.
            foreach (byte b in input)
            {
                hex.Append(b.ToString("X2"));
            }
            return hex.ToString();
        }


        /// <summary>
        /// 将object对象转换成string
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="serializedStr"></param>
        /// <returns></returns>
        public static bool serializeObjToStr(Object obj, out string serializedStr)
        {
            bool res = false;
            serializedStr = "";
            try
            {
                // The object graph must be marked serializable; any failure, including that one,
                // is swallowed and reported only as false with an empty string.
                MemoryStream stream = new MemoryStream();
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                serializedStr = Convert.ToBase64String(stream.ToArray());
                res = true;
            }
            catch 
            {
                res = false;
            }
            return res;
        }
        public static bool deserializeStrToObj(string serializedStr, out Object deserializedObj)
        {
            bool res = false;
            deserializedObj = null;
            try
            {
                // Invalid Base64, or a stream BinaryFormatter cannot read, ends in the catch and
                // returns false with deserializedObj left null.
                Byte[] byteList = Convert.FromBase64String(serializedStr);
                MemoryStream stream = new MemoryStream(byteList);
                BinaryFormatter formatter = new BinaryFormatter();
                deserializedObj = formatter.Deserialize(stream);
                res = true;
            }
            catch
            {
                res = false;
            }
            return res;
        }



    }
}
