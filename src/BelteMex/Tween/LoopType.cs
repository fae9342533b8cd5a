/*
 * Repeat modes: play once, wrap to start, or reverse every cycle.
 */
namespace BelteMex.Tween
{
    public enum LoopType
    {
        None,
        Loop,
        PingPong
    }
}
