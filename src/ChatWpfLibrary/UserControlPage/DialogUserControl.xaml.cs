/*
 * A confirmation dialog used for either forwarding files or deleting a message. The constructor
 * fills in the title, description and button text from mainViewModel according to the type. The
 * button then runs the matching action.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ChatWpfLibrary.ViewModels;

namespace ChatWpfLibrary.UserControlPage
{
	/// <summary>
	/// Interação lógica para DialogUserControl.xam
	/// </summary>
	public partial class DialogUserControl
	{
		public enum TYPE
		{
			FORWARD,
			DELETE
		};

		private readonly TYPE type;
		private readonly MainViewModel mainViewModel;

		public DialogUserControl(MainViewModel mainViewModel, TYPE type)
		{
			this.mainViewModel = mainViewModel;
			this.InitializeComponent();
			Title.Text = mainViewModel.alert_dialog;

			switch (type)
			{
				case TYPE.FORWARD:
					this.Description.Text = mainViewModel.FilesDescription;
					this.SendButton.Text = mainViewModel.FilesSendText;
					break;
				case TYPE.DELETE:
					this.Description.Text = mainViewModel.DialogDescriptionDelete;
					this.SendButton.Text = mainViewModel.DialogButtonDelete;
					break;
			}

			this.type = type;

		}


		/// <summary>
		/// FORWARD only calls SendDropFiles and does not close the container here. DELETE deletes
		/// the message and then closes the container.
		/// </summary>
		private void BtnSend_Click(object sender, RoutedEventArgs e)
		{
			switch (type)
			{
				case TYPE.FORWARD:
					mainViewModel.SendDropFiles();
					break;
				case TYPE.DELETE:
					mainViewModel.DeleteMsg();
					mainViewModel.CloseContainer();
					break;
			}
		}

		/// <summary>
		/// Clicking the grid closes the dialog without running any action.
		/// </summary>
		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			mainViewModel.CloseContainer();
		}
	}
}
