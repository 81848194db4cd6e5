/*
 * Concrete level that keeps every LevelBase lifecycle hook at its default.
 */
namespace Game.LevelSystem
{
    public sealed class DefaultLevel : LevelBase
    {
    }
}
