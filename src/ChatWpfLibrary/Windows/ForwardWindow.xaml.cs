/*
 * Window that lets the user pick contacts and forward messages to them, passing every user action
 * to a ForwardViewModel. The constructor binds the view model and asks it for the contact list.
 * Clicking a list item toggles that contact's selection, clicking its image removes it from the
 * selection, typing filters the list, and the send button forwards the messages and closes the
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.ViewModels;

namespace ChatWpfLibrary
{
    /// <summary>
    /// Логика взаимодействия для ForwardWindow.xaml
    /// </summary>
    public partial class ForwardWindow : Window
    {
        private readonly string LOG_NAME = "ForwardWindow";
        private readonly ForwardViewModel forwardViewModel;
        public static ForwardWindow MainContext;

        public ForwardWindow(ForwardViewModel forwardViewModel)
        {
            InitializeComponent();
            Logger.D("Initialize component", LOG_NAME);
            // The static field always points to the most recently built instance, even after that
            // window is closed.
            MainContext = this;
            this.forwardViewModel = forwardViewModel;
            DataContext = forwardViewModel;
            forwardViewModel.RequestListFromDelphi();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;

            if (textbox == null)
                return;

            forwardViewModel.SerachText(textbox.Text);
        }

        private void Button_Click_TEST(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (button == null)
                return;

            if (button.DataContext is not ContactModel model)
                return;
        }

        private void ContactList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListViewItem;

            if (item == null) 
                return;

            if (item.DataContext is not ContactModel contact)
                return;
            
            // The flag is changed before the view model is told, so ContactSelected sees the new
            // state.
            contact.IsSelected = !contact.IsSelected;
            forwardViewModel.ContactSelected(contact);
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var img = sender as Image;
            
            if (img == null)
                return;

            if (img.DataContext is not ContactModel model)
                return;

            // Always deselects rather than toggling, so the image acts as a remove button for a
            // chosen contact.
            model.IsSelected = false;
            forwardViewModel.ContactSelected(model);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Logger.D("Button clicked, start forwarding", null);
            forwardViewModel.SendMessages();
            // Closes right after handing off the send, without waiting for it to finish.
            Close();
        }
    }
}
