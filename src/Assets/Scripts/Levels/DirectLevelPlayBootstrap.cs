/*
 * Lets a level scene be played directly. After a scene loads, if no LevelManager exists but a
 * LevelBase with an id does, it records that id and loads the bootstrap scene through a persistent
 * runner object. The recorded id stays until Complete clears it; TryConsumePendingLevel reads it
 * without clearing. ResetState clears it at subsystem registration, so a value does not carry
 * between play sessions when domain reload is off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.LevelSystem
{
    public static class DirectLevelPlayBootstrap
    {
        static string pendingLevelId;

        public static bool IsDirectLevelPlay => !string.IsNullOrEmpty(pendingLevelId);

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetState()
        {
            pendingLevelId = null;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void EnsureBootstrapForDirectLevelPlay()
        {
            // A LevelManager already in the scene means the normal flow is running, so nothing is
            // done.
            if (Object.FindFirstObjectByType<LevelManager>()) return;

            LevelBase level = Object.FindFirstObjectByType<LevelBase>();
            if (!level || string.IsNullOrEmpty(level.LevelId)) return;

            pendingLevelId = level.LevelId;
            GameObject runner = new("[Direct Level Play Bootstrap]");
            // The runner must survive the single-mode load, which unloads the current scene, so
            // its coroutine can finish.
            Object.DontDestroyOnLoad(runner);
            runner.AddComponent<DirectLevelPlayRunner>().Begin();
        }

        internal static bool TryConsumePendingLevel(out string levelId)
        {
            // Reading does not clear the id; only Complete does.
            levelId = pendingLevelId;
            return !string.IsNullOrEmpty(levelId);
        }

        public static void Complete() => pendingLevelId = null;

        internal static IEnumerator Load(GameObject runner)
        {
            yield return SceneManager.LoadSceneAsync(LevelManager.BootstrapSceneName, LoadSceneMode.Single);
            // The runner is destroyed once the bootstrap scene has finished loading.
            Object.Destroy(runner);
        }
    }

    internal sealed class DirectLevelPlayRunner : MonoBehaviour
    {
        internal void Begin() => StartCoroutine(DirectLevelPlayBootstrap.Load(gameObject));
    }
}
