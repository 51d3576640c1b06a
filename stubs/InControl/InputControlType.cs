// Replacement of InControl's InputControlType: the controls of a device that the game reads.
namespace InControl
{
    public enum InputControlType
    {
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        Action1,
        Action2,
        Action3,
        Action4,
        RightBumper,
        LeftTrigger,
        Start,
        Menu
    }
}
