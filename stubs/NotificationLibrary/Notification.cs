// Stand-in for the maker's NotificationLibrary: toast windows at the bottom right of the screen.
// Each toast shows the app icon and name, the avatar (or the initials on a coloured circle), the title, the text
// and the thumbnail; a click closes it and gives its json to the registered callback.
// Call it on a UI thread.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace NotificationLibrary
{
    public static class Notification
    {
        private const double ToastWidth = 340;
        private const double Gap = 10;

        private static Action<string> callBack;
        private static readonly List<Window> toasts = new List<Window>();

        public static void SetCallBack(Action<string> callBack)
        {
            Notification.callBack = callBack;
        }

        /// <summary>
        /// Shows a toast with the initials on a circle of backColor. Returns one line (the title) per toast on screen.
        /// </summary>
        public static IEnumerable<string> InsertNotification(BitmapImage icon, string appName, string title, string message, string initials, string json, Color backColor, BitmapImage thumb)
        {
            Grid avatar = new Grid { Width = 40, Height = 40 };
            avatar.Children.Add(new Ellipse { Fill = new SolidColorBrush(backColor) });
            avatar.Children.Add(new TextBlock
            {
                Text = initials,
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            });
            ShowToast(icon, appName, avatar, title, message, json, thumb);
            return toasts.Select(t => t.Title).ToList();
        }

        /// <summary>
        /// Shows a toast with an avatar image. Returns one line (the title) per toast on screen.
        /// </summary>
        public static IEnumerable<string> InsertNotificationWithAvatar(BitmapImage icon, string appName, BitmapImage avatar, string groupName, string text, string json, BitmapImage thumb)
        {
            Image avatarImage = new Image { Source = avatar, Width = 40, Height = 40 };
            ShowToast(icon, appName, avatarImage, groupName, text, json, thumb);
            return toasts.Select(t => t.Title).ToList();
        }

        private static void ShowToast(BitmapImage icon, string appName, FrameworkElement avatar, string title, string text, string json, BitmapImage thumb)
        {
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            header.Children.Add(new Image { Source = icon, Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0) });
            header.Children.Add(new TextBlock { Text = appName, Foreground = Brushes.Gray, VerticalAlignment = VerticalAlignment.Center });

            StackPanel texts = new StackPanel { Margin = new Thickness(10, 0, 10, 0) };
            texts.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, TextTrimming = TextTrimming.CharacterEllipsis });
            texts.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxHeight = 60, TextTrimming = TextTrimming.CharacterEllipsis });

            Image thumbImage = new Image { Source = thumb, MaxWidth = 60, MaxHeight = 60, VerticalAlignment = VerticalAlignment.Top };

            Grid body = new Grid();
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            avatar.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(avatar, 0);
            Grid.SetColumn(texts, 1);
            Grid.SetColumn(thumbImage, 2);
            body.Children.Add(avatar);
            body.Children.Add(texts);
            body.Children.Add(thumbImage);

            StackPanel content = new StackPanel { Margin = new Thickness(12) };
            content.Children.Add(header);
            content.Children.Add(body);

            Rect workArea = SystemParameters.WorkArea;
            Window toast = new Window
            {
                Title = title,
                Content = content,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                Width = ToastWidth,
                SizeToContent = SizeToContent.Height,
                Background = new SolidColorBrush(Color.FromRgb(0xF2, 0xF2, 0xF2)),
                Cursor = Cursors.Hand,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Left = workArea.Right - ToastWidth - Gap,
                Top = workArea.Bottom
            };
            toast.MouseLeftButtonUp += (sender, e) =>
            {
                toast.Close();
                callBack?.Invoke(json);
            };
            toast.SizeChanged += (sender, e) => Restack();
            toast.Closed += (sender, e) =>
            {
                toasts.Remove(toast);
                Restack();
            };

            toasts.Add(toast);
            toast.Show();
            Restack();
        }

        /// <summary>
        /// Places the toasts from the bottom right of the work area upwards, the oldest at the bottom.
        /// </summary>
        private static void Restack()
        {
            Rect workArea = SystemParameters.WorkArea;
            double bottom = workArea.Bottom - Gap;
            foreach (Window toast in toasts)
            {
                bottom -= toast.ActualHeight;
                toast.Left = workArea.Right - ToastWidth - Gap;
                toast.Top = bottom;
                bottom -= Gap;
            }
        }
    }
}
