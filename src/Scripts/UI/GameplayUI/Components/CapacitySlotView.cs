/*
 * Tints one slot's fill image cyan when filled and faint translucent white when empty.
 */
using UnityEngine; using UnityEngine.UI;
namespace Game.GameplayUI {
public sealed class CapacitySlotView : MonoBehaviour {
 [SerializeField] Image fill; public void SetFilled(bool v){ if(fill)fill.color=v?new Color(.25f,.85f,1):new Color(1,1,1,.18f); }
}}
