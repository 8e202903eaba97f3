// NGif (Kevin Weiner の GIF デコーダーの C# 版) の Gif.Components.GifDecoder の代役: System.Drawing でフレームを取り出す
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Gif.Components
{
    public class GifDecoder
    {
        public const int STATUS_OK = 0, STATUS_FORMAT_ERROR = 1, STATUS_OPEN_ERROR = 2;
        readonly List<Image> frames = new List<Image>();

        /// <summary>
        /// Frames are appended to those of any earlier Read here, while NGif's decoder starts a
        /// fresh frame list on each read.
        /// </summary>
        public int Read(string name)
        {
            try
            {
                using (var gif = Image.FromFile(name))
                {
                    var dimension = new FrameDimension(gif.FrameDimensionsList[0]);
                    for (int i = 0; i < gif.GetFrameCount(dimension); i++)
                    {
                        gif.SelectActiveFrame(dimension, i);
                        frames.Add(new Bitmap(gif));
                    }
                }
                return STATUS_OK;
            }
            catch (IOException) { return STATUS_OPEN_ERROR; }
            catch (Exception) { return STATUS_FORMAT_ERROR; }
        }

        public Image GetFrame(int n) => n >= 0 && n < frames.Count ? frames[n] : null;

        public Image GetImage() => GetFrame(0);
    }
}
