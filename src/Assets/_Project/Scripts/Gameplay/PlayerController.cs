/*
 * Turns keyboard input into motor steps for the player, records that input as echoes, and handles
 * the player's death. Update only latches key presses into flags. FixedUpdate uses those flags
 * once per physics step to start or finish a recording, drive the motor and append the step to the
 * pending recording. A recording starts only when the player has control and is grounded. It ends
 * when the skill key is pressed again or the duration limit is reached, and is then passed to
 * EchoManager.SpawnEcho. Damage marks the player dead, cancels any recording, stops the motor and
 * reloads the level after respawnDelay.
 */
using Game.LevelSystem;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EchoPlatformer
{
    /// <summary>Keyboard input, Q/E/Shift latching, record/cancel, reset and fall death.</summary>
    public sealed class PlayerController : ActorStatus
    {
        [Header("Death")]
        [SerializeField, Min(0f)] private float respawnDelay = 2f;

        [Header("Recording Path")]
        [SerializeField] private GameObject recordSpawnVfxPrefab;
        [SerializeField, Min(0.01f)] private float pathWidth = 0.08f;
        [SerializeField, Min(0.01f)] private float pathPointSpacing = 0.06f;

        private EchoManager game;
        private EchoRecording pending;
        private bool skillLatch;
        private bool jumpLatch;
        public event System.Action RecordingStarted;
        public event System.Action<float, float> RecordingProgressed;
        public event System.Action RecordingFinished;
        public event System.Action<EchoKind> SelectedKindChanged;
        public bool Recording { get; private set; }
        public float RecordElapsed { get; private set; }
        public EchoKind SelectedKind { get; private set; }
        /// <summary>
        /// Input is ignored while dead or stunned; this gates movement, jumping, recording starts
        /// and what gets recorded.
        /// </summary>
        public bool HasControl => !Dead && !Stunned;

        /// <summary>
        /// Must run before the first FixedUpdate, because FixedUpdate dereferences both motor and
        /// game.
        /// </summary>
        public void Setup(EchoManager owner)
        {
            game = owner;
            motor = GetComponent<CharacterMotor>();
            motor.Initialize();
        }

        private void Update()
        {
            Keyboard k = Keyboard.current;
            if (k == null) return;
            // The kind changes only when not recording, so a recording keeps its kind. The latch
            // is set either way, so pressing Q or E while recording ends the recording.
            if (k.qKey.wasPressedThisFrame) { if (!Recording && SelectedKind != EchoKind.Anchor) { SelectedKind = EchoKind.Anchor; SelectedKindChanged?.Invoke(SelectedKind); } skillLatch = true; }
            if (k.eKey.wasPressedThisFrame) { if (!Recording && SelectedKind != EchoKind.Loop) { SelectedKind = EchoKind.Loop; SelectedKindChanged?.Invoke(SelectedKind); } skillLatch = true; }
            if (k.rKey.wasPressedThisFrame) game.ResetLevel("Manual reset");
            if (k.leftShiftKey.wasPressedThisFrame) skillLatch = true;
            if (k.spaceKey.wasPressedThisFrame) jumpLatch = true;
        }

        private void FixedUpdate()
        {
            Keyboard k = Keyboard.current;
            float move = 0f; bool held = false;
            if (k != null && HasControl)
            {
                if (k.aKey.isPressed || k.leftArrowKey.isPressed) move -= 1f;
                if (k.dKey.isPressed || k.rightArrowKey.isPressed) move += 1f;
                held = k.spaceKey.isPressed;
            }
            // The latch is handled before Simulate, so a new recording's first stored frame is
            // this same step's input.
            if (skillLatch) { if (Recording) FinishRecord(true); else TryBeginRecord(); skillLatch = false; }
            // Without control, move stays 0 and jump and hold are forced false. The jump flag
            // comes from the latch, so one Space press yields a single jump frame.
            InputFrame input = new InputFrame(move, HasControl && jumpLatch, HasControl && held, !HasControl);
            motor.Simulate(input, HasControl);
            if (Recording)
            {
                // Steps without control are stored as neutral frames, so echoes do not replay
                // input the player could not give.
                pending.frames.Add(HasControl ? input : new InputFrame(0f, false, false, true));
                pending.pathVisual?.AddPoint(transform.position);
                RecordElapsed += Time.fixedDeltaTime;
                RecordingProgressed?.Invoke(RecordElapsed, game.maxRecordDuration);
                // The timer adds fixedDeltaTime per frame. For example, a 5 s limit at 0.02 s
                // steps finishes after about 250 frames.
                if (RecordElapsed >= game.maxRecordDuration) FinishRecord(true);
            }
            // Cleared every step, so a press latched in Update is consumed by exactly one physics
            // step.
            jumpLatch = false;
            // Damage returns early once Dead is set, so staying below killY does not trigger
            // repeated deaths.
            if (transform.position.y < game.killY) Damage("Fell out of map");
        }

        private void TryBeginRecord()
        {
            if (!HasControl || Recording || !motor.Grounded)
            {
                // The airborne reason wins even if control is also missing.
                LastReason = !motor.Grounded ? "Record denied: airborne" : "Record denied";
                return;
            }
            pending = new EchoRecording
            {
                kind = SelectedKind,
                spawnPoint = transform.position,
                facing = transform.rotation
            };
            pending.pathVisual = RecordingPathVisual.Create(transform.position, SelectedKind,
                recordSpawnVfxPrefab, pathWidth, pathPointSpacing);
            RecordElapsed = 0f;
            Recording = true;
            LastReason = $"Recording {SelectedKind}";
            RecordingStarted?.Invoke();
            RecordingProgressed?.Invoke(0f, game.maxRecordDuration);
        }

        private void FinishRecord(bool success)
        {
            if (!Recording) return;
            Recording = false;
            RecordingFinished?.Invoke();
            // Duration is derived from frame count, not the timer. For example, 150 frames × 0.02
            // s = 3.00 s.
            pending.duration = pending.frames.Count * Time.fixedDeltaTime;
            // A recording needs at least two frames to spawn; otherwise it is discarded and its
            // path removed.
            if (success && pending.frames.Count > 1)
            {
                pending.pathVisual?.Complete(pending.kind);
                // A false result means the echo was not spawned immediately, and the message
                // reports it as queued.
                bool spawned = game.SpawnEcho(pending);
                LastReason = spawned
                    ? $"Created {pending.kind} ({pending.duration:0.00}s)"
                    : "Echo queued: waiting for player to leave the spawn point";
            }
            else
            {
                pending.pathVisual?.Dispose();
                LastReason = "Recording cancelled";
            }
            pending = null;
        }

        public override void Damage(string reason)
        {
            if (Dead) return;
            Dead = true;
            LastReason = reason;
            // Ends the recording as a failure, so its path visual is disposed rather than kept.
            if (Recording) FinishRecord(false);
            motor.PlayDeathAnimation();
            motor.SetActiveMotor(false);
            StartCoroutine(ReloadLevelAfterDeath());
        }

        private System.Collections.IEnumerator ReloadLevelAfterDeath()
        {
            yield return new WaitForSeconds(respawnDelay);
            // If there is no LevelManager or no current level, nothing reloads and the player
            // stays dead.
            if (LevelManager.Instance && LevelManager.Instance.CurrentLevel)
            {
                LevelManager.Instance.ResetCurrentLevel();
                yield break;
            }
        }
    }
}
