/*
 * Slides a tutorial panel in and out with tweens and plays one video per tutorial entry. ShowPanel
 * fades in the overlay and, once the slide ends, calls ChangeVideo(0). ChangeVideo moves the
 * marker, sets the description, prepares the clip and starts a coroutine that plays it when ready.
 * Each finished clip advances to the next entry until the list runs out, and URLs, Tutorials,
 * Descriptions and Title are all read by the same index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;
using DigitalRuby.Tween;

public class TutorialVideoController : MonoBehaviour
{
    public string[] URLs;
    public VideoPlayer Player;

    public Vector2 ShowPosition;
    public Vector2 HidePosition;
    private RectTransform rt;

    public Image Overlay;
    public Transform CurrentTutorial;
    public TextMeshProUGUI Description;

    public Transform[] Tutorials;
    public string[] Descriptions;
    public string[] Title;

    private int CurrentTutorialIndex = 0;

    // Start is called before the first frame update
    void Start()
    {
        rt = GetComponent<RectTransform>();
        Player.playOnAwake = false;
        // Every finished clip raises loopPointReached, so NextVideo chains the tutorials without
        // any further calls.
        Player.loopPointReached += NextVideo;
        for (int i = 0; i < Tutorials.Length; i++)
        {
            TextMeshProUGUI tmp = Tutorials[i].GetComponent<TextMeshProUGUI>();
            tmp.text = Title[i];
        }
    }

    public void ShowPanel()
    {
        rt = GetComponent<RectTransform>();
        Overlay.gameObject.SetActive(true);
        // Overlay alpha rises from 0 to 0.5 with tween progress, so the dimming keeps pace with
        // the slide, and the first video starts only after the panel arrives.
        TweenFactory.Tween(rt, rt.anchoredPosition, ShowPosition, 0.5f, TweenScaleFunctions.QuadraticEaseOut, (ITween<Vector2> t) => { rt.anchoredPosition = t.CurrentValue; Overlay.color = new Color(0,0,0,t.CurrentProgress *0.5f); }, (ITween<Vector2> t) => { ChangeVideo(0); });
    }
    public void HidePanel()
    {
        rt = GetComponent<RectTransform>();
        Player.Stop();
        // Alpha falls from 0.5 back to 0, and the overlay is switched off only once the slide
        // completes.
        TweenFactory.Tween(rt, rt.anchoredPosition, HidePosition, 0.5f, TweenScaleFunctions.QuadraticEaseOut, (ITween<Vector2> t) => { rt.anchoredPosition = t.CurrentValue; Overlay.color = new Color(0, 0, 0, 0.5f - t.CurrentProgress * 0.5f); }, (ITween<Vector2> t) => { Overlay.gameObject.SetActive(false); });
    }


    public void ChangeVideo(int index)
    {
        CurrentTutorialIndex = index;
        CurrentTutorial.transform.position = Tutorials[index].transform.position;
        Description.text = Descriptions[index];
        
        Player.Stop();
        Player.url = URLs[index];
        Player.Prepare();

        // Prepare is asynchronous, so the coroutine polls isPrepared once per frame before calling
        // Play.
        StartCoroutine(PlayVideo());
    }

    IEnumerator PlayVideo()
    {
        while (!Player.isPrepared)
        {
            yield return null; 
        }
        Player.Play();
    }

    void NextVideo(VideoPlayer vp)
    {
        // After the last entry the index stays past the end and nothing more plays.
        CurrentTutorialIndex++;
        if (CurrentTutorialIndex < Tutorials.Length)
        {
            ChangeVideo(CurrentTutorialIndex);
        }
    }
}
