/*
 * Replays a recording's inputs through the character motor, one recorded frame per physics tick,
 * starting from the recording's spawn point. When the frames run out, a Loop recording restarts
 * from the beginning, while any other kind anchors in place with its motor switched off. Damage
 * and permanent deletion both release whatever the echo carries, through the manager and the
 * inventory, before it respawns or is destroyed. Setup must run before the first FixedUpdate,
 * because replay reads Recording and the manager.
 */
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class EchoController : ActorStatus
    {
        private EchoManager game;
        private Renderer visual;
        /// <summary>
        /// Physics ticks to skip before replay continues. Restart sets it to 1, so the tick right
        /// after a teleport applies no input.
        /// </summary>
        private int safeTicks;
        public EchoRecording Recording { get; private set; }
        public EchoState State { get; private set; }
        public int CreationOrder { get; private set; }
        public int FrameIndex { get; private set; }
        /// <summary>
        /// Elapsed replay time in seconds. At the manager's 60 Hz step, frame 90 gives 1.5.
        /// </summary>
        public float Timeline => FrameIndex * Time.fixedDeltaTime;
        public InputFrame CurrentInput { get; private set; }
        public bool MarkedForDeletion { get; set; }

        public void Setup(EchoManager owner, EchoRecording recording, int order)
        {
            game = owner;
            Recording = recording;
            CreationOrder = order;
            visual = GetComponent<Renderer>();
            motor = GetComponent<CharacterMotor>();
            motor.Initialize();
            Restart("Spawned");
        }

        private void FixedUpdate()
        {
            if (Dead || Recording == null) return;
            if (safeTicks > 0) { safeTicks--; return; }
            if (State == EchoState.Anchored) return;
            if (FrameIndex >= Recording.frames.Count) { CompleteTimeline(); return; }
            // The post-increment reads frame N and then advances, so a 180-frame recording plays
            // indices 0 to 179 and completes on the following tick.
            CurrentInput = Recording.frames[FrameIndex++];
            motor.Simulate(CurrentInput, !Stunned);
            if (transform.position.y < game.killY) Damage("Fell out of map");
        }

        private void CompleteTimeline()
        {
            game.DropPickupHeldBy(gameObject);
            Inventory.DropAll(transform.position);
            // Items are dropped before a loop restarts, so a looping echo never carries anything
            // back to its spawn.
            if (Recording.kind == EchoKind.Loop) { Restart("Loop complete"); return; }
            State = EchoState.Anchored;
            motor.SetActiveMotor(false);
            visual.material.color = new Color(.35f, .95f, 1f);
            LastReason = "Anchor static";
        }

        private void Restart(string reason)
        {
            Dead = false;
            State = EchoState.Resetting;
            FrameIndex = 0;
            CurrentInput = new InputFrame();
            motor.SetActiveMotor(true);
            motor.Teleport(Recording.spawnPoint);
            safeTicks = 1;
            State = EchoState.Replaying;
            visual.material.color = Recording.kind == EchoKind.Loop ? new Color(.4f, .65f, 1f) : new Color(.85f, .4f, 1f);
            LastReason = reason;
        }

        public override void Damage(string reason)
        {
            if (Dead) return;
            Dead = true;
            State = EchoState.Dead;
            LastReason = reason;
            game.DropPickupHeldBy(gameObject);
            Inventory.DropAll(transform.position);
            // An echo never stays dead. It respawns at once, and LastReason ends up holding the
            // respawn message.
            Restart("Respawn: " + reason);
        }

        public void DeletePermanently()
        {
            game.DropPickupHeldBy(gameObject);
            Inventory.DropAll(transform.position);
            Recording?.pathVisual?.Dispose();
            Destroy(gameObject);
        }

        private void OnDrawGizmosSelected()
        {
            if (Recording == null) return;
            Gizmos.color = Recording.kind == EchoKind.Loop ? Color.cyan : Color.magenta;
            Gizmos.DrawWireSphere(Recording.spawnPoint, .3f);
            Gizmos.DrawLine(Recording.spawnPoint, transform.position);
        }
    }
}
