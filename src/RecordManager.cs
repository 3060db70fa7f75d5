using UnityEngine;

// The screen capture UI: shown at one position while capturing is possible, moved away otherwise.
public class RecordManager : MonoBehaviour
{
    public RectTransform CaptureUI;
    public Vector2 CapturePositionUIOn;
    public Vector2 CapturePositionUIOff;

    public void UIState(bool state)
    {
        if (CaptureUI != null)
        {
            CaptureUI.anchoredPosition = state ? CapturePositionUIOn : CapturePositionUIOff;
        }
    }
}
