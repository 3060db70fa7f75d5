using UnityEngine;

// The tutorial steps' event hub: the editor's scripts raise the step they reached.
public class Tutorial : MonoBehaviour
{
    public delegate void TutorialEvent(int index);
    public static TutorialEvent OnTutorialTriggered;
}
