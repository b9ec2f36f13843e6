using System;
using System.IO;

namespace ObdaRio
{
    /// <summary>
    /// Reads values from an ini file ([Section] lines, then Key=Value lines). Section and key
    /// names are matched without regard to case; a missing file, section or key reads as "".
    /// </summary>
    public class IniFile
    {
        private string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(_path))
            {
                return "";
            }
            string section = null;
            foreach (string rawLine in File.ReadAllLines(_path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (string.Equals(section, Section, StringComparison.OrdinalIgnoreCase))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(equals + 1).Trim();
                    }
                }
            }
            return "";
        }
    }
}
