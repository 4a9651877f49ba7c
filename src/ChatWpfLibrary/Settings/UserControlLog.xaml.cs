/*
 * Log panel that binds its list to settings.LogList and passes clearing on to the
 * SettingsViewModel. It opens the log folder through Logger. Clicking an item opens the path held
 * in that item's StackPanel Tag with explorer.exe.
 */
using ChatWpfLibrary.objects;
using ChatWpfLibrary.ViewModels;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ChatWpfLibrary.Settings
{
    /// <summary>
    /// Logica di interazione per UserControlLog.xaml
    /// </summary>
    public partial class UserControlLog : UserControl
    {
        private SettingsViewModel settings;
        public UserControlLog(SettingsViewModel settings)
        {
            InitializeComponent();
            this.settings = settings;
            ListViewLog.ItemsSource = settings.LogList;
        }

        private void ClearLog(object sender, RoutedEventArgs e)
        {
            settings.ClearLog(sender,e);
        }

        private void OpenLog(object sender, RoutedEventArgs e)
        {
            Domain.Util.Logger.OpenFolder();
        }

        private void OnItemClick(object sender, MouseButtonEventArgs e)
        {
            var path = ((StackPanel)sender).Tag.ToString();

            // Only existing files are opened; a Tag naming a folder or a missing path does
            // nothing.
            if (System.IO.File.Exists(path))
            {
                Process.Start("explorer.exe", path);
            }
        }
    }
}
