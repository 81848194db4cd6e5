/*
 * Abstract base for a level's scene component. It exposes the assigned definition's data,
 * returning empty strings when no definition is set, plus scene references for spawning and the
 * camera. Five internal coroutines, Prepare, Enter, StartLevel, StopLevel and Exit, each wait on a
 * virtual hook that subclasses may override. IsInitialized is set after the preparing hook and
 * cleared after the exit hook. IsActive is set before the start hook and cleared before the
 * stopping hook.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.LevelSystem
{
    public abstract class LevelBase : MonoBehaviour
    {
        [SerializeField] LevelDefinition definition;
        [SerializeField] GameObject gameplayRoot;
        [SerializeField] Transform playerSpawnPoint;
        [SerializeField] Transform cameraTarget;

        /// <summary>
        /// Without a definition these return an empty string, which DirectLevelPlayBootstrap treats
        /// as having no id.
        /// </summary>
        public string LevelId => definition ? definition.LevelId : string.Empty;
        public string DisplayName => definition ? definition.DisplayName : string.Empty;
        public string SceneId => definition ? definition.SceneId : string.Empty;
        public LevelDefinition Definition => definition;
        public GameObject GameplayRoot => gameplayRoot;
        public Transform PlayerSpawnPoint => playerSpawnPoint;
        public Transform CameraTarget => cameraTarget;
        public Scene Scene => gameObject.scene;

        public bool IsInitialized { get; private set; }
        public bool IsActive { get; private set; }

        internal IEnumerator Prepare()
        {
            yield return OnLevelPreparing();
            // The flag is set only after the hook coroutine completes.
            IsInitialized = true;
        }

        internal IEnumerator Enter()
        {
            yield return OnLevelEntered();
        }

        internal IEnumerator StartLevel()
        {
            // The level already reports active while its start hook runs.
            IsActive = true;
            yield return OnLevelStarted();
        }

        internal IEnumerator StopLevel()
        {
            // The level already reports inactive while its stopping hook runs.
            IsActive = false;
            yield return OnLevelStopping();
        }

        internal IEnumerator Exit()
        {
            yield return OnLevelExited();
            IsInitialized = false;
        }

        protected virtual IEnumerator OnLevelPreparing() { yield break; }
        protected virtual IEnumerator OnLevelEntered() { yield break; }
        protected virtual IEnumerator OnLevelStarted() { yield break; }
        protected virtual IEnumerator OnLevelStopping() { yield break; }
        protected virtual IEnumerator OnLevelExited() { yield break; }
    }
}
