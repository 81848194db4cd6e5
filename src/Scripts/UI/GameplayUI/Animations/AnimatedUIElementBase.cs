/*
 * Abstract UI element that makes subclasses supply their own show and hide animations.
 */
namespace Game.GameplayUI {
public abstract class AnimatedUIElementBase : UIElementBase
{
    public abstract void PlayShowAnimation();
    public abstract void PlayHideAnimation();
}}
