/*
 * Settings panel for two choices: Enter or Ctrl+Enter for sending, and the open or nothing option
 * for chat opening. Each click handler first repaints the pair of option borders, the chosen one
 * green and the other white, then passes the index to the SettingsViewModel given to the
 * constructor. The constructor paints the starting state from settings.ChatManager's stored
 * values, so the ViewModel must already hold a ChatManager.
 */
using ChatWpfLibrary.ViewModels;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using ChatWpfLibrary.Domain.Util;

namespace ChatWpfLibrary.Settings
{
    /// <summary>
    /// Logica di interazione per UserControlFunctionality.xaml
    /// </summary>
    public partial class UserControlFunctionality : UserControl
    {
        private SettingsViewModel settings;
        public UserControlFunctionality(SettingsViewModel settings)
        {
            InitializeComponent();
            this.settings = settings;
            // InitializeComponent has to run first so the named borders exist before they are
            // painted.
            ManageSendingComboSelection(settings.ChatManager.ComboToSendMessageType);
            ManageOpenChatSelection(settings.ChatManager.ComboToOpenChatType);
        }

        private void Button_Enter(object sender, RoutedEventArgs e)
        {
            ManageSendingComboSelection(0);
            settings.Button_Enter(sender, e);
        }

        private void Button_Enter_Ctrl(object sender, RoutedEventArgs e)
        {
            ManageSendingComboSelection(1);
            settings.Button_Enter_Ctrl(sender, e); 
        }

        private void ManageSendingComboSelection(int sendingCombo)
        {
            // 0 highlights Enter; any other value, not only 1, highlights Ctrl+Enter.
            if (sendingCombo == 0)
            {
                BorderEnter.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96C896"));
                BorderCtrlEnter.Background = new SolidColorBrush(Colors.White);

                // The return keeps the Ctrl+Enter painting below from overriding the Enter
                // highlight.
                return;
            }
            BorderCtrlEnter.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96C896"));
            BorderEnter.Background = new SolidColorBrush(Colors.White);
        }

        private void Button_OpenChat(object sender, RoutedEventArgs e)
        {
            ManageOpenChatSelection(0);
            // The view and the ViewModel both get the same index, with 0 for open and 1 for
            // nothing, so they stay in step.
            settings.button_openchat_type(0);
        }

        private void Button_Nothing(object sender, RoutedEventArgs e)
        {
            ManageOpenChatSelection(1);
            settings.button_openchat_type(1);
        }

        // Open or Nothing
        private void ManageOpenChatSelection(int type)
        {
            // 0 highlights the border named open; any other value highlights the one named
            // nothing.
            if (type == 0)
            {
                open.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96C896"));
                nothing.Background = new SolidColorBrush(Colors.White);

                return;
            }
            nothing.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96C896"));
            open.Background = new SolidColorBrush(Colors.White);
        }
    }
}
