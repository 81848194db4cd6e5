/*
 * Shows or hides a UI group through its CanvasGroup without deactivating the object, so hidden
 * elements neither draw nor take input.
 */
using UnityEngine;

namespace Game.GameplayUI
{
    [DisallowMultipleComponent]
    public sealed class UIVisibilityController : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;

        public bool IsVisible => canvasGroup && canvasGroup.alpha > 0f;

        public void SetVisible(bool value)
        {
            // The group is fetched lazily when unassigned; with none present SetVisible does
            // nothing.
            if (!canvasGroup) canvasGroup = GetComponent<CanvasGroup>();
            if (!canvasGroup) return;
            canvasGroup.alpha = value ? 1f : 0f;
            canvasGroup.interactable = value;
            canvasGroup.blocksRaycasts = value;
        }
    }
}
