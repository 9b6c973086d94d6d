using System.Windows;

namespace ePub_Quick_Rename_Tool_WPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }

}
