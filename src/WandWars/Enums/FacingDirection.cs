/*
 * The four directions an entity can face, clockwise from up.
 */
namespace WandWars
{
    public enum FacingDirection
    {
        Up,
        Right,
        Down,
        Left
    }
}
