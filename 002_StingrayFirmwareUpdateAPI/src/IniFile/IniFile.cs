using System.Text;
using System.Runtime.InteropServices;

namespace IniFile
{
    /// <summary>
    /// Wraps the Win32 profile API. Every call reads or writes the file at path directly; there is
    /// no cache.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// 表示ini file的路徑
        /// </summary>
        public string path;

        /// <summary>
        /// Win32 declares this function's result as a 32-bit BOOL.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 初始化ini的檔案位置
        /// </summary>
        /// <param name="INIPath"></param>
        public IniFile(string INIPath)
        {
            path = INIPath;
        }
        /// <summary>
        /// ini file的寫入
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        public void WriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);

        }
        /// <summary>
        /// ini file數值的讀取
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public string ReadValue(string Section, string Key, string Default)
        {
            StringBuilder temp = new StringBuilder(255);
            // Values longer than 254 characters are cut to fit the 255-character buffer.
            GetPrivateProfileString(Section, Key, Default, temp, 255, this.path);
            return temp.ToString();
        }
        /// <summary>
        /// ini file的寫入
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        public void WriteValue(string Section, string Key, int Value)
        {
            WritePrivateProfileString(Section, Key, Value.ToString(), this.path);

        }
        /// <summary>
        /// ini file數值的讀取
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public int ReadValue(string Section, string Key, int Default)
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, Default.ToString(), temp, 255, this.path);
            // Throws FormatException if the stored text is not an integer. The default applies
            // only when the key is missing.
            return int.Parse(temp.ToString());
        }
    }
}
