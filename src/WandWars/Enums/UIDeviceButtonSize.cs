/*
 * Two button sizes: Normal (0, the default) and Small (1).
 */
namespace WandWars
{
    public enum UIDeviceButtonSize
    {
        Normal,
        Small
    }
}
