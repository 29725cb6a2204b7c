using System.Windows;
using Lannedor.FormUtils;
using System;

namespace CyleVia.WPF
{
    /// <summary>
    /// AboutF.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutF : Window
    {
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
        }
    }
}
