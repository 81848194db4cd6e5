/*
 * Base for panels that show or hide through an assigned visibility controller, or else by
 * activating or deactivating their GameObject.
 */
using UnityEngine;
namespace Game.GameplayUI
{
    public abstract class PanelViewBase : UIElementBase
    {
        [SerializeField] protected UIVisibilityController visibility;
        public override void Show() { if (visibility) visibility.SetVisible(true); else gameObject.SetActive(true); }
        public override void Hide() { if (visibility) visibility.SetVisible(false); else gameObject.SetActive(false); }
    }
}
