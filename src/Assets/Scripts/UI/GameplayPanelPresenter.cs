/*
 * Keeps the gameplay HUD in step with the echo manager and the player. It locates both, subscribes
 * to their events, and turns recording progress, echo counts, inventory contents and the selected
 * echo kind into data for the panel's sub-views. Activate is the entry point: it shows the view,
 * switches to a new manager when one is given, and binds the player. Start and the manager's
 * PlayerBound event retry that binding for a player that appears later. Handlers are removed
 * before they are added again, and OnDisable removes them all, so repeated activation does not
 * stack subscriptions.
 */
using EchoPlatformer;
using UnityEngine;

namespace Game.GameplayUI
{
    [DisallowMultipleComponent]
    public sealed class GameplayPanelPresenter : MonoBehaviour
    {
        [SerializeField] private GameplayPanel view;
        [SerializeField] private EchoManager gameplay;
        /// <summary>
        /// The player and inventory currently subscribed to; UnbindPlayer detaches and clears both
        /// together.
        /// </summary>
        private PlayerController player;
        private ActorInventory inventory;

        private void OnEnable()
        {
            // The manager assigned in the inspector is preferred; the scene search is only the
            // fallback.
            Activate(gameplay ? gameplay : FindInOwnScene<EchoManager>(), FindInOwnScene<PlayerController>());
        }

        /// <summary>
        /// Binding again here picks up a player assigned to the manager after OnEnable; if that
        /// player is already bound, this does nothing.
        /// </summary>
        private void Start() => BindPlayer();
        private void OnDisable() { UnsubscribeGameplay(); UnbindPlayer(); }

        public void Activate(EchoManager controller, PlayerController playerController = null)
        {
            if (!view) view = GetComponent<GameplayPanel>();
            view?.Show();
            // A different manager means the old manager's events and player binding must be
            // released before the field is replaced.
            if (controller && controller != gameplay)
            {
                UnsubscribeGameplay();
                UnbindPlayer();
                gameplay = controller;
            }

            if (!gameplay)
                gameplay = FindInOwnScene<EchoManager>();
            if (gameplay)
            {
                // Removing first keeps a second Activate on the same manager from adding each
                // handler twice.
                UnsubscribeGameplay();
                gameplay.PlayerBound += BindPlayer;
                gameplay.EchoCapacityChanged += RefreshCapacity;
                RefreshCapacity();
            }
            BindPlayer(playerController);
        }
        public void SetSelectedObject(SelectedObjectUIData data) => view.SelectedObjectPanel.SetData(data);
        public void ClearSelectedObject() => view.SelectedObjectPanel.Clear();
        public void ShowNotification(string message) => view.NotificationPanel.SetMessage(message);

        private void BindPlayer() => BindPlayer(null);

        private void BindPlayer(PlayerController target)
        {
            // The target is chosen in this order: the explicit argument, then the manager's
            // Player, then a scene search. The search runs only when there is no manager at all,
            // so a manager without a player leaves nothing bound.
            target = target ? target : gameplay ? gameplay.Player : FindInOwnScene<PlayerController>();
            if (!target || target == player) return;
            UnbindPlayer();
            player = target;
            player.RecordingStarted += HandleRecordingStarted;
            player.RecordingProgressed += HandleRecordingProgressed;
            player.RecordingFinished += HandleRecordingFinished;
            player.SelectedKindChanged += HandleSelectedKindChanged;
            inventory = player.Inventory;
            // The inventory is optional; without one, RefreshResources returns before touching the
            // view.
            if (inventory) inventory.InventoryChanged += RefreshResources;
            RefreshResources();
            RefreshSkills();
        }

        private void UnbindPlayer()
        {
            if (player)
            {
                player.RecordingStarted -= HandleRecordingStarted;
                player.RecordingProgressed -= HandleRecordingProgressed;
                player.RecordingFinished -= HandleRecordingFinished;
                player.SelectedKindChanged -= HandleSelectedKindChanged;
            }
            if (inventory) inventory.InventoryChanged -= RefreshResources;
            player = null;
            inventory = null;
        }

