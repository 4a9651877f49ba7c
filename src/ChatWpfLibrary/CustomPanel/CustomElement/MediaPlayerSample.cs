using static ChatWpfLibrary.Connectors.DelegateClass;
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.ViewModels;
using NAudio.Wave;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace ChatWpfLibrary;

/// <summary>
/// Plays one audio message with NAudio and drives its slider and time texts. The file may still be
/// downloading when this is created.
/// </summary>
internal class MediaPlayerSample : IDisposable
{
    public enum ModeAudioStatus
    {
        PLAYABLE,
        BUSY,
        NOTEXISTS
    }

    private IWavePlayer wavePlayer;

    private WaveStream reader;

    private readonly DispatcherTimer _dispatcherTimer;

    private int duration;

    public string filePath;

    public int file_size;

    private string waveFormat;

    private TimeSpan positionOnPause = new TimeSpan(0L);

    private TimeSpan time;

    private TextBlock textBlockProgress;

    private TextBlock textBlockDuration;

    private Image image;

    private Slider slider;

    private string tag;

    public int peer_id;

    private int message_id;

    private bool playable = false;

    private bool isRunning = false;

    private bool isPersonal = false;

    private bool dragged = false;

    private AudioDownloadAnimation audioDownload;

    /// <summary>
    /// Set in initAudio from the calling thread. UI updates from other threads are marshalled
    /// through it.
    /// </summary>
    private Dispatcher Dispatcher;

    public MediaPlayerSample(string filePath, int file_size, TextBlock[] textBlock, Image image, Slider slider, bool isPersonal, string tag, int peer_id, int message_id, AudioDownloadAnimation audioAnimation)
    {
        Logger.D("File path internal - " + filePath);
        this.filePath = filePath;
        this.file_size = file_size;
        textBlockProgress = textBlock[0];
        textBlockDuration = textBlock[1];
        this.image = image;
        this.slider = slider;
        this.isPersonal = isPersonal;
        this.tag = tag;
        this.peer_id = peer_id;
        this.message_id = message_id;
        audioDownload = audioAnimation;
        setSliderMethod();
        _dispatcherTimer = new DispatcherTimer();
        _dispatcherTimer.Tick += DispatcherTimer_Tick;
        _dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
        _dispatcherTimer.IsEnabled = false;
        Logger.D("Initialization of Media Player");
        // Runs on construction, so creating a sample can start background polling right away.
        initAudio();
        Logger.D("Finished initialization of Media Player");
    }

    /// <summary>
    /// param is ignored; the signature only fits the delegate stored on the message model.
    /// </summary>
    public void ReInitAudio(int param)
    {
        initAudio();
    }

