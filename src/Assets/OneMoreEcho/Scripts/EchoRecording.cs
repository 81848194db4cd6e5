/*
 * Data for one echo: spawn pose, kind, and inputs replayed one per physics tick; the path visual
 * is not serialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EchoPlatformer
{
    [Serializable]
    public sealed class EchoRecording
    {
        public EchoKind kind;
        public Vector3 spawnPoint;
        public Quaternion facing;
        public float duration;
        public List<InputFrame> frames = new List<InputFrame>();
        [NonSerialized] public RecordingPathVisual pathVisual;
    }
}
