/*
 * Draws gaze samples into up to three screen-sized PNGs with System.Drawing: a heat map, a
 * connected path with its start marked, and a dot plot. Calc flips each sample from a bottom-left
 * origin to bitmap rows and builds the output path. It then passes each requested image to Draw,
 * which creates the bitmap and Graphics, runs the drawing callback and saves the file. Heat
 * bypasses Graphics and writes the pixels directly through LockBits.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace HeatMap_Calc
{
    // 視線データから画像を作る(別スレッドから呼ばれるので Unity の API は使わない)
    // heatmap: <date>_HM.png, line: <date>_Line.png, plot: <date>_Plot.png (画面サイズ, 背景透明)
    public class Calc_Class
    {
        private const string RECORD_PATH = "./YOUR_RECORD/";

        // pos: [n,2] 画面座標(左下原点), resolution: {幅, 高さ}, radius: ヒートマップの半径(px), savePath: "" なら ./YOUR_RECORD/
        public void Calc(int[,] pos, int[] resolution, int dataCount, int radius, bool heatmap, bool line, bool plot, string playDate, string savePath)
        {
            int w = resolution[0], h = resolution[1];
            // Uses only the first dataCount rows, capped at the array's row count so a larger
            // count cannot read past it.
            var points = new Point[Math.Min(dataCount, pos.GetLength(0))];
            // y is mirrored: with height 1080, y 0 becomes row 1079.
            for (int i = 0; i < points.Length; i++) points[i] = new Point(pos[i, 0], h - 1 - pos[i, 1]);
            string path = (savePath == "" ? RECORD_PATH : savePath) + playDate;
            // Only the directory part of the path is created; Draw writes the files themselves.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));

            if (heatmap) Draw(w, h, path + "_HM.png", (bmp, g) => Heat(bmp, points, radius));
            if (line) Draw(w, h, path + "_Line.png", (bmp, g) =>
            {
                // DrawLines needs at least two points, so a single sample draws only the start
                // marker.
                using (var pen = new Pen(Color.FromArgb(220, 255, 64, 0), 3f))
                    if (points.Length > 1) g.DrawLines(pen, points);
                // The start marker is a 16 px circle centred on the first sample.
                if (points.Length > 0) g.FillEllipse(Brushes.Blue, points[0].X - 8, points[0].Y - 8, 16, 16); // 始点
            });
            if (plot) Draw(w, h, path + "_Plot.png", (bmp, g) =>
            {
                using (var brush = new SolidBrush(Color.FromArgb(160, 0, 160, 255)))
                    foreach (var p in points) g.FillEllipse(brush, p.X - 4, p.Y - 4, 8, 8);
            });
        }

        static void Draw(int w, int h, string file, Action<Bitmap, Graphics> draw)
        {
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    draw(bmp, g);
                }
                bmp.Save(file, ImageFormat.Png);
            }
        }

        // 各点から半径内に線形に減る重みを足し、最大値で割って 青(少)→赤(多) の色相で塗る
        static void Heat(Bitmap bmp, Point[] points, int radius)
        {
            int w = bmp.Width, h = bmp.Height;
            var sum = new float[w * h];
            float max = 0;
            foreach (var p in points)
                for (int y = Math.Max(0, p.Y - radius); y <= Math.Min(h - 1, p.Y + radius); y++)
                    for (int x = Math.Max(0, p.X - radius); x <= Math.Min(w - 1, p.X + radius); x++)
                    {
                        float d = (float)Math.Sqrt((x - p.X) * (x - p.X) + (y - p.Y) * (y - p.Y));
                        // The weight falls linearly from 1 at the sample to 0 at the radius: with
                        // radius 10, distance 5 adds 0.5. With radius 0 nothing passes d < radius,
                        // so the heat map stays empty.
                        if (d < radius) max = Math.Max(max, sum[y * w + x] += 1 - d / radius);
                    }
            var argb = new int[w * h];
            for (int i = 0; i < argb.Length; i++)
            {
                // A pixel no sample reached keeps argb 0, which is fully transparent.
                if (sum[i] <= 0) continue;
                // v is 1 at the busiest pixel. hue runs from 4 (blue) at the faintest pixels down
                // to 0 (red) at the peak.
                float v = sum[i] / max, hue = 4 * (1 - v);
                // This is a hue-to-RGB step at full saturation: hue 0 gives c(5)=255, c(3)=0,
                // c(1)=0, which is red; hue 2 gives green; hue 4 gives blue.
                int c(int k) { float x = (k + hue) % 6; return (int)(255 * (1 - Math.Max(0, Math.Min(1, Math.Min(x, 4 - x))))); }
                // Alpha rises with density from 60 to 220. The packed int is in the ARGB order
                // that Format32bppArgb stores.
                argb[i] = (int)(60 + 160 * v) << 24 | c(5) << 16 | c(3) << 8 | c(1);
            }
            var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            // One block copy matches the bitmap because a 32-bit row is exactly w*4 bytes.
            Marshal.Copy(argb, 0, data.Scan0, argb.Length);
            bmp.UnlockBits(data);
        }
    }
}
