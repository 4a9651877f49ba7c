/*
 * A side menu that animates open once it has loaded. It slides SearchButton and SettingsButton in
 * one after the other and fades GridBackground in. Its buttons forward to mainViewModel, and a
 * click on the grid closes the container.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ChatWpfLibrary.ViewModels;

namespace ChatWpfLibrary.UserControlPage
{
	/// <summary>
	/// Interação lógica para SideMenu.xam
	/// </summary>
	public partial class SideMenu
	{
		private const int AnimationSpeedMs = 220;

		private MainViewModel mainViewModel;
		private ChatManager _chat;
		/// <summary>
		/// Falls back to ChatManager.Instance on first read unless a value has been set.
		/// </summary>
		public ChatManager ChatManager
		{
			get
			{
				if (_chat == null)
				{
					_chat = ChatManager.Instance;
				}
				return _chat;
			}
			set => _chat = value;
		}
		/// <summary>
		/// Starts false and flips after each animation run. Running AnimateMenuOpening again would
		/// therefore play it in the closing direction.
		/// </summary>
		private bool sidePanelVisible;
		
		public SideMenu(MainViewModel mainViewModel)
		{
			
			this.mainViewModel = mainViewModel;

			InitializeComponent();
			Loaded += AnimateMenuOpening;
		}

		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			mainViewModel.CloseContainer();
		}
		
		private void ClickSettings(object sender, RoutedEventArgs e)
		{
			mainViewModel.ClickSettings();
		}
		
		private void SearchButtonClick(object sender, RoutedEventArgs e)
		{
			mainViewModel.SearchButtonClick();
		}
		
		private void AnimateMenuOpening(object sender, RoutedEventArgs e)
		{
			var storyboard = new Storyboard();
			// When opening (flag false), the panel is made visible before the animation starts.
			SidePanel.Visibility = sidePanelVisible ? Visibility.Collapsed : Visibility.Visible;

			for (var i = 0; i < 2; i++)
			{
				// When opening, i=0 moves SearchButton at 0 ms and i=1 moves SettingsButton at 80
				// ms. Each slides X from 25 to 0 over 220 ms, decelerating for most of the run.
				var buttonMoveAnimation =
					new DoubleAnimation
					{
						From = sidePanelVisible ? 0 : 25,
						To = sidePanelVisible ? 25 : 0,
						Duration = TimeSpan.FromMilliseconds(AnimationSpeedMs),
						AccelerationRatio = 0.1,
						DecelerationRatio = 0.9,
						BeginTime = TimeSpan.FromMilliseconds(i * 80)
					};

				switch (i)
				{
					case 0:
						Storyboard.SetTarget(buttonMoveAnimation, SearchButton);
						break;
					case 1:
						Storyboard.SetTarget(buttonMoveAnimation, SettingsButton);
						break;
				}
				
				storyboard.Children.Add(buttonMoveAnimation);

				// Each button's RenderTransform must be a TranslateTransform for this path to
				// resolve.
				Storyboard.SetTargetProperty(buttonMoveAnimation,
					new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			}
			
			// When opening, the background fades from 0.4 to 1.0 opacity over 0.18 s.
			var gridOpacityAnimation = new DoubleAnimation
			{
				From = sidePanelVisible ? 1.0 : 0.4,
				To = sidePanelVisible ? 0.4 : 1.0,
				Duration = TimeSpan.FromSeconds(0.18),
				AccelerationRatio = 0.2
			};

			storyboard.Children.Add(gridOpacityAnimation);
			Storyboard.SetTarget(gridOpacityAnimation, GridBackground);

			Storyboard.SetTargetProperty(gridOpacityAnimation, new PropertyPath("(UIElement.Opacity)"));

			storyboard.Begin();

			// Begin returns before the animation ends, so the flag is flipped to the new state
			// right away.
			sidePanelVisible = !sidePanelVisible;
		}
	}
}
