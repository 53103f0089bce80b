using System.Collections.Generic;
using System.IO;

namespace SyvoRio
{
    /// <summary>
    /// INI文件读写. The settings are kept in a plain text file of "[Section]" lines, each followed
    /// by its "key=value" lines. The path is relative, like MainWindow's other paths, so the file
    /// sits in the working directory and the values persist from one run to the next.
    /// </summary>
    public static class INI
    {
        private const string path = "RMDS_Debuger.ini";

        /// <summary>
        /// Returns the stored value, or "" when the file, the section or the key is missing.
        /// </summary>
        public static string ReadIni(string section, string key)
        {
            List<string> lines = Read_Lines();
            int i = Find_Key(lines, Find_Section(lines, section), key);
            return i == -1 ? "" : lines[i].Substring(lines[i].IndexOf('=') + 1);
        }

        /// <summary>
        /// Replaces the value, or adds the key, and the section too when it is missing. All other
        /// lines of the file stay as they are.
        /// </summary>
        public static void WriteIni(string section, string key, string value)
        {
            List<string> lines = Read_Lines();
            int start = Find_Section(lines, section);
            int i = Find_Key(lines, start, key);
            if (i != -1)
            {
                lines[i] = key + "=" + value;
            }
            else if (start != -1)
            {
                lines.Insert(Section_End(lines, start), key + "=" + value);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Removes the section's header and all its keys.
        /// </summary>
        public static void DeleteSection(string section)
        {
            List<string> lines = Read_Lines();
            int start = Find_Section(lines, section);
            if (start != -1)
            {
                lines.RemoveRange(start, Section_End(lines, start) - start);
                File.WriteAllLines(path, lines);
            }
        }

        private static List<string> Read_Lines()
        {
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
        }

        private static int Find_Section(List<string> lines, string section)
        {
            return lines.FindIndex(line => line.Trim() == "[" + section + "]");
        }

        /// <summary>
        /// A section runs up to the next "[" line, or to the end of the file.
        /// </summary>
        private static int Section_End(List<string> lines, int start)
        {
            int end = lines.FindIndex(start + 1, line => line.TrimStart().StartsWith("["));
            return end == -1 ? lines.Count : end;
        }

        private static int Find_Key(List<string> lines, int start, string key)
        {
            if (start == -1)
            {
                return -1;
            }
            return lines.FindIndex(start + 1, Section_End(lines, start) - start - 1,
                line => line.IndexOf('=') > 0 && line.Substring(0, line.IndexOf('=')).Trim() == key);
        }
    }
}
