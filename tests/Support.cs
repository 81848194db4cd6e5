using System;
using System.IO;
using System.Linq;
using EchoPlatformer;
using Play;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the example's starts and drives them as a user would, catching what the player writes.</summary>
    static class Support
    {
        static StringWriter output = new StringWriter();

        public static void Start(string start)
        {
            // A fresh writer for each start, so output from an earlier test never reaches Log.
            output = new StringWriter();
            Console.SetOut(output);
            Assert.True(Starts.Begin(start));
        }

        /// <summary>From the game start: PLAY, then the level whose button reads title, until it plays.</summary>
        public static string PlayLevel(string title)
        {
            Start("game");
            return Run("wait 3", "click PLAY", "click " + title, "wait 5");
        }

        /// <summary>Runs input commands (wait N, hold KEYS N, click LABEL) and returns the last screen.</summary>
        public static string Run(params string[] commands)
        {
            string screen = null;
            // Every command runs, but only the last screen is returned; with no commands the
            // result is null.
            foreach (string command in commands) screen = Driver.Run(command);
            return screen;
        }

        /// <summary>The lines written since the last call.</summary>
        public static string Log()
        {
            string text = output.ToString();
            // Clearing the buffer makes each Log return only the text written since the previous
            // call.
            output.GetStringBuilder().Clear();
            return text;
        }

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

        /// <summary>
        /// The order is unsorted; callers that need one object use Single or a filter.
        /// </summary>
        public static T[] FindAll<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

        public static EchoManager Echoes => Find<EchoManager>();

        /// <summary>Puts a character down at x (a little above y) and lets it settle for a few frames.</summary>
        public static void Place(ActorStatus actor, float x, float y = 1.2f, int settle = 5)
        {
            // The teleport is followed by a few frames so the character can settle before anything
            // is checked.
            actor.Motor.Teleport(new Vector3(x, y, 0f));
            Host.Frames(settle);
        }

        public static T Set<T>(T target, string field, object value) => Host.Set(target, field, value);
    }
}
