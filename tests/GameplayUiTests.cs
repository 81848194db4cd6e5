/*
 * Drives the First Echo level through the input driver and checks the gameplay panel's text and
 * colours. It covers echo count, skill state, inventory, the selected object, notifications and
 * pause. Each test begins with a fresh game start through PlayLevel or Start. It then issues wait,
 * hold and click commands, and Run returns the last screen's text, which the asserts search for
 * substrings. The panel is looked up in the current level's scene on every access, so lookups
 * still work after a respawn or reload replaces objects. Some tests call LevelManager directly
 * between commands and then wait frames for the screen to catch up.
 */
using System.Linq;
using EchoPlatformer;
using Game.Frontend;
using Game.GameplayUI;
using Game.LevelSystem;
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Support;

namespace Tests
{
    public class GameplayUiTests
    {
        static LevelManager Levels => LevelManager.Instance;
        /// <summary>
        /// Matches only the panel whose scene is the current level's scene; Single fails the test
        /// if that scene holds no panel or more than one.
        /// </summary>
        static GameplayPanel Panel => FindAll<GameplayPanel>().Single(p => p.gameObject.scene == Levels.CurrentLevel.Scene);

        /// <summary>
        /// Slot images come back in child order, so index 0 is the first slot; Panel is re-queried
        /// on every call, so this is too.
        /// </summary>
        static Image[] Slots() => Panel.CloneCapacityPanel.GetComponentsInChildren<CapacitySlotView>().Select(s => s.GetComponent<Image>()).ToArray();

        [Fact]
        public void The_capacity_panel_follows_echoes_made_deleted_and_reset()
        {
            PlayLevel("First Echo");
            // Two E taps with D held between record one echo, so the count reads 1 of a limit of
            // 2.
            Assert.Contains("ECHOES  1  /  2\n  COINS", Run("hold e 1", "hold d 10", "hold e 1", "hold d 10"));
            // With one echo, only the first of the two slots shows the filled colour.
            Assert.Equal(new[] { true, false }, Slots().Select(s => s.color == new Color(.25f, .85f, 1)));
            Assert.Contains("ECHOES  2  /  2\n  ECHO LIMIT REACHED", Run("hold e 1", "hold d 10", "hold e 1", "hold d 10"));
            // A third recording attempt at the limit leaves the count at 2 and keeps the warning.
            Assert.Contains("ECHOES  2  /  2\n  ECHO LIMIT REACHED", Run("hold e 1", "hold d 10", "hold e 1", "hold d 10"));
            Levels.RespawnCurrentPlayer(Levels.CurrentPlayer);
            // The respawn is made outside the driver, so two frames pass before the panel is read
            // back at zero with every slot in the faded empty colour.
            string screen = Run("wait 2");
            Assert.Contains("ECHOES  0  /  2\n  COINS", screen);
            Assert.All(Slots(), s => Assert.Equal(new Color(1, 1, 1, .18f), s.color));
        }

        [Fact]
        public void The_skill_buttons_show_ready_recording_unavailable_and_replaying()
        {
            PlayLevel("First Echo");
            SkillButtonView anchor = Panel.SkillPanel.AnchorSkill, loop = Panel.SkillPanel.LoopSkill;
            // A fresh style instance is used only for its colour fields; the checks expect the
            // buttons to use these default colours.
            var style = ScriptableObject.CreateInstance<UIButtonStyle>();
            Color Background(SkillButtonView v) => v.GetComponent<Image>().color;
            Assert.Contains("Q  ANCHOR ECHO\n  E  LOOP ECHO\n  PRESS Q / E", Run("wait 1"));
            Assert.Equal(style.NormalColor, Background(anchor));

            // Q starts an anchor recording, and after 60 frames of D the screen shows 2.0s left
            // while the loop button is unavailable.
            string screen = Run("hold q 1", "hold d 60");
            Assert.Contains("Q  ANCHOR ECHO\n  E  LOOP ECHO\n  UNAVAILABLE\n  RECORDING  •  2.0s REMAINING  •  PRESS THE SAME KEY TO FINISH", screen);
            Assert.Equal(style.RecordingColor, Background(anchor));
            // The fill is compared to one decimal place, so 2/3 passes for any value that rounds
            // to 0.7.
            Assert.Equal(2f / 3f, anchor.GetComponentsInChildren<Image>().Single(i => i.name == "Progress").fillAmount, 1);
            Assert.Equal(style.DisabledColor, Background(loop));

            // A second Q press finishes the recording; the anchor button then reports its clone
            // replaying and takes the highlight colour.
            Assert.Contains("Q  ANCHOR ECHO  CLONE REPLAYING • PRESS TO RECORD\n  E  LOOP ECHO\n  PRESS Q / E", Run("hold q 1", "hold d 20"));
            Assert.Equal(style.HighlightColor, Background(anchor));
            // While stunned, both skills show UNAVAILABLE, and the anchor line keeps its replaying
            // text.
            Levels.CurrentPlayer.Stun(1f);
            Assert.Contains("Q  ANCHOR ECHO  CLONE REPLAYING • PRESS TO RECORD\n  UNAVAILABLE\n  E  LOOP ECHO\n  UNAVAILABLE", Run("hold e 1", "wait 1"));
        }

