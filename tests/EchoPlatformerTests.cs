using System.Collections.Generic;
using System.Linq;
using EchoPlatformer;
using UnityEngine.InputSystem;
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

namespace Tests
{
    public class EchoStartTests
    {
        static PlayerController Player => Echoes.Player;

        static float Peak(int frames)
        {
            float peak = float.MinValue;
            for (int i = 0; i < frames; i++) { Host.Frame(); peak = Mathf.Max(peak, Player.transform.position.y); }
            return peak;
        }

        [Fact]
        public void World_builds_with_its_stations_and_the_player_on_start_ground_followed_by_the_camera()
        {
            Start("echo");
            string screen = Run("wait 30");

            Assert.Contains("player (-11.00, 1.13, 0.00) grounded=True", screen);
            Assert.Equal("Start Ground", Player.Motor.GroundCollider.name);
            Assert.NotNull(Find<MovingPlatform>()); Assert.NotNull(Find<Door>()); Assert.NotNull(Find<PressurePlate>());
            Assert.NotNull(Find<StunZone>()); Assert.Equal("Spikes", Find<Hazard>().reason); Assert.NotNull(Find<EchoLimitPickup>());
            Assert.Equal(7, FindAll<TextMesh>().Length);
            var camera = Find<FollowCamera>();
            Assert.Same(Player.transform, camera.target);
            Run("hold d 40", "wait 30");
            Assert.Equal(Player.transform.position.x, camera.transform.position.x, 1);
        }

        [Fact]
        public void Walk_and_jump_from_the_keyboard()
        {
            Start("echo");
            Run("wait 20", "hold d 30");
            Assert.Equal(-8f, Player.transform.position.x, 2);
            Run("hold leftArrow 10");
            Assert.Equal(-9f, Player.transform.position.x, 2);
            Keyboard.current.Set("space", true);
            Assert.True(Peak(30) > 2.5f);
        }

        [Fact]
        public void Jump_needs_ground_or_coyote_time_keeps_a_buffered_press_is_cut_by_release_and_stopped_by_a_ceiling()
        {
            Start("echo");
            Run("wait 20", "hold space 2");
            float cut = Peak(40);
            Assert.True(cut < 2.3f, $"released early, peak {cut}");

            Place(Player, -2.6f);
            Keyboard.current.Set("d", true);
            while (Player.Motor.Grounded) Host.Frame();
            Keyboard.current.Set("d", false);
            Run("wait 2", "hold space 1", "wait 1");
            Assert.True(Player.Motor.Velocity.y > 0f, "within coyote time");
            Place(Player, -2.6f);
            Keyboard.current.Set("d", true);
            while (Player.Motor.Grounded) Host.Frame();
            Run("wait 9", "hold space 1", "wait 1");
            Assert.True(Player.Motor.Velocity.y < 0f, "after coyote time");

            Place(Player, -11f, 3.9f, 0);
            Run("hold space 10", "wait 30");
            Assert.True(Player.transform.position.y < 2.2f, "pressed too early for the buffer");
            Place(Player, -11f, 3.9f, 0);
            while (Player.transform.position.y > 2.35f) Host.Frame();
            Keyboard.current.Set("space", true);
            Assert.True(Peak(20) > 3.3f, "buffered jump on landing");
            Keyboard.current.Set("space", false);

            GameObject ceiling = GameObject.CreatePrimitive(PrimitiveType.Cube);
            ceiling.transform.position = new Vector3(-11f, 3.5f, 0f);
            ceiling.transform.localScale = new Vector3(4f, 1f, 5f);
            Place(Player, -11f, 1.2f, 30);
            Run("hold space 1");
            Assert.True(Peak(30) <= 1.876f, "the head stops at the ceiling");
            Assert.False(Player.Dead);
        }

        [Fact]
        public void Recording_starts_on_the_ground_shows_its_path_and_ends_on_its_key_or_at_the_time_limit()
        {
            Start("echo");
            Run("wait 20", "hold space 15", "hold e 1", "wait 1");
            Assert.Equal("Record denied: airborne", Player.LastReason);
            Run("wait 90", "hold e 1", "hold d 30");
            Assert.True(Player.Recording);
            Assert.True(FindAll<LineRenderer>().Single(l => l.name == "Recording Path (Loop)").positionCount > 10);
            Assert.Contains("\"Created Loop (0.52s)\"", Run("hold e 1", "wait 1"));
            EchoController echo = Echoes.Echoes.Single();
            Assert.Equal(EchoKind.Loop, echo.Recording.kind);
            Assert.Equal(-11f, echo.Recording.spawnPoint.x, 2);

            Run("hold q 1", "hold q 1", "wait 1");
            Assert.Equal("Recording cancelled", Player.LastReason);
            Assert.DoesNotContain(FindAll<LineRenderer>(), l => l.name == "Recording Path (Anchor)");
            Assert.Single(Echoes.Echoes);
            Run("hold leftShift 1", "hold d 20", "wait 161");
            Assert.StartsWith("Created Anchor (3.0", Player.LastReason);
        }

