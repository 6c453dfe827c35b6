/*
 * Pairs a clip with a playback volume, kept between 0 and 1.5.
 */
using UnityEngine;

[System.Serializable]
public class AudioItem
{
    public AudioClip clip;
    [Range(0f, 1.5f)]
    public float volumeScale = 1f;
}
