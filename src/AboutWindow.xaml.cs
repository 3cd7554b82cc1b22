/*
 * A dialog window whose button closes it, and where double-clicking its label asks the system to
 * open a web address.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace SMLogger {
    /// <summary>
    /// Interaction logic for wndAbout.xaml
    /// </summary>
    public partial class wndAbout : Window {
        public wndAbout() {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            try {
                System.Diagnostics.Process.Start("https://vendor.example");
            } catch (Exception ex) {
                // A failed launch only shows its message here, and the window stays open.
                MessageBox.Show(ex.Message);
            }
            
        }
    }
}
