// Stand-in for the eye tracker's gaze stream: the samples ("x y" lines) of the file named by EYEMOT_GAZE_FILE, read as they come
using System;
using System.Globalization;
using System.IO;

namespace EyeTrackers
{
    internal class GazeFile
    {
        readonly StreamReader reader;

        public GazeFile()
        {
            string path = Environment.GetEnvironmentVariable("EYEMOT_GAZE_FILE");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        }

        // 次のサンプル; 無ければ false (その後に書き足された行は次に読む)
        public bool Next(out float x, out float y)
        {
            x = y = 0;
            string line = reader?.ReadLine();
            if (line == null) return false;
            string[] v = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return v.Length >= 2 && float.TryParse(v[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && float.TryParse(v[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
        }
    }
}
