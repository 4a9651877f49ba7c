using System.Windows.Controls;

namespace ChatWpfLibrary
{
    /// <summary>
    /// Interaction logic for AudioDownloadAnimation.xaml
    /// </summary>
    public partial class AudioDownloadAnimation : UserControl
    {
        public AudioDownloadAnimation()
        {
            InitializeComponent();
        }
    }
}
