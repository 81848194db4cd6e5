/*
 * Damages the first IDamageable found on the entering collider's object or its parents, searching
 * upward, once per trigger entry.
 */
using System.Linq;
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class Hazard : MonoBehaviour
    {
        public string reason = "Hazard";
        private void OnTriggerEnter(Collider other)
        {
            var damageables = other.GetComponentsInParent<MonoBehaviour>().OfType<IDamageable>();
            IDamageable damageable = damageables.FirstOrDefault();
            damageable?.Damage(reason);
        }
    }
}
