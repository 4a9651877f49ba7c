/*
 * Hosts a borderless settings window. The constructor makes a SettingsViewModel the DataContext,
 * publishes the window through the static SettingsContext and shows panel 0 in Container. Each
 * sidebar handler highlights its own button through SwitchBackgroundColor, then asks the view
 * model to place the panel with the given index into Container. The index does not follow button
 * order: the functionality handler passes 2 and the log handler passes 1.
 */
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

namespace ChatWpfLibrary
{
    /// <summary>
    /// Lógica de interacción para SettingsChat.xaml
    /// </summary>
    public partial class SettingsChat : Window
    {
        /// <summary>
        /// Points at the most recently constructed window and is reset to null when that window
        /// closes, so null means no open settings window was recorded.
        /// </summary>
        public static SettingsChat SettingsContext;
        private readonly SettingsViewModel settings;

        /// <summary>
        /// Stays null until the first button click, when it is taken to be Button_Layout, the
        /// button that matches panel 0 shown at startup.
        /// </summary>
        private Button LastButtonSelected;

        public SettingsChat()
        {
            Logger.D("> Init components");
            InitializeComponent();

            SettingsContext = this;

            Logger.D("> Init settings view model");
            settings = new SettingsViewModel();
            DataContext = settings;

            Logger.D("> Set windows chrome");
            // A caption height of 0 removes the system title bar, so dragging relies on
            // Grid_PreviewMouseLeftButtonDown and closing on CloseButton_Click.
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = 0,
                GlassFrameThickness = new Thickness(5),
                NonClientFrameEdges = NonClientFrameEdges.None,
                UseAeroCaptionButtons = false
            });
            this.Closed += Window_Closed;

            Logger.D("> Set user control");
            // Without a Container the constructor returns early and no initial panel is loaded.
            if (this.Container == null)
                return;
            settings.setUserControl(0, this.Container);
            Logger.D("> End init components");
        }

        public void Window_Closed(object sender, EventArgs e)
        {
            SettingsContext = null;
        }

        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        private void SwitchBackgroundColor(Button button)
        {
            if (LastButtonSelected == null)
                LastButtonSelected = Button_Layout;

            LastButtonSelected.Background = new SolidColorBrush(Colors.Transparent);
            // The ARGB value gives a faint, mostly transparent grey highlight.
            button.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#11999999"));

            LastButtonSelected = button;
        }

        private void ButtonLayout(object sender, RoutedEventArgs e)
        {
            SwitchBackgroundColor((Button)sender);

            settings.setUserControl(0, this.Container);
        }

        private void ButtonFunctionality(object sender, RoutedEventArgs e)
        {
            SwitchBackgroundColor((Button)sender);

            settings.setUserControl(2, this.Container);
        }

        private void ButtonLog(object sender, RoutedEventArgs e)
        {
            SwitchBackgroundColor((Button)sender);

            settings.setUserControl(1, this.Container);
        }
    }
}
