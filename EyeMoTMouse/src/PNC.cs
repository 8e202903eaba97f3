/*
 * Replaces a fixed Program Files prefix at the start of a path with this machine's Program Files
 * folder from the environment. It then turns backslashes into the platform's directory separator.
 */
using System;
using System.IO;

namespace EyeMoTMouse_Net5_20210130
{
    // パス名変換: プログラム中の Windows の既定パス (C:\Program Files (x86)\…) を、この PC の実際のフォルダのパスにする
    public static class PNC
    {
        public static string PathNameConverter(string path)
        {
            if (path == null)
                return null;

            string pf = Environment.GetEnvironmentVariable("ProgramFiles");
            string pf86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? pf; // 32bit版には (x86) が無い

            // The (x86) prefix is checked first because it also starts with C:\Program Files; 22
            // and 16 are the two prefixes' lengths.
            if (pf86 != null && path.StartsWith(@"C:\Program Files (x86)", StringComparison.OrdinalIgnoreCase))
                path = pf86 + path.Substring(22);
            else if (pf != null && path.StartsWith(@"C:\Program Files", StringComparison.OrdinalIgnoreCase))
                path = pf + path.Substring(16);

            // On Windows the separator is already a backslash, so the path changes only on other
            // platforms.
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
