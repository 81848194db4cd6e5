using UnityEngine;

namespace EchoPlatformer
{
    /// <summary>An item that stores itself in the inventory of the actor that touches it, hidden while carried.</summary>
    public abstract class InventoryItem : MonoBehaviour
    {
        public void SetOwner(ActorInventory owner)
        {
            gameObject.SetActive(!owner);
        }

        public void Drop(Vector3 position)
        {
            transform.position = position;
            SetOwner(null);
        }

        protected abstract void StoreIn(ActorInventory inventory);

        private void OnTriggerEnter(Collider other)
        {
            var actor = other.GetComponentInParent<ActorStatus>();
            if (actor && actor.Inventory)
            {
                StoreIn(actor.Inventory);
            }
        }
    }
}
