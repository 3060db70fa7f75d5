/*
 * Shows and hides a friend list by toggling its entries one frame at a time: offline friends, then
 * the separator, then online friends. The container is switched on before entries appear and off
 * only after every entry is hidden. IsShowing changes only when a pass finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendList : MonoBehaviour
{
    public Transform FriendContainer;

    [Header("Dummy Data")]
    public List<Transform> OnlineFriend;
    public List<Transform> OfflineFriend;
    public Transform Separator;
    public bool IsShowing;

    // Start is called before the first frame update
    void Start()
    {
        // Starts hidden at once, with no frame-by-frame animation.
        InstantHide();
    }

    // Update is called once per frame
    void Update()
    {

    }


    public void ShowList()
    {
        StartCoroutine(ShowFriendCoroutine(true));
    }

    public void HideList()
    {
        StartCoroutine(ShowFriendCoroutine(false));
    }

    private void InstantHide()
    {
        for (int i = 0; i < OfflineFriend.Count; i++)
        {
            OfflineFriend[i].gameObject.SetActive(false);
        }
        Separator.gameObject.SetActive(false);
        for (int i = 0; i < OnlineFriend.Count; i++)
        {
            OnlineFriend[i].gameObject.SetActive(false);
        }
        FriendContainer.gameObject.SetActive(false);
        IsShowing = false;
    }

    /// <summary>
    /// Each entry is followed by yield return null, a one-frame wait, so 3 offline and 2 online
    /// entries take 5 frames; the separator adds none.
    /// </summary>
    IEnumerator ShowFriendCoroutine(bool show)
    {
        if (show)
        {
            FriendContainer.gameObject.SetActive(show);
        }
        for (int i = 0; i < OfflineFriend.Count; i++)
        {
            OfflineFriend[i].gameObject.SetActive(show);
            yield return null;
        }
        Separator.gameObject.SetActive(show);
        for (int i = 0; i < OnlineFriend.Count; i++)
        {
            OnlineFriend[i].gameObject.SetActive(show);
            yield return null;
        }

        // Deactivated last when hiding, so the entries disappear one by one before the container
        // does.
        if (!show)
        {
            FriendContainer.gameObject.SetActive(show);
        }
        IsShowing = show;
    }
}
