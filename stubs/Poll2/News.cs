// Stand-in for the maker's Poll2 library: the news card (image, title, subtitle, description, lines)
// with a button and a download progress bar.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Poll2
{
    public class News : UserControl
    {
        /// <summary>
        /// Raised by a click on the button, with the button's text.
        /// </summary>
        public event Action<string> ButtonClicked;

        private readonly Button button = new Button { Content = "Install", Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };
        private readonly ProgressBar progress = new ProgressBar { Minimum = 0, Maximum = 100, Height = 6, Margin = new Thickness(0, 6, 0, 0), Visibility = Visibility.Collapsed };

        public News(string title, string sub, string des, List<string> list, string imagePath)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            BitmapImage image = loadImage(imagePath);
            if (image != null)
                panel.Children.Add(new Image { Source = image, MaxHeight = 200, Margin = new Thickness(0, 0, 0, 6) });
            panel.Children.Add(new TextBlock { Text = title, FontSize = 16, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = sub, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = des, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 4) });
            if (list != null)
            {
                foreach (string line in list)
                    panel.Children.Add(new TextBlock { Text = line, TextWrapping = TextWrapping.Wrap });
            }
            panel.Children.Add(button);
            panel.Children.Add(progress);
            Content = panel;

            button.Click += (sender, e) => ButtonClicked?.Invoke(button.Content.ToString());
        }

        public void setButtonText(string text)
        {
            button.Content = text;
        }

        /// <summary>
        /// Shows the download progress, percent from 0 to 100.
        /// </summary>
        public void update_progress(int percent)
        {
            progress.Visibility = Visibility.Visible;
            progress.Value = percent;
        }

        /// <summary>
        /// The image at imagePath (file path or URI), or null when there is none or it can't be loaded.
        /// The caller passes the news line of the image, "-i " then the path.
        /// </summary>
        private static BitmapImage loadImage(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath))
                return null;
            if (imagePath.StartsWith("-i "))
                imagePath = imagePath.Substring(3);
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(imagePath, UriKind.Absolute);
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
