/*
 * Stores AudioSource settings as a data row: Capture copies seven settings off a source and Apply
 * writes the same seven onto another, so the pair moves a preset between sources.
 */
using System;
using UnityEngine;

public class AudioSourcePresetData : BaseData
{
    public int priority;
    /// <summary>
    /// Neither Capture nor Apply touches sound; it keeps its loaded value.
    /// </summary>
    public string sound = String.Empty;
    public float dopplerLevel = 1f;
    public AudioRolloffMode rolloff = AudioRolloffMode.Linear;
    public float minDistance = 5f;
    public float maxDistance = 25f;
    public float pitch = 1f;
    public float panLevel = 1f;

    public void Capture(AudioSource src)
    {
        dopplerLevel = src.dopplerLevel;
        rolloff = src.rolloffMode;
        minDistance = src.minDistance;
        maxDistance = src.maxDistance;
        pitch = src.pitch;
        panLevel = src.panLevel;
        priority = src.priority;
    }

    public void Apply(AudioSource dest)
    {
        dest.dopplerLevel = dopplerLevel;
        dest.rolloffMode = rolloff;
        dest.minDistance = minDistance;
        dest.maxDistance = maxDistance;
        dest.pitch = pitch;
        dest.panLevel = panLevel;
        dest.priority = priority;
    }
}
