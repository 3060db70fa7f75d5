// Replacement for the TextureScale wiki script (global namespace): resizes a texture's pixels in place, bilinear.
using UnityEngine;

public class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        var from = tex.pixels; int w = tex.width, h = tex.height;
        var to = new Color32[newWidth * newHeight];
        float rx = newWidth > 1 ? (w - 1f) / (newWidth - 1) : 0, ry = newHeight > 1 ? (h - 1f) / (newHeight - 1) : 0;
        for (int y = 0; y < newHeight; y++)
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * rx, fy = y * ry;
                int x0 = (int)fx, y0 = (int)fy, x1 = Mathf.Min(x0 + 1, w - 1), y1 = Mathf.Min(y0 + 1, h - 1);
                Color bottom = Color.Lerp(from[y0 * w + x0], from[y0 * w + x1], fx - x0);
                Color top = Color.Lerp(from[y1 * w + x0], from[y1 * w + x1], fx - x0);
                to[y * newWidth + x] = Color.Lerp(bottom, top, fy - y0);
            }
        tex.width = newWidth; tex.height = newHeight; tex.pixels = to;
    }
}
