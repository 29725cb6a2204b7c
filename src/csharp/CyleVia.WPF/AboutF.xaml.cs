/*
 * Shows an about window whose labels are filled on load with the executing assembly's product name
 * and version and the runtime's framework description, and which is positioned by
 * FormUtils.AdjustWindowPos on its first activation only.
 */
using System.Windows;
using Lannedor.FormUtils;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CyleVia.WPF
{
    /// <summary>
    /// AboutF.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutF : Window
    {
        /// <summary>
        /// Set in the constructor and cleared on the first Activated event, so the position
        /// adjustment is not repeated when the window is activated again.
        /// </summary>
        bool FirstActivated;

        public AboutF()
        {
            InitializeComponent();
            FirstActivated = true;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (FirstActivated)
            {
                FirstActivated = false;
                FormUtils.AdjustWindowPos(this, PositionType.Any, false);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            label1.Content = assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
            label2.Content = "Version " + assembly.GetName().Version;
            label3.Content = RuntimeInformation.FrameworkDescription;
        }
    }
}
