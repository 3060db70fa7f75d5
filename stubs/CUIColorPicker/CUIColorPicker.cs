// Stand-in for the CUI Color Picker asset as the game modified it: keeps the colour; selecting one (the user's pick,
// or the game's SelectColor) tells OnColorSelected, with isExtra for the tablet's second picker. Nothing is drawn.
using UnityEngine;

public class CUIColorPicker : MonoBehaviour
{
    public delegate void ColorSelectedEvent(Color color, bool isExtra);
    public event ColorSelectedEvent OnColorSelected;
    public bool isExtra;

    public Color Color { get; set; }

    public void SelectColor(Color color)
    {
        Color = color;
        if (OnColorSelected != null) OnColorSelected(color, isExtra);
    }

    public void SetColorOnly(Color color) { Color = color; }
}
