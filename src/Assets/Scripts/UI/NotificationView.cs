using UnityEngine; using UnityEngine.UI;
namespace Game.GameplayUI{public sealed class NotificationView:PanelViewBase{[SerializeField] private Text messageText; public void SetMessage(string v){if(messageText)messageText.text=v??string.Empty; if(string.IsNullOrEmpty(v))Hide(); else Show();} public override void Refresh(){}}}
