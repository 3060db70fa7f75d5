/*
 * Extension helpers for displaying content in the UI: texture to sprite, right-to-left reversal,
 * short number forms and truncated text.
 */
using System.Linq;
using UnityEngine;

public static class DramerenUtility {
    public static Sprite ConvertTexture2DToSprite(this Texture2D texture) {
        if (texture == null) return null;
        // Uses the whole texture, a centred pivot and 100 pixels per unit.
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
    }

    // Right-to-left text (Arabic, Hebrew) is shown reversed, as Unity's Text lays it out left to right.
    public static string CheckRTL(this string text) {
        if (string.IsNullOrEmpty(text)) return text;
        // These are the Unicode blocks from Hebrew through extended Arabic, plus their
        // presentation forms. A single such character reverses the whole string.
        bool rtl = text.Any(c => (c >= 0x0590 && c <= 0x08FF) || (c >= 0xFB1D && c <= 0xFEFC));
        return rtl ? new string(text.Reverse().ToArray()) : text;
    }

    // 950 -> "950", 1500 -> "1.5K", 2000000 -> "2M"
    public static string ShortenedNumeric(long number) {
        // InvariantCulture keeps the decimal separator a dot on any device locale.
        if (number >= 1000000) return (number / 1000000f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "M";
        if (number >= 1000) return (number / 1000f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "K";
        return number.ToString();
    }

    public static string CutText(string text, int length) {
        if (string.IsNullOrEmpty(text) || text.Length <= length) return text;
        // For example, "Hello world" with length 5 gives "Hello...".
        return text.Substring(0, length) + "...";
    }
}
