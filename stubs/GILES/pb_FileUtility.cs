// Stand-in for the GILES level editor: file path checks and reads.
using System;
using System.IO;
using UnityEngine;

namespace GILES
{
    public static class pb_FileUtility
    {
        public static string SanitizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return path;
            string p = path.Trim().Trim('"');
            if (p.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                p = p.Substring(7);
            p = p.Replace('\\', '/');
            try { return Path.GetFullPath(p); }
            catch (Exception) { return p; }
        }

        public static bool IsValidPath(string path, string extension)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path) &&
                   string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase);
        }

        public static string ReadFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogWarning("File not found: " + path);
                return null;
            }
            return File.ReadAllText(path);
        }
    }
}
