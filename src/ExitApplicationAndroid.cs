/*
 * Uses the Escape key, which is the Android back button, to open an in-app menu or to exit. When
 * MenuToggle is assigned, Escape hides the TransformObject buttons and switches that toggle on.
 * Otherwise the first Escape opens exitPanel and starts a timer. A later Escape quits only once
 * the panel has been open for more than one second. CancelExit closes the panel and resets the
 * timer.
 */
using UnityEngine;
using UnityEngine.UI;
using DigitalRuby.Tween;

public class ExitApplicationAndroid : MonoBehaviour {
    bool openExitMenu;
    float countExit;
    public GameObject exitPanel;

    public Toggle MenuToggle;

    void Update () {
    	if (Input.GetKeyDown (KeyCode.Escape)) {
            if(!openExitMenu){
                // The timer restarts whenever a press finds the menu closed.
                countExit = 0;
                if (MenuToggle != null)
                {
                    TransformObject transformObject = FindObjectOfType<TransformObject>();
                    transformObject.HideButtons();
                    transformObject.ShowRectSelectionButton(false);
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(MenuToggle.gameObject);
                    MenuToggle.isOn = true;
                }
                else {
                    exitPanel.SetActive(true);
                    openExitMenu = true;
                }
            }
            else if(countExit > 1 && MenuToggle == null){
                Application.Quit();
            }
        }
        // Runs after the key check, so a press is judged against the time counted in earlier
        // frames. The count stops rising once it reaches 1, and quitting needs it above 1.
        if(openExitMenu && countExit < 1){
            countExit += 1 * Time.deltaTime;
        }
    }

    #region Public Exit Methods

    public void CancelExit(){
        exitPanel.SetActive(false);
        openExitMenu = false;
        countExit = 0;
    }
    #endregion

}
