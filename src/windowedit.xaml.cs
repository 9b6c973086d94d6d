/*
 * Edits an epubMeta's author, published, series, series number and title. Loaded copies the fields
 * into text boxes, and only OK writes them back. The caller must set _meta before showing the
 * window, because Loaded reads it.
 */
using Microsoft.Win32;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;

namespace ePub_Quick_Rename_Tool_WPF
{
    /// <summary>
    /// Interaction logic for windowEdit.xaml
    /// </summary>
    public partial class windowEdit : Window
    {
        /// <summary>
        /// Read by the caller after ShowDialog returns true to get the edited values.
        /// </summary>
        internal epubMeta _meta;

        public windowEdit()
        {
            InitializeComponent();
        }

        private void winEntryEditor_Loaded(object sender, RoutedEventArgs e)
        {
            txtAutor.Text = _meta.Author;
            txtPublished.Text = _meta.Published;
            txtSeries.Text = _meta.Series;
            txtSeriesNum.Text = _meta.SeriesNum;
            txtTitle.Text = _meta.Title;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // All five fields are overwritten, including ones the user left unchanged.
            _meta.Author = txtAutor.Text;
            _meta.Published = txtPublished.Text;
            _meta.SeriesNum = txtSeriesNum.Text;
            _meta.Title = txtTitle.Text;
            _meta.Series = txtSeries.Text;
            this.DialogResult = true;
            this.Close();
        }
    }
}
