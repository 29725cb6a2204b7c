/*
 * Code-behind for a small window that can close itself after a given number of seconds using a
 * dispatcher timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace CyleVia.WPF
{
    /// <summary>
    /// ToastWin.xaml の相互作用ロジック
    /// </summary>
    public partial class ToastWin : Window
    {
        public ToastWin()
        {
            InitializeComponent();
        }

        // seconds 秒後に自分で閉じる
        public void SetCloseTimer(int seconds)
        {
            DispatcherTimer closeTimer = new DispatcherTimer();
            closeTimer.Interval = TimeSpan.FromSeconds(seconds);
            closeTimer.Tick += (sender, e) =>
            {
                // Stopping first makes the timer fire only once, so Close isn't called again on a
                // later tick.
                closeTimer.Stop();
                Close();
            };
            closeTimer.Start();
        }
    }
}
