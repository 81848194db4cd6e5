/*
 * Base button view that maps a visual state onto highlight, disabled overlay and background
 * colour, using colours from a style asset.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Game.GameplayUI
{
    public class UIButtonBase : UIElementBase
    {
        [SerializeField] protected Image background,icon; [SerializeField] protected Text bindingText,actionText; [SerializeField] protected Image progressFill;
        [SerializeField] protected GameObject highlight,disabledOverlay; [SerializeField] protected UIButtonStyle style; [SerializeField] private UIVisibilityController visibility;
        /// <summary>
        /// The last state applied; Refresh reapplies it.
        /// </summary>
        protected UIButtonVisualState currentState;
        public virtual void SetLabel(string label){if(actionText)actionText.text=label??string.Empty;}
        public virtual void SetIcon(Sprite value){if(icon){icon.sprite=value;icon.enabled=value;}}
        public virtual void SetInteractable(bool value){if(disabledOverlay)disabledOverlay.SetActive(!value);}
        public virtual void SetHighlighted(bool value){if(highlight)highlight.SetActive(value);}
        /// <summary>
        /// Pressed has no colour of its own, so the background takes NormalColor.
        /// </summary>
        public virtual void SetPressed(bool value){ApplyState(value?UIButtonVisualState.Pressed:UIButtonVisualState.Normal);}
        /// <summary>
        /// Values are clamped into 0..1, so 1.3 fills fully and -0.2 empties.
        /// </summary>
        public virtual void SetProgress(float value){if(progressFill)progressFill.fillAmount=Mathf.Clamp01(value);}
        public virtual void ApplyState(UIButtonVisualState state)
        {
            // Highlighted and Selected switch the highlight on; Disabled and Unavailable show the
            // overlay.
            currentState=state;SetHighlighted(state==UIButtonVisualState.Highlighted||state==UIButtonVisualState.Selected);SetInteractable(state!=UIButtonVisualState.Disabled&&state!=UIButtonVisualState.Unavailable);
            // With no background or style the colour is left alone. A style without a sprite keeps
            // the current sprite.
            if(!background||!style)return; background.sprite=style.Background?style.Background:background.sprite;
            // The colour is picked in this order: Recording, Completed, then Disabled or
            // Unavailable, then Highlighted or Selected; any other state, including Normal and
            // Pressed, gets NormalColor.
            background.color=state==UIButtonVisualState.Recording?style.RecordingColor:state==UIButtonVisualState.Completed?style.CompletedColor:state==UIButtonVisualState.Disabled||state==UIButtonVisualState.Unavailable?style.DisabledColor:state==UIButtonVisualState.Highlighted||state==UIButtonVisualState.Selected?style.HighlightColor:style.NormalColor;
        }
        public override void Show(){if(visibility)visibility.SetVisible(true);else gameObject.SetActive(true);}public override void Hide(){if(visibility)visibility.SetVisible(false);else gameObject.SetActive(false);}public override void Refresh()=>ApplyState(currentState);
    }
    /// <summary>
    /// Style asset holding the background sprite and per-state colours, with default values.
    /// </summary>
    [CreateAssetMenu(menuName="Game/UI/Button Style",fileName="UI_ButtonStyle")]
    public sealed class UIButtonStyle : ScriptableObject{public Sprite Background;public Color NormalColor=new Color(0.08f,0.12f,0.18f,0.94f),HighlightColor=new Color(0.12f,0.45f,0.65f,1),RecordingColor=new Color(0.72f,0.12f,0.16f,1),CompletedColor=new Color(0.12f,0.55f,0.34f,1),DisabledColor=new Color(0.16f,0.17f,0.20f,0.7f);public float AnimationDuration=0.15f;}
}
