// Stand-in for the TextureScale wiki script: resizes a texture's real pixels in place, bilinearly.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        var result = new Color32[newWidth * newHeight];
        float rx = newWidth > 1 ? (tex.width - 1f) / (newWidth - 1) : 0, ry = newHeight > 1 ? (tex.height - 1f) / (newHeight - 1) : 0;
        for (int y = 0; y < newHeight; y++)
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * rx, fy = y * ry;
                int x0 = (int)fx, y0 = (int)fy, x1 = Mathf.Min(x0 + 1, tex.width - 1), y1 = Mathf.Min(y0 + 1, tex.height - 1);
                Color bottom = Color.Lerp(tex.GetPixel32(x0, y0), tex.GetPixel32(x1, y0), fx - x0);
                Color top = Color.Lerp(tex.GetPixel32(x0, y1), tex.GetPixel32(x1, y1), fx - x0);
                result[y * newWidth + x] = Color.Lerp(bottom, top, fy - y0);
            }
        tex.width = newWidth; tex.height = newHeight; tex.pixels = result;
    }
}
