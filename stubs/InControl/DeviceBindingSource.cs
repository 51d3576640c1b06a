// Replacement of InControl's DeviceBindingSource: an action's binding to a control of the action set's device.
namespace InControl
{
    internal class DeviceBindingSource : BindingSource
    {
        private readonly InputControlType control;

        internal DeviceBindingSource(InputControlType control)
        {
            this.control = control;
        }

        internal override float GetValue(InputDevice inputDevice)
        {
            return inputDevice.GetControl(control).Value;
        }
    }
}
