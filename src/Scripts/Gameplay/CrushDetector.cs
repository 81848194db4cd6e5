using System.Linq;
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class CrushDetector : MonoBehaviour
    {
        public float confirmationTime = .12f;
        private float opposedContactTime;

        private void OnCollisionStay(Collision collision)
        {
            var horizontal = false;
            var vertical = false;
            var positiveY = false;
            var negativeY = false;
            foreach (var contact in collision.contacts)
            {
                var normal = contact.normal;
                horizontal |= normal.x < -.72f;
                vertical |= normal.x > .72f;
                positiveY |= normal.y > .72f;
                negativeY |= normal.y < -.72f;
            }

            var opposedContact = (horizontal && vertical) || (positiveY && negativeY);
            opposedContactTime = opposedContact ? opposedContactTime + Time.fixedDeltaTime : 0f;
            if (opposedContactTime < confirmationTime) return;

            GetComponents<MonoBehaviour>()
                .OfType<IDamageable>()
                .FirstOrDefault()?
                .Damage("Crushed");
            opposedContactTime = 0f;
        }

        private void OnCollisionExit(Collision collision)
        {
            opposedContactTime = 0f;
        }
    }
}
