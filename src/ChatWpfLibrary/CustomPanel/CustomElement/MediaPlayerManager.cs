using ChatWpfLibrary.Domain.Util;

namespace ChatWpfLibrary
{
    /// <summary>
    /// Tracks the one active audio player for the process. getInstance takes no lock.
    /// </summary>
    internal class MediaPlayerManager
    {
        private static MediaPlayerManager instance;

        private MediaPlayerSample mediaPlayerSample;

        public static MediaPlayerManager getInstance()
        {
            if (instance == null)
            {
                instance = new MediaPlayerManager();
            }
            return instance;
        }

        /// <summary>
        /// Stops the previous player and resets its icon before recording the new one. Passing the
        /// current player leaves it playing.
        /// </summary>
        public void stopOther(MediaPlayerSample newMedia)
        {
            if (mediaPlayerSample != null && mediaPlayerSample != newMedia)
            {
                mediaPlayerSample.closeMediaPlayer();
                mediaPlayerSample.changeImageSource(start: false);
            }
            mediaPlayerSample = newMedia;
        }

        /// <summary>
        /// Stops the active player only when it belongs to that peer. The reference is kept.
        /// </summary>
        public void Clear(int peer)
        {
            if (mediaPlayerSample != null && mediaPlayerSample.peer_id == peer)
            {
                mediaPlayerSample.closeMediaPlayer();
                mediaPlayerSample.changeImageSource(start: false);
            }
        }
    }
}
