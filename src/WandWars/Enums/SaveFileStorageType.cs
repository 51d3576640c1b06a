/*
 * Four storage choices, PlayerPrefs, Binary, JSON and Custom, numbered 0 to 3.
 */
namespace WandWars
{
    public enum SaveFileStorageType
    {
        PlayerPrefs,
        Binary,
        JSON,
        Custom
    }
}