    private void setSliderMethod()
    {
        slider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, (DragCompletedEventHandler)delegate (object sender, DragCompletedEventArgs e)
        {
            Slider_DragCompleted(sender);
        });
        slider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent, (DragStartedEventHandler)delegate (object sender, DragStartedEventArgs e)
        {
            Slider_DragStarted(sender);
        });
        slider.ValueChanged += Slider_ValueChanged;
    }

    private void CreatePlayer()
    {
        wavePlayer = new WaveOutEvent();
        wavePlayer.PlaybackStopped += WavePlayerOnPlaybackStopped;
    }

    private void Pause()
    {
        if (wavePlayer != null)
        {
            wavePlayer.Pause();
        }
    }

    private void FileNotFound()
    {
        changeImageSource(start: false, error: true);
        textBlockProgress.Text = "";
        textBlockDuration.Text = "File not found";
    }

    /// <summary>
    /// The slider maximum is in milliseconds. For example, 83.4 s gives a maximum of 83400 and a
    /// duration text of "01:23". playable is set only after Init succeeds.
    /// </summary>
    private void AudioPlayable()
    {
        if (wavePlayer == null)
        {
            CreatePlayer();
        }
        reader = new MediaFoundationReader(filePath);
        time = reader.TotalTime;
        slider.Maximum = (int)time.TotalMilliseconds;
        textBlockDuration.Text = getTiming((int)time.TotalSeconds);
        wavePlayer.Init(reader);
        changeImageSource(start: false);
        playable = true;
    }

    private void initAudio()
    {
        Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        switch (TryOpenInputFile(filePath))
        {
            // The file is still being written: poll in the background and show the download
            // animation instead of the button.
            case (int)ModeAudioStatus.BUSY:
                Logger.D("Audio BUSY");
                Logger.D("File path :" + filePath);
                UpdateFreeAudioMsgAsync();
                image.Visibility = Visibility.Hidden;
                audioDownload.Visibility = Visibility.Visible;
                break;
            case (int)ModeAudioStatus.PLAYABLE:
                Logger.D("Audio PLAYABLE");
                Logger.D("File path :" + filePath);
                image.Visibility = Visibility.Visible;
                if (audioDownload != null)
                {
                    audioDownload.Visibility = Visibility.Collapsed;
                }
                AudioPlayable();
                break;
            case (int)ModeAudioStatus.NOTEXISTS:
                Logger.D("Audio NOTEXISTS");
                Logger.D("File path :" + filePath);
                FileNotFound();
                break;
        }
    }

    private void Play()
    {
        if (!string.IsNullOrEmpty(filePath))
        {
            if (reader == null)
            {
                initAudio();
            }
            wavePlayer.Play();
        }
    }

    /// <summary>
    /// Resets the resume point to the start. It toggles isRunning rather than clearing it, so it
    /// relies on isRunning being true when playback stops.
    /// </summary>
    private void WavePlayerOnPlaybackStopped(object sender, StoppedEventArgs stoppedEventArgs)
    {
        positionOnPause = new TimeSpan(0L);
        _dispatcherTimer.Stop();
        Logger.D("WavePlayerOnPlaybackStopped - duration : 0");
        duration = 0;
        isRunning = !isRunning;
        changeImageSource(isRunning);
        setTextDuration(0.0, smooth: false);
    }

    /// <summary>
    /// Returns true only when opening throws IOException and the file exists, is smaller than
    /// file_size and was never written after creation. For example, 20000 of 50000 bytes counts as
    /// locked. A missing file returns false. Exceptions other than IOException propagate.
    /// </summary>
    protected virtual bool IsFileLocked(FileInfo file)
    {
        Logger.D("Is file locked?");
        Logger.D("File path : " + file.FullName);
        try
        {
            using FileStream fileStream = file.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
            fileStream.Close();
        }
        catch (IOException ex)
        {
            Logger.D("File full path - " + file.FullName);
            Logger.D("Exception      - " + ex.Message.ToString());
            return File.Exists(file.FullName) && file.Length < file_size && file.CreationTime == file.LastWriteTime;
        }
        Logger.D("File is not locked");
        return false;
    }

    private void UpdateFreeAudioMsg(object obj)
    {
        MediaPlayerSample media = (MediaPlayerSample)obj;
        FileInfo fileInfo = new FileInfo(media.filePath);
        while (IsFileLocked(fileInfo))
        {
            // Polls every 100 ms with no attempt limit.
            Thread.Sleep(TimeSpan.FromSeconds(0.1));
        }
        MainWindow.MainDispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadStart)delegate
        {
            media.initAudio();
        });
    }

    /// <summary>
    /// Checks up to 30 times, 100 ms apart (about 3 s). If the file is still locked after that,
    /// initAudio is not called again and the download animation stays.
    /// </summary>
    private async void UpdateFreeAudioMsgAsync()
    {
        await Task.Run(delegate
        {
            int attemptsLeft = 30;
            for (FileInfo file = new FileInfo(filePath); IsFileLocked(file) && attemptsLeft > 0; attemptsLeft--)
            {
                Logger.D("loop UpdateFreeAudioMsgAsync");
                Thread.Sleep(TimeSpan.FromSeconds(0.1));
            }
            if (attemptsLeft > 0)
            {
                MainWindow.MainDispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadStart)delegate
                {
                    initAudio();
                });
            }
        });
    }

    /// <summary>
    /// The reader is opened only to validate the file and is disposed at once. Any decode failure
    /// is reported as NOTEXISTS, so an existing but unreadable file shows "File not found".
    /// </summary>
    private int TryOpenInputFile(string file)
    {
        if (IsFileLocked(new FileInfo(file)))
        {
            Logger.D("File is locked");
            return File.Exists(file) ? (int)ModeAudioStatus.BUSY : (int)ModeAudioStatus.NOTEXISTS;
        }
        bool isValid = false;
        try
        {
            using MediaFoundationReader mediaFoundationReader = new MediaFoundationReader(file);
            waveFormat = mediaFoundationReader.WaveFormat.ToString();
            filePath = file;
            isValid = true;
        }
        catch (Exception ex)
        {
            Logger.D(ex.Message.ToString());
            Logger.D(ex.ToString());
            Console.WriteLine(ex.Message);
        }
        Logger.D("Is valid ? " + isValid.ToString());
        if (!isValid)
        {
            return (int)ModeAudioStatus.NOTEXISTS;
        }
        return (int)ModeAudioStatus.PLAYABLE;
    }

    /// <summary>
    /// Pauses rather than stops. It keeps the reader position as the resume point only if it was
    /// playing; otherwise playback restarts from zero.
    /// </summary>
    public void closeMediaPlayer()
    {
        Pause();
        positionOnPause = ((!isRunning) ? new TimeSpan(0L) : new TimeSpan(0, 0, 0, 0, (int)getReaderPosition()));
        Logger.D("closeMediaPlayer - positionOnPause : " + positionOnPause.ToString());
        _dispatcherTimer.Stop();
        duration = ((!isRunning) ? 0 : GetDuration());
        Logger.D("closeMediaPlayer - duration : " + duration.ToString());
        isRunning = false;
    }

    /// <summary>
    /// Runs synchronously on the captured Dispatcher. error takes precedence and shows the download
    /// image. start shows the pause icon, otherwise the play icon.
    /// </summary>
    public void changeImageSource(bool start, bool error)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(delegate
            {
                changeImageSource(start, error);
            });
            return;
        }
        try
        {
            Images instance = Images.Instance;
            image.Source = ((!error) ? (start ? instance.PauseImage : instance.PlayImage) : instance.DownloadImage);
        }
        catch (Exception ex)
        {
            Logger.E(ex.Message);
            Logger.E(ex.StackTrace);
        }
    }

    public void changeImageSource(bool start)
    {
        changeImageSource(start, error: false);
    }

    /// <summary>
    /// When the file is not playable, a click requests the download again and shows the animation.
    /// </summary>
    public void PlayStopButton_Click(object sender, MouseButtonEventArgs e)
    {
        if (playable)
        {
            if (!isRunning)
            {
                // Stops the other player first, then seeks, so playback starts at the resume
                // point. The timer starts only after Play.
                MediaPlayerManager.getInstance().stopOther(this);
                setReaderPosition(positionOnPause);
                Logger.D("play - positionOnPause.TotalMilli : " + positionOnPause.TotalMilliseconds.ToString());
                Logger.D("play - reader.Position : " + getReaderPosition().ToString());
                Play();
                duration = GetDuration();
                Logger.D("play - duration : " + duration.ToString());
                _dispatcherTimer.Start();
                // Shows the position half a second ahead, one timer interval.
                setTextDuration(reader.CurrentTime.TotalMilliseconds + 500.0, smooth: true);
            }
            else
            {
                Logger.D("pause - reader.Position : " + getReaderPosition().ToString());
                positionOnPause = new TimeSpan(0, 0, 0, 0, (int)getReaderPosition());
                Logger.D("pause - positionOnPause : " + positionOnPause.ToString());
                Pause();
                _dispatcherTimer.Stop();
            }
            isRunning = !isRunning;
            changeImageSource(isRunning);
        }
        else
        {
            RetryDownloadHandler.Invoke(tag, peer_id, message_id);
            audioDownload.Visibility = Visibility.Visible;
            image.Visibility = Visibility.Hidden;
        }
    }

    private double getReaderPosition()
    {
        return reader?.CurrentTime.TotalMilliseconds ?? 0;
    }

    private void setReaderPosition(TimeSpan value)
    {
        reader?.CurrentTime = value;
    }

    /// <summary>
    /// Releasing the thumb also sets the resume point, so a paused player resumes from where it was
    /// dropped.
    /// </summary>
    private void Slider_DragCompleted(object sender)
    {
        int newValue = (int)((Slider)sender).Value;
        Logger.D("DragCompleted - pos : " + newValue.ToString());
        positionOnPause = new TimeSpan(0, 0, 0, 0, newValue);
        Logger.D("DragCompleted - positionOnPause : " + positionOnPause.ToString());
        setReaderPosition(positionOnPause);
        Logger.D("DragCompleted - reader.Position : " + getReaderPosition().ToString());
        duration = GetDuration();
        Logger.D("DragCompleted - duration : " + duration.ToString());
        dragged = false;
        setTextDuration(newValue, smooth: false);
    }

    /// <summary>
    /// The resume point in milliseconds divided by 10. For example, 12340 ms gives 1234.
    /// </summary>
    private int GetDuration()
    {
        return (int)positionOnPause.TotalMilliseconds / 10;
    }

    private void Slider_DragStarted(object sender)
    {
        dragged = true;
    }

    /// <summary>
    /// The text follows the slider only while the user drags. Value changes made by code are
    /// ignored here.
    /// </summary>
    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (dragged)
        {
            setTextDuration((int)((Slider)sender).Value, smooth: false);
        }
    }

    /// <summary>
    /// The timer is started only after Play, so reader is expected to be set here.
    /// </summary>
    private void DispatcherTimer_Tick(object sender, EventArgs e)
    {
        duration++;
        Logger.D("tick - duration : " + duration.ToString());
        Logger.D("tick - reader.Current : " + reader.CurrentTime.TotalMilliseconds.ToString());
        if (!dragged)
        {
            setTextDuration(reader.CurrentTime.TotalMilliseconds, smooth: true);
        }
    }

    private void setTextDuration(double duration, bool smooth)
    {
        // Whole seconds are truncated before marshalling. For example, 61999 ms gives 61, shown as
        // "01:01".
        int seconds = (int)(duration / 1000.0);
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(delegate
            {
                setTextDuration(duration, smooth);
            });
            return;
        }
        try
        {
            if (smooth)
            {
                SliderExtension.SetPercent(slider, (int)duration);
            }
            else
            {
                SliderExtension.SetPercentNotSmooth(slider, (int)duration);
            }
            Logger.D("setTextDuration - duration : " + duration.ToString());
            textBlockProgress.Text = getTiming(seconds);
        }
        catch (Exception ex)
        {
            Logger.E(ex.Message);
            Logger.E(ex.StackTrace);
        }
    }

    /// <summary>
    /// Formats as mm:ss with no hours field. For example, 3725 s gives "62:05".
    /// </summary>
    private string getTiming(int totalSeconds)
    {
        int minutes = totalSeconds / 60;
        int seconds = totalSeconds % 60;
        return ((minutes < 10) ? "0" : "") + minutes + ":" + ((seconds < 10) ? "0" : "") + seconds;
    }

    public void Dispose()
    {
        wavePlayer?.Dispose();
        wavePlayer?.Stop();
        reader?.Dispose();
        reader?.Close();
    }
}
