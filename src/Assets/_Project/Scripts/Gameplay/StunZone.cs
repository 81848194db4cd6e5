using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EchoPlatformer
{
    /// <summary>Trigger that stuns an IStunnable body while it stays inside, with a short cooldown per body.</summary>
    public sealed class StunZone : MonoBehaviour
    {
        public float duration = 0.7f;
        private readonly Dictionary<IStunnable, float> next = new Dictionary<IStunnable, float>();
        private void OnTriggerStay(Collider other)
        {
            IStunnable s = other.GetComponentsInParent<MonoBehaviour>().OfType<IStunnable>().FirstOrDefault();
            if (s == null) return;
            // The cooldown is the stun plus 0.2 s. At 0.7 s, a body inside is re-stunned every 0.9
            // s.
            if (!next.TryGetValue(s, out float t) || Time.time >= t) { s.Stun(duration); next[s] = Time.time + duration + .2f; }
        }
    }
}
