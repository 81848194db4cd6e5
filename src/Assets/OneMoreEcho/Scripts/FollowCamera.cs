/*
 * In LateUpdate, eases the camera toward a fixed offset above and behind the target over about
 * 0.16 seconds, aiming just above it.
 */
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class FollowCamera : MonoBehaviour
    {
        public Transform target;
        private Vector3 velocity;
        private void LateUpdate()
        {
            if (!target) return;
            Vector3 desired = target.position + new Vector3(0, 5.5f, -11);
            transform.position = Vector3.SmoothDamp(transform.position, desired, ref velocity, .16f);
            transform.LookAt(target.position + Vector3.up * 1.2f);
        }
    }
}
