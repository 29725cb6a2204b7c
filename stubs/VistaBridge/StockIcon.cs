// Stand-in for VistaBridge.UI.StockIcon (the VistaBridge sample library), which is not served here:
// the shell's stock icon, taken from shell32's SHGetStockIconInfo, as a WPF BitmapSource.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace VistaBridge.UI
{
    /// <summary>
    /// This stub's enum holds only the shield identifier, whereas VistaBridge's lists the shell's
    /// full set of stock icons.
    /// </summary>
    public enum StockIconIdentifier
    {
        Shield = 77    // SIID_SHIELD
    }

    public class StockIcon
    {
        private const uint SHGSI_ICON = 0x000000100;
        private const uint SHGSI_SMALLICON = 0x000000001;
        private const uint SHGSI_LARGEICON = 0x000000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysImageIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetStockIconInfo(StockIconIdentifier siid, uint uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public StockIconIdentifier Identifier { get; set; }

        public bool Small { get; set; }

        public BitmapSource Bitmap
        {
            get
            {
                SHSTOCKICONINFO info = new SHSTOCKICONINFO();
                info.cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO));
                Marshal.ThrowExceptionForHR(SHGetStockIconInfo(Identifier, SHGSI_ICON | (Small ? SHGSI_SMALLICON : SHGSI_LARGEICON), ref info));
                try
                {
                    return Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DestroyIcon(info.hIcon);
                }
            }
        }
    }
}
