/*
 * Checks the level catalog, progression storage and LevelManager's load, reset, respawn and
 * failure paths, plus the game flow from bootstrap to the completion popup. The catalog and
 * progression tests call those classes directly. The other tests start the game through Support,
 * drive menus and input, and then read LevelManager's current level, player and state and Unity's
 * scene list. Several tests keep a player or level and use Unity's destroyed-object check on it to
 * prove that a reload replaced it. Scene counts show what stays loaded: two at the menu and three
 * while a level plays.
 */
using System.Collections.Generic;
using System.Linq;
using EchoPlatformer;
using Game.Frontend;
using Game.LevelSystem;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Support;

namespace Tests
{
    public class LevelSystemTests
    {
        [Fact]
        public void Catalog_looks_up_ignoring_case_and_skips_empty_slots_to_the_next_level()
        {
            LevelDefinition first = GameScenes.Definition("level_01", "One", "", LevelType.Default, "A");
            LevelDefinition second = GameScenes.Definition("level_02", "Two", "", LevelType.Default, "B");
            // Set writes the catalog's levels field, and the null between the two definitions is
            // the empty slot the lookups must step over.
            var catalog = Set(ScriptableObject.CreateInstance<LevelCatalog>(), "levels", new List<LevelDefinition> { first, null, second });

            // The id is given in upper case and still finds the second definition.
            Assert.True(catalog.TryGetLevel("LEVEL_02", out LevelDefinition found));
            Assert.Same(second, found);
            Assert.False(catalog.TryGetLevel("level_03", out _));
            // level_01's next level is level_02 even though a null slot sits between them.
            Assert.True(catalog.TryGetNextLevel("level_01", out LevelDefinition next));
            Assert.Same(second, next);
            Assert.False(catalog.TryGetNextLevel("level_02", out next));
            // The earlier call left next set to the second level, so this shows that a failed
            // lookup overwrites the out value with null.
            Assert.Null(next);
        }

        [Fact]
        public void Progression_keeps_completed_levels_and_the_last_one_played()
        {
            // Host.Reset runs first, and the asserts below expect level_02 not to be completed.
            Host.Reset();
            ProgressionService.MarkCompleted("level_01");
            ProgressionService.SetLastPlayed("level_02");

            Assert.True(ProgressionService.IsCompleted("level_01"));
            Assert.False(ProgressionService.IsCompleted("level_02"));
            Assert.Equal("level_02", ProgressionService.LastPlayedLevelId);
            ProgressionService.ResetProgress();
            // After ResetProgress the last played id is an empty string, not null.
            Assert.Equal("", ProgressionService.LastPlayedLevelId);
        }
    }

    public class GameStartTests
    {
        static LevelManager Levels => LevelManager.Instance;

        /// <summary>
        /// Holding right for 140 frames is the run that carries the key to the exit and finishes
        /// the level.
        /// </summary>
        static string Complete() => Run("hold d 140");

        [Fact]
        public void The_bootstrap_opens_the_frontend_on_the_main_menu()
        {
            Start("game");
            string screen = Run("wait 3");
            Assert.True(SceneManager.GetSceneByName("SCN_Frontend").isLoaded);
            // Equal, not Contains, so at frame 3 the whole screen must be just the title and its
            // PLAY button.
            Assert.Equal("-- frame 3\n  ONE MORE ECHO\n  [PLAY]", screen);
        }

        [Fact]
        public void Level_select_lists_the_catalog_and_unlocks_each_level_after_the_one_before()
        {
            Start("game");
            string screen = Run("wait 3", "click PLAY");
            Assert.Contains("[First Echo] Take the key to the exit door. · Play\n  [Second Echo] Challenge · Locked (disabled)", screen);
            // Level two's button is disabled, so the driver refuses the click with a message and
            // nothing loads.
            Assert.StartsWith("no active button 'Second Echo'", Run("click Second Echo"));
            ProgressionService.MarkCompleted("level_01");
            // Progress is marked outside the menu, so the menu is reopened to rebuild the list
            // before it is read.
            UIManager.Instance.ShowMainMenu();
            Assert.Contains("[First Echo] Take the key to the exit door. · Completed\n  [Second Echo] Challenge · Play", Run("click PLAY"));
            // Resetting progress locks level two again.
            ProgressionService.ResetProgress();
            UIManager.Instance.ShowMainMenu();
            Assert.Contains("[First Echo] Take the key to the exit door. · Play\n  [Second Echo] Challenge · Locked (disabled)", Run("click PLAY"));
        }

