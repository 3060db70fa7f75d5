using UnityEngine;

public static class TabletDetector {
    // A tablet has a screen of 6.5 inches or more; the screen here is a phone's.
    public static bool TabletDevice() {
        // For example, 1080x1920 at 400 dpi has a diagonal of about 2203 pixels, which is 5.5
        // inches.
        float inches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
        return inches >= 6.5f;
    }
}
