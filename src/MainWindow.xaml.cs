/*
 * Reads metadata from e-book files (epub, azw3, mobi, pdf), lists them, previews a new file name
 * built from a user-edited pattern and renames the files on disk, optionally into series and
 * series-number folders. Files arrive through the open dialog, drag and drop, command-line
 * arguments or the About dialog, and every route ends in LoadFiles, which fills the list and also
 * accepts signed license files. getNewName turns a list entry, the current pattern, the
 * abbreviation choice and the folder option into a full target path, and the preview label and
 * rename buttons all rely on it. Registration is stored in the registry and reflected in whether
 * the warning status item is visible, which btnRename_Click checks to decide whether the
 * free-rename counter in userPrefs applies. Window_Loaded restores userPrefs and Window_Closing
 * writes them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Diagnostics;

using ePub_Quick_Rename_Tool_WPF.Properties;
namespace ePub_Quick_Rename_Tool_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER whose "license" value holds the full license text once a
        /// license file has been accepted.
        /// </summary>
        internal const string regPath = @"SOFTWARE\PriroNix\epubtool";

        /// <summary>
        /// Verifier that CheckData reloads with the public key on every call, so no key state
        /// carries over between checks.
        /// </summary>
        DSACryptoServiceProvider dsaalg = new DSACryptoServiceProvider();

        /// <summary>
        /// Command-line arguments; element 0 is the program path, so only later entries are files.
        /// </summary>
        string[] _args;

        /// <summary>
        /// XML form of the DSA public key that CheckData loads to verify license signatures.
        /// </summary>
        internal string _opendata = @"<DSAKeyValue><P>nrpXTLV3e8d+FZPTFABUbx7i0fgKezMIh/UCf5E1iLtl1jShJ1a8nntgMGW3ysv3l+qsMViLNuohdr9A1ai0wBauOVQyMI8m6Q7n7X/JhxedsuJo6R7iKSQwYIxzLM1gHle10OqWozkvyM7E9gQmcePhE9m71jHWEIp3JDR+kbE=</P><Q>4ZYXUNyTYGrIHGvEkM5Tkwt49/0=</Q><G>K5er8FdNMRG8Jik9dOtr+Mht+YBm/JWul3djOo5ENVtOCRTQNnNSKay6a5Rd2sB9a4pmSr9lGYyLR024OW3paRsZqyxptcIACLVxFNlYRiRgvYg/55ooTZ+CjxoTpiVrQlEpPdWjKHEOxBy16dqqeI7wE/0jd0U27x92hZGWNQ4=</G><Y>X1sv2I+sLGuVnbF7kwocOb7S4P4tV3PPHq7d6kFvHifqUePI2M/bA0L6NPhJ6ANWt+Yo8OYeB1E+pEWY44f/BClVUOPOxzd8VKjHQHL2QfFvge/ccCZlQpqpI/Nj/klNV7vwEVJpbRGVNyO2vPA8s94LjEbcGcRkoii3q0mgMPM=</Y><Seed>s/9U7gMa8XoIJsKhv6j2F/w696s=</Seed><PgenCounter>vQ==</PgenCounter></DSAKeyValue>";
        /// <summary>
        /// btnAbout_Click compares against this exact text to tell whether a license was accepted,
        /// so changing it here means changing it there too.
        /// </summary>
        string reginfo = "This copy is not registered yet";
        /// <summary>
        /// Holds window geometry, options, the name pattern and the free-rename counter between
        /// sessions.
        /// </summary>
        AppSettings userPrefs = new AppSettings();

        /// <summary>
        /// Assembly name, used for the title and as the caption of every message box.
        /// </summary>
        string appName = System.Windows.Application.ResourceAssembly.GetName().Name;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = appName + " v" + System.Windows.Application.ResourceAssembly.GetName().Version;

            // Runs before the settings are read so that the warning item's visibility, which
            // decides whether the counter text below is set, already reflects the license.
            CheckRegistration();
            try
            {
                // Any exception from here to the end of the try is only written to debug output;
                // settings applied before the failure stay, the rest keep their XAML defaults.
                userPrefs.ReadSettings();

                // Saved sizes of zero or less are ignored and the XAML size stays.
                if (userPrefs.Width > 0) this.Width = userPrefs.Width;
                if (userPrefs.Height > 0) this.Height = userPrefs.Height;
                // Position is restored only when both coordinates are above zero, so a window
                // saved at a zero or negative edge opens at its default place.
                if (userPrefs.LocationX > 0 && userPrefs.LocationY > 0)
                {
                    this.Left = userPrefs.LocationX;
                    this.Top = userPrefs.LocationY;
                }

                chkCreateFolder.IsChecked = userPrefs.chkCreateFolder;

                // Codes match those Window_Closing writes: 0 full name, 1 keep first name, 2 keep
                // last name; any other value leaves the radio buttons untouched.
                switch (userPrefs.abbreviate)
                {
                    case 0:
                        rbAsIs.IsChecked = true;
                        break;
                    case 1:
                        rbFirst.IsChecked = true;
                        break;
                    case 2:
                        rbLast.IsChecked = true;
                        break;
                }
                // The pattern is stored with ';' between tokens and literal pieces; the label
                // shows it joined, e.g. "Author; - ;Book title" shows as "Author - Book title".
                lblPattern.Content = userPrefs.pattern.Replace(";", "");

                // The remaining count is only shown when the copy is unregistered.
                if (stsWarning.IsVisible)
                {
                    stsRemain.Text = "books left to rename: " + userPrefs.remaining.ToString();
                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            // Runs outside the try, so files passed on the command line are loaded even if reading
            // settings failed.
            _args = Environment.GetCommandLineArgs();
            // The whole array can be passed because LoadFiles drops entries whose extension is not
            // in its list, which removes the program path.
            if (_args.Length > 1) LoadFiles(_args);
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlgLoad = new OpenFileDialog();
            dlgLoad.Filter = "e-book files (*.epub;*.azw3;*.mobi;*.pdf)|*.epub;*.azw3;*.mobi;*.pdf|license files (*.license)|*.license";
            dlgLoad.RestoreDirectory = true;
            // Several files can be picked at once; they are loaded as one batch.
            dlgLoad.Multiselect = true;  
    
            // ShowDialog returns a nullable bool, so the comparison treats both cancel and null as
            // no selection.
            if (dlgLoad.ShowDialog(this) == true)
            {
                LoadFiles(dlgLoad.FileNames);
            }
        }

        private void LoadFiles(string[] files)
        {
            // A file passes when its extension text appears inside the space-separated list; the
            // extension check in the switch below then picks the reader.
            foreach (string f in files.Where(x => (".epub .azw3 .mobi .pdf .license").Contains(Path.GetExtension(x))))
            {
                 // Starts as an empty entry; if a reader throws, this empty entry is what reaches
                 // the duplicate check below.
                 epubMeta book = new epubMeta();

                 switch (Path.GetExtension(f))
                 {
                     case ".epub":
                          try
                         {
                             // Each reader failure shows its own message box and the loop moves on
                             // to the next file.
                             book = eBookMetaExtractor.readePubMetaData(f);
                            
                         }
                         catch (Exception ex)
                         {
                             MessageBox.Show(this, "File : " + f + "\r\nError: " + ex.Message, appName, MessageBoxButton.OK, MessageBoxImage.Error);
                         }
                         break;
                    case ".azw3":
                    case ".mobi":
                        try
                        {
                            book = eBookMetaExtractor.readAzw3HeaderMetaData(f);


                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(this, "File : " + f + "\r\nError: " + ex.Message, appName, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;
                    case ".pdf":
                        try
                        {
                            book = eBookMetaExtractor.readPdfMetaFromCatalog(f);
                            Debug.WriteLine(book.ToString());

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(this, "File : " + f + "\r\nError: " + ex.Message, appName, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;

                    default:
                        break;
                 }

                // Files already in the list, compared by full path, are not added a second time,
                // nor is a file that no reader filled in (a license, a failed read, another type).
                bool bExist = false;
                foreach (epubMeta b in lvBoooks.Items)
                {
                    if (b.FileName == f)
                    {
                        bExist = true;
                        break;
                    }
                }
                if (!bExist && book.FileName != "") lvBoooks.Items.Add(book);

                // License files are not listed; their text is verified and, if the signature
                // holds, stored.
                if (Path.GetExtension(f) == ".license" && File.Exists(f))
                {
                    string text = File.ReadAllText(f);

                    // CheckData shows its own error box when parsing or verification throws, so an
                    // unreadable license can produce two message boxes.
                    if (CheckData(text))
                    {
                        WriteLicenseToRegistry(text);
                        CheckRegistration();
                        MessageBox.Show(this, "Your copy has been successfully registered.\r\nThank you for your purchase.", appName, MessageBoxButton.OK, MessageBoxImage.Information);
                        // Returning here ends the whole batch: later files are not loaded and the
                        // button and status updates after the loop are skipped.
                        return;
                    }
                    else
                    {
                        MessageBox.Show(this, "This license file is not valid.", appName, MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }

            }
            // Reached only when no license was accepted in this batch.
            btnClearList.IsEnabled = (lvBoooks.Items.Count > 0);
            ShowListState();
            // Selecting the first entry triggers lvBoooks_SelectionChanged, which fills the name
            // preview and enables the buttons.
            if (lvBoooks.Items.Count > 0 && lvBoooks.SelectedItems.Count == 0)
            {
                lvBoooks.SelectedItems.Add(lvBoooks.Items[0]);
                lvBoooks.UpdateLayout();
            }
        }

        private void ShowListState()
        {
            // Example: "Books: 12   Selected: 3".
            stsState.Text = "Books: " + lvBoooks.Items.Count.ToString() + "   Selected: " + lvBoooks.SelectedItems.Count.ToString();
        }

        private void lvBoooks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset to the normal state first; the error label replaces the pattern label only
            // when the selected entry has an error.
            lblPattern.Visibility = System.Windows.Visibility.Visible;
            lblError.Visibility = System.Windows.Visibility.Hidden;

            if (lvBoooks.SelectedItem != null)
            {
                // With several entries selected, SelectedItem is the first of them, so the preview
                // shows that one.
                lblNewName.Content = Path.GetFileName(getNewName(((epubMeta)lvBoooks.SelectedItem)));
                if (((epubMeta)lvBoooks.SelectedItem).HasError) {
                    lblPattern.Visibility = System.Windows.Visibility.Hidden;
                    lblError.Visibility = System.Windows.Visibility.Visible;
                    // The message is what btnRename_Click stored in Error when a move failed.
                    lblError.Content = "ERROR: " + ((epubMeta)lvBoooks.SelectedItem).Error;
                }
            } 

            // Rename and delete work on any number of entries; edit and manual rename need exactly
            // one.
            btnRename.IsEnabled = (lvBoooks.SelectedItems.Count>0);
            btnDelete.IsEnabled = (lvBoooks.SelectedItems.Count > 0);
            btnEdit.IsEnabled = (lvBoooks.SelectedItems.Count == 1);
            btnManually.IsEnabled = (lvBoooks.SelectedItems.Count == 1);

            ShowListState();


        }




        /// <summary>
        /// Puts the status bar into the unregistered state first and switches it only when a stored
        /// license verifies, so a missing key, missing value or bad signature all leave it
        /// unregistered.
        /// </summary>
        private void CheckRegistration()
        {
            stsRegInfo.Visibility = System.Windows.Visibility.Collapsed;
            stsWarning.Visibility = System.Windows.Visibility.Visible;
            stsRemain.Visibility = System.Windows.Visibility.Visible;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath, false))
            {
                if (key != null)
                {
                    object o = key.GetValue("license");
                    if (o != null)
                    {
                        string lic = o.ToString();
                        // Same split as CheckData: the part before the "License:" line is the
                        // signed text, the part after it the signature.
                        string[] parts = lic.Split(new string[] { "\r\nLicense:\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        if (CheckData(lic))
                        {
                            // The holder's name is the line that starts with "Name: ";
                            // Substring(6) drops exactly that six-character prefix.
                            stsRegInfo.Text = "This copy is registered to: " + lic.Split(new string[] { "\r\n" }, StringSplitOptions.None).FirstOrDefault(line => line.StartsWith("Name: ")).Substring(6);
                            stsRegInfo.Visibility = System.Windows.Visibility.Visible;
                            stsWarning.Visibility = System.Windows.Visibility.Collapsed;
                            stsRemain.Visibility = System.Windows.Visibility.Collapsed;
                            // The signed text, not the signature, is what the About dialog shows.
                            reginfo = parts[0];
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Creates the key if needed and overwrites any earlier license value.
        /// </summary>
        private void WriteLicenseToRegistry(string data)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regPath, true))
            {
                key.SetValue("license", data);
            }
        }


        /// <summary>
        /// Returns true only when the text splits into a signed part and a Base64 signature and the
        /// DSA signature over the ASCII bytes of the signed part verifies against the public key.
        /// </summary>
        private bool CheckData(string text)
        {
            bool signveryfied = false;
            // Empty pieces are dropped, so text without the separator yields one part and parts[1]
            // throws, which the catch turns into false.
            string[] parts = text.Split(new string[] { "\r\nLicense:\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                try
                {

                    dsaalg.FromXmlString(_opendata);

                    // The signed part is hashed as ASCII, so the bytes must match exactly what was
                    // signed, line breaks included.
                    byte[] stringToVerify = new System.Text.ASCIIEncoding().GetBytes(parts[0]);
                    byte[] signature = Convert.FromBase64String(parts[1]);

                    // DSACryptoServiceProvider.VerifyData hashes the data with SHA-1 before
                    // checking the signature.
                    signveryfied = dsaalg.VerifyData(stringToVerify, signature);
                   
            }
                catch (Exception ex)
                {
                    // Shows the exception and any inner exception message to the user, then
                    // reports the license as not valid.
                    string s = ex.Message;
                    if (ex.InnerException != null)
                        s += "\r\n" + ex.InnerException.Message;
                    MessageBox.Show(this, s, appName, MessageBoxButton.OK, MessageBoxImage.Error);
                    signveryfied = false;

                }
            
            return signveryfied;
        }



        /// <summary>
        /// Builds the full target path: abbreviates the author, drops series pieces that have no
        /// value, joins the pattern, adds the old extension, replaces forbidden characters and
        /// prefixes the folder part.
        /// </summary>
        private string getNewName(epubMeta meta)
        {
            string author = meta.Author;
            // An empty author skips abbreviation, so the split below never sees an empty string.
            if (!author.Equals(""))
            { 
                if (!(rbAsIs.IsChecked == true))
                {
                    // Empty entries are dropped, so repeated spaces do not produce empty name
                    // parts.
                    string[] authorparts = author.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Keep first name: "Anna Maria Smith" becomes "Anna M.S.". A single-word
                    // author stays that word.
                    if (rbFirst.IsChecked == true)
                    {
                        author = authorparts[0] + (authorparts.Length > 1 ? " " : "");
                        for (int i = 1; i < authorparts.Length; i++)
                            author += authorparts[i].Substring(0, 1) + ".";
                    }
                    // Keep last name: "Anna Maria Smith" becomes "A.M. Smith". A single-word
                    // author stays that word.
                    if (rbLast.IsChecked == true)
                    {
                        author = "";
                        for (int i = 0; i < authorparts.Length - 1; i++)
                        {
                            author += authorparts[i].Substring(0, 1) + ".";
                        }
                        // The final part is always kept whole; initials come only from the parts
                        // before it.
                        author += (authorparts.Length > 1 ? " " : "") + authorparts[authorparts.Length - 1];
                    }
                }
            }
            
            // Pattern pieces alternate between token names and literal text such as separators or
            // brackets.
            string[] pattern = userPrefs.pattern.Split(';');
            string[] tokens = new string[] { "Author", "Book title", "Series name", "Series #", "Published", "Published - year only" };

            // When the book has no series, "Series name" and the literal text tied to it are
            // blanked so no stray separators remain. Example: Author, " ", "[", Series name, "]",
            // " - ", Book title becomes "Author - Title".
            if (userPrefs.pattern.Contains("Series name") && meta.Series == "") // remove subpattern
            {
                // The element must equal the token exactly; a pattern lacking it gives -1 and
                // neither branch runs.
                int i = Array.IndexOf(pattern, "Series name");
                // At the start, literals after the token are blanked up to the next token.
                if (i == 0)
                {
                    while (i < pattern.Length - 1)
                    {
                        i++;
                        if (tokens.Contains(pattern[i]))
                        {
                            break;
                        }
                        pattern[i] = "";
                    }
                }
                else
                if (i > 0)
                {
                    int j = i;
                    int k = i;
                    bool bracket = false;
                    // Walks back, blanking literals up to the previous token and noting whether
                    // one of them is exactly "(" or "[".
                    while (i > 0)
                    {
                        i--;
                        if (!bracket && (pattern[i] == "(" || pattern[i] == "["))
                            bracket = true;
                        if (tokens.Contains(pattern[i]))
                        {
                            break;
                        }
                        pattern[i] = "";
                    }
                    bool bTrim = true;
                    // Walks forward to the next token; a closing bracket met on the way is blanked
                    // only if an opening one was removed, and other literals after the token are
                    // kept.
                    while (j < pattern.Length - 1)
                    {
                        j++;

                        if (bracket && (pattern[j] == ")" || pattern[j] == "]"))
                            pattern[j] = "";
                        if (tokens.Contains(pattern[j]))
                        {
                            bTrim = false;
                            break;
                        }
                    }

                    // No token follows, so everything from the series token to the end is blanked,
                    // trailing literals included.
                    if (bTrim)
                    {
                        for (int m = k; m < pattern.Length; m++)
                            pattern[m] = "";
                    }
                }
            }
            // Same removal rules as the series name block, applied to "Series #" when the book has
            // no series number.
            if (userPrefs.pattern.Contains("Series #") && meta.SeriesNum == "") // remove subpattern
            {
                int i = Array.IndexOf(pattern, "Series #");
                if (i == 0)
                {
                    while (i < pattern.Length - 1)
                    {
                        i++;
                        if (tokens.Contains(pattern[i]))
                        {
                            break;
                        }
                        pattern[i] = "";
                    }
                }
                else
                if (i > 0)
                {
                    int j = i;
                    int k = i;
                    bool bracket = false;
                    while (i > 0)
                    {
                        i--;
                        if (!bracket && (pattern[i] == "("  || pattern[i] == "["))
                            bracket = true;
                        if (tokens.Contains(pattern[i]))
                        {
                            break;
                        }
                        pattern[i] = "";
                    }
                    bool bTrim = true;
                    while (j < pattern.Length-1)
                    {
                        j++;

                        if (bracket && (pattern[j] == ")" || pattern[j] == "]"))
                            pattern[j] = "";
                        if (tokens.Contains(pattern[j]))
                        {
                            bTrim = false;
                            break;
                        }
                    }

                    if (bTrim)
                    {
                        for (int m = k; m < pattern.Length; m++)
                            pattern[m] = "";
                    }
                }
            }
            string newname = "";
            // Tokens become metadata, every other piece is copied as written; blanked pieces add
            // nothing.
            foreach (string p in pattern)
            {
                switch (p)
                {
                    case "Author": newname += author; break;
                    case "Book title": newname += meta.Title; break;
                    case "Series name": newname += meta.Series; break;
                    case "Series #": newname += meta.SeriesNum; break;
                    case "Published":
                        newname += meta.Published;
                        break;
                    case "Published - year only":
                        newname += meta.Year;
                        break;
                    default:
                        newname += p;
                        break;
                }
            }
            // The extension comes from the current file name, so the book keeps its format.
            newname += Path.GetExtension(meta.File);
            // Split and join turn each forbidden character into "_", e.g. "Why? Now" becomes "Why_
            // Now".
            newname = string.Join("_", newname.Split(Path.GetInvalidFileNameChars()));
            newname = string.Join("_", newname.Split(Path.GetInvalidPathChars()));
            // Result is folder of the current file, then series folder and series-number folder
            // when the option is on, then the name, e.g. C:\Books\Dune\2\name.epub.
            newname = Path.GetDirectoryName(meta.FileName) + ((chkCreateFolder.IsChecked == true) ? "\\" + FolderSegment(meta.Series) : "") + "\\" + ((chkCreateFolder.IsChecked == true) ? FolderSegment(meta.SeriesNum) + "\\" : "") + newname;
            return newname;
        }

        /// <summary>
        /// Turns a series name or number into one folder name: null or empty is returned as is,
        /// forbidden characters become "_", and a value made only of spaces and dots has its dots
        /// replaced, so ".." becomes "__" instead of meaning the parent folder.
        /// </summary>
        private static string FolderSegment(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            string segment = string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
            if (segment.Trim(' ', '.').Length == 0)
                segment = segment.Replace('.', '_');
            return segment;
        }



        private void rbAsIs_Checked(object sender, RoutedEventArgs e)
        {
            // Refreshes the preview so the new abbreviation choice shows at once.
            if (lvBoooks.SelectedItems.Count==1)
                lblNewName.Content = Path.GetFileName(getNewName(((epubMeta)lvBoooks.SelectedItem)));
        }

        private void Window_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Only file drops are accepted; anything else shows the no-drop cursor.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
                e.Effects = System.Windows.DragDropEffects.Copy;
            else
                e.Effects = System.Windows.DragDropEffects.None;
        }

        private void Window_Drop(object sender, System.Windows.DragEventArgs e)
        {
            string[] filenames = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop, true);
            // Dropped files go through the same loading and filtering as the open dialog.
            LoadFiles(filenames);
        }

        private void stsWarning_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the purchase page in the default browser when the unregistered warning is
            // clicked.
            Process.Start("https://prironix.example/purchase?epubtool");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Position and size are truncated to whole pixels; Window_Loaded ignores values of
            // zero or less when reading them back.
            userPrefs.LocationX = (int)Left;
            userPrefs.LocationY = (int)Top;
            userPrefs.Width = (int)this.Width;
            userPrefs.Height = (int)this.Height;
            userPrefs.chkCreateFolder = (bool)chkCreateFolder.IsChecked;

            // Writes the same 0, 1, 2 codes that Window_Loaded maps back to the radio buttons.
            if ((bool)rbAsIs.IsChecked) userPrefs.abbreviate = 0;
            if ((bool)rbFirst.IsChecked) userPrefs.abbreviate = 1;
            if ((bool)rbLast.IsChecked) userPrefs.abbreviate = 2;

            userPrefs.SaveSettings();
        }


        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            windowEdit w = new windowEdit();
            w.Owner = this;
            // The dialog receives the listed object itself, not a copy.
            w._meta = (epubMeta)lvBoooks.SelectedItem;
            if ((bool)w.ShowDialog())
            {
                // The edited values are copied into a new object that replaces the list slot, so
                // the row is rebuilt with the new values.
                epubMeta meta = new epubMeta();

                meta.Author = w._meta.Author;
                meta.Description = w._meta.Description;
                meta.Title = w._meta.Title;
                meta.SeriesNum = w._meta.SeriesNum;
                meta.Series = w._meta.Series;
                meta.Year = w._meta.Year;
                meta.Published = w._meta.Published;
                meta.Error = w._meta.Error;
                meta.File = w._meta.File;
                meta.FileName = w._meta.FileName;

                lvBoooks.Items[lvBoooks.SelectedIndex] = meta;

                // Replacing the item can change the selection, so the preview is refreshed only
                // when one entry is still selected.
                if (lvBoooks.SelectedItems.Count == 1)
                    lblNewName.Content = Path.GetFileName(getNewName(lvBoooks.SelectedItem as epubMeta));
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Always removes the first selected item, because removing an item also shrinks
            // SelectedItems and enumerating it with foreach while removing would throw.
            while (lvBoooks.SelectedItems.Count>0)
            {
                lvBoooks.Items.Remove(lvBoooks.SelectedItems[0]);
            }
        
        }

        private void btnClearList_Click(object sender, RoutedEventArgs e)
        {
            lvBoooks.Items.Clear();
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            string newName = "";
            // Each selected entry is renamed on its own; a failure is recorded on that entry and
            // the loop continues.
            foreach (var bookobject in lvBoooks.SelectedItems)
            {
                epubMeta book = bookobject as epubMeta;
                if (book != null)
                {
                    if (stsWarning.IsVisible)
                    {
                        // When the free renames are used up the whole loop stops at once and the
                        // closing "Done!" message is not shown.
                        if (userPrefs.remaining<1)
                        {
                            MessageBox.Show(this, "You have reached your limit of free renames.", appName, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                    try
                    {
                        // The old error is cleared first, so the entry only shows an error if this
                        // attempt fails.
                        book.Error = "";
                        string oldName = book.FileName;
                        newName = getNewName(book);
                        // The folder the new name lies in (series, then series number) must exist
                        // before File.Move, which does not create missing folders.
                        if (chkCreateFolder.IsChecked==true)
                            Directory.CreateDirectory(Path.GetDirectoryName(newName));
                        // File.Move throws if the target already exists, which lands in the catch
                        // below.
                        File.Move(oldName, newName);
                        // Updating the entry lets later previews and renames start from the new
                        // path.
                        book.File = Path.GetFileName(newName);
                        book.FileName = newName;
                        if (stsWarning.IsVisible)
                        {
                            // Decremented only after a successful move, so failed renames do not
                            // use up the free count.
                            userPrefs.remaining--; 
                            stsRemain.Text = "books left to rename: " + userPrefs.remaining.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        book.Error = ex.Message;
                        // FileName still holds the old path here, because it is only updated after
                        // a successful move.
                        MessageBox.Show(this, "Unable to rename file " + book.FileName + " to \r\n " + newName + "  \r\n \r\nReason: " + ex.Message + " ", appName, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            MessageBox.Show(this, "Done!", appName, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnPatternEdit_Click(object sender, RoutedEventArgs e)
        {
            windowPattern w = new windowPattern();
            w.Owner = this;
            // The dialog edits the ';'-separated form; only OK replaces the stored pattern.
            w._pattern = userPrefs.pattern;

            if ((bool)w.ShowDialog())
            {
                userPrefs.pattern = w._pattern;
                lblPattern.Content = userPrefs.pattern.Replace(";", "");

                if (lvBoooks.SelectedItems.Count == 1)
                    lblNewName.Content = Path.GetFileName(getNewName(lvBoooks.SelectedItem as epubMeta));

            }
        }

        private void lvBoooks_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The handler ignores its arguments, so null can be passed.
            if (lvBoooks.SelectedItem != null)
                btnEdit_Click(null, null);
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            windowAbout w = new windowAbout();
            w.Owner = this;
            w.txtDescription.Text = "Registered to: \r\n" + reginfo;
            // The register button shows only while reginfo still holds its default text, meaning
            // no stored license has verified.
            if (reginfo == "This copy is not registered yet")
                w.btnRegister.Visibility = Visibility.Visible;
            else
                w.btnRegister.Visibility = Visibility.Hidden;

            if ((bool)w.ShowDialog())
            {

                // The chosen license file goes through LoadFiles, the same path as a dropped or
                // opened .license file.
                LoadFiles(new string[] { w.licenseFile });
            }

        }

        private void btnManually_Click(object sender, RoutedEventArgs e)
        {
            windowInput w = new windowInput();
            w.Owner = this;
            w.Prompt.Text = "Please, specify new file name:";
            w.Title = appName;
            // Only the base name is edited; the folder and the extension are kept.
            w.txtInput.Text = Path.GetFileNameWithoutExtension(((epubMeta)lvBoooks.SelectedItem).File);

            if ((bool)w.ShowDialog())
            {

                epubMeta book = (epubMeta)lvBoooks.Items[lvBoooks.SelectedIndex];

                // The typed text is used as entered; characters Windows rejects or an existing
                // target make File.Move throw, which the catch reports.
                string newName = Path.GetDirectoryName(book.FileName) + "\\" + w.txtInput.Text + Path.GetExtension(book.FileName);

                try
                {
                    File.Move(book.FileName, newName);
                    // The entry is updated only after the move succeeds, so it keeps pointing at
                    // the real file.
                    book.File = Path.GetFileName(newName);
                    book.FileName = newName;

                }
                catch (Exception ex)
                {

                    MessageBox.Show(this, "Unable to rename file. \r\n\r\n Reason: " + ex.Message, appName, MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }

        }

    }
}
