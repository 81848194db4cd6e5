/// <summary>
/// Names the playable sounds with fixed integer values; None is 0, the default of any unset field.
/// </summary>
public enum SoundId
{
    None = 0,
    ButtonClick = 1,
    PlayerJump = 2,
    PlayerFootstep = 3,
    PlayerHit = 4,
    PlayerDeath = 5,
    EchoSpawn = 6,
    DoorOpen = 7,
    Summon = 8,
    BackgroundMusic = 9,
    PlayerAttack = 10,
    PlayerLand = 11,
    Die = 12
}
