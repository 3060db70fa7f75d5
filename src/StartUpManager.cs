/*
 * Runs as a coroutine, so each yield spreads the startup over several frames. Favourite slots
 * finish before the materials and the room load. The loop then waits for EditorManager to clear
 * loadingData before the limits are counted and the state is saved.
 */
using System.Collections;
using System.IO;
using UnityEngine;

// Starts the editor scene: the loading panel, the favourite slots and materials, then the room's creation;
// the state it loads is kept as "initialReset" for TransformObject.ResetTransform.
public class StartUpManager : MonoBehaviour
{
    public favoriteSlotManager favoriteslotManager;
    public GameObject loadingPanel;
    public Animator LoadingAnimator;
    public GameObject Tutorial;
    public GameObject FriendStatus;
    public RectTransform PhysicsToggler;
    public GameObject tutorialPanel;

    IEnumerator Start()
    {
        loadingPanel.SetActive(true);
        LoadingAnimator.Play(GameStatic.LoadingType);
        DataManager.current.isOffline = GameStatic.IsOffline;
        DataManager.current.onPlay = false;
        FriendStatus.SetActive(!GameStatic.IsSinglePlayer);

        EditorManager editorManager = FindObjectOfType<EditorManager>();
        // Set before the load so the wait loop below does not end at once.
        editorManager.loadingData = true;
        // Lets one frame pass so the loading panel shows before the work begins.
        yield return null;

        yield return StartCoroutine(favoriteslotManager.initializeFavoriteSlot());
        FindObjectOfType<MaterialManager>().initializeMaterial();

        string roomID = Backend.Instance._GameDataModule.CurrentRoomID;
        editorManager.LoadGame(roomID);
        // An offline room without a local file has nothing to load, so the flag is cleared here
        // for the wait to end.
        if (DataManager.current.isOffline && !File.Exists(DataManager.current.saveDataPath + "localFiles/" + roomID + ".txt"))
        {
            editorManager.loadingData = false;
        }
        while (editorManager.loadingData)
        {
            yield return null;
        }
        // Counted only after loading, so the loaded blocks reduce each item's remaining limit.
        UserInventoryManager.current.UpdateAllLimitCreation();
        editorManager.SaveGame("initialReset");
        loadingPanel.SetActive(false);
    }
}
