/*
 * Panel that passes the clone count and limit to one CapacityView.
 */
using UnityEngine;
namespace Game.GameplayUI {
public sealed class CloneCapacityPanelView : PanelViewBase {
 [SerializeField] CapacityView capacity;
 public void SetValue(int c,int m){capacity.SetValue(c,m);}
 public override void Refresh(){capacity.Refresh();}
}}
