/*
 * A pickup carrying a key id that stores itself in an actor's inventory; Consume destroys it.
 */
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class KeyItem : InventoryItem
    {
        [SerializeField] private string keyId = "default";

        public string KeyId => keyId;

        public void Consume() => Destroy(gameObject);

        protected override void StoreIn(ActorInventory inventory) => inventory.Store(this);
    }
}
