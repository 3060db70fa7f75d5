// Stand-in for TextMesh Pro: TMP_Dropdown is uGUI's Dropdown stand-in (options, value, onValueChanged).
namespace TMPro
{
    public class TMP_Dropdown : UnityEngine.UI.Dropdown { }
}
