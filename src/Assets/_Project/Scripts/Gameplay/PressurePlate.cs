/*
 * Holds a door open while at least one qualifying collider overlaps this trigger, and tints the
 * plate green when pressed or orange when not. Trigger callbacks add or remove colliders from a
 * set. FixedUpdate prunes stale entries, then drives the door and the colour from whether the set
 * is empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EchoPlatformer
{
    /// <summary>A plate stays down while the player, an echo or a loose body overlaps it.</summary>
    public sealed class PressurePlate : MonoBehaviour
    {
        public Door door;
        private Renderer visual;
        /// <summary>
        /// A set, so a collider reported by both Enter and Stay is counted once.
        /// </summary>
        private readonly HashSet<Collider> occupants = new HashSet<Collider>();

        private void Awake()
        {
            visual = GetComponent<Renderer>();
            if (!visual) visual = GetComponentInChildren<Renderer>();
        }

        private bool IsValidOccupant(Collider col)
        {
            if (col == null || !col.enabled) return false;
            // The plate's own colliders and those of its children never press it.
            if (col.gameObject == gameObject || col.transform.IsChildOf(transform)) return false;

            // CompareTag on a tag that does not exist in TagManager.asset throws UnityException.
            if (SafeCompareTag(col, "Player") || SafeCompareTag(col, "Clone") || SafeCompareTag(col, "Plate"))
                return true;

            // NameToLayer returns -1 for an undefined layer, so that check is skipped rather than
            // matching layer -1.
            int echoLayer = LayerMask.NameToLayer("Echo");
            int playerLayer = LayerMask.NameToLayer("Player");
            if ((echoLayer >= 0 && col.gameObject.layer == echoLayer) ||
                (playerLayer >= 0 && col.gameObject.layer == playerLayer))
                return true;

            if (col.GetComponentInParent<PlayerController>() != null) return true;
            if (col.GetComponentInParent<EchoController>() != null) return true;
            if (col.GetComponentInParent<CharacterMotor>() != null) return true;
            if (col.GetComponentInParent<ActorStatus>() != null) return true;

            // Anything else counts only if it is a non-kinematic body.
            Rigidbody body = col.attachedRigidbody;
            return body != null && !body.isKinematic;
        }

        private static bool SafeCompareTag(Collider col, string tagName)
        {
            try { return col.CompareTag(tagName); }
            catch { return false; }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (IsValidOccupant(other)) occupants.Add(other);
        }

        private void OnTriggerStay(Collider other)
        {
            // Re-checking on Stay lets a collider that was invalid on entry count once it becomes
            // valid.
            if (IsValidOccupant(other)) occupants.Add(other);
        }

        private void OnTriggerExit(Collider other)
        {
            // No validity check is needed here; removing a collider that is not in the set does
            // nothing.
            occupants.Remove(other);
        }

        private void FixedUpdate()
        {
            // Destroyed, disabled or deactivated colliders are pruned here, since exit callbacks
            // cannot be relied on for them.
            occupants.RemoveWhere(c => !c || !c.enabled || !c.gameObject.activeInHierarchy);
            bool pressed = occupants.Count > 0;
            if (door) door.SetOpen(pressed, true);
            // Reading material gives this renderer its own material instance, so only this plate
            // is recoloured.
            if (visual != null && visual.material != null)
            {
                visual.material.color = pressed ? Color.green : new Color(0.9f, 0.55f, 0.1f);
            }
        }
    }
}
