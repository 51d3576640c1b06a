/*
 * Player slots; One to Four are 0 to 3, None is 4.
 */
namespace WandWars
{
    public enum PlayerNumber
    {
        One,
        Two,
        Three,
        Four,
        None
    }
}
