// Stand-in for WMI (System.Management) where the real one is missing (Mono on Linux): reads instances from a folder.

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    // Layout: $WMI_FOLDER/<ClassName>/<file>, one instance per file, one Property=Value per line.
    internal static class WmiFolder
    {
        // Read anew at each use; null when unset.
        internal static string Root()
        {
            string root = Environment.GetEnvironmentVariable("WMI_FOLDER");
            return string.IsNullOrEmpty(root) ? null : root;
        }

        // The class folder is matched case-insensitively (exact match first); missing means no instances.
        internal static string[] InstanceFiles(string className)
        {
            string root = Root();
            if (root == null || !Directory.Exists(root))
                return new string[0];
            try
            {
                string folder = Path.Combine(root, className);
                if (!Directory.Exists(folder))
                    folder = Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal).FirstOrDefault(
                        d => string.Equals(Path.GetFileName(d), className, StringComparison.OrdinalIgnoreCase));
                if (folder == null)
                    return new string[0];
                return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            }
            catch (IOException)
            {
                return new string[0]; // the folder went away while being read
            }
        }

        // Each line is split at the first '='; blank lines and lines without '=' are skipped.
        internal static Dictionary<string, string> ReadInstance(string file)
        {
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string rawLine in File.ReadAllText(file).Split('\n'))
            {
                string line = rawLine.EndsWith("\r") ? rawLine.Substring(0, rawLine.Length - 1) : rawLine;
                int equals = line.IndexOf('=');
                if (line.Trim().Length > 0 && equals >= 0)
                    properties[line.Substring(0, equals)] = line.Substring(equals + 1);
            }
            return properties;
        }
    }
}
