/*
 * Builds the level-select list from a catalog and starts a level when a button is chosen, with a
 * static helper that keeps completion and last-played progress in PlayerPrefs. Rebuild destroys
 * the old buttons, spawns one per visible level and binds each to this controller; SelectLevel
 * records the level as last played and hands its id to the frontend controller for loading.
 */
using System.Collections.Generic;
using Game.LevelSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Frontend
{
    public sealed class LevelSelectController : MonoBehaviour
    {
        [SerializeField] private LevelCatalog catalog; [SerializeField] private LevelButtonView buttonPrefab; [SerializeField] private Transform buttonContainer;
        [SerializeField] private List<string> visibleLevelIds = new List<string>(); [SerializeField] private bool lockSequentially;
        private readonly List<LevelButtonView> spawnedButtons = new List<LevelButtonView>();

        public void Rebuild()
        {
            // Old buttons are destroyed before the setup check, so a failed rebuild leaves the
            // container empty.
            foreach (LevelButtonView view in spawnedButtons) if (view) Destroy(view.gameObject);
            spawnedButtons.Clear();
            if (!catalog || !buttonPrefab || !buttonContainer) { Debug.LogError("Level Select is missing its catalog, button prefab, or container.", this); return; }
            // The first shown level is always selectable; each later one unlocks only if the
            // previous shown level is completed. With lockSequentially on and A completed, B not,
            // then C: A and B are playable, C is locked.
            bool unlocked = true;
            foreach (LevelDefinition level in catalog.Levels)
            {
                // An empty visibleLevelIds list shows every non-null level; otherwise only listed
                // ids appear, and skipped levels do not change the unlock chain.
                if (!level || visibleLevelIds.Count > 0 && !visibleLevelIds.Contains(level.LevelId)) continue;
                bool canSelect = !lockSequentially || unlocked;
                LevelButtonView view = Instantiate(buttonPrefab, buttonContainer); view.name = "LevelButton_" + level.LevelId;
                view.gameObject.SetActive(true); view.Bind(level, this, canSelect); spawnedButtons.Add(view); unlocked = ProgressionService.IsCompleted(level.LevelId);
            }
        }
        public void SelectLevel(LevelDefinition definition)
        {
            // Clicks are ignored while a level transition is running or when no LevelManager
            // exists.
            if (!definition || !LevelManager.Instance || LevelManager.Instance.IsTransitioning) return;
            ProgressionService.SetLastPlayed(definition.LevelId); FrontendController.Instance?.BeginLevelLoad(definition.LevelId);
        }
    }

    public static class ProgressionService
    {
        private const string CompletedPrefix = "progress.level.completed."; private const string LastLevelKey = "progress.level.last";
        public static string LastPlayedLevelId => PlayerPrefs.GetString(LastLevelKey, string.Empty);
        /// <summary>
        /// A level counts as completed only when its prefixed key holds exactly 1; null or empty
        /// ids are never completed.
        /// </summary>
        public static bool IsCompleted(string levelId) => !string.IsNullOrEmpty(levelId) && PlayerPrefs.GetInt(CompletedPrefix + levelId, 0) == 1;
        public static void SetLastPlayed(string levelId) { if (!string.IsNullOrEmpty(levelId)) { PlayerPrefs.SetString(LastLevelKey, levelId); PlayerPrefs.Save(); } }
        public static void MarkCompleted(string levelId) { if (!string.IsNullOrEmpty(levelId)) { PlayerPrefs.SetInt(CompletedPrefix + levelId, 1); PlayerPrefs.Save(); } }
        /// <summary>
        /// Completion keys are removed only for ids the LevelManager currently reports; without a
        /// LevelManager only the last-played key is cleared.
        /// </summary>
        public static void ResetProgress() { PlayerPrefs.DeleteKey(LastLevelKey); if (LevelManager.Instance) foreach (string levelId in LevelManager.Instance.GetLevelIds()) PlayerPrefs.DeleteKey(CompletedPrefix + levelId); }
    }
}
