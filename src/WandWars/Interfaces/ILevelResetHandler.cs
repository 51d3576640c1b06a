/*
 * Implemented by anything that must react when the level is reset.
 */
namespace WandWars
{
    public interface ILevelResetHandler
    {
        void OnLevelReset();
    }
}
