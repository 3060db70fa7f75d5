/*
 * Exposes play and stop by clip name on a component, forwarding both to the SoundManager instance
 * cached in Start.
 */
using UnityEngine;

public class SoundPlayer : MonoBehaviour {

    SoundManager soundManager;

    // Use this for initialization
    void Start()
    {
        soundManager = SoundManager.Instance;
    }

    public void PlaySFX(string name)
    {
        soundManager.PlaySFX(name);
    }

    public void StopSFX(string name)
    {
        soundManager.StopSFXByClipName(name);
    }
}
