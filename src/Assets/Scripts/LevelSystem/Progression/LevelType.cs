/*
 * Lists the level categories and the stages a level transition moves through, including failure.
 */
namespace Game.LevelSystem
{
    public enum LevelType { Default, Tutorial, Challenge, Boss }
    public enum LevelTransitionState { Idle, Validating, Loading, Preparing, Activating, UnloadingPrevious, Failed }
}
