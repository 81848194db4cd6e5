// Stand-in for FMOD for Unity (FMODUnity): one-shot events are written as lines in place of the sound device.
using System;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public string Path;
    }

    public static class RuntimeManager
    {
        public static void PlayOneShot(EventReference eventReference, Vector3 position) =>
            Console.WriteLine($"[fmod] {eventReference.Path} at ({position.x:0.00}, {position.y:0.00}, {position.z:0.00})");

        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject) =>
            PlayOneShot(eventReference, gameObject.transform.position);
    }
}