        [Fact]
        public void Choosing_a_level_loads_it_behind_the_loading_screen_and_plays_it()
        {
            Start("game");
            // The loading screen shows right after the click.
            Assert.Contains("LOADING...", Run("wait 3", "click PLAY", "click First Echo"));
            // The last played id is already set while loading is still under way.
            Assert.Equal("level_01", ProgressionService.LastPlayedLevelId);
            string screen = Run("wait 5");
            Assert.Equal("level_01", Levels.CurrentLevel.LevelId);
            PlayerController player = Levels.CurrentPlayer;
            Assert.Equal(Levels.CurrentLevel.Scene, player.gameObject.scene);
            Assert.Equal(-6f, player.transform.position.x);
            Assert.Same(player, Echoes.Player);
            // The bound player is in the level's scene, stands at x = -6, and is the same object
            // the echo manager holds and the camera follows.
            Assert.Same(player.transform, Levels.followPlayer.Follow);
            Assert.DoesNotContain("SELECT LEVEL", screen);
            Assert.DoesNotContain("LOADING", screen);
            // The gameplay HUD has replaced both the level select and the loading screen.
            Assert.Contains("ECHOES  0  /  2\n  COINS  0\n  KEYS  0\n  [PAUSE]", screen);
        }

        [Fact]
        public void The_player_collects_a_coin_and_a_key_and_an_echo_drops_what_it_carries_where_it_restarts()
        {
            PlayLevel("First Echo");
            Assert.Contains("COINS  1\n  KEYS  1  +1", Run("hold d 70"));
            // Records one echo while the player walks right for 20 frames.
            Run("hold e 1", "hold d 20", "hold e 1", "hold d 20");
            EchoController echo = Echoes.Echoes.Single();
            var key = Set(new GameObject("Spare Key").AddComponent<KeyItem>(), "keyId", "spare");
            key.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            key.transform.localScale = Vector3.one * .3f;
            // A spare key with a trigger collider is built half a unit to the right of the echo,
            // in the path its replay walks.
            key.transform.position = echo.transform.position + new Vector3(.5f, 0f, 0f);
            Run("wait 2");
            Assert.Same(key, echo.Inventory.Keys.Single());
            Assert.False(key.gameObject.activeSelf);
            while (echo.LastReason != "Loop complete") Host.Frame();
            Assert.Empty(echo.Inventory.Keys);
            Assert.True(key.gameObject.activeSelf);
            // The key reappears near x = 3 - 0.525 = 2.475, compared to one decimal place.
            Assert.Equal(3f - .525f, key.transform.position.x, 1);
        }

        [Fact]
        public void The_key_opens_the_exit_door_and_completes_the_level()
        {
            PlayLevel("First Echo");
            string screen = Complete();
            // The completion popup lists the level and its coins and offers three buttons; the key
            // is spent, so KEYS shows 0 and -1.
            Assert.Contains("HOÀN THÀNH MÀN CHƠI  FIRST ECHO  XU THU THẬP ĐƯỢC  ●  1\n  [MAIN MENU]\n  [CHƠI LẠI]\n  [MÀN TIẾP THEO]", screen);
            Assert.Contains("KEYS  0  -1", screen);
            Assert.Contains("Exit Door open", screen);
            // Time is stopped while the popup is shown, and level_01 is recorded as completed.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(ProgressionService.IsCompleted("level_01"));
        }

