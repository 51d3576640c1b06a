/*
 * Three scaling modes; AspectStretch is 0, the value a new field takes.
 */
namespace WandWars
{
    public enum VideoScalingMode
    {
        AspectStretch,
        Stretch,
        PixelPrecise
    }
}
