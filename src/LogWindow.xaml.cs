/*
 * A window whose text box is filled with a fixed string once the window has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace SMLogger {
    /// <summary>
    /// Interaction logic for wndLog.xaml
    /// </summary>
    public partial class wndLog : Window {
        public wndLog() {
            InitializeComponent();
        }

        private void wndLog_Loaded(object sender, RoutedEventArgs e) {
            tbxLogData.Text = "Test";
        }
    }
}
