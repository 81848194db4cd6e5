using System.Collections.Generic;
using System.Linq;
using EchoPlatformer;
using UnityEngine;
using Xunit;
using static Tests.Support;

namespace Tests
{
    public class EchoPlatformerTests
    {
        static KeyItem Key(string id) => Set(new GameObject("Key " + id).AddComponent<KeyItem>(), "keyId", id);
        static CoinItem Coin(int value) => Set(new GameObject("Coin").AddComponent<CoinItem>(), "value", value);
        static KeyRequirement Needs(string id, int amount) => Set(Set(new KeyRequirement(), "keyId", id), "amount", amount);

        [Fact]
        public void Inventory_groups_key_requirements_by_id_and_consumes_only_matching_keys()
        {
            Host.Reset();
            var inventory = new GameObject("Actor").AddComponent<ActorInventory>();
            KeyItem red = Key("red"), blue = Key("blue"), red2 = Key("red");
            foreach (KeyItem key in new[] { red, blue, red2 }) inventory.Store(key);

            Assert.False(inventory.HasKeys(new[] { Needs("red", 2), Needs("red", 1) }));
            Assert.False(inventory.TryConsumeKeys(new[] { Needs("blue", 1), Needs("blue", 1) }));
            Assert.Equal(3, inventory.Keys.Count);
            Assert.True(inventory.TryConsumeKeys(new[] { Needs("red", 1), Needs("red", 1) }));
            Host.Frame();
            Assert.Equal(new[] { blue }, inventory.Keys);
            Assert.False(red || red2);
            Assert.True(blue);
        }

        [Fact]
        public void DropAll_empties_coins_and_keys_and_shows_each_item_beside_the_position()
        {
            Host.Reset();
            var inventory = new GameObject("Actor").AddComponent<ActorInventory>();
            CoinItem small = Coin(2), large = Coin(3);
            KeyItem key = Key("default");
            inventory.Store(small); inventory.Store(large); inventory.Store(key);
            Assert.Equal(5, inventory.CoinCount);
            Assert.False(small.gameObject.activeSelf);

            inventory.DropAll(new Vector3(10f, 0f, 0f));

            Assert.Equal(0, inventory.CoinCount);
            Assert.Empty(inventory.Keys);
            Assert.All(new Component[] { small, large, key }, item => Assert.True(item.gameObject.activeSelf));
            Assert.Equal(new Vector3(9.475f, .35f, 0f), small.transform.position);
            Assert.Equal(new Vector3(9.825f, .35f, 0f), large.transform.position);
            Assert.Equal(new Vector3(10.175f, .35f, 0f), key.transform.position);
        }
    }
}
