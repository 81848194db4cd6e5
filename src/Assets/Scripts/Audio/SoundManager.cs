/*
 * A scene-wide sound player: the first SoundManager to wake becomes Instance, and later ones
 * destroy their own game object. PlayAt and PlayAttached look the SoundId up in the serialized
 * list and play the first matching FMOD event as a one-shot; when no entry matches, they do
 * nothing.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public sealed class SoundManager : MonoBehaviour
{
    [SerializeField] private List<SoundEventEntry> sounds = new List<SoundEventEntry>();

    public static SoundManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void PlayAt(SoundId id, Vector3 position)
    {
        if (TryGetEvent(id, out EventReference sound)) RuntimeManager.PlayOneShot(sound, position);
    }

    public void PlayAttached(SoundId id, GameObject target)
    {
        if (target && TryGetEvent(id, out EventReference sound)) RuntimeManager.PlayOneShotAttached(sound, target);
    }

    private bool TryGetEvent(SoundId id, out EventReference sound)
    {
        int index = sounds.FindIndex(entry => entry.key == id);
        sound = index >= 0 ? sounds[index].eventReference : default;
        return index >= 0;
    }
}
