/*
 * Declares the Win32 structures, flag enums and P/Invoke signatures that the monitor tools use to
 * find the monitor holding a point or window, read its full and work-area rectangles, its device
 * name and its DPI, and find windows by class, title or enumeration. The structs are sequential,
 * so their fields line up with the native layouts. Callers must set cbSize before each
 * GetMonitorInfo call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Lannedor.MonitorTools
{
    /// <summary>
    /// Edges are in screen pixels, and right and bottom lie just past the last pixel, so width is
    /// right minus left: left 0 and right 1920 give 1920.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct POINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MONITORINFO
    {
        public uint cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public uint dwFlags;
    }

    /// <summary>
    /// With CharSet.Unicode, szDevice is marshalled as a fixed buffer of 32 UTF-16 characters,
    /// which is CCHDEVICENAME, so the native struct size includes 64 bytes for it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MONITORINFOEX
    {
        public uint cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public uint dwFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szDevice;
    }

    /// <summary>
    /// These values match the MONITOR_DEFAULTTO flags. With Null, MonitorFromPoint and
    /// MonitorFromWindow return IntPtr.Zero when nothing matches; with Primary or Nearest they
    /// return that monitor instead.
    /// </summary>
    internal enum MonitorDefaultTo
    {
        Null = 0,
        Primary = 1,
        Nearest = 2
    }

    internal enum MonitorDpiType
    {
        Effective = 0,
        Angular = 1,
        Raw = 2
    }

    internal static class NativeMethods
    {
        public delegate bool EnumWindowsDelegate(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromPoint(POINT pt, MonitorDefaultTo dwFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, MonitorDefaultTo dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        /// <summary>
        /// This overload calls the same export as the one above, and the native side tells the two
        /// structs apart only by cbSize, so cbSize must hold Marshal.SizeOf of the struct passed.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX lpmi);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        /// <summary>
        /// Returns the number of characters copied, or 0 on failure, and nMaxCount must not exceed
        /// the StringBuilder's capacity.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Enumeration continues while the delegate returns true; returning false stops it early.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsDelegate lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// Returns an HRESULT, 0 on success, and this export exists only from Windows 8.1 on.
        /// </summary>
        [DllImport("shcore.dll")]
        public static extern int GetDpiForMonitor(IntPtr hmonitor, MonitorDpiType dpiType, ref uint dpiX, ref uint dpiY);
    }
}
