using System;
using System.Collections.Generic;
using System.IO;

namespace rfDisplayF120xx
{
    // Settings file <name>.ini in the program's folder: [section] lines and key=value lines.
    public class IniFile
    {
        private string path;

        public IniFile(string name)
        {
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".ini");
        } // END : IniFile()

        // The value, or "" when the file, the section or the key is missing
        public string Read(string Key, string Section)
        {
            List<string> lines = Lines();
            int end;
            int i = Find(lines, Key, Section, out end);
            return i < 0 ? "" : lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
        } // END : Read()

        // The whole number, or -1 when the key is missing or not a whole number
        public int ReadInt(string Key, string Section)
        {
            int value;
            return int.TryParse(Read(Key, Section), out value) ? value : -1;
        } // END : ReadInt()

        // Replaces the key's line, or adds it (and the section) where missing
        public void Write(string Key, string Value, string Section)
        {
            List<string> lines = Lines();
            int end;
            int i = Find(lines, Key, Section, out end);
            string line = Key + "=" + Value;
            if (i >= 0)
            {
                lines[i] = line;
            }
            else if (end >= 0)
            {
                lines.Insert(end, line);
            }
            else
            {
                lines.Add("[" + Section + "]");
                lines.Add(line);
            }
            File.WriteAllLines(path, lines.ToArray());
        } // END : Write()

        private List<string> Lines()
        {
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
        } // END : Lines()

        // Index of the key's line in the section, or -1; end is where the section's
        // next line would go, or -1 when there is no such section
        private int Find(List<string> lines, string Key, string Section, out int end)
        {
            string current = null;
            end = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string text = lines[i].Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    current = text.Substring(1, text.Length - 2);
                    if (current == Section) end = i + 1;
                }
                else if (current == Section && text != "")
                {
                    end = i + 1;
                    int eq = text.IndexOf('=');
                    if (eq > 0 && text.Substring(0, eq).Trim() == Key) return i;
                }
            }
            return -1;
        } // END : Find()
    } // END : class IniFile
} // END : namespace
