/*
 * An enum of center offset kinds that declares no values.
 */
namespace WandWars
{
    public enum CenterOffsetType
    {
    }
}
