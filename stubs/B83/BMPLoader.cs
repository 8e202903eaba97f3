// B83.Image.BMP (Bunny83 の BMP ローダー) の代役: BMP は Texture2D.LoadImage の代役 (System.Drawing) で読み、Unity の Texture2D にする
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
        // 画素は Unity と同じく下の行から並ぶ。読めなければ null
        public BMPImage LoadBMP(byte[] aData)
        {
            var tex = new Texture2D(2, 2);
            return tex.LoadImage(aData) ? new BMPImage { width = tex.width, height = tex.height, imageData = tex.GetPixels32() } : null;
        }
    }
}
