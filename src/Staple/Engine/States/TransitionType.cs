/*
 * The kinds of screen transition that a transition can be found by.
 */
namespace Staple
{
    public enum TransitionType
    {
        Fade,
        Diamond,
        Swipe,
    }
}
