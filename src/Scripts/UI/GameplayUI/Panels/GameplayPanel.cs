/*
 * Holds the gameplay HUD subpanels, assigned in the editor, so other code can reach each one
 * through a read-only property.
 */
using UnityEngine;
namespace Game.GameplayUI {
public sealed class GameplayPanel : PanelViewBase {
 [field:SerializeField] public InteractionPanelView InteractionPanel { get; private set; }
 [field:SerializeField] public SelectedObjectView SelectedObjectPanel { get; private set; }
 [field:SerializeField] public CloneRecordingView CloneRecordingPanel { get; private set; }
 [field:SerializeField] public CloneCapacityPanelView CloneCapacityPanel { get; private set; }
 [field:SerializeField] public PlayerResourceView PlayerResourcePanel { get; private set; }
 [field:SerializeField] public NotificationView NotificationPanel { get; private set; }
 [field:SerializeField] public SkillPanelView SkillPanel { get; private set; }
 /// <summary>
 /// Refreshes only the skill, clone-capacity and resource panels; the other four are not touched by
 /// this call.
 /// </summary>
 public override void Refresh(){ SkillPanel.Refresh(); CloneCapacityPanel.Refresh(); PlayerResourcePanel.Refresh(); }
}}
