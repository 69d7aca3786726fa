using System;
using System.IO;

namespace KUService
{
    public class IniFile
    {
        string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        #region Read value
        /// <summary>
        /// read the value of key in [section] of the ini file,
        /// an empty string if there is none
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            bool inSection = false;
            // the whole file is read again on every call, and the first matching key wins
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // split at the first '=' only, so "k=a=b" gives key k and value "a=b"; a line
                // starting with '=' has no key
                int eq = line.IndexOf('=');
                //a "[name]" line starts a section
                if (line.StartsWith("[") && line.EndsWith("]"))
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                else if (inSection && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return string.Empty;
        }
        #endregion
    }
}
