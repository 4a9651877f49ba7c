/*
 * Window that shows long text bound to the main view model, using the chat's chosen font size.
 */
using System.Windows;
using ChatWpfLibrary.ViewModels;

namespace ChatWpfLibrary
{
    /// <summary>
    /// Interaction logic for LongTextReader.xaml
    /// </summary>
    public partial class LongTextReader : Window
    {
        public LongTextReader(MainViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            // The size is set in code after InitializeComponent, because the named elements only
            // exist once it has run.
            Name.FontSize = viewModel.ChatManager.CustomFontSize;
            Box.FontSize = viewModel.ChatManager.CustomFontSize;
        }
    }
}
