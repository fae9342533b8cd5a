/*
 * Easing curve names that TweenParameter.Ease maps to formulas.
 */
namespace BelteMex.Tween
{
    public enum TweenFunctionType
    {
        linear,
        easeInBack,
        easeOutBack,
        easeOutCubic,
        easeInOutQuad
    }
}
