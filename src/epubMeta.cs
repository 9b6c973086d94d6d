/*
 * Holds the metadata read from one ebook file and raises PropertyChanged from most setters, so
 * bound views see new values. Error drives HasError: any value other than "" makes HasError true,
 * and both change notices are raised together. EbookType is a plain property with no notice.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ePub_Quick_Rename_Tool_WPF
{
    public class epubMeta : INotifyPropertyChanged
    {
        private string file = "";
        private string filename = "";
        private string author = "";
        private string title = "";
        private string description = "";
        private string seriesnum = "";
        private string series = "";
        private string published = "";
        private string year = "";
        private string error = "";
        /// <summary>
        /// Only the Error setter writes haserror. HasError has no setter, so the flag always
        /// matches the last value given to Error.
        /// </summary>
        private bool haserror = false;
        /// <summary>
        /// ebooktype starts as null while every other string field starts as "", so readers of
        /// EbookType must allow for null until it is set.
        /// </summary>
        private string ebooktype = null;
        

        public string File
        {
            get { return file; }
            set
            {
                file = value;
                OnPropertyChanged("File");
            }

        }
        public string Author
        {
            get { return author; }
            set
            {
                author = value;
                OnPropertyChanged("Author");
            }

        }
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }

        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }

        }

        public string Series
        {
            get { return series; }
            set
            {
                series = value;
                OnPropertyChanged("Series");
            }

        }

        public string SeriesNum
        {
            get { return seriesnum; }
            set
            {
                seriesnum = value;
                OnPropertyChanged("SeriesNum");
            }

        }
        public string Published
        {
            get { return published; }
            set
            {
                published = value;
                OnPropertyChanged("Published");
            }

        }
        public string Year
        {
            get { return year; }
            set
            {
                year = value;
                OnPropertyChanged("Year");
            }

        }

        public string Error    
        {
            get { return error; }
            set
            {
                error = value;
                // The test is an exact match with "". A null or a whitespace value such as " "
                // therefore counts as an error and sets HasError to true.
                if(error == "")
                {
                    haserror = false;
                }
                else
                {
                    haserror = true;
                }
                OnPropertyChanged("Error");
                // HasError is announced here by name because it has no setter of its own to raise
                // the event.
                OnPropertyChanged("HasError");
            }

        }


        public string FileName
        {
            get { return filename; }
            set
            {
                filename = value;
                OnPropertyChanged("FileName");
            }

        }

        public bool HasError
        {
            get { return haserror; }


        }

        public string EbookType
        {
            get { return ebooktype; }
            set
            {
                // Unlike the other setters this raises no PropertyChanged, so views bound to
                // EbookType are not told when it changes.
                ebooktype = value;
            }


        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills prop with the calling member's name when the argument is left
        /// out. The setters above pass their names explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
