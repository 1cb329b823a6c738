/*
 * Pairs an audio clip with a volume and a number defaulting to -1.
 */
using UnityEngine;

[System.Serializable]
public class SoundSetting{
    public AudioClip Clip;
    public float Volume = 1.0f;
    public int UniqueNumber = -1;
}
