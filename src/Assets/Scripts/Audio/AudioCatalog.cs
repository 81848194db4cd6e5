/*
 * Declares audio mixing groups and a serializable entry that pairs a SoundId with an FMOD event.
 */
using UnityEngine;
using FMODUnity;

public enum AudioGroup
{
    Master,
    SFX,
    Music
}

[System.Serializable]
public struct SoundEventEntry
{
    public SoundId key;
    public EventReference eventReference;
}
