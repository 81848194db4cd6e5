/*
 * Slides a Rigidbody between its start and start plus offset along a sine curve. At Time.time 0 it
 * sits midway, and one cycle takes 2π / speed seconds, about 5.2 at 1.2.
 */
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class MovingPlatform : MonoBehaviour
    {
        public Vector3 offset = new Vector3(0, 2.5f, 0);
        public float speed = 1.2f;
        private Vector3 start;
        private Rigidbody body;
        private void Awake() { start = transform.position; body = GetComponent<Rigidbody>(); }
        private void FixedUpdate() { float t = (Mathf.Sin(Time.time*speed) + 1) * .5f; body.MovePosition(Vector3.Lerp(start, start + offset, t)); }
    }
}
