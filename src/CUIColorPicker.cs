using UnityEngine;

// The colour picker of the paint panel: selecting a colour tells OnColorSelected (isExtra: the second picker).
public class CUIColorPicker : MonoBehaviour
{
    public delegate void ColorSelectedEvent(Color color, bool isExtra);
    public event ColorSelectedEvent OnColorSelected;
    public bool isExtra;

    public Color Color { get; set; }

    public void SelectColor(Color color)
    {
        Color = color;
        if (OnColorSelected != null)
        {
            OnColorSelected(color, isExtra);
        }
    }

    public void SetColorOnly(Color color)
    {
        Color = color;
    }
}
