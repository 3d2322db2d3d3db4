/*
 * Loads name=value pairs from a file named after the extension id beside the assembly and answers
 * lookups by name, falling back to the caller's default.
 */
using System.Collections.Generic;
using System.IO;

namespace SOLNOTEC.Extensions
{
    // Values filled in ahead, read once from <extension id>.fillins (name=value lines) beside the
    // extension's assembly.
    public class FillIns
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public FillIns(string extensionId)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(FillIns).Assembly.Location), extensionId + ".fillins");
            // Without the file every lookup returns its default.
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                // Only lines with a name before the first '=' count; name and value are trimmed,
                // so "signal3 = Hall" stores signal3 → Hall, and a repeated name keeps its last
                // value.
                if (i > 0) _values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
        }

        public string getParameter(string name, string defaultValue)
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : defaultValue;
        }
    }
}