        private void UnsubscribeGameplay()
        {
            if (!gameplay) return;
            gameplay.PlayerBound -= BindPlayer;
            gameplay.EchoCapacityChanged -= RefreshCapacity;
        }
        /// <summary>
        /// Searches only the scene that holds this object, inactive children included, and returns
        /// the first match in root order; an invalid or unloaded scene gives null.
        /// </summary>
        private T FindInOwnScene<T>() where T : Component
        {
            var scene = gameObject.scene;
            if (!scene.IsValid() || !scene.isLoaded) return null;
            foreach (var root in scene.GetRootGameObjects())
            {
                var item = root.GetComponentInChildren<T>(true);
                if (item) return item;
            }
            return null;
        }
        private void HandleRecordingStarted()
        {
            // A new recording starts at zero elapsed time and the manager's maximum duration, or
            // zero when there is no manager.
            var duration = gameplay ? gameplay.maxRecordDuration : 0f;
            view.CloneRecordingPanel.Hide();
            RefreshSkills(0f, duration);
        }
        private void HandleRecordingProgressed(float elapsed, float duration) => RefreshSkills(elapsed, duration);
        private void HandleRecordingFinished() => RefreshSkills();
        private void HandleSelectedKindChanged(EchoKind kind) => RefreshSkills();

        private void RefreshCapacity()
        {
            if (!gameplay) return;
            // The echo count can change a button between Ready and Cooldown, so the skills are
            // refreshed as well.
            view.CloneCapacityPanel.SetValue(gameplay.Echoes.Count, gameplay.maxEchoes);
            RefreshSkills();
        }

        private void RefreshResources()
        {
            if (!inventory) return;
            view.PlayerResourcePanel.SetCoinCount(inventory.CoinCount);
            view.PlayerResourcePanel.SetKeyCount(inventory.Keys.Count);
        }

        private void RefreshSkills(float elapsed = 0f, float duration = 0f)
        {
            if (!view || !view.SkillPanel) return;
            // With duration 5 and elapsed 2, remaining is 3 and the ratio is 0.6; when elapsed
            // passes the total, remaining clamps to 0. A duration of 0 falls back to the manager's
            // maximum.
            var total = duration > 0f ? duration : (gameplay ? gameplay.maxRecordDuration : 0f);
            var remaining = Mathf.Max(0f, total - elapsed);
            var ratio = total > 0f ? remaining / total : 0f;
            var recording = player && player.Recording;
            var anchor = 0;
            var loop = 0;
            if (gameplay != null)
            {
                foreach (var item in gameplay.Echoes)
                {
                    // Echoes with no recording are not counted; every kind other than Anchor
                    // counts toward the loop total.
                    if (!item || item.Recording == null) continue;
                    if (item.Recording.kind == EchoKind.Anchor) anchor++;
                    else loop++;
                }
            }
            view.SkillPanel.SetAnchor(CreateSkill("Q", "ANCHOR ECHO", EchoKind.Anchor, anchor, recording, ratio, remaining));
            view.SkillPanel.SetLoop(CreateSkill("E", "LOOP ECHO", EchoKind.Loop, loop, recording, ratio, remaining));
            view.SkillPanel.SetFlow(recording
                ? $"RECORDING  •  {remaining:0.0}s REMAINING  •  PRESS THE SAME KEY TO FINISH"
                : "PRESS Q / E  →  RECORD  →  PRESS AGAIN OR WAIT  →  CLONE REPLAYS");
        }

        private SkillButtonUIData CreateSkill(string key, string title, EchoKind kind, int active, bool recording,
            float remainingRatio, float remainingSeconds)
        {
            var selected = player && player.SelectedKind == kind;
            // No player, or a player without control, makes the button unavailable. While
            // recording, only the selected kind shows Recording and the other is unavailable.
            // Otherwise live clones of that kind give Cooldown, and none give Ready. The Recording
            // button carries the live ratio and seconds; the other states shown get 1 and 0.
            var state = !player || !player.HasControl ? SkillButtonState.Unavailable
                : recording ? selected ? SkillButtonState.Recording : SkillButtonState.Unavailable
                : active > 0 ? SkillButtonState.Cooldown : SkillButtonState.Ready;
            return new SkillButtonUIData
            {
                Key = key, Title = title, State = state, ActiveClones = active,
                Remaining = state == SkillButtonState.Cooldown && recording || state == SkillButtonState.Recording ? remainingRatio : 1f,
                RemainingSeconds = state == SkillButtonState.Cooldown && recording || state == SkillButtonState.Recording ? remainingSeconds : 0f,
                Subtitle = active > 0 ? "CLONE REPLAYING • PRESS TO RECORD" : null
            };
        }
    }
}
