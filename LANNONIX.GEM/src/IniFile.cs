/*
 * Reads and writes key/value pairs in one INI file through the Windows kernel32 private-profile
 * functions, using a path fixed at construction. Every getter and setter passes that path straight
 * to the API, so nothing is cached and calls may come in any order; integer writes are stored only
 * as the text "1" or "0".
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace LANNONIX
{
    class IniFile
    {
        [DllImport("kernel32.DLL")]
        private static extern int GetPrivateProfileInt(string lpApplicationName, string lpKeyName, int nDefault, string lpFileName);

        [DllImport("kernel32.DLL")]
        private static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string strDefault, System.Text.StringBuilder lpReturnedString, int nSize, string lpFileName);

        [DllImport("kernel32.DLL")]
        private static extern Int64 WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);

        private readonly string IniPath;


        /// <summary>
        /// IniPath is still null when it is formatted here, and string.Format renders null as
        /// empty, so the path is file_name alone.
        /// </summary>
        public IniFile(string file_name)
        {
            IniPath = string.Format("{0}{1}", IniPath, file_name);
        }
        /// <summary>
        /// DirPath is joined with no separator added, so it must already end with a backslash, e.g.
        /// "C:\cfg\" + "a.ini" gives "C:\cfg\a.ini".
        /// </summary>
        public IniFile(string DirPath, string File_Name)
        {
            if (File_Name.Contains("LANNONIX_"))
            {
                IniPath = string.Format("{0}{1}", DirPath, File_Name);
                return;
            }

            IniPath = string.Format("{0}{1}", DirPath, File_Name);
        }

        public void SetIni(String strSection, String strKey, String strValue)
        {
            // Trailing whitespace is trimmed before writing; a null strValue throws here, before
            // the API is called.
            WritePrivateProfileString(strSection, strKey, strValue.TrimEnd(), IniPath);
        }

        public void SetIniInt(String strSection, String strKey, Int64 nDefault)
        {
            // Only exactly 1 is stored as "1". Every other number, including 0 and negatives, is
            // stored as "0", so GetIniInt reads back 1 or 0.
            if (nDefault == 1)
            {
                WritePrivateProfileString(strSection, strKey, "1", IniPath);
            }
            else
            {
                WritePrivateProfileString(strSection, strKey, "0", IniPath);
            }
        }
        public void SetIniInt(String strSection, String strKey)
        {
            // Writes "0" whatever the caller intends, the same as SetIniInt with any value other
            // than 1.
            WritePrivateProfileString(strSection, strKey, "0", IniPath);
        }


        public string GetIni(String strSection, String strKey)
        {
            // The 255-character buffer includes the terminating null, so values longer than 254
            // characters come back truncated, and a missing key yields an empty string.
            StringBuilder strValue = new StringBuilder(255);
            GetPrivateProfileString(strSection, strKey, "", strValue, 255, IniPath);

            return strValue.ToString();
        }

        public int GetIniInt(String strSection, String strKey, int nDefault)
        {
            return GetPrivateProfileInt(strSection, strKey, nDefault, IniPath);
        }

        public int GetIniInt(String strSection, String strKey)
        {
            // With -1 as the default, callers can tell a missing key from the 0 or 1 that
            // SetIniInt writes.
            int nDefault = -1;
            return GetPrivateProfileInt(strSection, strKey, nDefault, IniPath);
        }
    }
}
