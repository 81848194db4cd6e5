/*
 * Reports a crush when the object is pressed from opposite sides along X or Y for a sustained
 * time. OnCollisionStay gathers contact directions from all colliders touched in one physics step
 * and adds one step of time for each step with opposed contacts. After confirmationTime it calls
 * Damage("Crushed") on the first IDamageable component.
 */
using System.Linq;
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class CrushDetector : MonoBehaviour
    {
        public float confirmationTime = .12f;
        private float opposedContactTime;
        private float contactStepTime = -1f;
        private bool negativeX, positiveX, positiveY, negativeY, opposedThisStep;

        private void OnCollisionStay(Collision collision)
        {
            // Contacts of every collider touched in one physics step count together.
            if (contactStepTime != Time.fixedTime)
            {
                // A step with no opposed contact resets the timer.
                if (!opposedThisStep) opposedContactTime = 0f;
                contactStepTime = Time.fixedTime;
                negativeX = positiveX = positiveY = negativeY = opposedThisStep = false;
            }
            foreach (var contact in collision.contacts)
            {
                var normal = contact.normal;
                negativeX |= normal.x < -.72f;
                positiveX |= normal.x > .72f;
                positiveY |= normal.y > .72f;
                negativeY |= normal.y < -.72f;
            }

            // Opposed means normals beyond 0.72 on both sides of one axis; with a 0.02 s step, the
            // default 0.12 s needs 6 consecutive steps.
            var opposedContact = (negativeX && positiveX) || (positiveY && negativeY);
            // opposedThisStep limits the timer to one increment per step even when several
            // colliders report contacts.
            if (!opposedContact || opposedThisStep) return;
            opposedThisStep = true;
            opposedContactTime += Time.fixedDeltaTime;
            if (opposedContactTime < confirmationTime) return;

            GetComponents<MonoBehaviour>()
                .OfType<IDamageable>()
                .FirstOrDefault()?
                .Damage("Crushed");
            opposedContactTime = 0f;
        }

        private void OnCollisionExit(Collision collision)
        {
            // Any collision ending restarts the count.
            opposedContactTime = 0f;
        }
    }
}
