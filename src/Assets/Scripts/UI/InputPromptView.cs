/*
 * Renders a stored prompt data value onto the button visuals and raises Clicked when RaiseClicked
 * is called.
 */
using System;
using UnityEngine;
namespace Game.GameplayUI
{
    public sealed class InputPromptView : UIButtonBase, IInputPromptView
    {
        private InputPromptData data;
        public event Action Clicked;
        public void SetData(InputPromptData value)
        {
            data=value;
            // Invisible data hides the prompt and skips every other update.
            if(!value.IsVisible){Hide();return;}
            Show();
            if(bindingText)bindingText.text=value.BindingText??string.Empty;
            SetLabel(value.DisplayText); SetIcon(value.InputIcon);SetProgress(value.Progress);
            // An unavailable prompt is forced to the Unavailable state. The highlight set next
            // overrides the one ApplyState chose.
            ApplyState(value.IsAvailable?value.VisualState:UIButtonVisualState.Unavailable);
            SetHighlighted(value.IsHighlighted);
        }
        public void RaiseClicked()=>Clicked?.Invoke(); public override void Refresh()=>SetData(data);
    }
}
