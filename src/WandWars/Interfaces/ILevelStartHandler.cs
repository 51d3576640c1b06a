/*
 * Implemented by anything that must react when the level starts.
 */
namespace WandWars
{
    public interface ILevelStartHandler
    {
        void OnLevelStart();
    }
}
