/*
 * Supplies shared bitmap images loaded from pack URIs in the ChatWpfLibrary assembly, each created
 * the first time its property is read and reused afterwards. The pause, play and download images
 * belong to a lazily created singleton guarded by a lock, while the contact image is static and
 * needs no instance.
 */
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

        /// <summary>
        /// The lock makes racing first reads agree on a single instance; every later read also
        /// takes the lock before returning it.
        /// </summary>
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

        /// <summary>
        /// BeginInit and EndInit bracket the UriSource assignment so the image loads with that
        /// source; the result is cached in the field for later reads.
        /// </summary>
        public BitmapImage PauseImage
        {
            get
            {
                if (_pauseImage == null)
                {
                    _pauseImage = new BitmapImage();
                    _pauseImage.BeginInit();
                    _pauseImage.UriSource = new Uri("pack://application:,,,/ChatWpfLibrary;component/images/pause_personal.png", UriKind.Absolute);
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
                    _playImage.UriSource = new Uri("pack://application:,,,/ChatWpfLibrary;component/images/play_personal.png", UriKind.Absolute);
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
                    _downloadImage.UriSource = new Uri("pack://application:,,,/ChatWpfLibrary;component/images/download_audio.png", UriKind.Absolute);
                    _downloadImage.EndInit();
                }
                return _downloadImage;
            }
        }
        /// <summary>
        /// Static and cached in a static field, so it can be read as Images.ContactImage without
        /// going through Instance.
        /// </summary>
        public static BitmapImage ContactImage
        {
            get
            {
                if (_contactImage == null)
                {
                    _contactImage = new BitmapImage();
                    _contactImage.BeginInit();
                    _contactImage.UriSource = new Uri("pack://application:,,,/ChatWpfLibrary;component/images/rubrica.png", UriKind.Absolute);
                    _contactImage.EndInit();
                }
                return _contactImage;
            }
        }
    }
}
