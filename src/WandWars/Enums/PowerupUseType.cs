/*
 * When a powerup acts: on pickup, when activated, or aimed.
 */
namespace WandWars
{
    public enum PowerupUseType
    {
        OnPickup,
        PlayerActivated,
        PlayerAimed
    }
}
