/*
 * Shows settings.listBackgroundImages in a list for picking a background image. Hovering an item
 * animates its shadow depth. Clicking an item saves the item's Tag path as the BACKGROUND_IMAGE
 * setting, applies it as an internal-image background and closes the container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ChatWpfLibrary.ViewModels;

namespace ChatWpfLibrary.UserControlPage
{
	/// <summary>
	/// Interação lógica para InternalImagePicker.xam
	/// </summary>
	public partial class InternalImagePicker
	{
		private readonly SettingsViewModel settings;

		public InternalImagePicker(SettingsViewModel settings)
		{
			this.settings = settings;
			InitializeComponent();
			listView.ItemsSource = settings.listBackgroundImages;
		}

		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			settings.CloseContainer();
		}

		private void GradientBackgroundBorder_MouseEnter(object sender,
			MouseEventArgs e)
		{
			ElevationAnimation((Border) sender, true, false);
		}

		private void GradientBackgroundBorder_MouseLeave(object sender,
			MouseEventArgs e)
		{
			ElevationAnimation((Border) sender, false, false);
		}

		private void GradientBackgroundBorder_MouseLeftButtonUp(object sender,
			MouseButtonEventArgs e)
		{
			var path = ((Border) sender).Tag.ToString();
			// The path is stored as a setting first and then applied as the INTERNAL_IMAGE
			// background.
			settings.ChatManager.updateSettings(ChatManager.BACKGROUND_IMAGE, path);
			settings.ChatManager.UpdateBackground((int)ChatManager.TypeBackground.INTERNAL_IMAGE, path);
			settings.CloseContainer();

		}

		/// <summary>
		/// Moving up animates the depth from 0 to 8, or to 10 when selected. Moving down goes back
		/// to 0. Every caller here passes selected as false, so the range in use is 0 to 8 over 0.2
		/// s.
		/// </summary>
		private void ElevationAnimation(Border border, bool up, bool selected)
		{
			var elevateAnimation = new DoubleAnimation
			{
				From = up ? 00 : selected ? 10 : 8,
				To = up ? (selected ? 10 : 8) : 00,
				Duration = System.TimeSpan.FromSeconds(0.2)
			};

			var elevateStoryBoard = new Storyboard
			{
				Children = {elevateAnimation}
			};

			Storyboard.SetTarget(elevateAnimation, border);
			// For this path to resolve, the Border's Effect must be a DropShadowEffect.
			Storyboard.SetTargetProperty(elevateAnimation, new PropertyPath("(Border.Effect).(DropShadowEffect.ShadowDepth)"));
			elevateStoryBoard.Begin();
		}
	}
}
