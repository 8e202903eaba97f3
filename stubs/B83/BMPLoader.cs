// B83.Image.BMP (Bunny83 の BMP ローダー) の代役: System.Drawing で BMP を読み、Unity の Texture2D にする
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace B83.Image.BMP
{
    public class BMPImage
    {
        public int width, height;
        public Color32[] imageData;

        public Texture2D ToTexture2D()
        {
            var tex = new Texture2D(width, height);
            tex.SetPixels32(imageData);
            tex.Apply();
            return tex;
        }
    }

    public class BMPLoader
    {
        // 画素は Unity と同じく下の行から並べる
        public BMPImage LoadBMP(byte[] aData)
        {
            using (var bmp = new Bitmap(new MemoryStream(aData)))
            {
                int w = bmp.Width, h = bmp.Height;
                var argb = new int[w * h];
                var bits = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(bits.Scan0, argb, 0, argb.Length);
                bmp.UnlockBits(bits);
                var img = new BMPImage { width = w, height = h, imageData = new Color32[w * h] };
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int c = argb[(h - 1 - y) * w + x];
                        img.imageData[y * w + x] = new Color32((byte)(c >> 16), (byte)(c >> 8), (byte)c, (byte)(c >> 24));
                    }
                return img;
            }
        }
    }
}
