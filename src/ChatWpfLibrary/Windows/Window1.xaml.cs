/*
 * Small window that places itself in the bottom-right corner of the desktop work area.
 */
using System.Windows;

namespace ChatWpfLibrary
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var desktopWorkingArea = SystemParameters.WorkArea;
            // Example: with a work area right edge of 1920 and a width of 300, Left is 1920 - 300
            // - 15 = 1605, leaving a 15-pixel gap.
            Left = desktopWorkingArea.Right - Width - 15;
            Top = desktopWorkingArea.Bottom - Height - 15;
        }
    }
}
