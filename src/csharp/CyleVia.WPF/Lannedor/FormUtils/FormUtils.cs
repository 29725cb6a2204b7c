/*
 * Moves a WPF window to a chosen corner of its monitor, or only pulls it back inside, keeping
 * clear of the taskbar unless told to ignore it. AdjustWindowPos gets the nearest monitor's
 * rectangles and the taskbar rectangle from HelperTools, trims the usable area, converts it from
 * pixels to 96-DPI units with the monitor's effective DPI, and then sets Left and Top and clamps
 * them to that area.
 */
using System;
using Lannedor.MonitorTools;

namespace Lannedor.FormUtils
{
    /// <summary>
    /// Any keeps the current position and only pulls the window back inside the area; the other
    /// values snap it to a corner.
    /// </summary>
    enum PositionType
    {
        Any,
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom
    }

    internal class FormUtils
    {
        public static void  AdjustWindowPos(System.Windows.Window AWindow, PositionType APosType, bool AnIgnoreTaskBar)
        {
            MONITORINFO  mi = new MONITORINFO();
            HelperTools.GetMonitorInfoFromWindow(AWindow, MonitorDefaultTo.Nearest, ref mi);

            RECT  taskBarRect = new RECT();
            RECT  screenRect = new RECT();
            if (AnIgnoreTaskBar)
            {
                // rcMonitor is the whole monitor, taskbar included.
                screenRect = mi.rcMonitor;
            }
            else if (HelperTools.GetTaskBarRectFromWindow(AWindow, ref taskBarRect))
            {
                // The taskbar side is found by comparing its rectangle with the monitor centre:
                // lying wholly left of centre means a left taskbar, so the usable left edge moves
                // to the taskbar's right edge, and so on. Example: on a monitor 1920 wide with a
                // taskbar from 0 to 60, cx is 960 and 60 < 960, so the usable left becomes 60. A
                // taskbar that spans both centres is treated as a bottom taskbar.
                int cx = (mi.rcMonitor.left + mi.rcMonitor.right) / 2;
                int cy = (mi.rcMonitor.top + mi.rcMonitor.bottom) / 2;
                if (taskBarRect.right < cx)
                    mi.rcMonitor.left = taskBarRect.right;
                else if (taskBarRect.left > cx)
                    mi.rcMonitor.right = taskBarRect.left;
                else if (taskBarRect.bottom < cy)
                    mi.rcMonitor.top = taskBarRect.bottom;
                else
                    mi.rcMonitor.bottom = taskBarRect.top;

                screenRect = mi.rcMonitor;
            }
            else
                screenRect = mi.rcWork;

            // These start at 0 and stay 0 if no monitor is found for the window.
            UInt32 dpiScaleX = 0, dpiScaleY = 0;
            HelperTools.GetDpiFromWindow(AWindow, MonitorDefaultTo.Nearest, MonitorDpiType.Effective, ref dpiScaleX, ref dpiScaleY);

            // Adjust screenRect to DPI96
            screenRect.left = (int)((double)screenRect.left * 96 / dpiScaleX);
            // WPF Left, Top, Width and Height are in 96-DPI units, so pixels are scaled by 96/DPI;
            // a right edge of 1920 at 144 DPI becomes 1280.
            screenRect.right = (int)((double)screenRect.right * 96 / dpiScaleX);
            screenRect.top = (int)((double)screenRect.top * 96 / dpiScaleY);
            screenRect.bottom = (int)((double)screenRect.bottom * 96 / dpiScaleY);
            switch (APosType)
            {
                case PositionType.LeftTop:
                    AWindow.Left = screenRect.left;
                    AWindow.Top = screenRect.top;
                    break;
                case PositionType.LeftBottom:
                    AWindow.Left = screenRect.left;
                    AWindow.Top = screenRect.bottom - AWindow.Height;
                    break;
                case PositionType.RightTop:
                    AWindow.Left = screenRect.right - AWindow.Width;
                    AWindow.Top = screenRect.top;
                    break;
                case PositionType.RightBottom:
                    AWindow.Left = screenRect.right - AWindow.Width;
                    AWindow.Top = screenRect.bottom - AWindow.Height;
                    break;
                case PositionType.Any:
                    // For Any, a window that touches or passes the right or bottom edge is pulled
                    // back so its far edge meets that edge.
                    if ((AWindow.Left + AWindow.Width) >= screenRect.right)
                        AWindow.Left = screenRect.right - AWindow.Width;
                    if ((AWindow.Top + AWindow.Height) >= screenRect.bottom)
                        AWindow.Top = screenRect.bottom - AWindow.Height;
                    break;
            }

            // This final clamp runs for every case. The right edge is clamped before the left, so
            // a window wider than the area keeps its left edge and overflows to the right;
            // likewise top wins over bottom.
            if ((AWindow.Left + AWindow.Width) >= screenRect.right)
                AWindow.Left = screenRect.right - AWindow.Width;
            if (AWindow.Left < screenRect.left)
                AWindow.Left = screenRect.left;


            if ((AWindow.Top + AWindow.Height) >= screenRect.bottom)
                AWindow.Top = screenRect.bottom - AWindow.Height;
            if (AWindow.Top < screenRect.top)
                AWindow.Top = screenRect.top;

        }
    }
}
