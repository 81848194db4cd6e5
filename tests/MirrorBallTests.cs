/*
 * Starts the mirror scene and checks the ball's flight, its trail lines, mirror editing while time
 * is paused, the reflection, retry and reset. The checks read the on-screen text and the positions
 * of objects found by name. Every lookup searches again, so the helpers find new objects after a
 * retry or reset. Key presses go through Run. The loops on GUI.Drawn step one frame at a time
 * until a given text has been drawn.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Support;

namespace Tests
{
    public class MirrorBallTests
    {
        static Vector3 Ball => Named("Ball").position;
        /// <summary>
        /// Single fails the test if no object has the name or if more than one does.
        /// </summary>
        static Transform Named(string name) => FindAll<Transform>().Single(t => t.name == name);
        static LineRenderer Line(string name) => Named(name).GetComponent<LineRenderer>();

        [Fact]
        public void The_ball_flies_under_gravity_leaving_a_trail_and_a_fallen_attempt_starts_again()
        {
            Start("mirror");
            Run("wait 1");
            // The position is compared as text, which rounds each coordinate to two decimals.
            Assert.Equal("(-6.87, 1.39, 0.00)", Ball.ToString());
            Run("wait 40");
            float high = Ball.y;
            Run("wait 20");
            // Between frames 41 and 61 the ball has fallen below its earlier height and has passed
            // x = -1.
            Assert.True(Ball.y < high && Ball.x > -1f);
            Assert.True(Line("Current Trajectory").positionCount > 40);
            string screen = Run("wait 40");
            Assert.Contains("Attempt failed - mirror kept", screen);
            Assert.True(Line("Previous Failed Trajectory").positionCount > 40);
            // After the failed attempt the old path is kept as its own line, and the ball is back
            // near its start on the left.
            Assert.True(Ball.x < -5f);
        }

        [Fact]
        public void Editing_pauses_the_ball_rotates_a_tangent_mirror_and_places_only_a_valid_one()
        {
            Start("mirror");
            string screen = Run("wait 40", "hold space 1");
            // Pressing space at frame 40 starts editing, and pause energy already reads 3.7 of
            // 4.0.
            Assert.Contains("STATE: EditingMirror\n  Time paused - editing mirror\n  Pause energy  3.7 / 4.0\n  Mirror: NONE\n  Placement VALID", screen);
            Vector3 ball = Ball;
            Run("hold leftArrow 10", "hold d 5");
            // While editing, the ball does not move even as the mirror is rotated.
            Assert.Equal(ball, Ball);
            Transform candidate = Named("Mirror Preview");
            // Only the z component of the rotation quaternion is compared, to three places; the
            // preview sits 0.34 from the ball.
            Assert.Equal(Quaternion.Euler(0f, 0f, 8.5f).z, candidate.rotation.z, 3);
            Assert.Equal(.34f, Vector3.Distance(ball, candidate.position), 3);
            Assert.Contains("Placement cancelled\n  Pause energy  3.3 / 4.0", Run("hold escape 1"));
            // Cancelling leaves 3.3 energy, and ten frames of flight refill it to 3.4.
            Assert.Contains("Pause energy  3.4 / 4.0", Run("wait 10"));

            Run("hold r 1", "wait 88", "hold space 1");
            // After a retry and 88 frames the placement is invalid, so Enter places no mirror.
            Assert.Contains("Mirror: NONE\n  Placement INVALID", Run("hold enter 1"));
            while (!GUI.Drawn.Contains("STATE: Flying")) Host.Frame();
            // Editing goes on until the energy runs out, and then flight resumes on its own.
            Assert.Contains("STATE: Flying\n  Energy empty - auto resumed\n  Pause energy  0.0 / 4.0\n  Mirror: NONE", Run("wait 0"));
            Run("hold r 1", "wait 40", "hold space 1");
            // After 40 frames the placement is valid, and Enter places the mirror and returns to
            // flight.
            Assert.Contains("STATE: Flying\n  Mirror placed\n  Pause energy  3.6 / 4.0\n  Mirror: PLACED", Run("hold enter 1"));
        }

        [Fact]
        public void The_mirror_reflects_the_ball_faster_into_the_goal()
        {
            Start("mirror");
            Run("wait 39");
            Vector3 from = Ball;
            Run("wait 1");
            float before = Vector3.Distance(from, Ball);
            Run("hold space 1", "hold enter 1");
            while (!GUI.Drawn.Contains("Reflected!")) Host.Frame();
            from = Ball;
            Run("wait 1");
            // Distance per frame after the bounce divided by the same distance before must be
            // between 1.2 and 1.3.
            Assert.InRange(Vector3.Distance(from, Ball) / before, 1.2f, 1.3f);
            Assert.Contains("STATE: Won\n  GOAL REACHED!", Run("wait 250"));
            Vector3 won = Ball;
            Assert.Contains("GOAL REACHED!", Run("wait 10"));
            // Once the ball has won it stays where it is.
            Assert.Equal(won, Ball);
        }

        [Fact]
        public void Retry_keeps_the_mirror_and_backspace_removes_it_with_the_failed_trail()
        {
            Start("mirror");
            Run("wait 100", "wait 30", "hold space 1", "hold enter 1");
            Assert.True(Line("Previous Failed Trajectory").positionCount > 0);
            Assert.Contains("STATE: EditingMirror", Run("hold space 1", "hold r 1"));
            // Retry from editing restores full energy, keeps the mirror and puts the ball back at
            // the start.
            Assert.Contains("STATE: Flying\n  Attempt restarted - mirror kept\n  Pause energy  4.0 / 4.0\n  Mirror: PLACED", Run("hold escape 1", "hold r 1"));
            Assert.True(Ball.x < -6.5f);
            Assert.Contains("STATE: Flying\n  Full reset\n  Pause energy  4.0 / 4.0\n  Mirror: NONE", Run("hold backspace 1"));
            Assert.Equal(0, Line("Previous Failed Trajectory").positionCount);
            // Backspace clears the mirror and the failed trail.
            Assert.DoesNotContain(FindAll<Transform>(), t => t.name == "Active Mirror");
        }

        [Fact]
        public void The_hud_shows_state_event_energy_mirror_and_controls()
        {
            Start("mirror");
            // The whole frame-1 screen is compared, so any change to the HUD's wording or line
            // order fails this test.
            Assert.Equal("-- frame 1\n  STATE: Flying\n  Full reset\n  Pause energy  4.0 / 4.0\n  Mirror: NONE\n"
                + "  CONTROLS | SPACE  Pause / cancel placement | Q / E, A / D or Left / Right  Rotate | Mirror stays tangent to the ball"
                + " | ENTER  Confirm mirror | R  Retry (keeps mirror) | BACKSPACE  Full reset", Run("wait 1"));
        }
    }
}
