/*
 * Panel that shows an input prompt together with description and warning text; null text becomes
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Game.GameplayUI
{
    public sealed class InteractionPanelView : PanelViewBase
    {
        [SerializeField] private InputPromptView prompt; [SerializeField] private Text descriptionText; [SerializeField] private Text warningText;
        public InputPromptView Prompt=>prompt;
        public void SetPrompt(InputPromptData d)=>prompt.SetData(d);
        public void SetDescription(string v){if(descriptionText)descriptionText.text=v??string.Empty;}
        public void SetWarning(string v){if(warningText)warningText.text=v??string.Empty;}
        /// <summary>
        /// Refresh is handed on to the prompt, which reapplies its stored data.
        /// </summary>
        public override void Refresh()=>prompt.Refresh();
    }
}
