/*
 * Names the curves that Ease.FromType maps to its easing functions.
 */
namespace Staple
{
    public enum EaseType
    {
        Linear,
        QuadIn,
        QuadOut,
        CubeOut,
        SineOut,
        BackIn,
        BackOut,
        BackInOut,
        ElasticOut,
    }
}
