using UnityEngine;
using UnityEngine.UI;

// A saved colour of the paint panel: pressing it selects its colour on the picker again; its delete button
// (shown while the swatches are being deleted) removes it.
public class ColorSwatch : MonoBehaviour
{
    public Image ColorImage;
    public GameObject DeleteButton;
    public favoriteSlotManager favSlotManager;
    public bool IsExtra;

    public void SetImageColor(Color color)
    {
        ColorImage.color = color;
    }

    public void SetDeleteButton(bool active)
    {
        DeleteButton.SetActive(active);
    }

    public void SelectSwatch()
    {
        MaterialManager materials = favSlotManager.materialManager;
        (IsExtra ? materials.ColorPickerExtra : materials.ColorPicker).SelectColor(ColorImage.color);
    }

    public void DeleteSwatch()
    {
        if (IsExtra)
        {
            favSlotManager.DeleteColorSwatchExtra(this);
        }
        else
        {
            favSlotManager.DeleteColorSwatch(this);
        }
    }
}
