/*
 * Plain data that pairs an audio source with a volume value.
 */
using UnityEngine;

public class ClipData
{
    public AudioSource Audio;
    public float Volume;
}
