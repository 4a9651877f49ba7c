/*
 * Holds a file picked for sending: its path, display name, a type code and the shell icon tied to
 * the file. Both constructors set the type before calling Init, which fills in the name and icon
 * from the path.
 */
namespace ChatWpfLibrary.objects
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;

    public class DropFile
    {
        public DropFile(string path)
        {
            // Without an explicit type, the file gets MessageModel.FILE_TYPE.
            this.extension = Domain.Models.MessageModel.FILE_TYPE;
            Init(path);
        }

        public DropFile(string path, int extension)
        {
            this.extension = extension;
            Init(path);
        }

        public void Init(string path)
        {
            AbsolutePath = path;
            // A path starting with http is kept whole as the name; Path.GetFileName would keep
            // only its last segment.
            NameFile = path.StartsWith("http") ? path : Path.GetFileName(path);

            // Only FileNotFoundException and ArgumentException are caught; they are written to the
            // console and ImageFile stays null. Other exceptions propagate.
            try
            {
                ImageFile = Imaging.CreateBitmapSourceFromHIcon(Icon.ExtractAssociatedIcon(path).Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception e) when (e is FileNotFoundException || e is ArgumentException)
            {
                Console.WriteLine(e.Message);

            }
        }

        public String NameFile { get; set; }

        public String AbsolutePath { get; set; }

        public BitmapSource ImageFile { get; set; }

        public int extension { get; set; }

        
    }
}
