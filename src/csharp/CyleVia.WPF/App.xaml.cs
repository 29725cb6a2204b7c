/*
 * Guards application startup, shutting down with a message on Windows older than 10 build 14393 or
 * when another instance already holds a named mutex. Otherwise it raises the process's shutdown
 * priority and queries runtime names. The mutex stays in a static field from Startup until Exit,
 * which releases and closes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Lannedor.DotNetRuntimeUpdateCheker;


namespace CyleVia.WPF
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        static Mutex _mutex;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetProcessShutdownParameters(uint dwLevel, uint dwFlags);

        private bool IsWin10AUorLater()
        {
            // Windows 10 Anniversary Update (Version 1607, 14393) 以降をチェック
            var version = Environment.OSVersion.Version;

            if (version.Major > 10)
                return true;
        
            // For example, 10.0.14393 passes and 10.0.10586 fails, while any Major above 10 passes
            // without checking Minor or Build.
            if (version.Major == 10)
            {
                if (version.Minor > 0)
                    return true;  
                else  // minor = 0           
                    return version.Build >= 14393; 
            }

            return false;  
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (!IsWin10AUorLater())
            {
                MessageBox.Show("CyleVia.WPF needs Windows 10 Anniversary Update or later", "CyleVia.WPF");
                Application.Current.Shutdown();
                return;
            }

            const string MutexName = "CyleVia.WPF2023.mutex";

            // 二重起動を防止する
            _mutex = new Mutex(false, MutexName);
            // WaitOne with a zero timeout returns at once; false means another process owns the
            // mutex, so this copy closes its handle and leaves the field null so Exit has nothing
            // to release.
            if (_mutex.WaitOne(0, false) == false)
            {
                _mutex.Close();
                _mutex = null;
                MessageBox.Show("CyleVia.WPF already exists", "CyleVia.WPF");
                Application.Current.Shutdown();
                return;
            }


            const uint SHUTDOWN_HIGHEST_PRIORITY = 0x3FF;
            const uint SHUTDOWN_NONE = 0x0;

            // A failure here is only reported and startup continues.
            if (!SetProcessShutdownParameters(
                    SHUTDOWN_HIGHEST_PRIORITY,
                    SHUTDOWN_NONE))
            {
                MessageBox.Show("Failed SetProcessShutdownParameters Func", "CyleVia.WPF");
            }

            // アプリケーションが使用しているランタイム名を取得する
            UpdateChecker.GetUsingRuntimeNames();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Close();
                _mutex = null;
            }
        }

    }
}
