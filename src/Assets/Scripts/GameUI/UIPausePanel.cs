/*
 * Pauses and resumes gameplay from a pause button, the panel's resume button or the Escape key,
 * and offers retry and a return to the main menu. Every pause change goes through SetPauseState,
 * which keeps the panel, the open button and the time scale in step with one paused flag. Retry
 * and main menu unpause first and then call the level manager; OnDestroy removes the listeners and
 * sets time back to normal.
 */
using Game.LevelSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Game.GameplayUI
{
    public class UIPausePanel : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField] private Button openPauseButton;
        [SerializeField] private GameObject pausePanel;

        [Header("Pause Panel Buttons")]
        [SerializeField] private Button resumeButton;
        [SerializeField] private Button mainMenuButton;
        [SerializeField] private Button retryButton;

        [Header("Settings")]
        [SerializeField] private bool pauseWithEscapeKey = true;

        private bool isPaused;

        private void Awake()
        {
            // All four buttons are used here without null checks, so each must be assigned in the
            // inspector.
            openPauseButton.onClick.AddListener(OpenPausePanel);
            resumeButton.onClick.AddListener(ClosePausePanel);
            mainMenuButton.onClick.AddListener(LoadMainMenu);
            retryButton.onClick.AddListener(ResetCurrentLevel);

            // Starting unpaused also resets a time scale left at zero before this panel woke.
            SetPauseState(false);
        }

        private void Update()
        {
            // Keyboard.current is null when no keyboard is present, so it is checked before
            // reading the Escape key.
            if (pauseWithEscapeKey && Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                TogglePausePanel();
            }
        }

        public void OpenPausePanel()
        {
            SetPauseState(true);
        }

        public void ClosePausePanel()
        {
            SetPauseState(false);
        }

        public void TogglePausePanel()
        {
            SetPauseState(!isPaused);
        }

        private void SetPauseState(bool paused)
        {
            isPaused = paused;

            if (pausePanel != null)
            {
                pausePanel.SetActive(paused);
            }

            if (openPauseButton != null)
            {
                openPauseButton.gameObject.SetActive(!paused);
            }

            // A time scale of zero stops time-scaled updates and physics while paused.
            Time.timeScale = paused ? 0f : 1f;
        }

        private void ResetCurrentLevel()
        {
            // Time is restored before the reset so the reloaded level does not start frozen, and
            // it stays restored even when no LevelManager is found.
            ResumeTime();

            if (LevelManager.Instance == null)
            {
                Debug.LogError("Không tìm thấy LevelManager.Instance.");
                return;
            }

            LevelManager.Instance.ResetCurrentLevel();
        }

        private void LoadMainMenu()
        {
            ResumeTime();

            if (LevelManager.Instance == null)
            {
                Debug.LogError("Không tìm thấy LevelManager.Instance.");
                return;
            }

            LevelManager.Instance.LoadBackToMainMenu();
        }

        private void ResumeTime()
        {
            SetPauseState(false);
        }

        private void OnDestroy()
        {
            if (openPauseButton != null)
            {
                openPauseButton.onClick.RemoveListener(OpenPausePanel);
            }

            if (resumeButton != null)
            {
                resumeButton.onClick.RemoveListener(ClosePausePanel);
            }

            if (mainMenuButton != null)
            {
                mainMenuButton.onClick.RemoveListener(LoadMainMenu);
            }

            if (retryButton != null)
            {
                retryButton.onClick.RemoveListener(ResetCurrentLevel);
            }

            // Leaves time running normally if this panel is destroyed while paused.
            Time.timeScale = 1f;
        }
    }
}
