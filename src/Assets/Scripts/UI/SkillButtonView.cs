/*
 * Shows one skill: SetData stores the data and Refresh writes key, title, subtitle and remaining
 * progress. Recording, Unavailable and Ready map to their visual states; any other state maps to
 * Selected.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Game.GameplayUI
{
    public sealed class SkillButtonView : UIButtonBase
    {
        [SerializeField] private Text subtitleText;
        private SkillButtonUIData data;
        public void SetData(SkillButtonUIData value){data=value;Refresh();}
        public override void Refresh()
        {
            if(bindingText)bindingText.text=data.Key??string.Empty;
            SetLabel(data.Title); if(subtitleText)subtitleText.text=data.Subtitle??string.Empty; SetProgress(data.Remaining);
            ApplyState(data.State==SkillButtonState.Recording?UIButtonVisualState.Recording:data.State==SkillButtonState.Unavailable?UIButtonVisualState.Unavailable
                :data.State==SkillButtonState.Ready?UIButtonVisualState.Normal:UIButtonVisualState.Selected);
        }
    }
}