        [Fact]
        public void The_resource_counts_follow_the_inventory_of_the_bound_player()
        {
            PlayLevel("First Echo");
            // Seventy frames walking right pick up one coin and one key; the +1 beside KEYS marks
            // the latest change.
            Assert.Contains("COINS  1\n  KEYS  1  +1", Run("hold d 70"));
            Levels.RespawnCurrentPlayer(Levels.CurrentPlayer);
            // The respawned player starts with an empty inventory, so both counts fall to 0 and
            // show -1.
            Assert.Contains("COINS  0  -1\n  KEYS  0  -1", Run("wait 2"));
        }

        [Fact]
        public void A_level_without_a_panel_gets_one_from_the_prefab_bound_to_its_gameplay()
        {
            Start("game");
            // The Level01 scene is registered as a BuildLevel build of the first catalog level
            // with false as its second argument, so the level the menu clicks load is this build.
            Host.AddScene(GameScenes.Level01, () => GameScenes.BuildLevel(GameScenes.Catalog.Levels[0], false, Vector3.zero));
            Run("wait 3", "click PLAY", "click First Echo", "wait 5");
            GameplayPanel panel = Panel;
            Assert.Equal("UI_GameplayPanel", panel.name);
            Assert.Equal("GameplayUICanvas", panel.transform.parent.name);
            // Recording and then counting an echo on the created panel show that it is bound to
            // the level's gameplay, not just placed under the canvas.
            Assert.Contains("RECORDING  •", Run("hold e 1", "hold d 10"));
            Assert.Contains("ECHOES  1  /  2", Run("hold e 1", "hold d 10"));
        }

        [Fact]
        public void Taking_the_echo_limit_pickup_shows_the_new_maximum_and_lifts_the_full_warning()
        {
            PlayLevel("First Echo");
            // Each pair of E taps with a wait between records one echo, and walking right between
            // pairs spaces them out, so two pairs reach the limit of 2.
            Assert.Contains("ECHOES  2  /  2\n  ECHO LIMIT REACHED", Run("hold e 1", "wait 10", "hold e 1", "hold d 20", "hold e 1", "wait 10", "hold e 1", "hold d 20"));
            // Forty-eight more frames walking right reach the pickup, which raises the maximum to
            // 3 and replaces the warning line with COINS.
            Assert.Contains("ECHOES  2  /  3\n  COINS", Run("hold d 48"));
        }

        [Fact]
        public void The_presenter_shows_and_hides_the_selected_object_and_notifications()
        {
            PlayLevel("First Echo");
            var presenter = Panel.GetComponent<GameplayPanelPresenter>();
            presenter.SetSelectedObject(new SelectedObjectUIData
            {
                Name = "Exit Door", Type = "Door", State = "Locked", Description = "Needs a key.",
                ActionPrompt = new InputPromptData { IsVisible = true, IsAvailable = true, BindingText = "F", DisplayText = "OPEN" },
            });
            presenter.ShowNotification("Key required");
            Assert.Contains("Exit Door  Door  Locked  Needs a key.\n  F  OPEN\n  Key required", Run("wait 1"));
            presenter.ClearSelectedObject();
            // An empty notification string hides the notification panel, which activeSelf confirms
            // below.
            presenter.ShowNotification("");
            string screen = Run("wait 1");
            Assert.DoesNotContain("Exit Door  Door", screen);
            Assert.DoesNotContain("Key required", screen);
            Assert.False(Panel.NotificationPanel.gameObject.activeSelf);
        }

        [Fact]
        public void Pause_stops_time_until_resume_and_retry_or_main_menu_run_it_again()
        {
            PlayLevel("First Echo");
            // Both routes, the PAUSE and RESUME buttons and two escape presses, go through the
            // same checks.
            foreach (string[] pause in new[] { new[] { "click PAUSE", "click RESUME" }, new[] { "hold escape 1", "hold escape 1" } })
            {
                string screen = Run(pause[0]);
                Assert.Contains("PAUSED\n  [RESUME]\n  [MAIN MENU]\n  [RETRY]", screen);
                Assert.DoesNotContain("[PAUSE]", screen);
                Assert.Equal(0f, Time.timeScale);
                Assert.Contains("[PAUSE]", Run(pause[1]));
                Assert.Equal(1f, Time.timeScale);
            }
            // The old level is kept so that Unity's destroyed-object check can later show that
            // RETRY replaced it.
            LevelBase level = Levels.CurrentLevel;
            Run("hold d 20", "click PAUSE", "click RETRY", "wait 6");
            Assert.False(level);
            // After the retry the new player is back at x = -6, where the first load also places
            // it.
            Assert.Equal(-6f, Levels.CurrentPlayer.transform.position.x);
            Assert.Equal(1f, Time.timeScale);
            // MAIN MENU ends on the title screen with no current level and time running again.
            Assert.EndsWith("ONE MORE ECHO\n  [PLAY]", Run("click PAUSE", "click MAIN MENU", "wait 5"));
            Assert.Null(Levels.CurrentLevel);
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
