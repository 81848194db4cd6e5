/*
 * Shows an icon with an integer value and can also show the signed change from the previously set
 * value. Visibility goes through a visibility controller when one is assigned, and otherwise
 * through the GameObject's active state.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Game.GameplayUI
{
    public class IconValueView : UIElementBase, IResourceView
    {
        [SerializeField] private Image icon;
        [SerializeField] private Text valueText;
        [SerializeField] private Text changeText;
        [SerializeField] private UIVisibilityController visibility;
        private int value;
        /// <summary>
        /// The Sprite converts to bool, so a null sprite hides the icon.
        /// </summary>
        public void SetIcon(Sprite s)       { if (icon) { icon.sprite=s; icon.enabled=s; } }
        public void SetValue(int v)         => SetValue(v,false);
        public void SetValue(int v,bool animate)
        {
            int d=v-value; value=v; if(valueText)valueText.text=v.ToString();
            // Going from 3 to 5 shows "+2" and from 5 to 2 shows "-3". A zero change, or a call
            // without animate, clears the text.
            if(changeText)changeText.text=animate&&d!=0?string.Format("{0:+#;-#}",d):string.Empty;
        }
        public override void Show()  { if(visibility)visibility.SetVisible(true); else gameObject.SetActive(true); }
        public override void Hide()  { if(visibility)visibility.SetVisible(false); else gameObject.SetActive(false); }
        public override void Refresh()=>SetValue(value);
    }
}
