/*
 * Collectible that raises the manager's echo limit when the player touches it; an echo touching it
 * instead picks it up and carries it above its head. A carried pickup ignores further triggers
 * until Drop detaches it. An uncarried one that falls below y -5 returns to its spawn point with
 * its velocity cleared.
 */
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class EchoLimitPickup : MonoBehaviour
    {
        private EchoManager game;
        public Vector3 SpawnPoint { get; private set; }
        public GameObject Owner { get; private set; }

        public void Setup(EchoManager owner) { game = owner; SpawnPoint = transform.position; }

        private void OnTriggerEnter(Collider other)
        {
            // Only an uncarried pickup reacts, so the player cannot collect one that an echo is
            // holding.
            if (Owner) return;
            if (other.GetComponentInParent<PlayerController>())
            {
                game.RaiseEchoLimit();
                game.UnregisterPickup(this);
                Destroy(gameObject);
            }
            else
            {
                ActorStatus actor = other.GetComponentInParent<EchoController>();
                if (actor)
                {
                    Owner = actor.gameObject;
                    transform.SetParent(actor.transform);
                    transform.localPosition = Vector3.up * 1.15f;
                    // Kinematic while carried, so the body follows its parent instead of being
                    // simulated.
                    if (GetComponent<Rigidbody>()) GetComponent<Rigidbody>().isKinematic = true;
                }
            }
        }

        public void Drop()
        {
            if (!Owner) return;
            transform.SetParent(null);
            Owner = null;
            if (GetComponent<Rigidbody>()) GetComponent<Rigidbody>().isKinematic = false;
        }
        private void FixedUpdate() { if (!Owner && transform.position.y < -5f) { transform.position = SpawnPoint; if (GetComponent<Rigidbody>()) GetComponent<Rigidbody>().linearVelocity = Vector3.zero; } }
    }
}
