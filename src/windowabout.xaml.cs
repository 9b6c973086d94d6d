/*
 * Shows the product name and version from the resource assembly, opens hyperlinks outside the
 * window, and lets the user pick a license file. Choosing a file stores its path in licenseFile
 * and closes with DialogResult true, while OK closes with false. A caller can therefore read
 * licenseFile only when ShowDialog returns true.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ePub_Quick_Rename_Tool_WPF
{
    /// <summary>
    /// Interaction logic for windowAbout.xaml
    /// </summary>
    public partial class windowAbout : Window
    {
        /// <summary>
        /// Stays empty unless a file was chosen in the license dialog.
        /// </summary>
        public string licenseFile = "";
        public windowAbout()
        {
            InitializeComponent();
        }

        private void btnLicense_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "license files (*.license)|*.license";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false;
            // Cancelling the file dialog keeps the about window open and licenseFile unchanged.
            if (openFileDialog.ShowDialog(this) == true)
            {
                licenseFile = openFileDialog.FileName;
                this.DialogResult = true;
                this.Close();
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops the hyperlink from navigating inside the window.
            e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtProduct.Text = Application.ResourceAssembly.GetName().Name;
            txtVersion.Text = "Version: " + Application.ResourceAssembly.GetName().Version.ToString();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://vendor.example/purchase?epubtool");
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
