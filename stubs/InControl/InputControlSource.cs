// Replacement of InControl's InputControlSource: where a custom device reads one control's state from.
namespace InControl
{
    public interface InputControlSource
    {
        bool GetState(InputDevice inputDevice);
    }
}
