/*
 * Tracks the coins and keys an actor holds and raises InventoryChanged after each store, key spend
 * and drop. Store adds a live item that is not already held and hands it this inventory as owner.
 * Callers check keys through HasKeys and spend them through TryConsumeKeys, which removes matching
 * keys and calls Consume on each. DropAll empties both lists and scatters the live items in a
 * small grid around a point. Destroyed Unity objects test false, so stale entries are skipped by
 * every query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EchoPlatformer
{
    [DisallowMultipleComponent]
    public sealed class ActorInventory : MonoBehaviour
    {
        private readonly List<CoinItem> coins = new();
        private readonly List<KeyItem> keys = new();

        public event Action InventoryChanged;

        /// <summary>
        /// Only live coins count, and each adds its Value rather than 1.
        /// </summary>
        public int CoinCount => coins
            .Where(item => item)
            .Sum(item => item.Value);
        public IReadOnlyList<KeyItem> Keys => keys;
        /// <summary>
        /// Empty or whitespace ids match nothing and give 0; other ids are compared ordinally, so
        /// case matters.
        /// </summary>
        public int GetKeyCount(string keyId)
        {
            if (string.IsNullOrWhiteSpace(keyId))
            {
                return 0;
            }

            return keys.Count(item => item
                && string.Equals(item.KeyId, keyId, StringComparison.Ordinal));
        }

        public void Store(CoinItem item)
        {
            // Null, destroyed or already held items are ignored and raise no event.
            if (!item || coins.Contains(item))
            {
                return;
            }

            coins.Add(item);
            item.SetOwner(this);
            InventoryChanged?.Invoke();
        }

        public void Store(KeyItem item)
        {
            if (!item || keys.Contains(item))
            {
                return;
            }

            keys.Add(item);
            item.SetOwner(this);
            InventoryChanged?.Invoke();
        }

        public bool HasKeys(IEnumerable<KeyRequirement> requirements)
        {
            // A null list demands nothing, so it passes.
            if (requirements == null)
            {
                return true;
            }

            // Amounts for the same id are added up before the check, so requirements ("red", 1)
            // and ("red", 2) need three red keys. A null id groups as empty, which GetKeyCount
            // treats as 0 held, so such a group fails.
            return requirements
                .Where(requirement => requirement != null && requirement.Amount > 0)
                .GroupBy(requirement => requirement.KeyId ?? string.Empty)
                .All(group => GetKeyCount(group.Key) >= group.Sum(requirement => requirement.Amount));
        }

        public bool TryConsumeKeys(IEnumerable<KeyRequirement> requirements)
        {
            if (!HasKeys(requirements))
            {
                return false;
            }

            foreach (var group in requirements
                .Where(requirement => requirement != null
                    && requirement.Amount > 0)
                .GroupBy(requirement => requirement.KeyId ?? string.Empty))
            {
                var amount = group.Sum(requirement => requirement.Amount);
                // Walks backward so RemoveAt does not shift entries not yet visited; this takes
                // the most recently stored keys first and stops once the group's amount is spent.
                for (var index = keys.Count - 1; index >= 0 && amount > 0; index--)
                {
                    var key = keys[index];
                    if (!key || !string.Equals(key.KeyId, group.Key, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    keys.RemoveAt(index);
                    key.Consume();
                    amount--;
                }
            }

            // Raised once for the whole batch, after all removals.
            InventoryChanged?.Invoke();
            return true;
        }

        public void DropAll(Vector3 position)
        {
            // Live items are copied out and both lists cleared before any Drop call, so the
            // inventory is already empty while items are dropped.
            var droppedCoins = coins.Where(item => item).ToList();
            var droppedKeys = keys.Where(item => item).ToList();
            coins.Clear();
            keys.Clear();

            // One counter runs through the coins and then the keys, so the keys continue the same
            // grid after the last coin.
            var index = 0;
            foreach (var coin in droppedCoins)
            {
                coin.Drop(position + DropOffset(index++));
            }

            foreach (var key in droppedKeys)
            {
                key.Drop(position + DropOffset(index++));
            }

            InventoryChanged?.Invoke();
        }

        private static Vector3 DropOffset(int index)
        {
            // Four columns centred on the point at x offsets -0.525, -0.175, 0.175 and 0.525, and
            // each row sits 0.2 higher than the last, starting 0.35 up. Index 5 gives column 1,
            // row 1, offset (-0.175, 0.55, 0).
            var column = index % 4;
            var row = index / 4;
            return new Vector3((column - 1.5f) * 0.35f, 0.35f + row * 0.2f, 0f);
        }
    }
}
