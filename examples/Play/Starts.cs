// The build settings of each start: which scenes exist and which one the player opens first.
using System.Collections.Generic;
using EchoPlatformer;
using MirrorBall;
using UnityEngine;

namespace Play
{
    public static class Starts
    {
        public static readonly IReadOnlyList<string> Names = new[] { "game", "level", "echo", "mirror" };

        /// <summary>Resets the player, adds the start's scenes to the build settings and opens its first scene.</summary>
        public static bool Begin(string start)
        {
            Host.Reset();
            switch (start)
            {
                case "game": GameScenes.Register(); Host.Play(GameScenes.Bootstrap); return true;
                case "level": GameScenes.Register(); Host.Play(GameScenes.Level01); return true;
                case "echo": return Single("SCN_EchoDemo", () => new GameObject("Echo Manager").AddComponent<EchoManager>());
                case "mirror": return Single("SCN_MirrorBall", () => new GameObject("Mirror Ball").AddComponent<MirrorBallPrototype>());
                default: return false;
            }
        }

        static bool Single(string scene, System.Action build)
        {
            Host.AddScene(scene, build);
            Host.Play(scene);
            return true;
        }
    }
}
