/*
 * Declares echo kinds and states, plus the damage and stun interfaces that gameplay objects can
 * implement.
 */
namespace EchoPlatformer
{
    public enum EchoKind { Loop, Anchor }
    public enum EchoState { Replaying, Anchored, Resetting, Dead }
    public interface IDamageable { void Damage(string reason); }
    public interface IStunnable { void Stun(float duration); }
}
