/*
 * A pickup with an integer value that stores itself in the touching actor's inventory.
 */
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class CoinItem : InventoryItem
    {
        [SerializeField, Min(1)] private int value = 1;

        public int Value => value;

        protected override void StoreIn(ActorInventory inventory) => inventory.Store(this);
    }
}