        [Fact]
        public void The_popup_returns_to_the_menu_replays_or_goes_on_until_the_last_level()
        {
            PlayLevel("First Echo");
            Complete();
            // The next-level button loads level_02, unloads SCN_Level01 and restarts time.
            Run("click MÀN TIẾP THEO", "wait 5");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal("level_02", Levels.CurrentLevel.LevelId);
            Assert.False(SceneManager.GetSceneByName("SCN_Level01").isLoaded);
            // On the last level the next-level button is disabled.
            Assert.Contains("[HẾT MÀN] (disabled)", Complete());
            PlayerController before = Levels.CurrentPlayer;
            // The replay button reloads level_02 with a new player at x = 94.
            Run("click CHƠI LẠI", "wait 6");
            Assert.Equal("level_02", Levels.CurrentLevel.LevelId);
            Assert.False(before);
            Assert.Equal(94f, Levels.CurrentPlayer.transform.position.x);
            Complete();
            string screen = Run("click MAIN MENU", "wait 3");
            Assert.Equal("-- frame " + Host.FrameCount + "\n  ONE MORE ECHO\n  [PLAY]", screen);
            Assert.Null(Levels.CurrentLevel);
            // After returning to the menu only two scenes remain and no level is current.
            Assert.Equal(2, SceneManager.sceneCount);
        }

        [Fact]
        public void A_request_while_a_reset_or_the_return_to_the_menu_runs_is_refused()
        {
            PlayLevel("First Echo");
            // This first Log call clears earlier output, so the next call holds only the reset's
            // warning.
            Log();
            Levels.ResetCurrentLevel();
            // The second reset arrives while the first is still running, so it only logs a
            // warning.
            Levels.ResetCurrentLevel();
            Assert.Contains("[warning] Cannot reset level because a level transition is already in progress.", Log());
            Run("wait 8");
            Assert.Equal(LevelTransitionState.Idle, Levels.State);
            // Once the single reset finishes, the state is Idle and exactly one copy of the level
            // is loaded, giving three scenes.
            Assert.Equal(3, SceneManager.sceneCount);
            Assert.True(SceneManager.GetSceneByName("SCN_Level01").isLoaded);
            Assert.Equal(-6f, Levels.CurrentPlayer.transform.position.x);

            Levels.LoadBackToMainMenu();
            // LoadLevel is called on every frame while the loading scene is open, and the test
            // expects each call to be refused until the return to the menu completes.
            do { Levels.LoadLevel("level_02"); Host.Frame(); } while (SceneManager.GetSceneByName("SCN_Loading").isLoaded);
            // Arguments are evaluated left to right, so FrameCount is read before Run, and +5 is
            // the frame the wait ends on.
            Assert.Equal("-- frame " + (Host.FrameCount + 5) + "\n  ONE MORE ECHO\n  [PLAY]", Run("wait 5"));
            Assert.Null(Levels.CurrentLevel);
            Assert.Equal(2, SceneManager.sceneCount);
        }

        [Fact]
        public void After_the_player_dies_the_level_is_reset_respawnDelay_later()
        {
            PlayLevel("First Echo");
            PlayerController before = Levels.CurrentPlayer;
            LevelBase level = Levels.CurrentLevel;
            // Walking left for 60 frames drops the player out of the map; the reason is read from
            // the old player.
            Run("hold a 60", "wait 40");
            Assert.Equal("Fell out of map", before.LastReason);
            Run("wait 100");
            // A hundred frames later the same level is still current.
            Assert.Same(level, Levels.CurrentLevel);
            string screen = Run("wait 30");
            // Thirty frames after that the level has been replaced, so the reset happens between
            // the two checks.
            Assert.False(level);
            Assert.False(Levels.CurrentPlayer.Dead);
            Assert.Equal(-6f, Levels.CurrentPlayer.transform.position.x, 1);
            Assert.Contains("ECHOES  0  /  2", screen);
            // The new player is alive at the spawn x, with no echoes, and the UI stays on the
            // gameplay screen.
            Assert.Equal(FrontendScreen.Gameplay, UIManager.Instance.CurrentScreen);
        }

