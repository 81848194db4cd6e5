/*
 * Shows capacity as a row of slot icons, adding pooled slots until there are enough for the
 * maximum.
 */
using System.Collections.Generic; using UnityEngine;
namespace Game.GameplayUI {
public sealed class CapacitySlotGroupView : CapacityView {
 [SerializeField] CapacitySlotView slotPrefab; [SerializeField] Transform slotContainer; readonly List<CapacitySlotView> slots = new();
 public override void Refresh(){ base.Refresh(); if(!slotPrefab || !slotContainer) return;
  while(slots.Count<maximum) slots.Add(Instantiate(slotPrefab,slotContainer));
  // Slots are never destroyed, only deactivated. With maximum 3 and current 1, slot 0 is filled
  // and slots 1 and 2 are empty.
  for(int i=0;i<slots.Count;i++){ slots[i].gameObject.SetActive(i<maximum); if(i<maximum) slots[i].SetFilled(i<current); } }
}}
