/*
 * Moves a character in the X-Y plane by computing its own velocity and writing it to a Rigidbody
 * on each Simulate call, with Unity gravity turned off. Each call probes the ground, sets
 * horizontal speed from input, applies gravity or a small ground-stick speed, starts a jump when a
 * buffered press and recent grounding coincide, and shortens the jump when the button is released.
 * It then probes the ceiling, turns upward speed into a fall on a hit, and updates Animator
 * parameters and facing. The velocity field carries vertical speed between calls and overwrites
 * the body's velocity every time. Initialize must have run before Simulate, SetActiveMotor or
 * Teleport, since it fetches the Rigidbody they use; Awake runs it if nothing has yet.
 */
using System;
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class CharacterMotor : MonoBehaviour
    {
        public bool logHeadHits;

        [Header("Animation")]
        [Tooltip("Animator on the character model. Automatically found in children when left empty.")]
        [SerializeField] private Animator animator;
        [Tooltip("Transform rotated to face the current movement direction. Defaults to the Animator transform.")]
        [SerializeField] private Transform visualRoot;
        public float moveSpeed = 6f;
        public float jumpSpeed = 8.2f;
        public float gravity = 24f;
        public float coyoteTime = 0.1f;
        public float jumpBuffer = 0.1f;
        /// <summary>
        /// Fractions of a supporting rigidbody's velocity added at takeoff; only the upward part of
        /// its vertical speed is inherited.
        /// </summary>
        public float surfaceHorizontalInheritance = 0.85f;
        public float surfaceUpInheritance = 0.7f;

        [Header("Ground Probe")]
        [Min(0f)] public float groundProbeOriginOffset = 0.05f;
        [Min(0.01f)] public float groundProbeRadiusMultiplier = 0.78f;
        [Min(0f)] public float groundProbeExtraDistance = 1.6f;
        [Min(0.01f)] public float groundProbeFallbackRadius = 0.35f;
        [Min(0f)] public float groundProbeFallbackDistance = 2f;
        /// <summary>
        /// Ground hits need a normal with y above this; 0.55 rejects surfaces steeper than about 57
        /// degrees.
        /// </summary>
        [Range(0f, 1f)] public float minimumGroundNormalY = 0.55f;
        public LayerMask groundLayers = ~0;
        public QueryTriggerInteraction groundTriggerInteraction = QueryTriggerInteraction.Ignore;

        [Header("Head Probe")]
        [Tooltip("Vertical offset of the sphere-cast origin from the character pivot.")]
        [Min(0f)] public float headProbeOriginOffset = 0.05f;
        [Tooltip("Probe radius relative to the CapsuleCollider radius.")]
        [Min(0.01f)] public float headProbeRadiusMultiplier = 0.78f;
        [Tooltip("Extra distance above the capsule used to detect ceilings early.")]
        [Min(0f)] public float headProbeExtraDistance = 0.08f;
        [Min(0.01f)] public float headProbeFallbackRadius = 0.35f;
        [Min(0f)] public float headProbeFallbackDistance = 1f;
        [Tooltip("A hit normal must point down by at least this amount to count as a ceiling.")]
        [Range(0f, 1f)] public float minimumCeilingNormalY = 0.55f;
        [Tooltip("Vertical speed applied immediately after hitting a ceiling.")]
        [Min(0f)] public float headHitFallSpeed = 2f;
        public LayerMask ceilingLayers = ~0;
        public QueryTriggerInteraction ceilingTriggerInteraction = QueryTriggerInteraction.Ignore;

        [Header("Ground Probe Debug")]
        public bool drawGroundProbe = true;

        [Header("Head Probe Debug")]
        public bool drawHeadProbe = true;

        [Min(0f)]
        public float animationSpeedDampTime = 0.08f;

        [Header("Animation Sounds")]
        [SerializeField] private SoundId jumpSound = SoundId.PlayerJump;
        [SerializeField] private SoundId footstepSound = SoundId.PlayerFootstep;
        [SerializeField] private SoundId attackSound = SoundId.PlayerAttack;
        [SerializeField] private SoundId hitSound = SoundId.PlayerHit;
        [SerializeField] private SoundId deathSound = SoundId.Die;
        public bool Grounded { get; private set; }
        public bool HeadBlocked { get; private set; }
        public Vector3 Velocity => velocity;
        public Collider GroundCollider { get; private set; }
        public Collider CeilingCollider { get; private set; }
        private Rigidbody body;
        private CapsuleCollider capsule;
        private Vector3 velocity;
        /// <summary>
        /// Starting far in the past makes the coyote and buffer windows fail until a real grounding
        /// or press sets them.
        /// </summary>
        private float lastGroundedTime = -10f;
        private float jumpQueuedTime = -10f;
        private bool active = true;
        private bool groundProbeHit;
        private Vector3 groundProbeHitPoint;
        private Vector3 groundProbeHitNormal;
        private bool headProbeHit;
        /// <summary>
        /// Holds the previous step's HeadBlocked so a head hit is logged once rather than on every
        /// step it persists.
        /// </summary>
        private bool headBlockedLastStep;
        private Vector3 headProbeHitPoint;
        private Vector3 headProbeHitNormal;
        /// <summary>
        /// Local rotation of the visual root at setup, used as the right-facing pose.
        /// </summary>
        private Quaternion visualForwardRotation;
        private bool animationInitialized;

        /// <summary>
        /// Parameter hashes are computed once so animator calls avoid string lookups.
        /// </summary>
        private static readonly int SpeedParameter = Animator.StringToHash("Speed");
        private static readonly int GroundedParameter = Animator.StringToHash("Grounded");
        private static readonly int JumpParameter = Animator.StringToHash("Jump");
        private static readonly int AttackParameter = Animator.StringToHash("Attack");
        private static readonly int HitParameter = Animator.StringToHash("Hit");
        private static readonly int DieParameter = Animator.StringToHash("Die");

        public void Initialize()
        {
            body = GetComponent<Rigidbody>();
            capsule = GetComponent<CapsuleCollider>();
            InitializeAnimation();
            // Gravity is applied in Simulate instead, and rotation is frozen so contacts cannot
            // tip the character over.
            body.useGravity = false;
            body.freezeRotation = true;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        }

        private void Awake()
        {
            // Skips setup when Initialize was already called before Awake.
            if (body == null)
            {
                Initialize();
            }
        }

        public void SetActiveMotor(bool value)
        {
            active = value;
            // An inactive motor is kinematic, so physics no longer moves it, and Simulate returns
            // at once.
            body.isKinematic = !value;
            if (!value)
            {
                velocity = Vector3.zero;
                body.linearVelocity = Vector3.zero;
                SetLocomotionAnimation(0f, Grounded);
            }
        }

        public void Teleport(Vector3 position)
        {
            // Clears kinematic, then sets both transform and body position; SyncTransforms pushes
            // the move to physics so queries in the same frame see the new position.
            body.isKinematic = false;
            transform.position = position;
            body.position = position;
            velocity = Vector3.zero;
            body.linearVelocity = Vector3.zero;
            Grounded = false;
            HeadBlocked = false;
            SetLocomotionAnimation(0f, false);
            Physics.SyncTransforms();
        }

        public void Simulate(InputFrame input, bool canReceiveInput)
        {
            if (!active)
            {
                return;
            }

            ProbeGround();
            // Without input the character has no horizontal drive but still falls and can still
            // perform a jump buffered earlier.
            var move = canReceiveInput ? Mathf.Clamp(input.move, -1f, 1f) : 0f;
            if (canReceiveInput && input.jumpPressed)
            {
                jumpQueuedTime = Time.time;
            }

            // Horizontal speed is set directly on each call with no acceleration, and z is forced
            // to 0 to keep motion in the X-Y plane.
            velocity.x = move * moveSpeed;
            velocity.z = 0f;

            // While grounded and not rising, a fixed -1.5 keeps the character pressed onto the
            // ground instead of letting gravity build up. Otherwise speed drops by gravity per
            // step: 24 × 0.02 = 0.48 at the default gravity and a 0.02 s step.
            if (Grounded && velocity.y < 0f)
            {
                velocity.y = -1.5f;
            }
            else
            {
                velocity.y -= gravity * Time.fixedDeltaTime;
            }

            // A jump needs both windows: simulated at 1.00 s, a press at 0.97 s and a last
            // grounding at 0.95 s both fall within the default 0.1 s, so the jump fires.
            var bufferedJump = Time.time - jumpQueuedTime <= jumpBuffer;
            var coyoteJump = Time.time - lastGroundedTime <= coyoteTime;
            if (bufferedJump && coyoteJump)
            {
                // Only a ground collider with an attached rigidbody passes on velocity; static
                // ground contributes zero.
                var surfaceVelocity = GroundCollider && GroundCollider.attachedRigidbody
                    ? GroundCollider.attachedRigidbody.linearVelocity
                    : Vector3.zero;
                velocity.y = jumpSpeed + Mathf.Max(0f, surfaceVelocity.y) * surfaceUpInheritance;
                velocity.x += surfaceVelocity.x * surfaceHorizontalInheritance;
                // Clearing the queue stops one press from firing again on later steps inside the
                // buffer window. Clearing Grounded makes this step's animation show the character
                // airborne.
                jumpQueuedTime = -10f;
                Grounded = false;
                animator?.SetTrigger(JumpParameter);
                PlayCharacterSound(jumpSound);
            }

            // Releasing jump while rising faster than 3 pulls speed toward 3 at 1.4 times gravity:
            // 24 × 1.4 × 0.02 = 0.672 per step, so from 8.2 it takes about 8 steps.
            if (canReceiveInput && !input.jumpHeld && velocity.y > 3f)
            {
                velocity.y = Mathf.MoveTowards(velocity.y, 3f, gravity * 1.4f * Time.fixedDeltaTime);
            }

            // The ceiling is probed after jump and release handling, so the head check sees this
            // step's final upward speed.
            ProbeHead();
            if (velocity.y > 0f && HeadBlocked)
            {
                // Upward speed becomes a fixed downward speed, and any queued jump is dropped so
                // it cannot relaunch into the ceiling.
                velocity.y = -headHitFallSpeed;
                jumpQueuedTime = -10f;

                if (logHeadHits && !headBlockedLastStep)
                {
                    Debug.Log(
                        $"[{name}] Head hit '{CeilingCollider.name}'. " +
                        $"Falling at {velocity.y:0.##}.",
                        this);
                }
            }
            headBlockedLastStep = HeadBlocked;

            // The body gets the full computed velocity, replacing whatever physics left there.
            body.linearVelocity = velocity;
            UpdateAnimation(move);
        }

        public void PlayAttackAnimation()
        {
            animator?.SetTrigger(AttackParameter);
            PlayCharacterSound(attackSound);
        }

        public void PlayHitAnimation()
        {
            animator?.SetTrigger(HitParameter);
            PlayCharacterSound(hitSound);
        }

        public void PlayDeathAnimation()
        {
            animator?.SetTrigger(DieParameter);
            PlayCharacterSound(deathSound);
        }

        public void PlayFootstepSound()
        {
            PlayCharacterSound(footstepSound);
        }

        /// <summary>
        /// Takes an int so animation events can pass a sound; values not defined in SoundId are
        /// ignored.
        /// </summary>
        public void PlayAnimationSound(int soundId)
        {
            if (Enum.IsDefined(typeof(SoundId), soundId))
            {
                PlayCharacterSound((SoundId)soundId);
            }
        }

        private void PlayCharacterSound(SoundId soundId)
        {
            // None or a missing SoundManager plays nothing.
            if (soundId == SoundId.None || SoundManager.Instance == null)
            {
                return;
            }

            SoundManager.Instance.PlayAttached(soundId, gameObject);
        }

        private void InitializeAnimation()
        {
            if (animationInitialized)
            {
                return;
            }

            if (animator == null)
            {
                // The search includes inactive children, and visualRoot then defaults to the
                // animator's transform.
                animator = GetComponentInChildren<Animator>(true);
            }

            if (visualRoot == null && animator != null)
            {
                visualRoot = animator.transform;
            }

            if (visualRoot != null)
            {
                visualForwardRotation = visualRoot.localRotation;
            }

            animationInitialized = true;
        }

        private void UpdateAnimation(float move)
        {
            // Setup runs only on its first call; later calls return at once.
            InitializeAnimation();
            SetLocomotionAnimation(Mathf.Abs(velocity.x), Grounded);
            UpdateFacingDirection(move);
        }

        private void UpdateFacingDirection(float move)
        {
            // Near-zero input leaves the last facing in place; negative input turns the rest pose
            // 180 degrees about Y.
            if (visualRoot == null || Mathf.Abs(move) <= 0.01f)
            {
                return;
            }

            visualRoot.localRotation = move > 0f
                ? visualForwardRotation
                : visualForwardRotation * Quaternion.Euler(0f, 180f, 0f);
        }

        private void SetLocomotionAnimation(float speed, bool grounded)
        {
            if (animator == null)
            {
                return;
            }

            // Speed is damped over animationSpeedDampTime, using the physics step as delta time.
            animator.SetFloat(
                SpeedParameter,
                speed,
                animationSpeedDampTime,
                Time.fixedDeltaTime);
            animator.SetBool(GroundedParameter, grounded);
        }

        private void ProbeGround()
        {
            GetGroundProbe(out var origin, out var radius, out var distance);
            // The Player layer is always removed from the mask, and this character's own capsule
            // is rejected separately below.
            var mask = groundLayers.value & ~LayerMask.GetMask("Player");
            var hit = Physics.SphereCast(
                origin,
                radius,
                Vector3.down,
                out var raycastHit,
                distance,
                mask,
                groundTriggerInteraction);
            // A hit counts as ground only if its normal points up enough and it is not this
            // character's capsule. The hit point and normal are kept even for rejected hits, for
            // the gizmos.
            Grounded = hit
                && raycastHit.normal.y > minimumGroundNormalY
                && raycastHit.collider != capsule;
            GroundCollider = Grounded ? raycastHit.collider : null;
            groundProbeHit = hit;
            if (hit)
            {
                groundProbeHitPoint = raycastHit.point;
                groundProbeHitNormal = raycastHit.normal;
            }
            if (Grounded)
            {
                lastGroundedTime = Time.time;
                // Riding a moving rigidbody shifts the body by the platform's x speed and only its
                // upward y speed for one step, apart from velocity, so a descending platform's
                // downward speed is not applied here.
                if (raycastHit.rigidbody != null && raycastHit.rigidbody != body)
                {
                    var platformVelocity = raycastHit.rigidbody.linearVelocity;
                    body.position += new Vector3(
                        platformVelocity.x,
                        Mathf.Max(0f, platformVelocity.y),
                        0f) * Time.fixedDeltaTime;
                }
            }
        }

        private void ProbeHead()
        {
            GetHeadProbe(out var origin, out var radius, out var distance);
            var mask = ceilingLayers.value & ~LayerMask.GetMask("Player");
            var hit = Physics.SphereCast(
                origin,
                radius,
                Vector3.up,
                out var raycastHit,
                distance,
                mask,
                ceilingTriggerInteraction);
            // A ceiling hit needs a normal pointing down by more than minimumCeilingNormalY, which
            // means y below -0.55 with the default.
            HeadBlocked = hit
                && raycastHit.normal.y < -minimumCeilingNormalY
                && raycastHit.collider != capsule;
            CeilingCollider = HeadBlocked ? raycastHit.collider : null;
            headProbeHit = hit;
            if (hit)
            {
                headProbeHitPoint = raycastHit.point;
                headProbeHitNormal = raycastHit.normal;
            }
        }

        private void GetGroundProbe(
            out Vector3 origin,
            out float radius,
            out float distance)
        {
            // Falls back to GetComponent when nothing is cached, so gizmos work in the editor
            // before Initialize; without a capsule the fixed fallback radius and distance are
            // used.
            var col = capsule != null ? capsule : GetComponent<CapsuleCollider>();
            origin = transform.position + Vector3.up * groundProbeOriginOffset;
            radius = col != null
                ? col.radius * groundProbeRadiusMultiplier
                : groundProbeFallbackRadius;
            // Cast length covers half the capsule height minus its radius, plus extra: height 2
            // and radius 0.5 give 1 - 0.5 + 1.6 = 2.1, with a cast radius of 0.5 × 0.78 = 0.39.
            distance = col != null
                ? col.height * 0.5f - col.radius + groundProbeExtraDistance
                : groundProbeFallbackDistance;
        }

        private void GetHeadProbe(
            out Vector3 origin,
            out float radius,
            out float distance)
        {
            var col = capsule != null ? capsule : GetComponent<CapsuleCollider>();
            origin = transform.position + Vector3.up * headProbeOriginOffset;
            radius = col != null
                ? col.radius * headProbeRadiusMultiplier
                : headProbeFallbackRadius;
            // Same shape as the ground probe but cast upward with a smaller margin: height 2 and
            // radius 0.5 give 0.5 + 0.08 = 0.58.
            distance = col != null
                ? col.height * 0.5f - col.radius + headProbeExtraDistance
                : headProbeFallbackDistance;
        }

        private void OnDrawGizmos()
        {
            if (drawGroundProbe)
            {
                GetGroundProbe(out var origin, out var radius, out var distance);
                var end = origin + Vector3.down * distance;
                // Green means grounded, yellow a hit that was rejected, red no hit; the wire
                // sphere marks the end of the cast.
                Gizmos.color = Grounded
                    ? Color.green
                    : (groundProbeHit ? Color.yellow : Color.red);
                Gizmos.DrawLine(origin, end);
                Gizmos.DrawWireSphere(end, radius);
                if (groundProbeHit)
                {
                    Gizmos.color = Color.cyan;
                    Gizmos.DrawSphere(groundProbeHitPoint, 0.06f);
                    Gizmos.DrawLine(
                        groundProbeHitPoint,
                        groundProbeHitPoint + groundProbeHitNormal * 0.5f);
                }
            }

            if (drawHeadProbe)
            {
                GetHeadProbe(out var origin, out var radius, out var distance);
                var end = origin + Vector3.up * distance;
                // Magenta means blocked, yellow a rejected hit, blue no hit; the hit normal is
                // drawn 0.5 long from the hit point.
                Gizmos.color = HeadBlocked
                    ? Color.magenta
                    : (headProbeHit ? Color.yellow : Color.blue);
                Gizmos.DrawLine(origin, end);
                Gizmos.DrawWireSphere(end, radius);
                if (headProbeHit)
                {
                    Gizmos.color = Color.magenta;
                    Gizmos.DrawSphere(headProbeHitPoint, 0.06f);
                    Gizmos.DrawLine(
                        headProbeHitPoint,
                        headProbeHitPoint + headProbeHitNormal * 0.5f);
                }
            }
        }
    }
}
