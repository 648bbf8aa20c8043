/*
 * Places a WPF window's top-left corner at the current screen cursor position, which is read
 * through Windows Forms, optionally shifted by an offset.
 */
using System.Windows.Forms;
using System.Windows;

namespace Raylib.Multidrop.tools
{
    class MouseTools
    {

        internal static void SetWindowStartupToCursorPosition(System.Windows.Window window) {
            MouseTools.SetWindowStartupToCursorPosition(window, 0, 0);
        }

        internal static void SetWindowStartupToCursorPosition(System.Windows.Window window, int offsetX, int offsetY) {
            window.Top  = Cursor.Position.Y + offsetY;
			window.Left = Cursor.Position.X + offsetX;
        }

        //Note: Arguemnts negative on NW corner :) Good for click on edge
        internal static void DefaultPopPositionOffset(System.Windows.Window window) {
            // An offset of -30, -30 puts the window 30 units left of and above the cursor.
            SetWindowStartupToCursorPosition(window, -30, -30);
        }
	}
}
