// Replacement of InControl's Key: the keys that actions are bound to, each read as the UnityEngine.KeyCode of its name.
namespace InControl
{
    public enum Key
    {
        Escape,
        R
    }
}
