/*
 * A bare OK/Cancel dialog: ShowDialog returns true for OK and false for Cancel, and the caller
 * reads the window's controls.
 */
using System.Windows;
using System.Windows.Controls;

namespace ePub_Quick_Rename_Tool_WPF
{
    /// <summary>
    /// Interaction logic for windowInput.xaml
    /// </summary>
    public partial class windowInput : Window
    {
        public windowInput()
        {
            InitializeComponent();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
