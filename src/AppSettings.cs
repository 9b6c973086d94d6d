using System;
using Microsoft.Win32;

namespace ePub_Quick_Rename_Tool_WPF
{
    /// <summary>
    /// Options kept between runs: one registry value per field, named after it, under
    /// HKEY_CURRENT_USER\ + MainWindow.regPath. Fields not stored yet keep their defaults.
    /// </summary>
    class AppSettings
    {
        public int Width = 0;
        public int Height = 0;
        public int LocationX = 0;
        public int LocationY = 0;
        // 0 as is, 1 keep first name, 2 keep last name.
        public int abbreviate = 0;
        // Free renames left while the copy is not registered.
        public int remaining = 50;
        public bool chkCreateFolder = false;
        // The ';'-separated element list that windowPattern reads and writes.
        public string pattern = "Author; ;-; ;Book title";

        public void ReadSettings()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(MainWindow.regPath, false))
            {
                if (key == null) return;
                Width = Convert.ToInt32(key.GetValue("Width", Width));
                Height = Convert.ToInt32(key.GetValue("Height", Height));
                LocationX = Convert.ToInt32(key.GetValue("LocationX", LocationX));
                LocationY = Convert.ToInt32(key.GetValue("LocationY", LocationY));
                abbreviate = Convert.ToInt32(key.GetValue("abbreviate", abbreviate));
                remaining = Convert.ToInt32(key.GetValue("remaining", remaining));
                chkCreateFolder = Convert.ToBoolean(key.GetValue("chkCreateFolder", chkCreateFolder));
                pattern = key.GetValue("pattern", pattern).ToString();
            }
        }

        public void SaveSettings()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MainWindow.regPath, true))
            {
                key.SetValue("Width", Width);
                key.SetValue("Height", Height);
                key.SetValue("LocationX", LocationX);
                key.SetValue("LocationY", LocationY);
                key.SetValue("abbreviate", abbreviate);
                key.SetValue("remaining", remaining);
                key.SetValue("chkCreateFolder", chkCreateFolder);
                key.SetValue("pattern", pattern);
            }
        }
    }
}
