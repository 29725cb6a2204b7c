/*
 * Wraps Win32 monitor and taskbar lookups for WPF windows. The window overloads take the native
 * handle from WindowInteropHelper, and if the window has none yet they fall back to the monitor at
 * its Left/Top point; they then fill MONITORINFO or MONITORINFOEX after setting cbSize, or read
 * the monitor's DPI. GetTaskBarRectFromWindow picks the taskbar on the window's monitor: the
 * Shell_TrayWnd window on the primary display, otherwise the first Shell_SecondaryTrayWnd that
 * overlaps the monitor. That window is found through EnumWindows, with a TRAYRECTS block in
 * unmanaged memory shared by the caller and the callback.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Lannedor.MonitorTools
{
    internal class HelperTools
    {
        public static bool  GetMonitorInfoFromPoint(POINT pt, MonitorDefaultTo dwFlags, ref MONITORINFO mi)
        {
            IntPtr theMonitor = NativeMethods.MonitorFromPoint(pt, dwFlags);

            if (theMonitor == IntPtr.Zero)
                return  false;

            // GetMonitorInfo reads cbSize to tell MONITORINFO from MONITORINFOEX, so it has to be
            // set before the call.
            mi.cbSize = (uint)Marshal.SizeOf(typeof(MONITORINFO));

            return  NativeMethods.GetMonitorInfo(theMonitor, ref mi);
        }


        public static bool GetMonitorInfoFromWindow(Window AWindow, MonitorDefaultTo dwFlags, ref MONITORINFO mi)
        {
            IntPtr theWindow = new WindowInteropHelper(AWindow).Handle;

            // The handle is zero until the window has a native window; then the monitor is chosen
            // from Left and Top, truncated to int.
            if (theWindow == IntPtr.Zero)
            {
                POINT pt;
                pt.x = (int)AWindow.Left;
                pt.y = (int)AWindow.Top;
                return  GetMonitorInfoFromPoint(pt, dwFlags, ref mi);
            }

            IntPtr theMonitor = NativeMethods.MonitorFromWindow(theWindow, dwFlags);

            if (theMonitor == IntPtr.Zero)
                return  false;

            mi.cbSize = (uint)Marshal.SizeOf(typeof(MONITORINFO));

            return  NativeMethods.GetMonitorInfo(theMonitor, ref mi);
        }

        public static bool  GetMonitorInfoFromPoint(POINT pt, MonitorDefaultTo dwFlags, ref MONITORINFOEX mi)
        {
            IntPtr theMonitor = NativeMethods.MonitorFromPoint(pt, dwFlags);

            if (theMonitor == IntPtr.Zero)
                return  false;

            // Same as the MONITORINFO overload, but cbSize is set to the size of the extended
            // struct.
            mi.cbSize = (uint)Marshal.SizeOf(typeof(MONITORINFOEX));

            return  NativeMethods.GetMonitorInfo(theMonitor, ref mi);
        }


        public static bool GetMonitorInfoFromWindow(Window AWindow, MonitorDefaultTo dwFlags, ref MONITORINFOEX mi)
        {
            IntPtr theWindow = new WindowInteropHelper(AWindow).Handle;

            if (theWindow == IntPtr.Zero)
            {
                POINT pt;
                pt.x = (int)AWindow.Left;
                pt.y = (int)AWindow.Top;
                return  GetMonitorInfoFromPoint(pt, dwFlags, ref mi);
            }

            IntPtr theMonitor = NativeMethods.MonitorFromWindow(theWindow, dwFlags);

            if (theMonitor == IntPtr.Zero)
                return  false;

            mi.cbSize = (uint)Marshal.SizeOf(typeof(MONITORINFOEX));

            return  NativeMethods.GetMonitorInfo(theMonitor, ref mi);
        }

        /// <summary>
        /// dpiX and dpiY are left unchanged when no monitor matches, and the result of
        /// GetDpiForMonitor is not checked.
        /// </summary>
        public static void  GetDpiFromPoint(POINT pt, MonitorDefaultTo dwFlags, MonitorDpiType dpiType, ref UInt32 dpiX, ref UInt32 dpiY)
        {
            IntPtr theMonitor = NativeMethods.MonitorFromPoint(pt, dwFlags);

            if (theMonitor == IntPtr.Zero)
                return;

            NativeMethods.GetDpiForMonitor(theMonitor, dpiType, ref dpiX, ref dpiY);
        }

        public static void  GetDpiFromWindow(Window AWindow, MonitorDefaultTo dwFlags, MonitorDpiType dpiType, ref UInt32 dpiX, ref UInt32 dpiY)
        {
            IntPtr theWindow = new WindowInteropHelper(AWindow).Handle;

            if (theWindow == IntPtr.Zero)
            {
                POINT pt;
                pt.x = (int)AWindow.Left;
                pt.y = (int)AWindow.Top;
                GetDpiFromPoint(pt, dwFlags, dpiType, ref dpiX, ref dpiY);
                return;
            }

            IntPtr theMonitor = NativeMethods.MonitorFromWindow(theWindow, dwFlags);

            if (theMonitor == IntPtr.Zero)
                return;

            NativeMethods.GetDpiForMonitor(theMonitor, dpiType, ref dpiX, ref dpiY);
        }

        /// <summary>
        /// Shell_TrayWnd is the window class of the primary taskbar; the method returns false if
        /// that window is not found or its rectangle cannot be read.
        /// </summary>
        private static bool  GetPrimaryTaskbarRect(ref RECT rect)
        {
            bool  RetVal = false;

            IntPtr TaskBarHandle;

            TaskBarHandle = NativeMethods.FindWindow("Shell_TrayWnd", null);
            if (TaskBarHandle != IntPtr.Zero)
                RetVal = NativeMethods.GetWindowRect(TaskBarHandle, ref rect);

            return  RetVal;
        }


        /// <summary>
        /// This block is passed to the EnumWindows callback through lparam: SrcRect is the monitor
        /// to match, and TrayRect and Found carry the result back.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 4 )]  
        struct TRAYRECTS  
        {
            public RECT SrcRect;
            public RECT TrayRect;
            public bool Found;
        };

        /// <summary>
        /// For EnumWindows, returning true continues the enumeration and returning false stops it.
        /// The struct is copied out of lparam and written back only when a matching tray is found,
        /// which also ends the search.
        /// </summary>
        private static bool FindSecondaryTrayProc(IntPtr hWnd, IntPtr lparam)
        {
            bool ARetVal = true;

            StringBuilder sb = new StringBuilder(256);
            if ((NativeMethods.GetClassName(hWnd, sb, sb.Capacity) != 0) 
                    && sb.ToString().Equals("Shell_SecondaryTrayWnd"))
            {
                TRAYRECTS rect = (TRAYRECTS)Marshal.PtrToStructure(lparam, typeof(TRAYRECTS));

                if (NativeMethods.GetWindowRect(hWnd, ref rect.TrayRect))
                { 
                    // A tray belongs to the monitor unless it lies wholly outside it on some side,
                    // so a tray that only touches an edge still counts.
                    if ( (rect.TrayRect.right < rect.SrcRect.left) 
                            || (rect.TrayRect.left > rect.SrcRect.right) 
                            || (rect.TrayRect.bottom < rect.SrcRect.top) 
                            || (rect.TrayRect.top > rect.SrcRect.bottom) 
                        )
                            rect.Found = false;
                    else
                    {
                            rect.Found = true;
                            Marshal.StructureToPtr(rect, lparam, false);
                            ARetVal = false;
                    }
                }
            }

            return  ARetVal;
        }


        public static bool  GetTaskBarRectFromWindow(Window AWindow, ref RECT ATaskBarRect)
        {
            MONITORINFO  mi = new MONITORINFO();
            if (! GetMonitorInfoFromWindow(AWindow, MonitorDefaultTo.Nearest, ref mi))
                return  false;

            // Bit 1 of dwFlags is MONITORINFOF_PRIMARY.
            if ((mi.dwFlags & 1) != 0)    // primary display
                return  GetPrimaryTaskbarRect(ref ATaskBarRect);

            TRAYRECTS trayRect = new TRAYRECTS();
            trayRect.SrcRect = mi.rcMonitor;
            trayRect.Found = false;
            try  
            {
                // The block lives in unmanaged memory so the native callback can reach it through
                // a pointer, and the finally block frees it even if the enumeration throws.
                IntPtr up = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TRAYRECTS)));
                try  
                {
                    Marshal.StructureToPtr(trayRect, up, false);
                    NativeMethods.EnumWindows(new NativeMethods.EnumWindowsDelegate(FindSecondaryTrayProc), up);
                    // The block is read back after enumeration to pick up the Found and TrayRect
                    // values the callback wrote.
                    trayRect = (TRAYRECTS)Marshal.PtrToStructure(up, typeof(TRAYRECTS));
                }  
                finally  
                {
                    Marshal.FreeHGlobal(up);
                }  
            }  
            catch (OutOfMemoryException) 
            {
                // ignore
            }  

            // If allocation failed, trayRect still has Found set to false, so false is returned.
            if (trayRect.Found)
            {
                ATaskBarRect = trayRect.TrayRect;
                return true;
            }
            else
                return  false;
        }

    }
}