        [Fact]
        public void Loop_echo_replays_the_input_and_starts_over_while_an_anchor_echo_stops_and_stands()
        {
            Start("echo");
            Run("wait 20", "hold e 1", "hold d 30", "hold e 1", "hold d 20");
            EchoController loop = Echoes.Echoes.Single();
            while (loop.FrameIndex < loop.Recording.frames.Count) Host.Frame();
            Assert.Equal(-8f, loop.transform.position.x, 1);
            Host.Frames(2);
            Assert.Equal("Loop complete", loop.LastReason);
            Assert.Equal(-11f, loop.transform.position.x, 1);

            Run("hold q 1", "hold d 10", "hold q 1", "hold d 15");
            EchoController anchor = Echoes.Echoes.Last();
            Run("wait 30");
            Assert.Equal(EchoState.Anchored, anchor.State);
            Vector3 stand = anchor.transform.position;
            Assert.Equal(-5f, stand.x, 1);
            Assert.True(anchor.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(new Color(.35f, .95f, 1f), anchor.GetComponent<Renderer>().material.color);
            Run("wait 60");
            Assert.Equal(stand, anchor.transform.position);
        }

        [Fact]
        public void At_the_echo_limit_the_oldest_is_marked_and_the_next_echo_deletes_it()
        {
            Start("echo");
            Run("wait 20", "hold e 1", "hold d 5", "hold e 1", "hold d 10");
            EchoController oldest = Echoes.Echoes[0];
            Assert.False(oldest.MarkedForDeletion);
            Assert.Contains("MARKED FOR DELETION", Run("hold e 1", "hold d 5", "hold e 1", "hold d 10"));
            Assert.True(oldest.MarkedForDeletion);
            Assert.Contains("echoes 2/2", Run("hold e 1", "hold d 5", "hold e 1", "hold d 10"));
            Assert.False(oldest);
            Assert.True(Echoes.Echoes[0].MarkedForDeletion);
        }

        [Fact]
        public void An_echo_waits_while_the_player_stands_where_the_recording_began()
        {
            Start("echo");
            Assert.Contains("\"Echo queued: waiting for player to leave the spawn point\"", Run("wait 20", "hold e 1", "wait 10", "hold e 1", "wait 30"));
            Assert.Empty(Echoes.Echoes);
            Run("hold d 15");
            Assert.Equal(-11f, Echoes.Echoes.Single().transform.position.x, 1);
        }

        [Fact]
        public void The_plate_opens_the_door_for_the_player_an_echo_or_a_loose_body_and_closes_it_when_empty()
        {
            Start("echo");
            Run("wait 20");
            var door = Find<Door>();
            Place(Player, 15.8f, 1.2f, 30);
            Assert.Contains("Door open", Run("wait 1"));
            Assert.True(door.transform.position.y > 3f);
            Place(Player, 10f, 1.2f, 2);
            Assert.False(door.IsOpen);

            Place(Player, 15.8f);
            Run("hold q 1", "wait 30", "hold q 1");
            Place(Player, 10f, 1.2f, 40);
            Assert.Equal(EchoState.Anchored, Echoes.Echoes.Single().State);
            Assert.True(door.IsOpen);
            Run("hold r 1", "wait 2");
            Assert.False(door.IsOpen);

            GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.transform.position = new Vector3(15.8f, 1f, 0f);
            box.transform.localScale = Vector3.one * .5f;
            var body = box.AddComponent<Rigidbody>();
            body.isKinematic = true;
            Run("wait 30");
            Assert.False(door.IsOpen);
            body.isKinematic = false;
            Run("wait 30");
            Assert.True(door.IsOpen);
        }

        [Fact]
        public void The_stun_zone_takes_control_for_its_duration_and_a_recording_keeps_neutral_frames()
        {
            Start("echo");
            Run("wait 20");
            Place(Player, 23.3f);
            Run("hold e 1", "hold d 10");
            Assert.True(Player.Stunned);
            Assert.False(Player.HasControl);
            float x = Player.transform.position.x;
            Run("hold d 30");
            Assert.Equal(x, Player.transform.position.x, 2);
            Run("hold d 15");
            Assert.False(Player.Stunned);
            Run("hold e 1", "wait 1");
            EchoRecording recording = Echoes.Echoes.Single().Recording;
            Assert.Contains(recording.frames, f => f.neutral && f.move == 0f);
            Assert.Contains(recording.frames, f => !f.neutral && f.move == 1f);
        }

        [Fact]
        public void Spikes_falls_and_crushing_damage_the_player_and_a_hurt_echo_respawns_at_its_start()
        {
            Start("echo");
            Run("wait 20");
            Place(Player, 30f);
            Assert.Contains("dead=True stunned=False \"Spikes\"", Run("hold d 10"));
            Assert.True(Player.GetComponent<Rigidbody>().isKinematic);

            Run("hold r 1", "wait 2");
            Place(Player, -1.2f, 1.2f, 60);
            Assert.Equal("Fell out of map", Player.LastReason);

            Run("hold r 1", "wait 2", "hold e 1", "hold d 10", "hold e 1", "hold d 10");
            EchoController echo = Echoes.Echoes.Single();
            Place(echo, 32f, 1.2f, 2);
            Assert.Equal("Respawn: Spikes", echo.LastReason);
            Assert.Equal(EchoState.Replaying, echo.State);
            Assert.Equal(-11f, echo.transform.position.x, 1);

            var crusher = new GameObject("Crusher");
            crusher.AddComponent<Rigidbody>().isKinematic = true;
            foreach (float y in new[] { .25f, 2.85f })
            {
                GameObject jaw = GameObject.CreatePrimitive(PrimitiveType.Cube);
                jaw.transform.SetParent(crusher.transform);
                jaw.transform.position = new Vector3(-5f, y, 0f);
                jaw.transform.localScale = new Vector3(2f, .5f, 3f);
            }
            Place(Player, -5f, 1.6f, 12);
            Assert.Equal("Crushed", Player.LastReason);
            Assert.True(Player.Dead);

            Run("hold r 1", "wait 2");
            GameObject ceiling = GameObject.CreatePrimitive(PrimitiveType.Cube);
            ceiling.transform.position = new Vector3(-8f, 2.4f, 0f);
            ceiling.transform.localScale = new Vector3(2f, .5f, 3f);
            Place(Player, -8f, 1.2f, 12);
            Assert.Equal("Crushed", Player.LastReason);
        }

        [Fact]
        public void The_echo_limit_pickup_gives_the_player_a_slot_and_rides_on_an_echo_until_it_restarts()
        {
            Start("echo");
            Run("wait 20", "hold e 1", "hold d 30", "hold e 1", "hold d 20", "wait 5");
            var pickup = Find<EchoLimitPickup>();
            EchoController echo = Echoes.Echoes.Single();
            pickup.transform.position = echo.transform.position;
            Run("wait 3");
            Assert.Same(echo.gameObject, pickup.Owner);
            Assert.Equal(echo.transform.position + Vector3.up * 1.725f, pickup.transform.position);
            while (pickup.Owner) Host.Frame();
            Assert.Equal("Loop complete", echo.LastReason);
            Assert.Null(pickup.transform.parent);
            pickup.transform.position = new Vector3(0f, -5.1f, 0f);
            Run("wait 1");
            Assert.Equal(pickup.SpawnPoint.x, pickup.transform.position.x);

            pickup.transform.position = Player.transform.position;
            Assert.Contains("echoes 1/3", Run("wait 2"));
            Assert.False(pickup);
        }

        [Fact]
        public void The_echo_limit_pickup_starts_each_fall_at_rest_and_can_still_be_taken_after_half_a_minute()
        {
            Start("echo");
            Run("wait 1800");
            Place(Player, 29f);
            Assert.Contains("echoes 0/3", Run("wait 90"));
        }

        [Fact]
        public void The_moving_platform_carries_a_character_and_lends_its_speed_to_a_jump()
        {
            Start("echo");
            Run("wait 20");
            var platform = Find<MovingPlatform>().GetComponent<Rigidbody>();
            while (platform.linearVelocity.y < 1f) Host.Frame();
            Place(Player, 13f, platform.position.y + 1.4f, 3);
            float start = Player.transform.position.y;
            Run("wait 20");
            Assert.Equal("Moving Platform", Player.Motor.GroundCollider.name);
            Assert.Equal(platform.position.y + 1.3f, Player.transform.position.y, 1);
            Assert.True(Player.transform.position.y > start + .3f);
            Run("hold space 2");
            Assert.True(Player.Motor.Velocity.y > 8.2f);
        }

        [Fact]
        public void Reset_clears_echoes_and_waiting_spawns_and_puts_doors_pickups_and_the_player_back()
        {
            Start("echo");
            Run("wait 20", "hold e 1", "hold d 10", "hold e 1", "hold d 10");
            var pickup = Find<EchoLimitPickup>();
            pickup.transform.position = Echoes.Echoes.Single().transform.position;
            Run("hold e 1", "wait 5", "hold e 1", "wait 2");
            Place(Player, 15.8f, 1.2f, 30);
            Place(Player, 31f);
            Assert.True(Player.Dead);

            string screen = Run("hold r 1", "wait 1");
            Assert.Contains("player (-11.00, 1.19, 0.00) grounded=True dead=False stunned=False \"Manual reset\"", screen);
            Assert.Contains("echoes 0/2", screen);
            Assert.Contains("Door closed", screen);
            Assert.Equal(new Vector3(19f, 1.5f, 0f), Find<Door>().transform.position);
            Assert.Null(pickup.Owner);
            Run("hold d 30");
            Assert.Empty(Echoes.Echoes);
            Assert.True(Player.transform.position.x > -9f);
        }
    }
}
