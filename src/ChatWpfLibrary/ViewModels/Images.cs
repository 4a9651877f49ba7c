using System.Windows.Media.Imaging;
using System;

namespace ChatWpfLibrary.ViewModels
{
    public class Images
    {
        private static Images instance = null;
        private static readonly object padlock = new object();

        private static BitmapImage _contactImage = null;

        private BitmapImage _pauseImage = null;
        private BitmapImage _playImage = null;
        private BitmapImage _downloadImage = null;

        public static Images Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new Images();
                    }
                    return instance;
                }
            }
        }

        public BitmapImage PauseImage
        {
            get
            {
                if (_pauseImage == null)
                {
                    _pauseImage = new BitmapImage();
                    _pauseImage.BeginInit();
                    String path = "pack://application:,,,/ChatWpfLibrary;component/images/pause_personal.png";
                    _pauseImage.UriSource = new Uri(path, UriKind.Absolute);
                    _pauseImage.EndInit();
                }
                return _pauseImage;
            }
        }

        public BitmapImage PlayImage
        {
            get
            {
                if (_playImage == null)
                {
                    _playImage = new BitmapImage();
                    _playImage.BeginInit();
                    String path = "pack://application:,,,/ChatWpfLibrary;component/images/play_personal.png";
                    _playImage.UriSource = new Uri(path, UriKind.Absolute);
                    _playImage.EndInit();
                }
                return _playImage;
            }
        }

        public BitmapImage DownloadImage
        {
            get
            {
                if (_downloadImage == null)
                {
                    _downloadImage = new BitmapImage();
                    _downloadImage.BeginInit();
                    String path = "pack://application:,,,/ChatWpfLibrary;component/images/download_audio.png";
                    _downloadImage.UriSource = new Uri(path, UriKind.Absolute);
                    _downloadImage.EndInit();
                }
                return _downloadImage;
            }
        }
        public static BitmapImage ContactImage
        {
            get
            {
                if (_contactImage == null)
                {
                    _contactImage = new BitmapImage();
                    _contactImage.BeginInit();
                    String path = "pack://application:,,,/ChatWpfLibrary;component/images/rubrica.png";
                    _contactImage.UriSource = new Uri(path, UriKind.Absolute);
                    _contactImage.EndInit();
                }
                return _contactImage;
            }
        }
    }
}
