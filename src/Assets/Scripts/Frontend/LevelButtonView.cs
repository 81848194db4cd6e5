/*
 * Fills one level-select button from a level definition and sends its click back to the select
 * controller that bound it, enabling the button only when the level is unlocked.
 */
using Game.LevelSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Frontend
{
    public sealed class LevelButtonView : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private Text titleLabel;
        [SerializeField] private Text descriptionLabel;
        [SerializeField] private Text statusLabel;
        private LevelDefinition definition;
        private LevelSelectController owner;

        public void Bind(LevelDefinition value, LevelSelectController controller, bool unlocked)
        {
            definition = value;
            owner = controller;
            titleLabel.text = value.DisplayName;
            descriptionLabel.text = string.IsNullOrWhiteSpace(value.Description) ? value.LevelType.ToString() : value.Description;
            // A completed level shows "Completed" even when locked; otherwise the unlocked flag
            // picks "Play" or "Locked".
            statusLabel.text = ProgressionService.IsCompleted(value.LevelId) ? "Completed" : unlocked ? "Play" : "Locked";
            button.interactable = unlocked;
            // Clearing listeners first keeps a rebound button from calling Select more than once
            // per click.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(Select);
        }

        private void Select() { if (definition) owner?.SelectLevel(definition); }
    }
}
