/*
 * Holds the editor viewport's switches: one visible landscape by index, grid and side panel
 * visibility, the AR landscape flag, and stopping play.
 */
using UnityEngine;
using UnityEngine.UI;

// The editor viewport: landscape choice, grid, side panel, AR landscape mode, and turning physics off.
public class ViewportManager : MonoBehaviour
{
    public delegate void PhysicsEvent();
    public static PhysicsEvent physicsIsInactive;

    public Dropdown dropdown;
    public GameObject[] landscapes;
    public GameObject grid;
    public GameObject sidePanel;
    public bool landscapesARMode;
    public int landscapeIndex;

    public void TurnOffPhysics()
    {
        if (EditorManager.current != null)
        {
            // The game is stopped before the physicsIsInactive listeners are told.
            EditorManager.current.StopGame();
        }
        if (physicsIsInactive != null)
        {
            physicsIsInactive();
        }
    }

    public void HideSidePanel(bool hide)
    {
        sidePanel.SetActive(!hide);
    }

    public void SetLandscapesARMode(bool arMode)
    {
        landscapesARMode = arMode;
    }

    public void LandscapeChooser(int index)
    {
        landscapeIndex = index;
        for (int i = 0; i < landscapes.Length; i++)
        {
            // Only the chosen landscape stays active. An index outside the array, such as -1,
            // hides them all.
            landscapes[i].SetActive(i == index);
        }
    }

    public void hideGrid(bool hide)
    {
        grid.SetActive(!hide);
    }
}
