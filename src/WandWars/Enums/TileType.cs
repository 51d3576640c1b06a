/*
 * Seven tile kinds, numbered from 0; Collider is the default value.
 */
namespace WandWars
{
    public enum TileType
    {
        Collider,
        Destructible,
        GlassCollider,
        DestructibleTreasure,
        Lethal,
        MovingCollider,
        MovingGlassCollider
    }
}
