// Stand-in for Cinemachine 3 (Unity.Cinemachine): a camera that holds what it follows and looks at.
using UnityEngine;

namespace Unity.Cinemachine
{
    public sealed class CinemachineCamera : Behaviour
    {
        public Transform Follow, LookAt;
    }
}
