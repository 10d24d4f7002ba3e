using System;
using System.Collections.Generic;
using System.IO;

namespace Utility
{
	/// <summary>
	/// Reads and writes the "key=value" lines of one section of an ini file, in managed code.
	/// Section and key names match in any case. A missing file, section or key reads as "".
	/// </summary>
	public class Ini
	{
		private string path;

		public Ini(string iniPath)
		{
			path = iniPath;
		}

		public void IniWriteValue(string section, string key, string value)
		{
			List<string> lines = ReadLines();
			int sectionEnd;
			int index = FindKey(lines, section, key, out sectionEnd);
			string entry = key + "=" + value;
			if (index >= 0)
				lines[index] = entry;
			else if (sectionEnd >= 0)
				lines.Insert(sectionEnd, entry);
			else
			{
				lines.Add("[" + section + "]");
				lines.Add(entry);
			}
			File.WriteAllLines(path, lines.ToArray());
		}

		public string IniReadValue(string section, string key)
		{
			List<string> lines = ReadLines();
			int sectionEnd;
			int index = FindKey(lines, section, key, out sectionEnd);
			if (index < 0)
				return "";
			return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
		}

		private List<string> ReadLines()
		{
			if (!File.Exists(path))
				return new List<string>();
			return new List<string>(File.ReadAllLines(path));
		}

		/// <summary>
		/// Gives the line of the key in the section, or -1. sectionEnd is the line after the
		/// section's last line, or -1 when the section is missing.
		/// </summary>
		private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
		{
			sectionEnd = -1;
			bool inSection = false;
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
					inSection = String.Compare(line.Substring(1, line.Length - 2).Trim(), section, true) == 0;
				else if (inSection)
				{
					int equals = line.IndexOf('=');
					if (equals > 0 && String.Compare(line.Substring(0, equals).Trim(), key, true) == 0)
						return i;
				}
				if (inSection)
					sectionEnd = i + 1;
			}
			return -1;
		}
	}
}
