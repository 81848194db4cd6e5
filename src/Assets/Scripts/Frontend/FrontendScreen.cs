/*
 * Lists the screens the UI manager can open, including the in-level gameplay screen.
 */
namespace Game.Frontend
{
    public enum FrontendScreen { MainMenu, LevelSelect, Gameplay }
}
