/*
 * Three unlock kinds: Item (0, the default), Level and Character.
 */
namespace WandWars
{
    public enum UnlockType
    {
        Item,
        Level,
        Character
    }
}
