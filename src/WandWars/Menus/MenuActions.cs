/*
 * InControl action set for menu input. It declares accept, back, two extra buttons and four
 * directions, and pairs the directions into horizontal and vertical axes. The constructor only
 * creates the actions, so CreateDefaultBindings must be called afterwards to attach the gamepad
 * defaults and the keyboard keys.
 */
using InControl;

namespace WandWars
{
    public class MenuActions : PlayerActionSet
    {
        public PlayerAction Accept;
        public PlayerAction Back;
        public PlayerAction Left;
        public PlayerAction Right;
        public PlayerAction Up;
        public PlayerAction Down;
        public PlayerAction Action3;
        public PlayerAction Action4;
        public PlayerOneAxisAction MenuX;
        public PlayerOneAxisAction MenuY;

        public MenuActions()
        {
            Accept = CreatePlayerAction("Accept");
            Back = CreatePlayerAction("Back");
            Action3 = CreatePlayerAction("Action3");
            Action4 = CreatePlayerAction("Action4");
            Left = CreatePlayerAction("Left");
            Right = CreatePlayerAction("Right");
            Up = CreatePlayerAction("Up");
            Down = CreatePlayerAction("Down");

            // A direction counts as pressed only past 0.75, so a light stick tilt does not
            // register as a menu step.
            Left.StateThreshold = 0.75f;
            Right.StateThreshold = 0.75f;
            Up.StateThreshold = 0.75f;
            Down.StateThreshold = 0.75f;

            // Left is the negative side and Right the positive, so MenuX runs from -1 (left) to 1
            // (right); MenuY likewise runs from Down to Up.
            MenuX = CreateOneAxisPlayerAction(Left, Right);
            MenuY = CreateOneAxisPlayerAction(Down, Up);
        }

        public void CreateDefaultBindings()
        {
            Accept.AddDefaultBinding(InputControlType.Action1);
            Back.AddDefaultBinding(InputControlType.Action2);
            // Escape and R are added with AddBinding rather than AddDefaultBinding, so they are
            // ordinary bindings and not part of the default set.
            Back.AddBinding(new KeyBindingSource(Key.Escape));
            Action3.AddDefaultBinding(InputControlType.Action3);
            Action4.AddDefaultBinding(InputControlType.Action4);
            Action4.AddBinding(new KeyBindingSource(Key.R));

            Left.AddDefaultBinding(InputControlType.LeftStickLeft);
            Right.AddDefaultBinding(InputControlType.LeftStickRight);
            Up.AddDefaultBinding(InputControlType.LeftStickUp);
            Down.AddDefaultBinding(InputControlType.LeftStickDown);

            // Both the stick and the D-pad feed each direction.
            Left.AddDefaultBinding(InputControlType.DPadLeft);
            Right.AddDefaultBinding(InputControlType.DPadRight);
            Up.AddDefaultBinding(InputControlType.DPadUp);
            Down.AddDefaultBinding(InputControlType.DPadDown);
        }
    }
}
