using System.Collections;
using InControl;

namespace WandWars
{
    // Moves the current item of a menu laid out in a grid (left to right, then row by row) one step each time
    // a menu axis is pressed; an item past the menu's edge is not moved to.
    public static class Move
    {
        public static void XAxisMenuItem(PlayerOneAxisAction axis, ICollection items, ref int index)
        {
            if (axis.WasPressed) Step(axis.Value > 0 ? 1 : -1, items, ref index);
        }

        public static void YAxisMenuItem(PlayerOneAxisAction axis, ICollection items, ref int index, int columns)
        {
            if (axis.WasPressed) Step(axis.Value > 0 ? -columns : columns, items, ref index);
        }

        private static void Step(int offset, ICollection items, ref int index)
        {
            if (index + offset >= 0 && index + offset < items.Count) index += offset;
        }
    }
}
