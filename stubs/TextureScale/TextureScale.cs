// Unity wiki の TextureScale スクリプトの代役: Point はテクスチャをその場で最近傍法で拡大縮小する
using UnityEngine;

public class TextureScale
{
    public static void Point(Texture2D tex, int newWidth, int newHeight)
    {
        Color[] texColors = tex.GetPixels(), newColors = new Color[newWidth * newHeight];
        float ratioX = (float)tex.width / newWidth, ratioY = (float)tex.height / newHeight;
        for (int y = 0; y < newHeight; y++)
            for (int x = 0; x < newWidth; x++)
                newColors[y * newWidth + x] = texColors[(int)(ratioY * y) * tex.width + (int)(ratioX * x)];
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(newColors);
        tex.Apply();
    }
}
