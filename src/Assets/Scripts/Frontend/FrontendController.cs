/*
 * Switches the frontend between the main menu and the level select, and starts levels.
 * BeginLevelLoad subscribes to LevelManager's LevelStarted before calling LoadLevel; the handler
 * then unsubscribes itself and asks UIManager to show the gameplay UI.
 */
using Game.LevelSystem;
using UnityEngine;

namespace Game.Frontend
{
    public sealed class FrontendController : MonoBehaviour
    {
        [SerializeField] private GameObject mainMenuRoot;
        [SerializeField] private GameObject levelSelectRoot;
        [SerializeField] private LevelSelectController levelSelect;

        public static FrontendController Instance { get; private set; }

        private void Awake() => Instance = this;

        private void OnDestroy()
        {
            // Also unsubscribes here, for the case where the controller is destroyed before the
            // level starts.
            if (LevelManager.Instance) LevelManager.Instance.LevelStarted -= HandleLevelStarted;
            if (Instance == this) Instance = null;
        }

        public void Present(FrontendScreen screen)
        {
            mainMenuRoot.SetActive(screen == FrontendScreen.MainMenu);
            levelSelectRoot.SetActive(screen == FrontendScreen.LevelSelect);
            if (screen == FrontendScreen.LevelSelect) levelSelect.Rebuild();
        }

        public void ShowLevelSelect() => UIManager.Instance.ShowLevelSelect();

        public void BeginLevelLoad(string levelId)
        {
            LevelManager levels = LevelManager.Instance;
            if (!levels) return;
            // Removing before adding leaves a single subscription when a load is begun twice.
            levels.LevelStarted -= HandleLevelStarted;
            levels.LevelStarted += HandleLevelStarted;
            levels.LoadLevel(levelId);
        }

        private void HandleLevelStarted(LevelBase level)
        {
            LevelManager.Instance.LevelStarted -= HandleLevelStarted;
            if (UIManager.Instance) UIManager.Instance.ShowGameplay();
        }
    }
}