        [Fact]
        public void RespawnCurrentPlayer_clears_the_echoes_and_binds_a_new_player_at_the_spawn_point()
        {
            PlayLevel("First Echo");
            Run("hold e 1", "hold d 10", "hold e 1", "hold d 10");
            PlayerController before = Levels.CurrentPlayer;
            // One E-D-E-D sequence leaves exactly one echo.
            Assert.Single(Echoes.Echoes);
            Levels.RespawnCurrentPlayer(before);
            Run("wait 2");
            Assert.Empty(Echoes.Echoes);
            Assert.False(before);
            // The respawn clears the echoes, destroys the old player and binds the new one to the
            // echo manager.
            Assert.Same(Levels.CurrentPlayer, Echoes.Player);
            Assert.Equal(-6f, Levels.CurrentPlayer.transform.position.x, 1);
        }

        [Fact]
        public void Direct_level_play_loads_the_bootstrap_then_the_same_level_and_shows_the_gameplay_screen()
        {
            Start("level");
            Assert.True(SceneManager.GetSceneByName("SCN_Level01").isLoaded);
            // Starting from the level scene alone, it is the only scene loaded at first.
            Assert.Equal(1, SceneManager.sceneCount);
            string screen = Run("wait 10");
            Assert.True(SceneManager.GetSceneByName("SCN_GameBootstrap").isLoaded);
            Assert.Equal("level_01", Levels.CurrentLevel.LevelId);
            // Within 10 frames the bootstrap scene is loaded, the same level is current and the
            // direct-play flag has been cleared.
            Assert.False(DirectLevelPlayBootstrap.IsDirectLevelPlay);
            Assert.Equal(FrontendScreen.Gameplay, UIManager.Instance.CurrentScreen);
            Assert.Contains("ECHOES  0  /  2", screen);
            Assert.DoesNotContain("ONE MORE ECHO", screen);
        }

        [Fact]
        public void An_echo_summons_and_a_jump_plays_through_the_sound_manager()
        {
            PlayLevel("First Echo");
            // This Log call discards earlier output, so the next one holds only the sound lines.
            Log();
            Run("hold e 1", "hold d 10", "hold e 1", "wait 1", "hold space 2");
            // The summon is logged at x = -6 and the jump at x = -5, one unit to the right after D
            // was held.
            Assert.Equal("[fmod] event:/SFX/Summon at (-6.00, 1.13, 0.00)\n[fmod] event:/SFX/PlayerJump at (-5.00, 1.13, 0.00)\n", Log());
            Levels.CurrentPlayer.Motor.PlayFootstepSound();
            // The footstep call writes nothing to the log.
            Assert.Equal("", Log());
        }

        [Fact]
        public void Loads_that_cannot_work_fail_with_their_reason_and_a_later_load_still_works()
        {
            Start("game");
            Run("wait 3");
            var failures = new List<string>();
            // Failures are collected as "id: reason" in the order the loads fail.
            Levels.LevelLoadFailed += (id, reason) => failures.Add(id + ": " + reason);
            List<LevelDefinition> levels = GameScenes.Catalog.Levels.ToList();
            foreach (string id in new[] { "missing", "empty", "impostor" })
                levels.Add(GameScenes.Definition(id, id, "", LevelType.Default, "SCN_" + id));
            Set(GameScenes.Catalog, "levels", levels);
            Host.AddScene("SCN_empty", () => new GameObject("Nothing"));
            Host.AddScene("SCN_impostor", () => GameScenes.BuildLevel(levels[0], false, Vector3.zero));

            // unknown is not in the catalog at all.
            foreach (string id in new[] { "unknown", "missing", "empty", "impostor" })
            {
                Levels.LoadLevel(id);
                Run("wait 6");
                Assert.Equal(LevelTransitionState.Failed, Levels.State);
                // Each failed load leaves the state Failed and only the two base scenes loaded.
                Assert.Equal(2, SceneManager.sceneCount);
            }
            Assert.Equal(new[]
            {
                "unknown: Level id is not registered in the catalog.", "missing: Unity could not start scene loading.",
                "empty: Expected one LevelBase, found 0.", "impostor: LevelBase uses a different definition.",
            }, failures);
            // A valid load after all the failures still reaches Idle with level_01 current.
            Levels.LoadLevel("level_01");
            Run("wait 6");
            Assert.Equal(LevelTransitionState.Idle, Levels.State);
            Assert.Equal("level_01", Levels.CurrentLevel.LevelId);
        }
    }
}
