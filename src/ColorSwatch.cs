using UnityEngine;
using UnityEngine.UI;

// A saved colour of the paint panel, with its delete button.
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
}
