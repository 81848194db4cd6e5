/*
 * Shared base for actors that can be damaged and stunned: Awake caches the CharacterMotor and
 * makes sure an ActorInventory exists, Stun extends a time-based stun, and RestoreAfterLevelReset
 * clears death and stun and re-enables the motor, while subclasses decide what Damage does.
 */
using UnityEngine;

namespace EchoPlatformer
{
    public abstract class ActorStatus : MonoBehaviour, IDamageable, IStunnable
    {
        public string LastReason { get; protected set; } = "Ready";
        public bool Dead { get; protected set; }
        public bool Stunned => Time.time < stunnedUntil;
        public CharacterMotor Motor => motor;
        public ActorInventory Inventory { get; private set; }
        protected float stunnedUntil;
        protected CharacterMotor motor;

        protected virtual void Awake()
        {
            motor = GetComponent<CharacterMotor>();
            Inventory = GetComponent<ActorInventory>();
            if (!Inventory)
            {
                Inventory = gameObject.AddComponent<ActorInventory>();
            }
        }

        public void Stun(float duration)
        {
            if (Dead)
            {
                return;
            }

            // Max keeps a longer running stun: at time 3 with stunnedUntil at 5, a 1-second stun
            // leaves it at 5.
            stunnedUntil = Mathf.Max(stunnedUntil, Time.time + duration);
            LastReason = $"Stunned {duration:0.0}s";
        }

        public void RestoreAfterLevelReset(string reason)
        {
            Dead = false;
            stunnedUntil = 0f;
            LastReason = reason;
            if (motor) motor.SetActiveMotor(true);
        }

        public abstract void Damage(string reason);
    }
}
