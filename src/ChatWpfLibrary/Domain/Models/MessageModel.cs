/*
 * Represents one chat message as a bindable WPF view model: it extends the stored message entity
 * with display properties for WPF bindings, and its setters raise PropertyChanged. Many getters
 * work lazily: the main image loads on a worker thread on first read, the reply preview is fetched
 * by sequence number when parent_id is set, and group-event text is built from Base64 fields
 * packed into msg. MainViewModelDependency attaches the IMainViewModel that supplies fonts, time
 * zone, language strings, peer ID, search text and selection mode, and registers two callbacks
 * with it. Dispose deregisters those callbacks. Poll, call-calendar and news members create their
 * helper objects on first use.
 */
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.objects;
using ChatWpfLibrary.ViewModels;
using Poll2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ChatWpfLibrary.Domain.Models
{
    /// <summary>
    /// The fields tagged NonSerialized, and PropertyChanged through the field target, are left out
    /// of the serialized form.
    /// </summary>
    [Serializable]
    public class MessageModel : MessageEntity, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Used as the log tag only by the error log in FileSizeDescription.
        /// </summary>
        private readonly string LOG_NAME = "MessageModel";

        /// <summary>
        /// Values compared with kind to choose how a message is shown; the group-event kinds 20 to
        /// 26 are matched as bare numbers in getTextGroup instead.
        /// </summary>
        public const int TEXT_TYPE = 0;
        public const int POSITION_TYPE = 2;
        public const int CONTACT_TYPE = 3;
        public const int CALL_KIND_TYPE = 10;
        public const int IMAGE_TYPE = 101;
        public const int VIDEO_TYPE = 102;
        public const int AUDIO_TYPE = 103;
        public const int FILE_TYPE = 104;

        /// <summary>
        /// Set by MainViewModelDependency and cleared by Dispose. While it is null, most getters
        /// fall back to defaults: 16 for the font, the local time zone, 350 for the bubble width
        /// and no selection. The group-text code needs it set.
        /// </summary>
        IMainViewModel ImainViewModel;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// OnPropertyChangedName below does exactly the same; the class uses the two
        /// interchangeably.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnPropertyChangedName(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void MainViewModelDependency(IMainViewModel ImainViewModel)
        {
            // registered once for each view model, however often the list hands the message on
            this.ImainViewModel?.deregisterMatchedStringAction(this.SearchChanged);
            this.ImainViewModel?.deregisterSelectionModeAction(this.SelectionChanged);
            this.ImainViewModel = ImainViewModel;
            ImainViewModel.registerMatchedStringAction(this.SearchChanged);
            ImainViewModel.registerSelectionModeAction(this.SelectionChanged);
            // Assigned through the setter so bindings refresh. It needs the view model just
            // attached, because the group text depends on the personal peer ID and language
            // strings.
            this.TextGroupMessage = getTextGroup();

        }

        [NonSerialized()]
        private int _flag = -1;

        /// <summary>
        /// flag = -1 LOADING
        /// flag = -2 ERROR
        /// flag = 0 SENT
        /// flag = 1 DELIVERED
        /// flag = 2 READ
        /// </summary>
        public int flag
        {
            get { return _flag; }
            set
            {
                // Each set refreshes the status icon and runs the progress animation for every
                // value at or below 0 (loading, error, sent). For 1 or 2 it stops the animation.
                // Example: flag = 1 sets ProgressAnimation false, which collapses
                // VisibilityFileAnimation and makes bindings reread DownloadFileButton.
                _flag = value;
                flagMessageUri = MessageModelUtil.getFlagUri(_flag);
                ProgressAnimation = flag <= 0;
                OnPropertyChangedName("flag");
            }
        }


        [NonSerialized()]
        private string _flagMessageUri = "pack://application:,,,/ChatWpfLibrary;component/images/message_check_to_send.png";
        public string flagMessageUri
        {
            get { return _flagMessageUri; }
            set
            {
                _flagMessageUri = value;
                OnPropertyChangedName("flagMessageUri");
            }
        }

        public int portalID { get; set; }

        //time
        [NonSerialized()]
        private string _time_view;
        public string time_view
        {
            get
            {
                // Parsed again on every read. time_send must match this exact pattern, with
                // milliseconds and a trailing Z, or ParseExact throws. The instant is converted to
                // the view model's time zone, or the machine's zone when none is attached, and
                // printed with the culture's short time pattern.
                var timeData = DateTimeOffset.ParseExact(time_send, "yyyy-MM-dd HH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                var timeZone = ImainViewModel != null ? ImainViewModel.GetTimeZone() : TimeZoneInfo.Local;
                return TimeZoneInfo.ConvertTime(timeData, timeZone).ToString("t");
            }
        }

        [NonSerialized()]
        private BitmapSource _mainImage;
        /// <summary>
        /// Set on the first MainImage read, so the background load starts only once from the
        /// getter. A null result leaves _mainImage null without another attempt; updateMainImage
        /// can still reload directly.
        /// </summary>
        private bool mainImageInitialize = false;

        private Size _sizeBitmap = new Size(100, 100);
        public Size sizeBitmap
        {
            get { return _sizeBitmap; }
            set
            {
                _sizeBitmap = new Size(value.Width, value.Height);
                OnPropertyChanged("sizeBitmap");
            }
        }

        public string tag_info
        {
            get
            {
                try
                {
                    // Videos use the video tag helper and every other kind uses the generic one.
                    // Any exception is logged, and the property then yields null.
                    return (kind == VIDEO_TYPE) ? MessageModelUtil.GetTagVideo(this) : MessageModelUtil.GetTagInfo(this);
                }
                catch (Exception ex)
                {
                    Logger.E(ex.StackTrace);
                    Logger.E(ex.Message);
                }
                return null;
            }
        }

        public int FontSize
        {
            get
            {
                // Falls back to 16 while no view model is attached.
                return ImainViewModel != null ? ImainViewModel.GetFontSize() : 16;
            }
        }


        public string GetContactName
        {
            get
            {
                // Returns the text before the first separator in msg. If msg has no separator, the
                // whole msg comes back.
                return this.msg.Split("__>*?*<__")[0];
            }

        }

        /// <summary>
        /// Filled on a worker thread by GetSingleMessage. Once it is non-null, titleReply,
        /// msgReply, visibilityImageReply and imageReply read live data from it instead of their
        /// cached fields.
        /// </summary>
        private MessageModel ReplyMessage;

        /// <summary>
        /// Runs once a file is available locally. It reloads the preview in the background, makes
        /// bindings reread the download button, and for contacts drops the cached vCard so the next
        /// contact read parses the local file.
        /// </summary>
        public void updateMainImage(int typeEvent)
        {
            Logger.D("update main image");
            Logger.D(this.file_name);
            SetMainImage();
            // The DownloadFileButton setter only raises the change; the getter then decides the
            // real value.
            this.DownloadFileButton = Visibility.Collapsed;
            if (kind == CONTACT_TYPE)
            {
                // the .vcf is local now: read it again
                contact = null;
                OnPropertyChanged("ContactName");
                OnPropertyChanged("ContactPhone");
                OnPropertyChanged("ContactImage");
            }
        }

        /// <summary>
        /// Builds the bitmap off the UI thread, then assigns it through the MainImage setter after
        /// the await. The await resumes on the captured context, so when started from the UI thread
        /// the notification is raised there. Failures are logged and store null.
        /// </summary>
        private async void SetMainImage()
        {
            MainImage = await Task.Run(() =>
            {
                try
                {
                    Logger.D("> Set main image");
                    Logger.D(this.file_name);
                    return kind == VIDEO_TYPE ? MessageModelUtil.GetMainImageVideo(false, false, this) : MessageModelUtil.GetMainImage(this);
                }
                catch (Exception e)
                {
                    Logger.E(e.StackTrace);
                    Logger.E(e.Message);
                }
                return null;
            });
        }

        public BitmapSource MainImage
        {

            get
            {
                // The first read with no image starts the load and returns null at once. The
                // binding receives the image later through the setter's notification.
                if (_mainImage == null && mainImageInitialize == false)
                {
                    Logger.D("Set main image beacuse _mainImage : " + (_mainImage == null));
                    Logger.D("Set main image beacuse mainInitia : " + (mainImageInitialize == false));
                    Logger.D(this.file_name);
                    mainImageInitialize = true;
                    SetMainImage();

                }
                return _mainImage;

            }

            set
            {
                // The reference check skips redundant notifications, including repeated null
                // assignments.
                if (value == _mainImage)
                    return;

                _mainImage = value;
                OnPropertyChanged("MainImage");
            }
        }

        [NonSerialized()]
        public Visibility _playButtonState = Visibility.Hidden;
        public Visibility PlayImageVideoVisibility
        {
            get { return _playButtonState; }
            set
            {
                _playButtonState = value;
                OnPropertyChanged("PlayImageVideoVisibility");
            }
        }

        [NonSerialized()]
        public System.Windows.Visibility _loadingAnimationVisibility;

        public Visibility LoadingAnimationVisibility
        {
            get { return _loadingAnimationVisibility; }
            set
            {
                _loadingAnimationVisibility = value;
                OnPropertyChanged("LoadingAnimationVisibility");
            }
        }


        //download again
        [NonSerialized()]
        public Visibility _retryDownloadingButtonVisibility = Visibility.Collapsed;


        public Visibility RetryDownloadingButtonVisibility
        {
            get { return _retryDownloadingButtonVisibility; }
            set
            {
                _retryDownloadingButtonVisibility = value;
                OnPropertyChanged("RetryDownloadingButtonVisibility");
            }
        }

        public Visibility ReplyView
        {
            get
            {
                // A null parent_id is passed as -1; MessageModelUtil.getReplyVisibility turns the
                // id into a visibility.
                return MessageModelUtil.getReplyVisibility((this.parent_id != null) ? (int)this.parent_id : -1);
            }
        }


        public string time_week
        {
            get
            {
                return MessageModelUtil.GetTimeWeek(this.time_send, this.time_deliv);
            }
        }


        public string FilePath
        {
            get
            {
                try
                {
                    // Any exception from the path helper is logged, and the property yields null.
                    return MessageModelUtil.GetPath(this);
                }
                catch (Exception ex)
                {

                    Logger.E(ex.StackTrace);
                    Logger.E(ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Switches to false once the getter decides no button is needed. From then on the getter
        /// returns Collapsed without checking the disk again.
        /// </summary>
        private bool _downloadFileButton = true;

        public Visibility DownloadFileButton
        {
            get
            {
                if (!_downloadFileButton)
                {
                    return Visibility.Collapsed;
                }

                try
                {
                    var path = MessageModelUtil.GetPath(this);

                    // A file that is not on disk can be downloaded only while the message is at
                    // most five days old. Example: a message sent six days ago whose file is
                    // missing returns Collapsed and switches the flag off, so every later read is
                    // Collapsed too.
                    if (!MessageModelUtil.ExistingFile(path))
                    {
                        DateTime time = DateTime.Parse(this.time_send);

                        if (DateTime.Now.AddDays(-5.0) > time)
                        {
                            _downloadFileButton = false;

                            return Visibility.Collapsed;
                        }

                        return Visibility.Visible;
                    }
                    else
                    {
                        // When the file is present, the button always hides. If MessageModelUtil
                        // reports the file still locked against the expected size, the progress
                        // animation is turned on. The expected size is 0 when file_size is not
                        // numeric.
                        if (!int.TryParse(file_size, out int size))
                        {
                            size = 0;
                        }

                        if (MessageModelUtil.FileIsLocked(path, size))
                        {
                            ProgressAnimation = true;
                        }

                        _downloadFileButton = false;
                        return Visibility.Collapsed;
                    }

                }
                catch (Exception e)
                {

                    Logger.E(e.StackTrace);
                    Logger.E(e.Message);
                }

                // An exception also switches the button off for good.
                _downloadFileButton = false;
                return Visibility.Collapsed;
            }

            // The assigned value is ignored; setting only raises PropertyChanged so bindings
            // reread the getter.
            set
            {
                OnPropertyChanged("DownloadFileButton");
            }
        }

        //animation if download is available
        private bool progressAnimation = true;
        public bool ProgressAnimation
        {
            get
            {
                return progressAnimation;
            }

            // True shows the file animation. False hides it and makes bindings reread
            // DownloadFileButton.
            set
            {
                progressAnimation = value;
                if (value)
                {
                    VisibilityFileAnimation = Visibility.Visible;
                }
                else
                {
                    VisibilityFileAnimation = Visibility.Collapsed;
                    DownloadFileButton = Visibility.Collapsed;
                }
                OnPropertyChangedName("ProgressAnimation");
            }
        }

        private Visibility visibilityFileAnimation = Visibility.Collapsed;
        public Visibility VisibilityFileAnimation
        {
            get
            {
                // File messages with flag at or below 0 show the animation regardless of the
                // stored value; other kinds return what was last assigned.
                if (kind == FILE_TYPE && this.flag <= 0)
                {
                    return Visibility.Visible;
                }

                return visibilityFileAnimation;
            }
            set
            {

                visibilityFileAnimation = value;
                OnPropertyChangedName("VisibilityFileAnimation");
            }
        }

        /// <summary>
        /// -1 means no override, so the getter returns the base sn. Any other assigned value
        /// replaces it.
        /// </summary>
        private int _snUpdated = -1;
        public int snUpdated
        {
            get
            {
                Logger.D("GET-------------- SN UPDATED : " + _snUpdated);
                Logger.D(this.file_name);

                if (_snUpdated == -1)
                {
                    return this.sn;
                }
                return _snUpdated;
            }
            set
            {
                _snUpdated = value;
                Logger.D("SET-------------- SN UPDATED : " + _snUpdated);
                Logger.D(this.file_name);
                OnPropertyChangedName("snUpdated");

            }
        }

        private string _FileSizeDescription = "";

        public string FileNameTitle
        {
            get
            {
                try
                {
                    // When file_name points at an existing file, only its last path segment is
                    // shown. Otherwise the raw value is shown, which may be a bare name.
                    if (MessageModelUtil.ExistingFile(file_name))
                    {
                        return Path.GetFileName(file_name);
                    }

                    return file_name;
                }
                catch (Exception ex)
                {

                    Logger.E(ex.StackTrace);
                    Logger.E(ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Divides by 1024 with integer truncation until the value is under 1024 or the last suffix
        /// is reached. Example: 1572864 becomes 1536, then 1, printed as "1 MB"; 1023 stays "1023
        /// B". Because the input is an int, the loop never gets beyond GB.
        /// </summary>
        private string GetSizeOfAFile(int fileSize)
        {
            string[] suffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            int index = 0;
            while (fileSize >= 1024 && index < suffixes.Length - 1)
            {
                fileSize /= 1024;
                index++;
            }

            return String.Format("{0} {1}", fileSize.ToString(), suffixes[index]);
        }

        public string FileSizeDescription
        {
            get
            {
                try
                {
                    // Computed once and cached. The stated file_size is used first, then the
                    // length of a file at file_name, and otherwise "--B", which is cached as well.
                    // If an exception occurs before assignment, the cache stays empty and the next
                    // read tries again.
                    if (_FileSizeDescription.Length == 0)
                    {
                        if (!int.TryParse(file_size, out int fileSize))
                        {
                            if (MessageModelUtil.ExistingFile(file_name))
                            {
                                var info = new FileInfo(file_name);
                                fileSize = (int)info.Length;
                            }
                            else
                            {
                                _FileSizeDescription = String.Format("--B");
                                return _FileSizeDescription;
                            }

                        }

                        _FileSizeDescription = GetSizeOfAFile(fileSize);

                    }

                }
                catch (Exception ex)
                {
                    Logger.E(ex.Message, LOG_NAME);
                }
                return _FileSizeDescription;
            }

            set
            {
                _FileSizeDescription = value;
                OnPropertyChangedName("FileSizeDescription");
            }
        }



        private string _textGroupMessage;
        public string TextGroupMessage
        {
            get
            {

                try
                {
                    // Only a non-empty cached value is reused. Kinds outside the group events
                    // produce empty text, so they rebuild on every read. If building throws, the
                    // exception message itself becomes the displayed text.
                    if (!string.IsNullOrEmpty(_textGroupMessage))
                    {
                        return _textGroupMessage;
                    }


                    _textGroupMessage = getTextGroup();
                    return _textGroupMessage;
                }
                catch (Exception e)
                {
                    Logger.E(e.Message);
                    return e.Message;
                }

            }

            set
            {
                _textGroupMessage = value;
                OnPropertyChangedName("TextGroupMessage");
            }
        }

        /// <summary>
        /// Maps each group-event kind to three language keys: one for when this client is the
        /// author, one for when this client is the target, and one for other targets. Kind 21 also
        /// passes two leave keys. Any other kind yields an empty string.
        /// </summary>
        private string getTextGroup()
        {
            string text = "";

            switch (kind)
            {
                case 22:
                    text = getStringGroup("promoted", "other_promoted_you", "other_promoted_other");
                    break;
                case 24:
                    text = getStringGroup("created", "other_created", "other_created");
                    break;
                case 20:
                    text = getStringGroup("added", "other_added_you", "other_added_other");
                    break;
                case 23:
                    text = getStringGroup("remove_adm", "other_removed_adm", "other_removed_adm_other");
                    break;
                case 25:
                    text = getStringGroup("deleted", "other_deleted", "other_deleted");
                    break;
                case 21:
                    text = getStringGroup("removed", "other_removed_you", "other_removed_other", "left", "other_left");
                    break;
                case 26:
                    Logger.W("RENGRP 1");
                    text = getStringGroup("changed", "other_changed", "other_changed");
                    break;

                default:
                    return "";

            }

            return text;
        }


        /// <summary>
        /// Chooses leave text or ordinary event text. The leave key applies when this client sent
        /// the event and is also the first decoded target. The other-left key, filled with the
        /// sender name, applies when the sender is that target and the data holds no more than
        /// three fields. Every other case falls through to the three-argument overload.
        /// </summary>
        private string getStringGroup(string authorKey, string youKey, string otherKey, string leftKey = null, string otherLeftKey = null)
        {

            var isAuthor = this.src_id == ImainViewModel.GetPersonalPeerID();



            var arrayInfo = getGroupData();

            if (arrayInfo == null)
            {
                // When msg cannot be split, a placeholder triple stands in: id 0 and a dash for
                // each name part.
                arrayInfo = new string[] { "0", "-", "-" };
            }

            int targetId = -1;
            // TryParse writes 0 when it fails, so a non-numeric id ends up as 0, not -1.
            int.TryParse(arrayInfo[0], out targetId);

            var targetIsCurrentClient = targetId == ImainViewModel.GetPersonalPeerID() || youKey.Equals(otherKey);

            if (isAuthor && targetIsCurrentClient && !string.IsNullOrEmpty(leftKey) && !string.IsNullOrEmpty(otherLeftKey))
            {
                return ImainViewModel.GetLanguage().GetString(leftKey);
            }
            else if (this.src_id == targetId && !string.IsNullOrEmpty(leftKey) && !string.IsNullOrEmpty(otherLeftKey) && arrayInfo.Length <= 3)
            {

                return ImainViewModel.GetLanguage().GetString(otherLeftKey).Replace(Const.PLACEHOLDER_SRC, srcname);
            }
            else
            {
                return getStringGroup(authorKey, youKey, otherKey);
            }
        }

        /// <summary>
        /// Appends one line for each group of three decoded fields, the target id followed by two
        /// name parts. Each line uses the author, you or other template. The destination
        /// placeholder is filled with the name parts in reverse order (index 2, then index 1), and
        /// the source placeholder with srcname.
        /// </summary>
        private string getStringGroup(string authorKey, string youKey, string otherKey)
        {
            var isAuthor = this.src_id == ImainViewModel.GetPersonalPeerID();

            string group_event = "";



            var arrayInfo = getGroupData();

            if (arrayInfo == null)
            {
                arrayInfo = new string[] { "0", "-", "-" };
            }
            // An index past the end, for example when the field count is not a multiple of three,
            // can end the loop through this catch. The text built so far is then returned.
            try
            {
                for (int i = 0; i < arrayInfo.Length; i = i + 3)
                {
                    // For creation events, once i reaches 3 the keys switch to the member-added
                    // ones and stay switched for the remaining triples.
                    if (authorKey.Equals("created") && i == 3)
                    {
                        authorKey = "added";
                        youKey = "other_added_you";
                        otherKey = "other_added_other";
                    }


                    int targetId = -1;
                    int.TryParse(arrayInfo[0], out targetId);

                    // When youKey equals otherKey, as for created, deleted and changed, every
                    // non-author takes the you branch, so only the source name is filled in.
                    var targetIsCurrentClient = targetId == ImainViewModel.GetPersonalPeerID() || youKey.Equals(otherKey);
                    if (isAuthor)
                    {
                        // The changed template is used as is, with no destination substitution.
                        if (authorKey.Equals("changed"))
                        {
                            group_event += ImainViewModel.GetLanguage().GetString(authorKey);
                        }
                        else
                        {
                            group_event += ImainViewModel.GetLanguage().GetString(authorKey).Replace(Const.PLACEHOLDER_DST, arrayInfo[i + 2] + " " + arrayInfo[i + 1]);

                        }

                    }
                    else if (targetIsCurrentClient)
                    {
                        group_event += ImainViewModel.GetLanguage().GetString(youKey).Replace(Const.PLACEHOLDER_SRC, srcname);
                    }
                    else
                    {
                        group_event += ImainViewModel.GetLanguage().GetString(otherKey).Replace(Const.PLACEHOLDER_DST, arrayInfo[i + 2] + " " + arrayInfo[i + 1]).Replace(Const.PLACEHOLDER_SRC, srcname);
                    }

                    // Example: six fields give i = 0 (4 < 6, newline added) and i = 3 (7 < 6
                    // fails), so two lines are joined by one newline.
                    if (i + 4 < arrayInfo.Length)
                    {
                        group_event += "\n";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.W("RENGRP 3 error catch");
                Logger.E(ex.Message);
            }
            Logger.W("RENGRP 4");
            return group_event;
        }

        private string[] getGroupData()
        {
            try
            {
                // Splits msg on both separator characters and decodes each piece from Base64 as
                // UTF-8. A piece that is not valid Base64 is logged and kept unchanged, so plain
                // values pass through. A null msg reaches the outer catch and returns null, which
                // both callers replace with the placeholder triple.
                var temp_array = this.msg.Split(new char[] { '$', '§' });

                for (int i = 0; i < temp_array.Length; i++)
                {
                    try
                    {
                        var message_byte = Convert.FromBase64String(temp_array[i]);
                        temp_array[i] = System.Text.Encoding.UTF8.GetString(message_byte);
                    }
                    catch (Exception ex)
                    {
                        Logger.E(ex.Message);
                    }
                }

                return temp_array;

            }
            catch (Exception ex)
            {
                Logger.E(ex.Message);
            }

            return null;

        }

        public Visibility NameMessageVisibility
        {
            get
            {
                // The sender name is shown only in group chats, and only while a view model is
                // attached.
                return ImainViewModel?.GetUserInfo().IsAGroup == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void updateAudio()
        {
            // Calls the assigned audio callback with 1; nothing happens when none is assigned.
            if (this.ReInitAudio != null)
            {
                this.ReInitAudio(1);
            }
        }

        public UserClassInfo userClassInfo
        {
            get
            {
                if (this.ImainViewModel == null) return null;

                return this.ImainViewModel.GetUserInfo();
            }
        }
        // Contact

        public ChatWpfLibrary.Connectors.DelegateClass.CallbackInt ReInitAudio;
        private ContactInfo _contact;

        private ContactInfo contact
        {
            get
            {
                // Parses the vCard at the message's file path on first read and caches the result.
                // updateMainImage and Dispose clear the cache, so the next read parses the file
                // again.
                _contact ??= new VCardReader(MessageModelUtil.GetPath(this)).GetContact();
                return _contact;
            }
            set
            {
                _contact = value;
            }
        }

        public System.Windows.Controls.MediaElement media;

        /// <summary>
        /// Falls back to the text before the separator in msg when the vCard has no formatted name.
        /// </summary>
        public string ContactName
        { get { return string.IsNullOrEmpty(this.contact.FormattedName) ? this.GetContactName : this.contact.FormattedName; } }

        public string ContactPhone
        { get { return this.contact.Telephone; } }

        public ImageSource ContactImage
        {
            get
            {
                // Converts the vCard image through the main window's dispatcher, or generates a
                // default image when the card has none.
                return contact.Image != null ? MessageModelUtil.getContactImage(this, contact.Image, MainWindow.MainDispatcher) : MessageModelUtil.GenerateDefaultImage();
            }
        }

        /// <summary>
        /// Started from titleReply. It loads the replied message on a worker thread and fills
        /// title, text and image visibility through their setters, so those notifications are
        /// raised from the worker thread. Without a view model it does nothing. A message that
        /// cannot be found sets the title to "Message not found", which stops further lookups.
        /// </summary>
        private async void GetSingleMessage(int sn)
        {
            if (ImainViewModel == null) return;

            await Task.Run(() =>
            {
                try
                {
                    ReplyMessage = ImainViewModel.getSingleMessageFromSN(sn);
                    if (ReplyMessage != null)
                    {
                        this.titleReply = ImainViewModel.getUsernameContact(ReplyMessage);
                        this.msgReply = ImainViewModel.getMsgMessage(ReplyMessage);
                        if (ReplyMessage.kind == IMAGE_TYPE || ReplyMessage.kind == VIDEO_TYPE)
                        {
                            // Assigning imageReply only raises the change; the getter then fetches
                            // the bitmap from the view model.
                            imageReply = null;
                            visibilityImageReply = Visibility.Visible;
                        }
                        else
                        {
                            visibilityImageReply = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        this.titleReply = "Message not found";
                    }
                }
                catch (Exception ex)
                {
                    Logger.E(ex.StackTrace);
                    Logger.E(ex.Message);
                }
            });
        }

        private double _maxSize = 350;
        public double MaxSizeBubble
        {
            get
            {
                // Recomputed on every read as two thirds of the view model's screen size, or 350
                // without one. Example: 900 gives 600. A value assigned here is replaced on the
                // next read.
                _maxSize = ImainViewModel?.GetSizeScreen() * 2 / 3 ?? 350;
                return _maxSize;
            }
            set
            {
                _maxSize = value;
                SizeBubble = new Size(_maxSize, 0);
                OnPropertyChangedName("MaxSizeBubble");
            }
        }

        private Size _size = new Size(350, 0);
        public Size SizeBubble
        {
            get
            {
                // Rebuilt on every read from the current _maxSize with zero height, so an assigned
                // size lasts only until the next read. _maxSize refreshes only when MaxSizeBubble
                // is read.
                _size = new Size(_maxSize, 0);
                return _size;
            }
            set
            {
                _size = value;
                OnPropertyChangedName("SizeBubble");
            }
        }


        private string _titleReply = "";
        public string titleReply
        {
            get
            {
                // For a reply with no cached title, the read starts the background lookup and
                // returns the empty title; the lookup's setter notification delivers the real one.
                // Once ReplyMessage is loaded, each read asks the view model for the contact name
                // again.
                if ((this.parent_id ?? -1) != -1 && ReplyMessage == null && _titleReply == "")
                {
                    GetSingleMessage(this.parent_id ?? -1);
                    return _titleReply;
                }
                else if (ReplyMessage != null)
                {
                    _titleReply = ImainViewModel.getUsernameContact(ReplyMessage);
                    return _titleReply;
                }

                return _titleReply;
            }

            set
            {
                _titleReply = value;
                OnPropertyChangedName("titleReply");
            }
        }

        /// <summary>
        /// Shows "Loading" until the reply is fetched. After that, each read asks the view model
        /// for the reply text.
        /// </summary>
        private string _msgReply = "Loading";
        public string msgReply
        {
            get
            {
                if (ReplyMessage != null && ImainViewModel != null)
                {
                    _msgReply = ImainViewModel.getMsgMessage(ReplyMessage);
                }
                return _msgReply;
            }

            set
            {
                _msgReply = value;
                OnPropertyChangedName("msgReply");
            }
        }

        private Visibility _visibilityImageReply = Visibility.Collapsed;
        public Visibility visibilityImageReply
        {
            get
            {
                // Recomputed from ReplyMessage on every read, so a value assigned through the
                // setter is overwritten on the next read.
                if (ReplyMessage != null)
                {
                    if (ReplyMessage.kind == IMAGE_TYPE || ReplyMessage.kind == VIDEO_TYPE)
                    {
                        this._visibilityImageReply = Visibility.Visible;
                    }
                    else
                    {
                        this._visibilityImageReply = Visibility.Collapsed;
                    }
                }
                else
                {
                    this._visibilityImageReply = Visibility.Collapsed;
                }
                return _visibilityImageReply;
            }

            set
            {
                this._visibilityImageReply = value;
                OnPropertyChangedName("visibilityImageReply");

            }
        }

        public BitmapSource imageReply
        {
            get
            {
                if (ReplyMessage == null || ImainViewModel == null)
                {
                    return null;
                }
                return ImainViewModel.GetBitmapMsg(ReplyMessage);
            }

            set
            {
                OnPropertyChangedName("imageReply");
            }
        }

        private string _text_to_show = null;
        /// <summary>
        /// Created in the constructor and handed to the view model. Deregistering needs these same
        /// delegate instances, so they are kept in fields.
        /// </summary>
        private Action<string> SearchChanged;
        private Action<bool> SelectionChanged;

        public string TextToShow
        {
            get
            {
                // Null means the text is not set yet, so the first read copies msg. After Dispose
                // it is empty and stays empty.
                if (_text_to_show == null)
                {
                    _text_to_show = this.msg;
                }
                return _text_to_show;
            }

            set
            {
                _text_to_show = value;
                OnPropertyChangedName("TextToShow");
            }

        }

        public string MatchedText
        {
            get
            {
                // The getter reads the view model's current search text. The setter ignores its
                // value and only raises the change, which is how OnSearchChanged refreshes
                // bindings.
                return ImainViewModel?.GetMatchedText() ?? "";
            }
            set
            {
                this.OnPropertyChangedName("MatchedText");
            }

        }

        public bool SelectionMode
        {
            get
            {
                return ImainViewModel?.GetSelectionMode() ?? false;
                
            }
            set
            {
                this.OnPropertyChangedName("SelectionMode");
            }
        }

        private void OnSearchChanged(string text)
        {
            this.MatchedText = text;
        }

        /// <summary>
        /// Both assignments only raise notifications; both getters read the mode back from the view
        /// model.
        /// </summary>
        private void OnSelectionChanged(bool selection)
        {
            this.SelectionMode = selection;
            this.SelectionVisibility = selection ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public System.Windows.Visibility SelectionVisibility
        {
            get
            {
                // Parsed as (mode ?? false) ? Visible : Collapsed, because ?? binds tighter than
                // the conditional operator.
                return ImainViewModel?.GetSelectionMode() ?? false ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            set
            {
                OnPropertyChangedName("SelectionVisibility");
            }
        }

        /// <summary>
        /// Creates the two callback delegates. They receive nothing until MainViewModelDependency
        /// registers them with a view model.
        /// </summary>
        public MessageModel()
        {
            SearchChanged += OnSearchChanged;
            SelectionChanged += OnSelectionChanged;
        }

        public ChatManager ChatManager
        {
            get
            {
                return ChatManager.Instance;
            }
        }

        /// <summary>
        /// Starts as a hex colour string and is exposed as object for binding.
        /// </summary>
        private object _selectedColor = "#77e9e9e9";
        public object SelectedColor
        {
            get
            {
                return _selectedColor;
            }
            set
            {
                _selectedColor = value;
                this.OnPropertyChangedName("SelectedColor");
            }
        }

        private object _selectedColorBorder = "#777777";
        public object SelectedColorBorder
        {
            get
            {
                return _selectedColorBorder;
            }
            set
            {
                _selectedColorBorder = value;
                this.OnPropertyChangedName("SelectedColorBorder");
            }
        }

        private string _selectedColorBackground = "#00000000";
        public string SelectedColorBackground
        {
            get
            {
                return _selectedColorBackground;
            }
            set
            {
                _selectedColorBackground = value;
                this.OnPropertyChangedName("SelectedColorBackground");
            }
        }

        /// <summary>
        /// Filled by setListPoll and read when Poll first builds its control.
        /// </summary>
        public List<(string, int)> listPoll;
        public string questionPoll = "Deafult";

        private Poll2.Poll poll;
        public object Poll
        {
            get
            {
                if (poll == null)
                {
                    // Built on first read from the question, answer list and sn at that moment. A
                    // later setListPoll puts a new list in the field, not the one passed here.
                    poll = new Poll2.Poll(this.listPoll, this.questionPoll, this.sn);
                }
                return poll;
            }
        }

        /// <summary>
        /// The first entry is the question, and each later entry is an answer numbered from 0.
        /// Example: [Q, A, B] gives question Q with answers (A, 0) and (B, 1). An empty array
        /// leaves an empty answer list and the question unchanged.
        /// </summary>
        public void setListPoll(String[] answers)
        {
            this.listPoll = new List<(string, int)>();
            var index = -1;
            foreach (var answer in answers)
            {
                if (index < 0)
                {
                    this.questionPoll = answer;
                }
                else
                {
                    this.listPoll.Add((answer, index));
                }

                index++;
            }
        }

        private CallCalendar callCalendar;

        public object CallCalendarTemplate
        {
            get
            {
                if (callCalendar == null)
                {
                    // Requested from the view model by sn on first read, wired to send
                    // participation replies, then filled from msg. With no view model it stays
                    // null, and the next read asks again.
                    callCalendar = this.ImainViewModel?.getCallCalendar(this.sn);

                    if (callCalendar != null)
                    {
                        callCalendar.ClickAction += CallClickPartecipation;

                        var info = getCalendarInfo();
                        callCalendar.setDateAndDuration(info.Item3, info.Item4);
                        callCalendar.setTitleAndDescription(info.Item1, info.Item2);
                    }
                }

                return callCalendar;
            }
        }


        private (string, string, string, int) getCalendarInfo()
        {
            // Drops the first 20 characters of msg and splits the rest on the $|$ separator. The
            // first four fields are title, description, date value and a numeric duration. Fewer
            // than four fields, or a non-numeric duration, give empty strings and 0. A msg shorter
            // than 20 characters throws.
            var fields = this.msg.Substring(20, this.msg.Length - 20).Split("$|$");


            if (fields.Length > 3)
            {
                if (int.TryParse(fields[3], out int duration))
                {
                    return (fields[0], fields[1], fields[2], duration);
                }
            }

            return ("", "", "", 0);
        }

        private News news_object;
        private UpdateClient updateclient;
        private bool newsDownloading;

        public void setNews(string title, string sub, string des, List<string> list, string imagePath = null, int version = -1)
        {
            // Only the first call has any effect; later calls keep the existing news object. If
            // the update client reports nothing to update, the button reads Installed. Otherwise a
            // click starts the download and install.
            if (news_object == null)
            {
                news_object = new News(title, sub, des, list, imagePath);
                updateclient = new UpdateClient(version);

                if (!updateclient.is_updatable())
                {
                    news_object.setButtonText("Installed");
                }
                else
                {
                    news_object.ButtonClicked += NewsDownloadAndInstallCliked;
                }

            }
        }

        private void NewsDownloadAndInstallCliked(string info)
        {
            // Ignores clicks while a download is running. The progress callback clears the flag
            // once the percentage reaches 100.
            if (newsDownloading)
            {
                return;
            }
            newsDownloading = true;
            updateclient.UpdateDownload += updateDownloadProgressBar;
            updateclient.download_and_install();
        }

        private void updateDownloadProgressBar(int perc)
        {
            Logger.D("Progress : " + perc);
            news_object.update_progress(perc);
            // A value of 100 or more ends the downloading state, so a later click may start
            // another download.
            newsDownloading = perc < 100;
        }

        public object NewsObject
        {
            get
            {
                return news_object;
            }
        }
        private void CallClickPartecipation(bool partecipate, int id)
        {
            // Sends a text message whose visible part states the choice. The second argument
            // carries the choice, the event id and this client's peer ID between $|$ separators.
            // Example: accepting id 7 with peer ID 42 sends $|$_Partecipation_$|$7$|$42.
            ImainViewModel.addTextMsgMsg2(partecipate ? "I'll partecipate to the conference!" : "I'll not partecipate to the conference anymore", (partecipate ? "$|$_Partecipation_$|$" + id.ToString() + "$|$" : "$|$_Partecipation_Not_$|$" + id.ToString() + "$|$") + ImainViewModel.GetPersonalPeerID().ToString());
        }

        public void Dispose()
        {
            // Emptying TextToShow keeps it from copying msg again on a later read.
            this.TextToShow = "";

            // Must run before the fields below are cleared, while they still hold the delegates
            // that were registered.
            ImainViewModel?.deregisterMatchedStringAction(this.SearchChanged);
            ImainViewModel?.deregisterSelectionModeAction(this.SelectionChanged);
            SearchChanged -= OnSearchChanged;
            SearchChanged = null;
            _contact = null;            
            ReInitAudio = null;
            ImainViewModel = null;
            // Raises a change only if an image was set. If MainImage was read before,
            // mainImageInitialize is still true, so a later read does not start a new load.
            MainImage = null;
            ReplyMessage = null;
        }
    }
}
