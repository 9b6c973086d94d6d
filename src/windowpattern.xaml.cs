/*
 * Builds a rename pattern as a row of buttons in pnPattern, each holding one element name or
 * literal text. _pattern is a ';'-separated string that Loaded turns into buttons and OK rebuilds
 * from them. Clicking an element button in pnElements appends a copy, and clicking a pattern
 * button selects it into selectedbtn for moving or removing. AdjustButtonSts runs after each add,
 * remove or load and disables element buttons already in the pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ePub_Quick_Rename_Tool_WPF
{
    /// <summary>
    /// Interaction logic for windowPattern.xaml
    /// </summary>
    public partial class windowPattern : Window
    {
        /// <summary>
        /// Must be set before showing and must not be null, since Loaded compares and splits it;
        /// e.g. "Author; ;-; ;Book title" gives five buttons.
        /// </summary>
        internal string _pattern;
        public Button selectedbtn = null;
        public windowPattern()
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
            _pattern = "";
            foreach(Control btn in pnPattern.Children)
            {
                _pattern += (btn as Button).Content?.ToString() + ";";
            }
            // Drops the trailing ';': buttons "Author", " " and "Title" give "Author; ;Title", and
            // an empty panel leaves "".
            if (_pattern.Length > 0) _pattern = _pattern.Substring(0, _pattern.Length - 1);
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_pattern != "")
            {
                // RemoveEmptyEntries drops empty parts but keeps " ", so a space literal survives
                // as its own button.
                string[] str = _pattern.Split(new char[] { ';'}, StringSplitOptions.RemoveEmptyEntries);
                foreach(string s in str)
                {
                    // Braces are stripped, so "{Author}" and "Author" both yield an "Author"
                    // button.
                    Button btn = new Button() { Content = s.Replace("{", "").Replace("}", ""), Margin = new Thickness(2, 0, 2, 0), Background= Brushes.White, Height = 24, BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Colors.LightGray), Padding = new Thickness(4,1,4,1) };
                    btn.Click += PatternButton_Click;
                    pnPattern.Children.Add(btn);
                }
            }
            // Runs even for an empty pattern, so every element button starts enabled.
            AdjustButtonSts();
        }

        private void PatternButton_Click(object sender, EventArgs e)
        {
            foreach (Control btn in pnPattern.Children)
            {
                Button btn1 = btn as Button;
                btn1.Background = Brushes.White;
            }
            // The move and remove buttons stay disabled until a pattern button is chosen, because
            // they act on selectedbtn.
            btnMoveLeft.IsEnabled = true;
            btnMoveRight.IsEnabled = true;
            btnRemove.IsEnabled = true;
            selectedbtn = sender as Button;
            // All buttons were reset to white above, so only the selected one is highlighted.
            selectedbtn.Background = Brushes.SteelBlue;
        }

        private void AdjustButtonSts()
        {
            // Starts with ';' so every entry ends up enclosed by separators for the whole-element
            // match below.
            string str = ";";
            foreach (Control btn in pnPattern.Children)
            {
                // Only text longer than three characters is recorded, so literals like " " or "-"
                // never disable an element button; "Author" adds ";Author;".
                if ((btn as Button).Content.ToString().Length > 3) str += (btn as Button).Content?.ToString() + ";" ;
            }

            foreach (Control control in pnElements.Children)
            {
                Button btn = control as Button;
                // Whole-element match between the ';' separators, so "Published - year only" in
                // the pattern disables only its own button, not "Published".
                if(btn!=null) btn.IsEnabled = (!(str.Contains(";" + btn.Content.ToString() + ";")));
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // selectedbtn is non-null here because remove is enabled only after a selection.
            pnPattern.Children.Remove(selectedbtn);
            selectedbtn = null;
            btnMoveLeft.IsEnabled = false;
            btnMoveRight.IsEnabled = false;
            btnRemove.IsEnabled = false;
            AdjustButtonSts();
        }

        private void btnMoveLeft_Click(object sender, RoutedEventArgs e)
        {
            int i = pnPattern.Children.IndexOf(selectedbtn);
            int ii = 0;
            // Moving left from the first position wraps to the end: with three buttons, index 0
            // goes to 2.
            if (i == 0) ii = pnPattern.Children.Count - 1;
            else ii = i - 1;
            // After removal the count drops by one, so inserting at the old last index appends the
            // button at the end.
            pnPattern.Children.RemoveAt(i);
            pnPattern.Children.Insert(ii, selectedbtn);
        }

        private void btnMoveRight_Click(object sender, RoutedEventArgs e)
        {
            int i = pnPattern.Children.IndexOf(selectedbtn);
            int ii = 0;
            // Moving right from the last position wraps to the front, index 0.
            if (i == pnPattern.Children.Count-1) ii = 0;
            else ii = i + 1;
            pnPattern.Children.RemoveAt(i);
            pnPattern.Children.Insert(ii, selectedbtn);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The "space" element becomes a literal " " button; other contents are copied
            // unchanged.
            Button btn1 = new Button() { Content = btn.Content.ToString()=="space"? " ": btn.Content, Margin = new Thickness(2, 0, 2, 0), Background = Brushes.White, Height = 24, BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Colors.LightGray), Padding = new Thickness(4, 1, 4, 1) };
            btn1.Click += PatternButton_Click;
            pnPattern.Children.Add(btn1);
            // Disables the element just added so it cannot be added twice.
            AdjustButtonSts();
        }

        private void btnDefaultPattern_Click(object sender, RoutedEventArgs e)
        {
            pnPattern.Children.Clear();
            // The old selection is gone with the panel's buttons.
            selectedbtn = null;
            btnMoveLeft.IsEnabled = false;
            btnMoveRight.IsEnabled = false;
            btnRemove.IsEnabled = false;
            // Author, space, dash, space, Book title, split on ';' like a loaded pattern.
            string _defaultPattern = "Author; ;-; ;Book title";

            string[] str = _defaultPattern.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in str)
            {
                Button btn = new Button() { Content = s.Replace("{", "").Replace("}", ""), Margin = new Thickness(2, 0, 2, 0), Background = Brushes.White, Height = 24, BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Colors.LightGray), Padding = new Thickness(4, 1, 4, 1) };
                btn.Click += PatternButton_Click;
                pnPattern.Children.Add(btn);
            }
            // Re-enables elements dropped by the clear and disables Author and Book title.
            AdjustButtonSts();
        }
    }
}
