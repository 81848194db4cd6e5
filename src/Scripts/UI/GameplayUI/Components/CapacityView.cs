/*
 * Shows a current and maximum count with a full warning, and uses a visibility controller when one
 * is assigned, otherwise toggling its own GameObject.
 */
using UnityEngine; using UnityEngine.UI;
namespace Game.GameplayUI {
public class CapacityView : UIElementBase {
 [SerializeField] protected Text currentValue,maximumValue; [SerializeField] protected GameObject fullWarning; [SerializeField] UIVisibilityController visibility;
 protected int current,maximum;
 /// <summary>
 /// Negative inputs are clamped to 0 before refreshing.
 /// </summary>
 public virtual void SetValue(int v,int m){current=Mathf.Max(0,v);maximum=Mathf.Max(0,m);Refresh();}
 public virtual void SetFull(bool v){if(fullWarning)fullWarning.SetActive(v);}
 public override void Show(){if(visibility)visibility.SetVisible(true);else gameObject.SetActive(true);}
 public override void Hide(){if(visibility)visibility.SetVisible(false);else gameObject.SetActive(false);}
 /// <summary>
 /// The warning needs a positive maximum: 3 of 3 shows it, 0 of 0 does not.
 /// </summary>
 public override void Refresh(){ if(currentValue)currentValue.text=current.ToString(); if(maximumValue)maximumValue.text=maximum.ToString(); SetFull(maximum>0&&current>=maximum); }
}}
