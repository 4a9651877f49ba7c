/*
 * Runs one chat conversation: loads message history from the repositories into the windowed
 * `messages` collection, reacts to repository events for new messages, flag updates, file updates
 * and contact status, and sends outgoing messages, read updates and call answers as JSON through
 * SendMessageManager. `DateMessages` holds (sn, timestamp) pairs that drive the date scrollbar,
 * the month calendar and date jumps, and `lastTupleScrolled` records the entry last chosen there.
 * Search keeps its state in `LastSearchValue`: it looks for a match first in the loaded items,
 * then in `messages.TotalList`, then in the database. Slow loads run inside Task.Run, and UI
 * changes go back through `MainWindow.MainDispatcher` or `WindowsClass.dispatcher`. The full
 * constructor subscribes the repository events and creates the collections, and CloseAll removes
 * those subscriptions before Dispose nulls `messages`.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ChatWpfLibrary.Connectors;
using ChatWpfLibrary.Domain.Interfaces;
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Repositories;
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.objects;
using ChatWpfLibrary.UserControlPage;
using Languages;
using static ChatWpfLibrary.Domain.Models.MessageModel;

namespace ChatWpfLibrary.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged by hand: each bindable setter stores its backing field and then
    /// passes its own name as a string literal, so renaming a property also means changing that
    /// literal or bindings stop updating.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged, IMainViewModel, IDisposable
    {
        /// <summary>
        /// Two-level collection: enumeration, indexing and Count cover the loaded items (the
        /// "internal" list), while TotalList holds the wider set that search and date jumps fall
        /// back to before going to the database. Dispose sets it to null, so nothing may read it
        /// afterwards.
        /// </summary>
        public ObservableCollectionRange<MessageModel> messages;
        public ContactModel Contact { get; set; } = new ContactModel();
        /// <summary>
        /// Each entry pairs a message sn with its time_send string. Entries come in through
        /// CallBackDateMessages and from received or updated messages, and the date scrollbar,
        /// calendar dots and date clicks all index into this list.
        /// </summary>
        public ObservableCollection<Tuple<int, string>> DateMessages = new ObservableCollection<Tuple<int, string>>();
        /// <summary>
        /// Date entry last chosen on the scrollbar or the calendar. GotToLastTupleScrolled jumps to
        /// it and CreateCalendar opens on its month; while it is null the calendar falls back to
        /// the newest message.
        /// </summary>
        private Tuple<int, string> lastTupleScrolled;
        public bool loadMessagesFromScroll;
        private Visibility _DisconnectionVisibility = Visibility.Collapsed;
        public Visibility _AddContactVisibility = Visibility.Collapsed;
        public Visibility _AddedContactVisibility = Visibility.Collapsed;
        public ObservableCollection<DropFile> DropFiles = new ObservableCollection<DropFile>();
        public ObservableCollection<MessageModel> selectedMessages;
        private Visibility _replyVisibility = Visibility.Collapsed;
        private Visibility _attachVisibility = Visibility.Collapsed;
        private Visibility _imagePreviewVisibility = Visibility.Collapsed;
        /// <summary>
        /// The ids stay at -1 until the full constructor assigns them. portal_id is the one
        /// compared with a message's src_id to tell the local user's own messages apart.
        /// </summary>
        public int owner_id = -1;
        public int peer_id = -1;
        public int dbId = -1;
        public string username = "";
        public string chatPath = "";
        public int portal_id = -1;
        public string fullName = "";
        /// <summary>
        /// Call calendars keyed by the id parsed from call tags. Adds and snapshot copies lock on
        /// the list itself so that background loaders and the UI dispatcher can both reach it.
        /// </summary>
        private List<(int, Poll2.CallCalendar)> callCalendarList = new List<(int, Poll2.CallCalendar)>();

        /// <summary>
        /// Starts with a count of 0 and a maximum of 1; ReleaseSemaphoreScrollList raises it, and a
        /// second release before any wait throws SemaphoreFullException.
        /// </summary>
        private Semaphore semaphoreScroll = new Semaphore(0, 1);
        public MessageModel previousSelectedMessage;
        private ChatManager _chat;
        /// <summary>
        /// Resolved lazily from the ChatManager singleton on first read, unless a setter has
        /// supplied another instance first.
        /// </summary>
        public ChatManager ChatManager
        {
            get
            {
                if (_chat == null) _chat = ChatManager.Instance;
                return _chat;
            }
            set => _chat = value;
        }

        /// <summary>
        /// Localised UI texts, looked up by key in ChatManager.lang on every read.
        /// </summary>
        public string SearchText => ChatManager.lang.GetString("ricerca");
        public string SettingsText => ChatManager.lang.GetString("impostazioni");
        public string GalleryPickerText => ChatManager.lang.GetString("gallery_picker");
        public string FilePickerText => ChatManager.lang.GetString("file_picker");
        public string VideoPickerText => ChatManager.lang.GetString("video_picker");
        public string ContactsPickerText => ChatManager.lang.GetString("contacts_picker");
        public string drag_drop => ChatManager.lang.GetString("drag_drop");
        public string drag_drop_des => ChatManager.lang.GetString("drag_drop_des");
        public string send_file => ChatManager.lang.GetString("send_file");
        public string alert_dialog => ChatManager.lang.GetString("alert_dialog");

        private MessageModel _replyMessage;
        /// <summary>
        /// The calendar grid has 6 rows of 7 day cells (42 in all), which covers any month: at most
        /// 6 days carried over from the previous week plus 31 days make 37.
        /// </summary>
        private int NUM_ROW = 6;
        private int NUM_COLUMN = 7;

        /// <summary>
        /// A value of -1 means no scroll offset has been recorded yet; ScrollScrollBarOnMainScroll
        /// then updates the date bar whatever the direction.
        /// </summary>
        private double PreviousScrollOffset = -1;
        /// <summary>
        /// Position of the date scrollbar, written as index * 100 / DateMessages.Count - 1, so in
        /// practice it runs from -1 up to 98.
        /// </summary>
        private double _ValueScrollBar = 100;

        public StatusWindow StatusWindowsFocus = StatusWindow.DEACTIVATED;
        private bool _onlyTextOrSingleMessage = true;
        private bool _singleSelection = true;
        private Visibility _newMessagesBadgeVisibility = Visibility.Collapsed;
        private Visibility _ScrollDownVisibility = Visibility.Collapsed;
        public ScrollViewer scroll = new ScrollViewer();
        /// <summary>
        /// Serialises the loads of older and newer messages; loadMessages is set and cleared inside
        /// this lock.
        /// </summary>
        private object lockObject = new object();
        /// <summary>
        /// Search state: the current text, matchesListSN as (sn, tag) pairs, and lastSN as the
        /// cursor, where -1 means no match has been shown yet.
        /// </summary>
        private SearchValue LastSearchValue = new SearchValue("");

        private object lockObjectSearch = new object();
        /// <summary>
        /// Text shown as "current/total" for search matches, written through MatchesCount.
        /// </summary>
        private string _MatchesConut = "0/0";
        public Visibility _DateScrollBarVisibility = Visibility.Collapsed;
        public DelegateClass.CallbackMessageModel CallBackMessageScroll;
        public DelegateClass.CallbackInt CallBackUpdateItemsSource;
        /// <summary>
        /// Offset in months from the calendar's anchor date; CreateCalendar resets it to 0 when
        /// called with delta 0.
        /// </summary>
        private int deltaMonth = 0;
        /// <summary>
        /// Window width before the first SizeChanged call; GetSizeScreen reports it.
        /// </summary>
        private double SizeScreenWidth = 350;

        public MessageModel LastReceivedMsg;
        private CornerRadius _cornerRichBorder;
        private ImageBrush checkedImage;
        private MessageModel LastMessageSelected;
        public Visibility SearchGridVisibility
        {
            get { return _searchGridVisibility; }
            set
            {
                _searchGridVisibility = value;
                OnPropertyChangedName("SearchGridVisibility");
            }
        }
        private Visibility _searchGridVisibility = Visibility.Collapsed;
        private const int DELAY_ANIMATION = 500;
        private Visibility _callingState = Visibility.Collapsed;

        private bool _onlyaudio = true;
        private string _titleCall = "Incoming call";
        private TimeSpan time = TimeSpan.FromMilliseconds(0);

        public bool EnableAnimation = true;
        private const int DELAY_ATTACH = 5000;
        private TimeSpan timeAttach = TimeSpan.FromMilliseconds(0);
        
        public string _longText = "";
        public string _nameMessage = "";

        private string _selectionTitleMenu = "Selection mode";
        private System.Drawing.Color _SelectionColor = System.Drawing.Color.Transparent;
        private TimeZoneInfo userTimeZone = TimeZoneInfo.Local;
        private Visibility _selectionVisibility = Visibility.Collapsed;
        private SelectionMode _selectionmode;
        private bool _selectionModeEnable = false;
        private int _newMessagesTextNumber = 0;
        /// <summary>
        /// Multicast listeners that selectionModeEnable notifies, added and removed through
        /// register/deregisterSelectionModeAction.
        /// </summary>
        private Action<bool> SelectionModeChanged;
        public bool loadMessages = false;
        public bool loadMessagesSearch = false;
        private int _matchesCount;

        private Thickness paddingRichBorder;
        private string _DraftText;

        private DispatcherTimer timer;
        private Action<string> MatchedStringChanged;
        private DispatcherTimer timerAttach;
        private IPersistentDataXml persistentData;
        public static string LOG_NAME = "MainViewModel";

        public event PropertyChangedEventHandler PropertyChanged;
        public MainViewModel() { }
        /// <summary>
        /// The order matters: the repositories are stored first because GetMessagesAndDates and
        /// GetContactModel use them, and `messages` must exist before the load writes into it. The
        /// json may carry "search", "notification" and "tag" properties; a tag opens the chat
        /// around that message instead of at the newest one.
        /// </summary>
        public MainViewModel(IMessageRepository messagesRepository, IContactRepository contactRepository, int owner_id, int peer_id, string username, int dbId, string chatPath, int portal_id, int server_id, string json, bool addedContact = true, string fullName = "", int maxFileDimension = 0)
        {
            this.MessageRepository = messagesRepository;
            this.ContactRepository = contactRepository;
            messages = new ObservableCollectionRange<MessageModel>(CallBackUpdateItemsSource,this);
            LastSearchValue.SearchingText = getSearchFromJson(json);
            FromNotification = getFromNotificationFromJson(json);
            // Async void: the constructor does not wait, so the history loads in the background
            // while the rest of the constructor runs.
            GetMessagesAndDates(getTagFromJson(json));
            Contact = ContactRepository.GetContactModel(owner_id, peer_id);

            // The add-contact button shows only for a one-to-one chat whose contact has not been
            // added; its setter keeps the "added" indicator opposite.
            if (addedContact || Contact.IsAGroup)
                AddContactVisibility = Visibility.Collapsed;
            else
                AddContactVisibility = Visibility.Visible;


            // These subscriptions must be mirrored in CloseAll; otherwise the repositories keep
            // raising events into a closed chat.
            MessageRepository.ReceivedMessageEvent += MessageRepository_ReceivedMessage;
            MessageRepository.UpdateFileMessageEvent += MessageRepository_UpdateFileMessage;

            ContactRepository.UpdateUserStatusEvent += ContactRepository_UpdateUserStatus;
            // Dropping the cached zone data makes later reads of TimeZoneInfo.Local reflect the
            // system's current time zone settings.
            TimeZoneInfo.ClearCachedData();
            var tmp = TimeZoneInfo.Local;
            
            selectedMessages = new ObservableCollection<MessageModel>();
            this.owner_id = owner_id;
            this.peer_id = peer_id;
            this.username = username;
            
            this.chatPath = chatPath;
            this.portal_id = portal_id;
            this.server_id = server_id;
            this.fullName = fullName;
            this.dbId = dbId;
            this.maxFileDimension = maxFileDimension;
            // A negative maxFileDimension hides the attach button; zero, the default, leaves it
            // visible.
            this.AttachButtonVisibility = maxFileDimension < 0 ? Visibility.Collapsed : Visibility.Visible;
            userClassInfo = new UserClassInfo(owner_id, peer_id, username, dbId, Contact.IsAGroup);
            // Drafts are kept in an XML file and scoped by owner and peer id.
            this.persistentData = new PersistentDataXml("PersistentFile.xml", "Draft", owner_id.ToString(), peer_id.ToString());
        }

        public void addAudioMsg(string path)
        {
            MessageModel msg = createMsg("", path, AUDIO_TYPE);
            sendMessageCore(msg);
        }

        /// <summary>
        /// Builds clipboard text from the selected messages, keeping only text ones and ordering
        /// them by sn. With two or more, each becomes a line like "[dd/MM/yyyy HH:mm] Name:
        /// text\n"; with one, the raw text is returned unchanged; with none, the result is ("", 0).
        /// The second item is the number of text messages used.
        /// </summary>
        public (string, int) createMultipleMessageToCopy()
        {
            Logger.D("Create multiple messages to copy");
            string clipboardString = "";
            // This is a deferred query, so every Count() and First() below runs it again over
            // selectedMessages.
            var msg_selected = selectedMessages.Where(msg => msg.kind == TEXT_TYPE).OrderBy(msg => msg.sn);
            //Two or more messages
            if (msg_selected.Count() > 1) {
                foreach (MessageModel message in msg_selected)
                {
                    string messageName = getMessageName(message);
                    // The slashes are quoted in the format so they stay literal instead of
                    // becoming the culture's date separator.
                    clipboardString += $"[{DateTime.Parse(message.time_send).ToString("dd'/'MM'/'yyyy HH:mm")}] {messageName}: ";
                    clipboardString += $"{message.msg}\n";
                }
            }
            //One message
            else if(msg_selected.Count() == 1)
            {
                Logger.D("Get text from the single message");
                clipboardString += msg_selected.First().msg;
                Logger.D(clipboardString);
            }
            return (clipboardString, msg_selected.Count());
        }

        /// <summary>
        /// Picks the sender label for copied text: fullName for the local user's own messages, the
        /// contact's nameSurname in one-to-one chats, and the message's own srcname in groups.
        /// </summary>
        public string getMessageName(MessageModel message)
        {
            string messageName = message.srcname;
            if (message.src_id == portal_id)
                messageName = fullName;
            else if (!Contact.IsAGroup)
                messageName = Contact.nameSurname;
            return messageName;
        }

        /// <summary>
        /// Reads the "tag" string from the chat's start-up json. An empty or null json, a missing
        /// property (GetProperty throws KeyNotFoundException) or a non-string value are all caught
        /// or skipped, and each gives null, which makes the chat open at the newest messages.
        /// </summary>
        public string getTagFromJson(string Json)
        {
            try
            {
                if (Json != null && Json.Length > 0)
                {
                    JsonElement root = JsonDocument.Parse(Json).RootElement;
                    root = root.GetProperty("tag");
                    return root.GetString();
                }
            }
            catch (Exception exception)
            {
                Logger.E(exception.Message);
                Logger.E(exception.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Same pattern for "search"; every failure yields "", the starting search text.
        /// </summary>
        public string getSearchFromJson(string Json)
        {
            try
            {
                if (Json != null && Json.Length > 0)
                {
                    JsonElement root = JsonDocument.Parse(Json).RootElement;
                    root = root.GetProperty("search");
                    return root.GetString();
                }
            }
            catch (Exception exception)
            {
                Logger.E(exception.Message);
                Logger.E(exception.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// True only when "notification" exists and is a non-empty string; a missing property,
        /// invalid JSON or a non-string value (GetString throws) all give false.
        /// </summary>
        public bool getFromNotificationFromJson(string json)
        {
            try
            {
                if (json != null && json.Length > 0)
                {
                    JsonElement root = JsonDocument.Parse(json).RootElement;
                    root = root.GetProperty("notification");

                    string? value = root.GetString();
                    return value != null && value.Length > 0;
                }
            } catch (Exception exception)
            {
                Logger.E(exception.Message);
                Logger.E(exception.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Sends a type-1 object carrying the highest sn, its tag, the flag and the peer; with a
        /// null tag nothing is sent. Every caller here passes flag 4.
        /// </summary>
        private void updateUnreadMsg(int maxSN, string tag, int flag, int peer_id)
        {
            //get unreads messages and update unreads a visible messages
            if (tag == null)
                return;
            SendMessageManager.SendObject(JsonSerializer.Serialize(
              new ForwardViewModel.SendMessageClass()
              {
                  type = 1,
                  sn = maxSN,
                  tag = tag,
                  peer_id = peer_id,
                  msg_flag = flag
              }
            ));
        }

        /// <summary>
        /// With a tag, openSearching is set and the repository is asked for the messages around
        /// that tag with a margin of 99; without one it returns the default page. An empty result
        /// leaves the collection untouched, and errors thrown by Init are only logged.
        /// </summary>
        public async void GetMessagesAndDates(string tag = null)
        {
            if (tag != null)
                openSearching = true;
            await Task.Run(() =>
            {
                Logger.D("Run async thread");
                var msgs = tag!=null?MessageRepository.GetMessageModelsFromTagWithMargin(tag, 99).Values.ToList(): MessageRepository.GetMessageModels().Values.ToList();
                Logger.D("Get messages list");
                if (msgs.Count == 0) return;
                try
                {
                    Logger.D("Init list");
                    messages.Init(msgs,WindowsClass.dispatcher,CallBackUpdateItemsSource,tag);
                }
                catch (Exception exception)
                {
                    Logger.E(exception.Message, LOG_NAME);
                }
            }
            );
        }
        /// <summary>
        /// Requests the date list (delivered later through CallBackDateMessages), then sends a read
        /// update for the newest loaded message. When nothing is loaded it returns after the date
        /// request, without a read update and without touching LastReceivedMsg.
        /// </summary>
        public void updateUnread()
        {
            //Get dt messages
            Logger.D("Get date message models in update");
            MessageRepository.GetDateMessageModels(CallBackDateMessages);
            //if after update the list is still empty then return
            if (messages.Count == 0)
                return;
            // The dispatcher body reads messages.Last() when it runs, so it uses whatever message
            // is newest at that moment.
            WindowsClass.dispatcher.BeginInvoke(DispatcherPriority.Send, (ThreadStart)delegate ()
            {
                Logger.D("Start Main thread");
                MessageModel last = messages.Last();
                if (last != null)
                {
                    Logger.D("Update");
                    updateUnreadMsg(last.sn, last.tag, 4, peer_id);
                }
                Logger.D("End main thread");
            });

            LastReceivedMsg = messages.Last();
        }

        /// <summary>
        /// DateMessages is bound to the UI, so the entries are added on the main dispatcher.
        /// Nothing is cleared first, so each call appends its list after the existing entries.
        /// </summary>
        public void CallBackDateMessages(List<Tuple<int,string>> list)
        {
            MainWindow.MainDispatcher.BeginInvoke(DispatcherPriority.Send, (ThreadStart)delegate ()
            {
                foreach(var t in list)
                    DateMessages.Add(t);
            });
            
        }



        /// <summary>
        /// `value` is a fraction from 0 to 1 of the scrollbar. Example with 10 dates: 0.55 gives
        /// (int)(5.5 - 1) = 4, 0 gives -1 which is clamped to 0, and 1 gives 9. The date label
        /// moves to height * value - 50 * value, so at the bottom it sits 50 px above the bar's
        /// end.
        /// </summary>
        public void ManageDatePanel(double value, ScrollBar scrollbar, TextBlock textbox, Border border)
        {
            if(DateMessages==null || DateMessages.Count == 0)
                return;
            int index = Math.Max(Math.Min((int)(value * DateMessages.Count - 1),DateMessages.Count-1),0);
            // The fallback applies only when the list holds a null entry at that index.
            lastTupleScrolled = DateMessages[index]??new Tuple<int, string>(0, "");
            textbox.Text = DateTime.Parse(lastTupleScrolled.Item2).ToString("dd MMMM yyyy");
            TranslateTransform moveIndicator = new TranslateTransform();
            moveIndicator.Y = scrollbar.ActualHeight * value - value * 50;
            border.RenderTransform = moveIndicator;
        }

        public int GetLastSNFromTupleDate()
        {
            if (lastTupleScrolled != null) return lastTupleScrolled.Item1;
            return -1;
        }

        /// <summary>
        /// Jumps to lastTupleScrolled in three stages. If a loaded item has that sn,
        /// CallBackMessageScroll scrolls to it. Otherwise, if the sn lies above the oldest entry of
        /// TotalList, the loaded window is rebuilt around it. Otherwise the missing range is read
        /// from the database and inserted above.
        /// </summary>
        public async void GotToLastTupleScrolled(Dispatcher dispatcher)
        {
            if (lastTupleScrolled == null)
                return;
            //check if is inside items in the list
            if (lastTupleScrolled.Item1 <= messages.Last().sn || lastTupleScrolled.Item1 >= messages.First().sn)
            {
                foreach(var m in messages)
                    if (m.sn == lastTupleScrolled.Item1)
                    {
                        CallBackMessageScroll(m);
                        return;
                    }
            }
            //check if is inside the total list
            if (lastTupleScrolled.Item1 > messages.TotalList.First().sn)
            {
                foreach (var m in messages.TotalList)
                    if (m.sn == lastTupleScrolled.Item1)
                    {
                        //get indexes on total list
                        List<MessageModel> newList = messages.TotalList.Where(msg => msg.sn < lastTupleScrolled.Item1).TakeLast(Const.MAX_LIMIT_MESSSAGES / 2).ToList();
                        newList.AddRange(messages.TotalList.Where(msg => msg.sn >= lastTupleScrolled.Item1).Take(Const.MAX_SIZE_LIST - Const.MAX_LIMIT_MESSSAGES / 2).ToList());
                        messages.NewRange(newList, dispatcher);
                        return;
                    }
            }
            //load the new messages
            loadMessagesFromScroll = true;
            await Task.Run(() =>
            {
                // The target is captured before the slow query so that a later date choice can be
                // detected afterwards.
                int targetSN = lastTupleScrolled.Item1;
                List<MessageModel> rangeMessages;
                using (var dbTimer = new ChatWpfLibrary.Domain.Util.Timer("MainViewModel", "Get list from db", -1))
                {
                    rangeMessages= MessageRepository.GetMessageModelsRange(targetSN, messages.TotalList.First().sn).Values.ToList();
                    if (rangeMessages.Count == 0)
                        return;
                }
                // The user picked another date while the query ran: the rows are still added to
                // the total list, but without redrawing the view for a target that is no longer
                // wanted.
                if(targetSN != lastTupleScrolled.Item1)
                {
                    messages.InsertTotalItemsWithoutRenderList(rangeMessages);
                    return;
                }

                foreach(var m in rangeMessages)
                {
                    // Call messages register their call calendars before they are rendered.
                    if (m.tag.Contains(Const.start_tag_call))
                        AddCallCalendarInstruction(m.tag);
                }

                // ToList forces the sequence returned by InsertUpScroll to be enumerated.
                messages.InsertUpScroll(rangeMessages, dispatcher).ToList();
            }
            );
        }
        public void ReleaseSemaphoreScrollList()
        {
            semaphoreScroll.Release();
        }
        /// <summary>
        /// Fills `grid` with a Monday-first month view. The anchor is lastTupleScrolled's date or
        /// else the newest message, shifted by the accumulated deltaMonth; delta 0 returns to the
        /// anchor month. Row 0 holds weekday names and rows 1 to 6 hold 42 day cells; cells from
        /// the neighbouring months are light grey and not clickable. Days that have a DateMessages
        /// entry get a dot.
        /// </summary>
        public void CreateCalendar(Grid grid, TextBlock textBlock, int delta)
        {
            string timestamp_string = messages.Last().time_send;
            if (lastTupleScrolled != null)
                timestamp_string = lastTupleScrolled.Item2;
            DateTime shownMonthDate = DateTime.Parse(timestamp_string);
            //Calculate the right month
            deltaMonth = delta == 0 ? 0 : deltaMonth + delta;
            shownMonthDate = shownMonthDate.AddMonths(deltaMonth);
            //Information for the calendar
            DateTime firstDayDate = new DateTime(shownMonthDate.Year, shownMonthDate.Month, 1);
            DayOfWeek firstDayWeek = firstDayDate.DayOfWeek;
            int daysInMonth = DateTime.DaysInMonth(shownMonthDate.Year, shownMonthDate.Month);

            int delta_year = 0;
            int delta_month = 0;
            // For January the year is stepped back instead of the month, because month 0 would
            // make DaysInMonth throw.
            if(shownMonthDate.Month == 1)
            {
                delta_year = 1;
            }
            else
            {
                delta_month = 1;
            }
            int daysInPreviousMonth = DateTime.DaysInMonth(shownMonthDate.Year - delta_year, shownMonthDate.Month - delta_month);

            string month_name = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(shownMonthDate.Month);

            textBlock.Text = month_name + " " + shownMonthDate.Year.ToString();
            grid.Children.Clear();
            // Seven consecutive days from today name each weekday once; the column comes from the
            // weekday value, so Monday lands in column 0.
            for (int i = 0; i < NUM_COLUMN; i++)
            {
                TextBlock day_of_week_tb = new TextBlock();
                DateTime day = DateTime.Now.AddDays(i);
                day_of_week_tb.Text = day.ToString("ddd");
                day_of_week_tb.Foreground = new SolidColorBrush(Colors.Gray);
                day_of_week_tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                day_of_week_tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                day_of_week_tb.Background = new SolidColorBrush(Colors.Transparent);
                day_of_week_tb.Padding = new Thickness(3);
                grid.Children.Add(day_of_week_tb);
                int column = day.DayOfWeek.GetHashCode() == 0 ? 7 : day.DayOfWeek.GetHashCode() - 1;
                Grid.SetColumn(day_of_week_tb, column);
                Grid.SetRow(day_of_week_tb, 0);
            }

            for (int i = 0; i < NUM_ROW; i++)
            {
                for (int j = 0; j < NUM_COLUMN; j++)
                {
                    TextBlock tb = new TextBlock();
                    Grid container = new Grid();

                    Border singleBorder = new Border();
                    singleBorder.CornerRadius = new CornerRadius(4);
                    singleBorder.Margin = new Thickness(2, 2, 3, 2);
                    RowDefinition numberRD = new RowDefinition();
                    RowDefinition pointRD = new RowDefinition() { Height = new GridLength(16) };
                    container.RowDefinitions.Add(numberRD);
                    container.RowDefinitions.Add(pointRD);
                    container.Background = new SolidColorBrush(Colors.Transparent);
                    container.Margin = new Thickness(4, 4, 6, 4);
                    container.HorizontalAlignment = HorizontalAlignment.Center;
                    container.VerticalAlignment = VerticalAlignment.Center;
                    // Converts the cell to a day number. Example: if the month starts on a
                    // Wednesday the offset is 2, so cell (0,0) gives -1 (shown as the previous
                    // month's last day but one), cell (0,2) gives 1, and in a 31-day month cell
                    // (5,6) gives 42 - 2 = 40, which wraps to 9 of the next month.
                    int i_day = i * NUM_COLUMN + (j + 1) - getDayOfWeekMap(firstDayWeek.GetHashCode());
                    if (i_day > daysInMonth)
                    {
                        i_day -= daysInMonth;
                        tb.Foreground = new SolidColorBrush(Colors.LightGray);
                    }
                    else if (i_day <= 0)
                    {
                        i_day += daysInPreviousMonth;
                        tb.Foreground = new SolidColorBrush(Colors.LightGray);
                    }
                    else
                    {
                        DateTime day_date = new DateTime(shownMonthDate.Year, shownMonthDate.Month, i_day);
                        // The dot test is a substring match of "yyyy-MM-dd" against the stored
                        // time_send strings, so it relies on that text form and on the date as
                        // written in the string.
                        if (DateMessageContainsThisDate(day_date.ToString("yyyy-MM-dd")))
                        {
                            Border pointBorder = new Border();
                            pointBorder.Background = new SolidColorBrush(Color.FromRgb(135, 206, 235));
                            pointBorder.CornerRadius = new CornerRadius(4);
                            pointBorder.HorizontalAlignment = HorizontalAlignment.Center;
                            pointBorder.VerticalAlignment = VerticalAlignment.Center;
                            pointBorder.Height = 8;
                            pointBorder.Width = 8;
                            container.Margin = new Thickness(4, 0, 0, 0);
                            container.Children.Add(pointBorder);
                            Grid.SetRow(pointBorder, 1);
                        }
                        // The Tag carries the cell's date back to Date_MouseLeftButtonDown; only
                        // days of the shown month get the click and hover handlers.
                        singleBorder.Tag = day_date;
                        singleBorder.MouseLeftButtonDown += Date_MouseLeftButtonDown;
                        singleBorder.MouseEnter += (s, e) =>
                        {
                            singleBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f2f2f2"));
                        };
                        singleBorder.MouseLeave += (s, e) =>
                        {
                            singleBorder.Background = Brushes.White;
                        };
                    }

                    tb.Text = i_day.ToString();
                    tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    tb.Background = new SolidColorBrush(Colors.Transparent);
                    tb.Padding = new Thickness(3);
                    container.Children.Add(tb);
                    Grid.SetRow(tb, 0);

                    singleBorder.Child = container;
                    grid.Children.Add(singleBorder);
                    Grid.SetColumn(singleBorder, j);
                    Grid.SetRow(singleBorder, i + 1);
                }
            }
        }
        /// <summary>
        /// Chooses the DateMessages entry closest in time to midnight of the clicked day; on a tie
        /// OrderBy keeps the earlier entry in list order. Example: clicking when the nearest entry
        /// has index 3 of 8 sets the bar to 300 / 8 - 1 = 36 (integer division). With no entries
        /// the fallback tuple is not in the list, so IndexOf gives -1.
        /// </summary>
        private void Date_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DateTime date = (DateTime)((Border)sender).Tag;
            Tuple<int, string> closest_tuple = DateMessages.OrderBy(m => Math.Abs((DateTime.Parse(m.Item2) - date).Ticks)).FirstOrDefault();
            lastTupleScrolled = closest_tuple ?? new Tuple<int, string>(messages.Last().sn, DateTime.Now.ToString());
            ValueScrollBar = (DateMessages.IndexOf(lastTupleScrolled) * 100 / DateMessages.Count) - 1;
            GotToLastTupleScrolled(MainWindow.MainDispatcher);
        }

        /// <summary>
        /// Walks from the item up to the list and returns false as soon as an element on the way is
        /// not visible; reaching the list or the tree root counts as visible.
        /// </summary>
        private bool IsItemVisibleInList(ListViewItem item, ListView list)
        {
            for (DependencyObject obj = item; obj != null && obj != list; obj = VisualTreeHelper.GetParent(obj))
            {
                if (!((FrameworkElement)obj).IsVisible)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// An sn without a date entry maps to index 0, the top of the date bar.
        /// </summary>
        private int GetPositionFromSNinDateList(int sn)
        {
            foreach (Tuple<int, string> t in DateMessages)
            {
                if (t.Item1 == sn)
                {
                    return DateMessages.IndexOf(t);
                }
            }
            return 0;
        }
        /// <summary>
        /// Keeps the date bar in step with the message list. Scrolling up (new offset below the
        /// stored one), or on the first call, uses the first item inside the viewport. Scrolling
        /// down, it steps over the visible run and uses the first item after it. Items without a
        /// generated container (ContainerFromIndex returns null) count as not visible, and the cast
        /// assumes the ListView's source is an ObservableCollectionRange.
        /// </summary>
        public void ScrollScrollBarOnMainScroll(ListView list, double previousScrollOffset)
        {
            if (DateMessages != null && DateMessages.Count > 0)
            {
                int index_not_visible = -1;
                for (int i = 0; i < list.Items.Count; i++)
                {
                    ListViewItem item = (ListViewItem)list.ItemContainerGenerator.ContainerFromIndex(i);
                    if (item != null && item.IsVisible)
                    {
                        if (item.TransformToAncestor(list).TransformBounds(new Rect(0.0, 0.0, item.ActualWidth, item.ActualHeight)).IntersectsWith(new Rect(0.0, 0.0, list.ActualWidth, list.ActualHeight)))
                        {
                            if(previousScrollOffset < PreviousScrollOffset || PreviousScrollOffset == -1)
                            {
                                int position = GetPositionFromSNinDateList(((ObservableCollectionRange<MessageModel>)list.Items.SourceCollection)[i].sn);
                                ValueScrollBar = (position * 100 / DateMessages.Count) - 1;
                                PreviousScrollOffset = previousScrollOffset;
                                return;
                            }
                            else
                            {
                                // Remembers the next index and skips the check below, so the index
                                // moves forward while items keep intersecting the viewport.
                                index_not_visible = i + 1;
                                continue;
                            }
                            
                        }
                    }
                    // Reached for the first item outside the viewport after a visible run; its sn
                    // is what positions the bar when scrolling down.
                    if(index_not_visible != -1)
                    {
                        int position = GetPositionFromSNinDateList(((ObservableCollectionRange<MessageModel>)list.Items.SourceCollection)[index_not_visible].sn);
                        ValueScrollBar = (position * 100 / DateMessages.Count) - 1;
                        PreviousScrollOffset = previousScrollOffset;
                        return;
                    }
                }
            }
        }
        public double ValueScrollBar
        {
            get { return _ValueScrollBar; }
            set
            {
                _ValueScrollBar = value;
                OnPropertyChangedName("ValueScrollBar");
            }
        }
        /// <summary>
        /// Turns a DayOfWeek value into a Monday-first index: Sunday (0) becomes 6 and Monday (1)
        /// becomes 0.
        /// </summary>
        private int getDayOfWeekMap(int value)
        {
            if (value == 0)
                return 6;
            return value - 1;
        }
        private bool DateMessageContainsThisDate(string date)
        {
            foreach (var t in DateMessages)
                if (t.Item2.Contains(date))
                    return true;
            return false;
        }

        /// <summary>
        /// Handles repository messages for this chat. A new message (RECEIVED_MSG) whose tag is not
        /// yet in TotalList is added, gets a date entry and is marked read at once if the window is
        /// active, or kept for WindowActivated otherwise. An update (UPDATE_FLAG_MSG) for a known
        /// tag copies its text, sn and flag into the existing model. Any exception is logged and
        /// swallowed.
        /// </summary>
        private void MessageRepository_ReceivedMessage(object sender, ReceivedMessageEventArgs e)
        {
            Logger.D("MessageRepository_ReceivedMessage");

            try
            {
                if (e.NewMessage == null)
                    return;
                if (MainWindow.MainDispatcher == null)
                    return;
                Logger.D("Everything is not null");

                // Messages are matched by tag, so a message this client already added locally
                // through sendMessageCore is not added again when the server echoes it back.
                MessageModel? messageInList = messages.TotalList.FirstOrDefault(msg => msg != null && msg.tag != null && msg.tag.Equals(e.NewMessage.tag), null);

                Logger.D("First message message == null : " + (messageInList == null).ToString());
                Logger.D("e.Type = " + e.type.ToString() + " Received : " + Const.RECEIVED_MSG.ToString());
                if (messageInList == null && e.type == Const.RECEIVED_MSG)
                {
                    Logger.D("Received new message");

                    // Accepted when it has a non-zero sn or belongs to this peer.
                    if (e.NewMessage.sn != 0 || e.NewMessage.peer_id == peer_id)
                    {
                        Logger.D("Received a new message sn   : " + e.NewMessage.sn.ToString());
                        Logger.D("Received a new message peer : " + e.NewMessage.peer_id.ToString());
                        if (e.NewMessage.tag.Contains(Const.start_tag_call))
                            AddCallCalendarInstruction(e.NewMessage.tag);

                        if (e.NewMessage.msg != null && e.NewMessage.msg.Length > 0)
                            Logger.D("Received a new message first: " + e.NewMessage.msg.Substring(0, 1));

                        Logger.D("Status messages");
                        Logger.D("messages total count: " + messages.TotalCount().ToString());
                        Logger.D("messages total count internal list : " + messages.InternalCount().ToString());
                        if (messages.InternalCount() > 0)
                            Logger.D("messages last max sn internal : " + messages.GetMaxInternalSN().ToString());
                        messages.AddAsync(e.NewMessage, MainWindow.MainDispatcher);
                        Logger.D("After add async");

                        Logger.D("messages total count: " + messages.TotalCount().ToString());
                        Logger.D("messages total count internal list : " + messages.InternalCount().ToString());
                        Logger.D("messages last max sn internal : " + messages.GetMaxInternalSN().ToString());
                        DateMessages.Add(new Tuple<int, string>(e.NewMessage.sn, e.NewMessage.time_send));
                        Logger.D("Update unread");
                        // Only the newest message needs holding while the window is inactive,
                        // because the read update carries it as the highest sn.
                        if (StatusWindowsFocus == StatusWindow.ACTIVATED)
                        {
                            updateUnreadMsg(e.NewMessage.sn, e.NewMessage.tag, 4, peer_id);
                        }
                        else
                        {
                            LastReceivedMsg = e.NewMessage;
                        }
                    }

                }
                else if (messageInList != null && e.type == Const.UPDATE_FLAG_MSG)
                {
                    Logger.D("Received an update of a message sn : " + e.NewMessage.sn.ToString());
                    Logger.D("Received a new message peer : " + e.NewMessage.peer_id.ToString());
                    Logger.D("Received a new message tag  : " + e.NewMessage.tag);
                    if(e.NewMessage.msg!=null && e.NewMessage.msg.Length > 0)
                    {
                        Logger.D("Received a new message first: " + e.NewMessage.msg.Substring(0, 1));


                        messageInList.msg = e.NewMessage.msg;
                    }
                    messageInList.sn = e.NewMessage.sn;
                    messageInList.snUpdated = e.NewMessage.sn;
                    messageInList.flag = e.NewMessage.msg_flag;
                    // && binds tighter than ||, so this is true exactly when bit 4 of the flag is
                    // set.
                    if ((messageInList.flag & 4) > 0 || (messageInList.flag & 8) > 0 && (messageInList.flag & 4) > 0)
                    {
                        //update all the message with smaller sn
                        UpdateLastFlagDelivered(messageInList.sn);
                    }
                    //If not present in the date list then add it
                    if(!IsPresentInDateMessages(messageInList.sn) && messageInList.sn!=0)
                        DateMessages.Add(new Tuple<int, string>(messageInList.sn, messageInList.time_send));
                }
            }
            catch(Exception exception)
            {
                Logger.E(exception.Message, LOG_NAME);
            }
            
        }

        /// <summary>
        /// Sends the read update held back while the window was inactive, then forgets it so the
        /// next activation sends nothing.
        /// </summary>
        public void WindowActivated()
        {
            StatusWindowsFocus = StatusWindow.ACTIVATED;
            if(LastReceivedMsg!=null)
            {
                updateUnreadMsg(LastReceivedMsg.sn, LastReceivedMsg.tag, 4, peer_id);
            }
            LastReceivedMsg = null;
        }

        public void WindowDeactivated()
        {
            StatusWindowsFocus = StatusWindow.DEACTIVATED;
        }

        /// <summary>
        /// Walks the loaded messages newest first, changing only those older than `sn` whose flag
        /// is not negative: 8|2 becomes 8 and 2 alone becomes 4. The stop test uses the old flag.
        /// Example going back from sn 10: sn 9 with flag 2 becomes 4; sn 8 with flag 10 becomes 8;
        /// sn 7 with flag 4 is unchanged and ends the walk.
        /// </summary>
        private void UpdateLastFlagDelivered(int sn)
        {
            // from the newest down to the first one that was already delivered; one still loading (-1) or in error (-2) keeps its flag
            foreach (MessageModel msg in messages.Reverse())
            {
                var flag = msg.flag;
                if (msg.sn < sn && flag >= 0)
                {
                    if ((flag & 8) > 0 && (flag & 2) > 0)
                        msg.flag = 8;
                    else if((flag & 2) > 0)
                        msg.flag = 4;
                    if ((flag & 4) > 0 || (flag & 8) > 0 && (flag & 4) > 0)
                        break;
                }
            }
        }
        /// <summary>
        /// Same as Any with an equal sn; an empty list gives false.
        /// </summary>
        private bool IsPresentInDateMessages(int sn)
        {
            return !DateMessages.All(m =>  !m.Item1.Equals(sn) );
        }

        /// <summary>
        /// Refreshes a loaded message after its file changed, found by file_uid: audio messages
        /// reload their audio, others redraw their main image for the event type. Messages that are
        /// not loaded are ignored.
        /// </summary>
        private void MessageRepository_UpdateFileMessage(object? sender, UpdateFileMessageEventArgs e)
        {
            String fileUid = e.fileUid;
            int sn = e.sn;
            int typeEvent = e.typeEvent;
            MessageModel messageInList = messages.FirstOrDefault(m => m.file_uid.Equals(fileUid), null);
            if (messageInList != null)
                Logger.D("Find message to update");
            else
                return;
            if(messageInList.kind == AUDIO_TYPE)
            {
                messageInList.updateAudio();
                return;
            }

            messageInList.updateMainImage(typeEvent);
        }
        /// <summary>
        /// A status of 3 hides the call button in every case; any other status shows it again only
        /// while calls are enabled (disableCall clears callEnable).
        /// </summary>
        private void ContactRepository_UpdateUserStatus(object sender, UpdateUserStatusEventArgs e)
        {
            Contact.Status = e.state;
            if (e.state == 3)
            {
                VisibilityCallButton = Visibility.Collapsed;
                return;
            }
            if (callEnable)
                VisibilityCallButton = Visibility.Visible;
        }

        /// <summary>
        /// Same behaviour as OnPropertyChangedName; the class uses both.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnPropertyChangedName(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Replaces the pending drop list. The int is the message kind used when sending; 0 makes
        /// SendDropFiles send the entry as text.
        /// </summary>
        public void AddDropFiles(List<KeyValuePair<String,int>> FileNameAndExtensionList)
        {
            ClearDropFiles();
            TextDropFile = "Stai inviando " + FileNameAndExtensionList.Count + " files";
            foreach(KeyValuePair<String, int>FileNameExtension in FileNameAndExtensionList)
             DropFiles.Add(new DropFile(FileNameExtension.Key, FileNameExtension.Value));

        }
        /// <summary>
        /// Adds typed text as an entry of kind 0, so it goes out as a text message along with the
        /// files, and the count shown includes it.
        /// </summary>
        public void AddingTextInToTheDropFiles(string text)
        {
            DropFiles.Add(new DropFile(text, 0));
            TextDropFile = "Stai inviando " + DropFiles.Count + " files";
        }
        public void ClearDropFiles()
        {
            DropFiles.Clear();
        }

        public Visibility DisconnectionVisibility
        {
            get { return _DisconnectionVisibility; }
            set
            {
                _DisconnectionVisibility = value;
                OnPropertyChangedName("DisconnectionVisibility");
            }
        }

        /// <summary>
        /// Also sets AddedContactVisibility to the opposite state, so exactly one of the two
        /// indicators shows.
        /// </summary>
        public Visibility AddContactVisibility
        {
            get { return _AddContactVisibility; }
            set
            {
                _AddContactVisibility = value;
                if (value == Visibility.Visible)
                {
                    AddedContactVisibility = Visibility.Collapsed;
                }
                else
                {
                    AddedContactVisibility = Visibility.Visible;
                }
                OnPropertyChangedName("AddContactVisibility");
            }
        }

        public Visibility AddedContactVisibility
        {
            get { return _AddedContactVisibility; }
            set
            {
                _AddedContactVisibility = value;
                OnPropertyChangedName("AddedContactVisibility");
            }
        }

        /// <summary>
        /// The button is hidden before the save request goes out, so the UI does not wait on it.
        /// </summary>
        public void addContact()
        {
            AddContactVisibility = Visibility.Collapsed;
            DelegateClass.SendSaveContact(peer_id);
        }

        public void SetReplyMessage(MessageModel msg)
        {
            ReplyMessage = msg;
        }
        public void RemoveReplyMsg(object sender, RoutedEventArgs e)
        {
            ReplyMessage = null;
        }

        /// <summary>
        /// Needs at least one selected message, or Last() throws. Removes each selected message
        /// from the list and builds a tag list for the delete delegate in the form ("a","b"); the
        /// closing parenthesis goes after the message equal to the last one. Selection is then
        /// cleared and selection mode turned off.
        /// </summary>
        public void DeleteMsg()
        {
            MessageModel lastMessage = selectedMessages.Last();
            string jsonTags = "(";
            foreach (MessageModel msg in selectedMessages)
            {
                messages.Remove(msg);
                string separator = msg == lastMessage ? ")" : ",";
                jsonTags += '\"' + msg.tag + '\"' + separator;
            }
            closeSelection();
            selectionModeEnable = false;
            DelegateClass.DelegateDeleteMessages(jsonTags);
        }


        /// <summary>
        /// The getter always recomputes from selectedMessages; the setter ignores the value and
        /// only raises the change, which is how SetForwardTitle refreshes the binding.
        /// </summary>
        public string ForwardTitleMenu
        {
            get
            {
                if (selectedMessages != null)
                {
                    string text = selectedMessages.Count > 1 ? " messages" : " message";
                    return "Forward " + selectedMessages.Count + text;
                }
                return "Forward";
            }
            set
            {
                OnPropertyChangedName("ForwardTitleMenu");
            }
        }

        public void SetForwardTitle()
        {
            string text = selectedMessages.Count > 1 ? " messages" : " message";
            ForwardTitleMenu = "Forward " + selectedMessages.Count + text;
        }

        /// <summary>
        /// Loads the check image once from the library resources; a frozen brush can be shared by
        /// every selected message.
        /// </summary>
        private ImageBrush GetCheckedImage()
        {
            if(checkedImage == null)
            {
                BitmapImage logo = new BitmapImage();
                logo.BeginInit();
                logo.UriSource = new Uri(@"pack://application:,,,/ChatWpfLibrary;component/images/checked.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
                ImageBrush image =  new ImageBrush(logo);
                image.Stretch = Stretch.Fill;
                if (image.CanFreeze)
                {
                    image.Freeze();
                }
                checkedImage = image;
            }
            return checkedImage;
        }
        /// <summary>
        /// Updates the selection after a click. Outside selection mode a plain click clears the old
        /// selection first, so only the clicked messages stay selected. Shift with an anchor
        /// selects every loaded message whose sn lies between the anchor and the clicked one,
        /// inclusive (anchor 5 and click 9 select 5 to 9). Otherwise each message toggles, with
        /// deselection only when removeItemSelection is true.
        /// </summary>
        public void MessageSelected(List<MessageModel> list, bool addCtrl = false, bool addShift = false, bool removeItemSelection = true)
        {
            if (!_selectionModeEnable && !addCtrl && !addShift)
            {
                clearColorSelectedAndClearSelectedMessages();
            }
            else if (addShift && LastMessageSelected != null)
            {
                clearColorSelectedAndClearSelectedMessages();
                var min_sn = Math.Min(LastMessageSelected.sn, list.First().sn);
                var max_sn = Math.Max(LastMessageSelected.sn, list.First().sn);
                list = messages.Where(item => item.sn <= max_sn && item.sn >= min_sn).ToList();
            }
            foreach (MessageModel msg in list)
            {
                if (selectedMessages.Contains(msg) && removeItemSelection)
                {
                    selectedMessages.Remove(msg);
                    msg.SelectedColor = "#77e9e9e9";
                    msg.SelectedColorBorder = "#777777";
                    msg.SelectedColorBackground = "#00000000";
                }
                else if (!selectedMessages.Contains(msg))
                {
                    selectedMessages.Add(msg);
                    msg.SelectedColor = GetCheckedImage();
                    msg.SelectedColorBorder = "#4caf50";
                    msg.SelectedColorBackground = "#44e9e9e9";
                    // The anchor moves with plain and Ctrl clicks but stays fixed during a Shift
                    // range, so repeated Shift clicks extend from the same start.
                    if (!addShift || LastMessageSelected == null)
                    {
                        LastMessageSelected = msg;
                    }
                }
            }
            if (selectedMessages.Count == 0)
            {
                selectionModeEnable = false;
                closeSelection();
            }
            else
            {
                // Picking a second message turns selection mode on; it is turned off only when the
                // selection becomes empty.
                if (selectedMessages.Count > 1 && !_selectionModeEnable)
                {
                    selectionModeEnable = true;
                }
                SingleSelection = selectedMessages.Count == 1;
                NumOfSelectedMessages = selectedMessages.Count.ToString();
                // Enable forward only if try to forward only TEXT messages
                foreach (MessageModel msg in selectedMessages)
                {
                    if (msg.kind != TEXT_TYPE)
                    {
                        OnlyTextOrSingleMessage = false;
                        return;
                    }
                }
                OnlyTextOrSingleMessage = true;
            }
        }

        /// <summary>
        /// Returns the sn of the earliest-added selected message, or -1 when nothing is selected.
        /// </summary>
        public int getSnFirstSelectedMessages()
        {
            if (selectedMessages.Count >= 1)
                return selectedMessages.First().sn;
            else
                return -1;
        }

        /// <summary>
        /// Clearing the anchor means the next Shift click has no range start and behaves like a
        /// normal click.
        /// </summary>
        public void closeSelection()
        {
            LastMessageSelected=null;
            clearColorSelectedAndClearSelectedMessages();
        }


        public void clearColorSelectedAndClearSelectedMessages()
        {
            foreach (MessageModel msg in selectedMessages)
            {
                msg.SelectedColor = "#77d9d9d9";
                msg.SelectedColorBorder = "#888888";
                msg.SelectedColorBackground = "#00000000";
            }
            selectedMessages.Clear();
        }


        public bool OnlyTextOrSingleMessage
        {
            get { return _onlyTextOrSingleMessage; }
            set
            {
                _onlyTextOrSingleMessage = value;
                OnPropertyChangedName("OnlyTextOrSingleMessage");
            }
        }

        public bool SingleSelection
        {
            get { return _singleSelection; }
            set
            {
                _singleSelection = value;
                OnPropertyChanged("SingleSelection");
            }
        }

        public string NumOfSelectedMessages
        {
            set
            {
                OnPropertyChangedName("NumOfSelectedMessages");
            }
            get
            {
                return selectedMessages.Count.ToString();
            }
        }

        public string StringSelectedMessages
        {
            get { return "Selected \nmessages"; }
        }

        /// <summary>
        /// Maps the file extension's MIME type to a message kind. The Const.occurrencesFile entries
        /// are tested in the order 4, 0, 1, 2, 3 and the first substring match wins; an unknown
        /// extension or an unmatched type gives FILE_TYPE.
        /// </summary>
        public int GetFileType(string filename)
        {
            String? type = ChatWpfLibrary.Domain.Util.MimeTypeMapper.GetMimeType(System.IO.Path.GetExtension(filename));

            if (type != null)
            {
                if (type.Contains(Const.occurrencesFile[4]))
                    return CONTACT_TYPE;
                else if (type.Contains(Const.occurrencesFile[0]))
                    return FILE_TYPE;
                else if (type.Contains(Const.occurrencesFile[1]))
                    return VIDEO_TYPE;
                else if(type.Contains(Const.occurrencesFile[2]))
                    return IMAGE_TYPE;
                else if (type.Contains(Const.occurrencesFile[3]))
                    return AUDIO_TYPE;
                else
                    return FILE_TYPE;

            }
            else
                return FILE_TYPE;
        }

        /// <summary>
        /// Sends each pending drop on a background thread, kind 0 as text and anything else as a
        /// file of that kind, then clears the dialog once all have been queued.
        /// </summary>
        public async void SendDropFiles()
        {
            await Task.Run(() =>
            {
                foreach (DropFile drop in DropFiles)
                    if (drop.extension == 0)
                        addTextMsg(drop.AbsolutePath);
                    else
                        AddFileMsg(drop.AbsolutePath, drop.extension);
            });
            CloseContainer();
        }

        public void CloseContainer()
        {
            if (lastContainer != null)
                lastContainer.Content = null;
        }

        /// <summary>
        /// Inserts the number of pending drops into the localised send_file text in place of
        /// Const.PLACEHOLDER_DST.
        /// </summary>
        public string FilesDescription => ChatManager.lang.GetString("send_file").Replace(Const.PLACEHOLDER_DST, DropFiles.Count.ToString());
        public string FilesSendText => "Send";
        public string DialogDescriptionDelete => "Please be aware that you will be deleting " + selectedMessages.Count + (selectedMessages.Count > 1 ? " messages" : " message");
        public string DialogButtonDelete => "Delete";
        internal string RequestDrop => "Do you want to forward this message" + (DropFiles.Count > 1 ? "s?" : "?");

        /// <summary>
        /// Sends a file message of the given kind; its path is stored in file_name.
        /// </summary>
        public void AddFileMsg(string path, int kind)
        {
            MessageModel msg = createMsg("",path, kind);
            sendMessageCore(msg);
        }

        /// <summary>
        /// Whitespace-only text is ignored; other text is sent trimmed.
        /// </summary>
        public void addTextMsg(string textMsg)
        {
            if (textMsg.Trim().Length > 0)
            {
                MessageModel msg = createMsg(textMsg.Trim(), "", TEXT_TYPE);
                sendMessageCore(msg);
            }
        }

        /// <summary>
        /// Both parts must be non-empty. The second part is not sent on its own: createMsg adds it
        /// to the tag after "|||", which is the format AddCallCalendarInstruction reads back.
        /// </summary>
        public void addTextMsgMsg2(string textMsg, string textMsg2)
        {
            if (textMsg.Trim().Length > 0 && textMsg2.Trim().Length > 0)
            {
                MessageModel msg = createMsg(textMsg.Trim(), textMsg2.Trim(), "", TEXT_TYPE, update_message:false);
                sendMessageCore(msg);
            }
        }
        /// <summary>
        /// Call-kind messages are sent but not added to the local list; all others are added first,
        /// and their call calendar is registered if the tag is a call tag. Nullable peer_id and
        /// parent_id go out as -1 when unset. ReplyMessage is cleared only after createMsg has read
        /// it for parent_id, so the next message is not a reply.
        /// </summary>
        private void sendMessageCore(MessageModel msg)
        {
            if (msg.kind != CALL_KIND_TYPE)
            {
                if (msg.tag.Contains(Const.start_tag_call))
                    AddCallCalendarInstruction(msg.tag);
                messages.AddAsync(msg, MainWindow.MainDispatcher);
            }
            ForwardViewModel.SendMessageClass send_msg = new ForwardViewModel.SendMessageClass
            {
                type = 0,
                peer_id = msg.peer_id??-1,
                sn = msg.sn,
                tag = msg.tag,
                msg = msg.msg,
                msg2 = msg.msg2,
                file_name = msg.file_name,
                srcname = msg.srcname,
                parent_id = msg.parent_id ?? -1,
                kind = msg.kind
            };
            string jsonString = JsonSerializer.Serialize(send_msg);

            Logger.D("Message serialized");
            SendMessageManager.SendObject(jsonString);
            ReplyMessage = null;
            Logger.D("Message sent");
        }

        /// <summary>
        /// Builds an outgoing message stamped with the current UTC time as "yyyy-MM-dd
        /// HH:mm:ss.fffZ". The tag is a new GUID plus the current millisecond, followed by "|||" +
        /// textMsg2 when a second text is given, or by the news tag constants when update_message
        /// is set. parent_id is the sn of the message being replied to, or -1.
        /// </summary>
        private MessageModel createMsg(string textMsg, string textMsg2, string path, int kind, bool update_message = false)
        {
            string tagSuffix = "";
            if (textMsg2.Length > 0)
            {
                tagSuffix = "|||" + textMsg2;
            }else if (update_message)
            {
                tagSuffix = Const.CUSTOM_VERSION_NEWS_TAG + Const.CUSTOM_MESSAGE_NEWS_TAG;
            }
            DateTime utc = DateTime.UtcNow;
            return new MessageModel
            {
                src_id = portal_id,
                dst_id = peer_id,
                msg = textMsg,
                msg2 = textMsg2,
                kind = kind,
                tag = GenerateTag() + tagSuffix,
                time_send = utc.ToString("yyyy-MM-dd HH:mm:ss.fffZ"),
                file_name = path,
                peer_id = peer_id,
                srcname = username,
                parent_id = ReplyMessage != null ? ReplyMessage.sn : -1
            };
        }

        private MessageModel createMsg(string textMsg, string path, int kind)
        {
            return createMsg(textMsg, "", path, kind);
        }

        /// <summary>
        /// A 36-character GUID string followed by 1 to 3 digits of the current millisecond; the
        /// GUID alone makes the tag unique, and tags are what received messages are matched on.
        /// </summary>
        private string GenerateTag()
        {
            return Guid.NewGuid().ToString() + DateTime.UtcNow.Millisecond.ToString();

        }

        /// <summary>
        /// Serialises the peers as {"list":["&lt;dbid&gt;"]} and an empty list as {"list":[]}, then
        /// starts the conference with the group flag (1 or 0) and the audio-only choice from the
        /// caller.
        /// </summary>
        public void StartConference(int onlyAudio)
        {
            ListJSON peers = new ListJSON();
            peers.list = new List<string> { Contact.dbid.ToString() };
            string peersJson = JsonSerializer.Serialize(peers);
            string emptyJson = JsonSerializer.Serialize(new ListJSON { list = new List<string>() });
            DelegateClass.SendStartConference(Contact.name, Contact.IsAGroup ? 1 : 0, onlyAudio, 1, peersJson, emptyJson);
        }

        public bool IsListToTheBottom => messages.IsToTheBottom();

        /// <summary>
        /// Adds to the unread badge count through its string property; the scroll-down button shows
        /// even when no unread messages were added.
        /// </summary>
        public void addMessagesTextNumber(int numOfUnread)
        {
            if (numOfUnread > 0)
            {
                NewMessagesTextNumber = (_newMessagesTextNumber + numOfUnread).ToString();
                NewMessagesBadgeVisibility = Visibility.Visible;
            }
            ScrollDownVisibility = Visibility.Visible;
        }

        public void clearMessagesTextNumber()
        {
            ScrollDownVisibility = Visibility.Collapsed;
            NewMessagesBadgeVisibility = Visibility.Collapsed;
            NewMessagesTextNumber = "0";
        }

        /// <summary>
        /// Keeps the count as an int behind a string property; the setter uses int.Parse, so
        /// non-numeric text throws.
        /// </summary>
        public string NewMessagesTextNumber
        {
            get { return _newMessagesTextNumber.ToString(); }
            set
            {
                _newMessagesTextNumber = int.Parse(value);
                OnPropertyChangedName("NewMessagesTextNumber");
            }
        }

        public Visibility NewMessagesBadgeVisibility
        {
            get { return _newMessagesBadgeVisibility; }
            set
            {
                _newMessagesBadgeVisibility = value;
                OnPropertyChangedName("NewMessagesBadgeVisibility");
            }
        }

        public Visibility ScrollDownVisibility
        {
            get { return _ScrollDownVisibility; }
            set
            {
                _ScrollDownVisibility = value;
                OnPropertyChangedName("ScrollDownVisibility");
            }
        }

        /// <summary>
        /// Skipped while a previous load is running. The ScrollViewer is searched for only when
        /// `scroll` is null; changeSize receives it before loading, and endOfList receives it when
        /// no older messages are left.
        /// </summary>
        public async void LoadNewMessages(ListView listView, CallBackOnScrollViewer changeSize, CallBackOnScrollViewer endOfList)
        {
            if (!loadMessages)
            {
                await Task.Run(() =>
                {
                    if (scroll == null)
                        scroll = (ScrollViewer)FindDescendant(listView, typeof(ScrollViewer));
                    changeSize(scroll);
                    LoadNewMessagesDifferentThread(endOfList, scroll);
                });
            }
            else
            {
                Logger.D("LoadNewmessages MainViewModel 1774");
                Logger.D("Load messages blocked from a prevoius call");
            }
        }

        /// <summary>
        /// Fills in newer messages below the loaded ones, under the same lock as upward loads.
        /// </summary>
        public async void LoadNewMessagesToTheBottom()
        {
            if (!loadMessages)
            {
                await Task.Run(() =>
                {
                    lock (lockObject)
                    {
                        loadMessages = true;
                        messages.InsertBottom(MainWindow.MainDispatcher);
                        loadMessages = false;
                    }
                });
            }
        }

        /// <summary>
        /// Loads the messages older than the first loaded sn and inserts them above it. An empty
        /// result reports the end of the history through endOfList. loadMessages is cleared on both
        /// paths.
        /// </summary>
        private void LoadNewMessagesDifferentThread(CallBackOnScrollViewer endOfList, ScrollViewer scroll)
        {
            lock (lockObject)
            {
                loadMessages = true;
                List<MessageModel> olderMessages = MessageRepository.GetMessageModels(messages.First().sn).Values.ToList();
                if (olderMessages.Count == 0)
                {
                    loadMessages = false;
                    endOfList(scroll);
                    return;
                }
                foreach (var m in olderMessages)
                {
                    if (m.tag.Contains(Const.start_tag_call))
                        AddCallCalendarInstruction(m.tag);
                }
                messages.InsertUp(olderMessages, MainWindow.MainDispatcher);
                loadMessages = false;
            }
        }

        /// <summary>
        /// Depth-first search for the first element whose type is exactly TypeToFind (subclasses do
        /// not match). A child that is not a FrameworkElement becomes null through `as`, so its
        /// subtree is not searched.
        /// </summary>
        public FrameworkElement FindDescendant(FrameworkElement MyElementToSeek, Type TypeToFind)
        {
            if (MyElementToSeek == null)
                return null;
            if (MyElementToSeek.GetType() == TypeToFind)
                return MyElementToSeek;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(MyElementToSeek); i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(MyElementToSeek, i) as FrameworkElement;
                FrameworkElement found = FindDescendant(child, TypeToFind);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Moves the search cursor and updates the "current/total" text. The position is 1-based in
        /// matchesListSN: with matches at sn [3, 8, 15], sn 8 gives "2/3", and an sn not in the
        /// list gives Count + 1. _matchesCount is set first because the _actualMatch setter reads
        /// it.
        /// </summary>
        private void SetLastSN(int sn)
        {
            LastSearchValue.lastSN = sn;
            _matchesCount = LastSearchValue.matchesListSN.Count;
            int position = 1;
            foreach (var match in LastSearchValue.matchesListSN)
            {
                if (match.Item1 == sn)
                    break;
                position++;
            }
            _actualMatch = position;
        }

        /// <summary>
        /// Opens a search aimed at one message: the matches are reloaded, the cursor reset and the
        /// list cut down to the single match with the given tag, if one is found. Since
        /// SearchInList then sees unchanged text, it does not reload the matches, so the reduced
        /// list is kept.
        /// </summary>
        public async void SearchFromOutside(string text, string tag, ListView lvDataBinding)
        {
            await Task.Run(() =>
            {
                LastSearchValue.SearchingText = text;
                MatchedStringChanged?.Invoke(text);
                GetMatchesCount(text);
                LastSearchValue.lastSN = -1;
                foreach (var match in LastSearchValue.matchesListSN)
                {
                    if (match.Item2 == tag)
                    {
                        LastSearchValue.matchesListSN.Clear();
                        LastSearchValue.matchesListSN.Add((match.Item1, match.Item2));
                        break;
                    }
                }
                SearchInList(text, true, lvDataBinding);
            });
        }

        /// <summary>
        /// Moves to the next match upward (towards smaller sn), or downward through searchDown once
        /// a cursor exists. New text reloads the matches and resets the cursor, stopping if there
        /// are none. Going up, it looks in the loaded items, then in TotalList, and finally loads
        /// the range from the database.
        /// </summary>
        public async void SearchInList(string searchText, bool up, ListView lvDataBinding)
        {
            Logger.D("**********************");
            Logger.D("Start searching");
            Logger.D("Up :" + up.ToString());
            await Task.Run(() =>
            {
                if (!searchText.Equals(LastSearchValue.SearchingText))
                {
                    LastSearchValue.SearchingText = searchText;
                    MatchedStringChanged?.Invoke(searchText);
                    LastSearchValue.lastSN = -1;
                    GetMatchesCount(searchText);
                    Logger.D("Match count :" + LastSearchValue.matchesListSN.Count.ToString());
                    if (LastSearchValue.matchesListSN.Count == 0)
                        return;
                }
                if (!up && LastSearchValue.lastSN != -1)
                {
                    Logger.D("Search down");
                    searchDown(searchText, lvDataBinding);
                    return;
                }
                try
                {
                    // A match is a candidate only if it is loaded and below the cursor; with the
                    // cursor at -1 any loaded match qualifies, starting from the end of the list.
                    int maxInternalSN = LastSearchValue.lastSN >= 0 ? Math.Min(messages.GetMaxInternalSN(), LastSearchValue.lastSN) : messages.GetMaxInternalSN();
                    for (int i = LastSearchValue.matchesListSN.Count - 1; i >= 0; i--)
                    {
                        int matchSN = LastSearchValue.matchesListSN[i].Item1;
                        Logger.D("Range find it");
                        if (matchSN <= maxInternalSN && (matchSN < LastSearchValue.lastSN || LastSearchValue.lastSN == -1))
                        {
                            for (int j = messages.Count - 1; j >= 0; j--)
                            {
                                MessageModel msg = messages[j];
                                if (msg.sn == matchSN)
                                {
                                    Logger.D("InternalList");
                                    SetLastSN(matchSN);
                                    // The ListView belongs to the UI thread, so the scroll is
                                    // posted there while the search continues in the background.
                                    MainWindow.MainDispatcher.BeginInvoke(DispatcherPriority.Send, (ThreadStart)delegate ()
                                    {
                                        lvDataBinding.ScrollIntoView(msg);
                                    });
                                    return;
                                }
                            }
                        }
                    }
                    if (messages.GetMaxTotalSN() > LastSearchValue.matchesListSN.First().Item1 || messages.GetMinTotalSN() < LastSearchValue.matchesListSN.Last().Item1)
                    {
                        int maxTotalSN = LastSearchValue.lastSN >= 0 ? Math.Min(messages.GetMaxTotalSN(), LastSearchValue.lastSN) : messages.GetMaxTotalSN();
                        for (int i = LastSearchValue.matchesListSN.Count - 1; i >= 0; i--)
                        {
                            int matchSN = LastSearchValue.matchesListSN[i].Item1;
                            if (matchSN <= maxTotalSN && (matchSN < LastSearchValue.lastSN || LastSearchValue.lastSN == -1))
                            {
                                for (int j = messages.TotalCount() - 1; j >= 0; j--)
                                {
                                    MessageModel msg = messages.TotalList[j];
                                    if (msg.sn == matchSN)
                                    {
                                        Logger.D("TotalList");
                                        Logger.D("MG - " + msg.msg);
                                        Logger.D("SN - " + msg.sn.ToString());
                                        SetLastSN(matchSN);
                                        // The rebuilt window holds up to 99 messages before the
                                        // match and fills to MAX_SIZE_LIST - 100 from the match
                                        // on. The selection position is the earlier count + 1, so
                                        // 100 when 99 earlier messages exist.
                                        List<MessageModel> newList = messages.TotalList.Where(m => m.sn < msg.sn).TakeLast(99).ToList();
                                        int selectedPosition = newList.Count + 1;
                                        newList.AddRange(messages.TotalList.Where(m => m.sn >= msg.sn).Take(Const.MAX_SIZE_LIST - 100).ToList());
                                        messages.NewRangeWithSelection(newList, MainWindow.MainDispatcher, selectedPosition);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.E(exception.Message);
                }
                if (up)
                {
                    Logger.D("Search inside the DB");
                    SearchFromDbMessagesFromSN(LastSearchValue.GetPreviousSNToSearch(messages.Last().sn), searchText);
                    return;
                }
                Logger.E("I can't find the message anywhere", LOG_NAME);
            });
        }

        /// <summary>
        /// Mirror of the upward search that walks forward for the first match above the cursor,
        /// first among the loaded items, then in TotalList. Its fixed selection position of 100
        /// assumes the full 99 earlier messages.
        /// </summary>
        private void searchDown(string searchText, ListView lvDataBinding)
        {
            if (messages.GetMaxInternalSN() < LastSearchValue.matchesListSN.Last().Item1 || messages.GetMinInternalSN() > LastSearchValue.matchesListSN.First().Item1)
            {
                int minInternalSN = Math.Max(messages.GetMinInternalSN(), LastSearchValue.lastSN);
                for (int i = 0; i < LastSearchValue.matchesListSN.Count; i++)
                {
                    int matchSN = LastSearchValue.matchesListSN[i].Item1;
                    if (matchSN >= minInternalSN && matchSN > LastSearchValue.lastSN)
                    {
                        for (int j = 0; j < messages.Count; j++)
                        {
                            MessageModel msg = messages[j];
                            if (msg.sn == matchSN)
                            {
                                Logger.D("InternalList down");
                                SetLastSN(matchSN);
                                MainWindow.MainDispatcher.BeginInvoke(DispatcherPriority.Send, (ThreadStart)delegate ()
                                {
                                    lvDataBinding.ScrollIntoView(msg);
                                });
                                return;
                            }
                        }
                    }
                }
            }
            if (messages.GetMaxTotalSN() > LastSearchValue.matchesListSN.First().Item1 || messages.GetMinTotalSN() < LastSearchValue.matchesListSN.Last().Item1)
            {
                int minTotalSN = Math.Max(messages.GetMinTotalSN(), LastSearchValue.lastSN);
                for (int i = 0; i < LastSearchValue.matchesListSN.Count; i++)
                {
                    int matchSN = LastSearchValue.matchesListSN[i].Item1;
                    if (matchSN >= minTotalSN && matchSN > LastSearchValue.lastSN)
                    {
                        for (int j = 0; j < messages.TotalCount(); j++)
                        {
                            MessageModel msg = messages.TotalList[j];
                            if (msg.sn == matchSN)
                            {
                                Logger.D("TotalList down");
                                SetLastSN(matchSN);
                                List<MessageModel> newList = messages.TotalList.Where(m => m.sn < msg.sn).TakeLast(99).ToList();
                                newList.AddRange(messages.TotalList.Where(m => m.sn >= msg.sn).Take(Const.MAX_SIZE_LIST - 100).ToList());
                                messages.NewRangeWithSelection(newList, MainWindow.MainDispatcher, 100);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads from the database the range (with margin) between the target sn and the oldest
        /// total sn, shows it with the target selected and moves the cursor. The position is the
        /// 1-based index of the sn, counted by the Find predicate's side effect; if the sn is
        /// absent it equals the range size, so the last item is selected.
        /// </summary>
        private void SearchFromDbMessagesFromSN(int sn, string match)
        {
            lock (lockObjectSearch)
            {
                loadMessagesSearch = true;
                SortedDictionary<int, MessageModel> range = MessageRepository.GetMessageModelsRangeWithMargin(sn, messages.GetMinTotalSN());
                if (range != null && range.Count > 0)
                {
                    List<MessageModel> foundMessages = range.Values.ToList();
                    int position = 0;
                    foundMessages.Find(m =>
                    {
                        position++;
                        return m.sn == sn;
                    });
                    foreach (var m in foundMessages)
                    {
                        if (m.tag.Contains(Const.start_tag_call))
                            AddCallCalendarInstruction(m.tag);
                    }
                    messages.NewRangeWithSelection(foundMessages, MainWindow.MainDispatcher, position);
                    SetLastSN(sn);
                }
                loadMessagesSearch = false;
            }
        }

        /// <summary>
        /// Replaces the match list with the repository's (sn, tag) pairs for this text.
        /// </summary>
        private void GetMatchesCount(string text)
        {
            LastSearchValue.matchesListSN = MessageRepository.GetCountMessageModelsFromText(text);
        }

        /// <summary>
        /// Write-only: assigning the current match position rebuilds the "current/total" text shown
        /// to the user.
        /// </summary>
        private int _actualMatch
        {
            set
            {
                MatchesCount = value.ToString() + "/" + _matchesCount.ToString();
            }
        }

        public string MatchesCount
        {
            get { return _MatchesConut; }
            set
            {
                _MatchesConut = value;
                OnPropertyChangedName("MatchesCount");
            }
        }

        public Visibility DateScrollBarVisibility
        {
            get { return _DateScrollBarVisibility; }
            set
            {
                _DateScrollBarVisibility = value;
                OnPropertyChangedName("DateScrollBarVisibility");
            }
        }

        /// <summary>
        /// Above 1000 px the input border gets 10 px rounded corners and 4 px padding, otherwise
        /// neither. Each loaded bubble may take two thirds of the window width, e.g. 800 px in a
        /// 1200 px window; messages loaded later are not updated here.
        /// </summary>
        public void SizeChanged(object sender)
        {
            SizeScreenWidth = ((Window)sender).ActualWidth;
            if (SizeScreenWidth > 1000)
            {
                CornerRichBorder = new CornerRadius(10);
                PaddingRichBorder = new Thickness(4);
            }
            else
            {
                CornerRichBorder = new CornerRadius(0);
                PaddingRichBorder = new Thickness(0);
            }
            foreach (MessageModel message in messages)
                message.MaxSizeBubble = ((Window)sender).ActualWidth * 2 / 3;
        }

        public CornerRadius CornerRichBorder
        {
            get { return _cornerRichBorder; }
            set
            {
                _cornerRichBorder = value;
                OnPropertyChangedName("CornerRichBorder");
            }
        }

        public Thickness PaddingRichBorder
        {
            get { return paddingRichBorder; }
            set
            {
                paddingRichBorder = value;
                OnPropertyChangedName("PaddingRichBorder");
            }
        }

        /// <summary>
        /// Setting a message shows the reply bar with a text per kind: the text itself, a kind
        /// label with the file name, or a fixed label. A preview image is set for file, image,
        /// video and audio replies, but the image is shown only for image, position, file and
        /// video. Each case overwrites Description; kinds without a case keep the value assigned
        /// just before the switch. Null hides the bar.
        /// </summary>
        public MessageModel ReplyMessage
        {
            get { return _replyMessage; }
            set
            {

                _replyMessage = value;
                Description = "1";
                if (_replyMessage != null)
                {
                    ReplyVisibility = Visibility.Visible;
                    Description = "2";
                    ImagePreview = null;
                    Description = "3";
                    switch (_replyMessage.kind)
                    {
                        case TEXT_TYPE:
                            Description = _replyMessage.msg;
                            break;
                        case FILE_TYPE:
                            Description = "File " + System.IO.Path.GetFileName(_replyMessage.file_name);
                            ImagePreview = _replyMessage.GetMainImage();
                            break;
                        case IMAGE_TYPE:
                            Description = "Image " + System.IO.Path.GetFileName(_replyMessage.file_name);
                            ImagePreview = _replyMessage.GetMainImage();
                            break;
                        case VIDEO_TYPE:
                            Description = "Video " + System.IO.Path.GetFileName(_replyMessage.file_name);
                            ImagePreview = _replyMessage.GetMainImageVideo();
                            break;
                        case POSITION_TYPE:
                            Description = "Position";
                            break;
                        case CONTACT_TYPE:
                            Description = "Contact";
                            break;
                        case AUDIO_TYPE:
                            Description = "Audio " + System.IO.Path.GetFileName(_replyMessage.file_name);
                            ImagePreview = _replyMessage.GetMainImage();
                            break;
                    }

                    NicknameReply = _replyMessage.src_id == portal_id ? "You" : GetName(Contact, _replyMessage);
                    ImagePreviewVisibility = ImagePreview != null && (_replyMessage.kind == IMAGE_TYPE || _replyMessage.kind == POSITION_TYPE || _replyMessage.kind == FILE_TYPE || _replyMessage.kind == VIDEO_TYPE) ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    ReplyVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Groups show the message's sender name; one-to-one chats show the contact's name and
        /// surname.
        /// </summary>
        private String GetName(ContactModel contact, MessageModel message)
        {
            if (contact.IsAGroup)
                return message.srcname;
            return contact.name + " " + contact.surname;
        }

        public string TitleWindow => Contact.name + " " + Contact.surname;

        public Visibility ReplyVisibility
        {
            get { return _replyVisibility; }
            set
            {
                _replyVisibility = value;
                OnPropertyChangedName("ReplyVisibility");
            }
        }

        public Visibility AttachButtonVisibility
        {
            get { return _attachVisibility; }
            set
            {
                _attachVisibility = value; OnPropertyChangedName("AttachButtonVisibility");
            }
        }
        public Visibility ImagePreviewVisibility
        {
            get { return _imagePreviewVisibility; }
            set
            {
                _imagePreviewVisibility = value;
                OnPropertyChangedName("ImagePreviewVisibility");
            }
        }
        /// <summary>
        /// Cleared by disableCall and set by enableCall; the contact status handler reads it before
        /// showing the call button again.
        /// </summary>
        private bool callEnable = true;
        public void enableCall()
        {
            callEnable = true;
            if (Contact.Status != 3)
                VisibilityCallButton = Visibility.Visible;
            VisibilityEndCallButton = Visibility.Collapsed;
        }
        /// <summary>
        /// The end-call button appears only when the event names this chat's peer and owner.
        /// </summary>
        public void disableCall(UpdateCallButtonEventArgs e)
        {
            callEnable = false;
            VisibilityCallButton = Visibility.Collapsed;
            if (e.isTargeted(peer_id, owner_id))
                VisibilityEndCallButton = Visibility.Visible;
        }

        private Visibility _VisibilityCallButton;
        public Visibility VisibilityCallButton
        {
            get => _VisibilityCallButton;
            set
            {
                _VisibilityCallButton = value;
                OnPropertyChangedName("VisibilityCallButton");
            }
        }
        private Visibility _VisibilityEndCallButton = Visibility.Collapsed;

        public Visibility VisibilityEndCallButton
        {
            get => _VisibilityEndCallButton;
            set
            {
                _VisibilityEndCallButton = value;
                OnPropertyChangedName("VisibilityEndCallButton");
            }
        }

        private BitmapSource _imagePreview;

        public BitmapSource ImagePreview
        {
            get => _imagePreview;
            set
            {
                _imagePreview = value;
                OnPropertyChangedName("ImagePreview");
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChangedName("Description");
            }
        }

        private string _nicknameReply;
        public string NicknameReply
        {
            get { return _nicknameReply; }
            set
            {
                _nicknameReply = value;
                OnPropertyChangedName("NicknameReply");
            }
        }

        private string _textDropFile;
        public string TextDropFile
        {
            get { return _textDropFile; }
            set
            {
                _textDropFile = value;
                OnPropertyChangedName("TextDropFile");
            }
        }

        /// <summary>
        /// The lookup covers loaded messages only; a new empty MessageModel stands in when nothing
        /// matches, so these lookups return no null.
        /// </summary>
        public string GetFilePathFromTAG(string tag)
        {
            return messages.FirstOrDefault(msg => msg.tag == tag, new MessageModel()).FilePath;
        }

        public MessageModel GetMessageFromSN(int sn)
        {
            return messages.FirstOrDefault(msg => msg.sn == sn, new MessageModel());

        }
        public MessageModel GetMessageFromTAG(string tag)
        {
            return messages.FirstOrDefault(msg => msg.tag == tag, new MessageModel());
        }


        /// <summary>
        /// The last container given a dialog or side menu, remembered so that CloseContainer,
        /// ClickSettings and SearchButtonClick can empty it.
        /// </summary>
        ContentControl lastContainer;
        public MainWindow mainWindow;
        public void OpenDialogDragAndDrop(ContentControl container)
        {
            DialogUserControl dialog = new DialogUserControl(this, DialogUserControl.TYPE.FORWARD);
            container.Content = dialog;
            lastContainer = container;
        }

        public void OpenDialogDelete(ContentControl container)
        {
            DialogUserControl dialog = new DialogUserControl(this, DialogUserControl.TYPE.DELETE);
            container.Content = dialog;
            lastContainer = container;
        }


        public void OpenSideMenu(ContentControl container)
        {
            SideMenu dialog = new SideMenu(this);
            container.Content = dialog;
            lastContainer = container;
        }

        /// <summary>
        /// Only one settings window exists at a time, tracked by the static SettingsContext; a
        /// second click focuses it. The last line needs lastContainer to have been set by an
        /// earlier Open* call.
        /// </summary>
        public void ClickSettings()
        {
            if (SettingsChat.SettingsContext == null)
            {
                try
                {
    ChatWpfLibrary.Domain.Util.Logger.D("> Create Settings window and show");
    SettingsChat settings = new SettingsChat();
    ChatWpfLibrary.Domain.Util.Logger.D("> Show window");
    settings.Show();
    ChatWpfLibrary.Domain.Util.Logger.D("> End show window");
                }
                catch (InvalidOperationException e)
                {
    ChatWpfLibrary.Domain.Util.Logger.E(e.Message);
                    ChatWpfLibrary.Domain.Util.Logger.E(e.StackTrace);
                }
                
            }
            else 
                SettingsChat.SettingsContext.Focus();
            ChatWpfLibrary.Domain.Util.Logger.D("> Set last container null");
            lastContainer.Content = null;
        }

        /// <summary>
        /// ManageSearchBarLayout's result decides whether the search grid shows, and then the
        /// search box takes focus.
        /// </summary>
        public void SearchButtonClick()
        {
            if (mainWindow != null)
            {
                if (mainWindow.ManageSearchBarLayout())
                {
                    SearchGridVisibility = Visibility.Visible;
                }
                else
                {
                    SearchGridVisibility = Visibility.Collapsed;
                }
                mainWindow.FocusOnTextBox();
            }
            if (lastContainer != null && lastContainer.Content != null)
                lastContainer.Content = null;
        }

        private void StartTimerAnimation()
        {
        }


        public void RestartTimerAnimation(){
        }

        /// <summary>
        /// Resets the countdown to 5000 ms and starts a timer only if none is running, so repeated
        /// calls extend the wait instead of adding timers.
        /// </summary>
        public void RestartTimerAttach(CallBackTimer callback)
        {
            timeAttach = TimeSpan.FromMilliseconds(DELAY_ATTACH);
            if (timerAttach == null || !timerAttach.IsEnabled)
                StartTimerAttach(callback);
        }

        /// <summary>
        /// Ticks once a second: 5000 reaches zero after five ticks and the callback runs on the
        /// sixth, then again on every tick until stopTimerAttach, which needs the timer to exist.
        /// </summary>
        private void StartTimerAttach(CallBackTimer callback)
        {
            timerAttach = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 0, 0, 1000), DispatcherPriority.Normal, delegate
            {
            System.Diagnostics.Trace.WriteLine(timeAttach.ToString());
            if (timeAttach == TimeSpan.Zero)
            {
                    callback();
                    return;
            }
            if (timeAttach != TimeSpan.Zero)
            {
                    timeAttach = timeAttach.Subtract(TimeSpan.FromMilliseconds(1000));
            }
            }
            , MainWindow.MainDispatcher);
            timerAttach.Start();
        }
        public void stopTimerAttach()
        {
            timerAttach.Stop();

        }

        /// <summary>
        /// callType 1 means audio only and any other value means video; the OnlyAudio setter also
        /// changes the call title.
        /// </summary>
        public void IncomingCall(bool incoming, int callType = 0)
        {
            if (callType == 1)
                this.OnlyAudio = true;
            else
                this.OnlyAudio = false;
            if (incoming)
                this.CallingStateVisibility = Visibility.Visible;
            else
                this.CallingStateVisibility = Visibility.Collapsed;
        }

        public Visibility CallingStateVisibility
        {
            get { return _callingState; }
            set
            {
                _callingState = value;
                OnPropertyChangedName("CallingStateVisibility");
            }
        }

        public bool OnlyAudio
        {
            get { return _onlyaudio; }
            set
            {
                _onlyaudio = value;
                if (value)
                    TitleCall = "Incoming audio call";
                else
                    TitleCall = "Incoming video call";
                OnPropertyChangedName("OnlyAudio");
            }
        }
        public string TitleCall
        {
            get { return _titleCall; }
            set
            {
                _titleCall = value;
                OnPropertyChangedName("TitleCall");
            }
        }

        /// <summary>
        /// Sends the user's answer to an incoming call as a type-3 object with the answer in
        /// msg_flag.
        /// </summary>
        public void ResponseIncomingCall(int response)
        {
            SendMessageManager.SendObject(JsonSerializer.Serialize(new ForwardViewModel.SendMessageClass { type = 3, msg_flag = response }));
        }

        public string LongText
        {
            get { return _longText; }
            set
            {
                _longText = value;
                OnPropertyChangedName("LongText");
            }
        }

        public string NameMessage
        {
            get { return _nameMessage; }
            set
            {
                _nameMessage = value;
                OnPropertyChangedName("NameMessage");
            }
        }

        public SelectionMode selectionmode
        {
            get { return _selectionmode; }
            set
            {
                _selectionmode = value;
                OnPropertyChangedName("selectionmode");
            }
        }

        /// <summary>
        /// Updates the selection bar's visibility, colour and menu title, then notifies the
        /// registered listeners. The ListView mode stays Single either way, since the selection
        /// lives in selectedMessages.
        /// </summary>
        public bool selectionModeEnable
        {
            get { return _selectionModeEnable; }
            set
            {
                _selectionModeEnable = value;
                selectionVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                selectionmode = value ? SelectionMode.Single : SelectionMode.Single;
                SelectionColor = value ? System.Drawing.Color.LightGray : System.Drawing.Color.Transparent;
                SelectionTitleMenu = value ? "Close selection" : "Selection mode";
                if (SelectionModeChanged != null)
                {
                    SelectionModeChanged(value);
                }
                OnPropertyChangedName("selectionModeEnable");
            }
        }

        public string SelectionTitleMenu
        {
            get { return _selectionTitleMenu; }
            set
            {
                _selectionTitleMenu = value;
                OnPropertyChangedName("SelectionTitleMenu");
            }
        }

        public System.Drawing.Color SelectionColor
        {
            get { return _SelectionColor; }
            set
            {
                _SelectionColor = value;
                OnPropertyChangedName("SelectionColor");
            }
        }

        public Visibility selectionVisibility
        {
            get { return _selectionVisibility; }
            set
            {
                _selectionVisibility = value;
                OnPropertyChangedName("selectionVisibility");
            }
        }
        /// <summary>
        /// Reads call tags of the form "…|||f0$|$f1$|$id$|$participant"; anything with fewer than
        /// four fields after "|||" is ignored. Example: "x|||p$|$q$|$42$|$7" passes participant 7
        /// to calendar 42, creating that calendar first if needed. Calendars are touched on the UI
        /// dispatcher with a blocking Invoke, and the list is copied under its lock so adds cannot
        /// disturb the loop.
        /// </summary>
        public void AddCallCalendarInstruction(String tag)
        {
            try
            {
                if (!tag.Contains("|||"))
                    return;
                String[] split = tag.Split("|||");
                if (split.Length < 2) return;
                String[] splited = split[1].Split("$|$");
                if (splited.Length < 4) return;
                bool found = false;
                List<(int, Poll2.CallCalendar)> calendars;
                lock (callCalendarList)
                    calendars = callCalendarList.ToList();
                foreach (var calendar in calendars)
                {
                    if (calendar.Item1.ToString().Equals(splited[2]))
                    {
                        if (int.TryParse(splited[3], out int result_int))
                        {
                            WindowsClass.dispatcher.Invoke(new Action(() => { calendar.Item2.insertOrRemoveNewPartecipant(result_int); }));
                        }
                        found = true;
                    }
                }
                if (!found && int.TryParse(splited[2], out int result))
                {
                    
                    WindowsClass.dispatcher.Invoke(new Action(() => {
                        Poll2.CallCalendar call = new Poll2.CallCalendar(result, WindowsClass.dispatcher, GetPersonalPeerID());
                        lock (callCalendarList)
                            callCalendarList.Add((result, call));
                        if (int.TryParse(splited[3], out int result_of_message))
                        {
                            call.insertOrRemoveNewPartecipant(result_of_message);
                        }
                            
                    }));
                }
            }
            catch (Exception exception)
            {
                Logger.E(exception.Message);
            }
        }
        /// <summary>
        /// Returns the calendar registered for the id, or creates and registers a new one with the
        /// local user's peer id.
        /// </summary>
        public Poll2.CallCalendar getCallCalendar(int id)
        {
            foreach (var calendar in callCalendarList)
                if (calendar.Item1 == id)
                    return calendar.Item2;
            Poll2.CallCalendar call = new Poll2.CallCalendar(id, WindowsClass.dispatcher, GetPersonalPeerID());
            lock (callCalendarList)
                callCalendarList.Add((id, call));
            return call;
        }
        public bool GetSelectionMode()
        {
            return _selectionModeEnable;
        }
        public void registerSelectionModeAction(Action<bool> actionToRegister)
        {
            SelectionModeChanged = (Action<bool>) Delegate.Combine(SelectionModeChanged, actionToRegister);
        }
        public void deregisterSelectionModeAction(Action<bool> actionToDeregister)
        {
            SelectionModeChanged = (Action<bool>) Delegate.Remove(SelectionModeChanged, actionToDeregister);
        }

        public double GetSizeScreen() => SizeScreenWidth;

        /// <summary>
        /// Looks in the loaded list first and falls back to the repository using this chat's
        /// server, owner and peer ids.
        /// </summary>
        public MessageModel getSingleMessageFromSN(int sn)
        {
            MessageModel messsage  = messages.GetElementFromID(sn);
            if(messsage==null)
            {
                messsage = MessageRepository.GetMessageModel(sn, server_id, owner_id, peer_id);
            }
            return messsage;
        }
        /// <summary>
        /// The local user's own messages are labelled "You"; others use GetName.
        /// </summary>
        public string getUsernameContact(MessageModel message)
        {
            if (message.src_id != portal_id)
            {
                return GetName(Contact, message);
            }
            else
            {
                return "You";
            }

        }
        /// <summary>
        /// Text messages return their text; any other kind returns its description from
        /// Const.KindDescription.
        /// </summary>
        public string getMsgMessage(MessageModel message)
        {
            if (message.kind != TEXT_TYPE)
            {
                return Const.KindDescription.FirstOrDefault(k => k.Key == message.kind).Value;
            }
            return message.msg;

        }

        public BitmapSource GetBitmapMsg(MessageModel message)
        {
            return message.GetMainImage();
        }
        public Visibility GetVisibilityImageMsg(MessageModel message)
        {
            if (message.GetMainImage() == null) return Visibility.Collapsed;
            return Visibility.Visible;
        }

        public string GetMatchedText()
        {
            return LastSearchValue.SearchingText;
        }

        public bool AnimationPermitted()
        {
            return EnableAnimation;
        }

        Language IMainViewModel.GetLanguage()
        {
            return ChatManager.lang;
        }

        private UserClassInfo userClassInfo;
        public UserClassInfo GetUserInfo()
        {
            // Built lazily for an instance made with the parameterless constructor, which never
            // creates it.
            if (userClassInfo == null)
                userClassInfo = new(owner_id, peer_id, username, dbId, Contact != null && Contact.IsAGroup);
            return userClassInfo;
        }
        public TimeZoneInfo GetTimeZone()
        {
            return userTimeZone;
        }

        public int GetPersonalPeerID()
        {
            return GetUserInfo().dbId;
        }

        public void LongTextClick(string text)
        {
            LongText = text;
        }

        public void registerMatchedStringAction(Action<string> actionToRegister)
        {
            this.MatchedStringChanged = (Action<string>) Delegate.Combine(this.MatchedStringChanged, actionToRegister);
        }

        public void deregisterMatchedStringAction(Action<string> actionToDeregister)
        {
            this.MatchedStringChanged -= actionToDeregister;
        }

        public int GetFontSize()
        {
            return this.ChatManager.CustomFontSize;
        }
        /// <summary>
        /// Undoes the constructor's event subscriptions, drops the callbacks and listeners, stops
        /// the attach timer and empties the collection. It must run before Dispose, which nulls
        /// `messages`.
        /// </summary>
        public void CloseAll(bool clearChatManager)
        {
            if (clearChatManager)
                this.ChatManager.ClearFontSize();
            this.ChatManager.RemoveChatManager();
            CallBackMessageScroll = null;
            CallBackUpdateItemsSource = null;
            mainWindow = null;
            MessageRepository.ReceivedMessageEvent -= MessageRepository_ReceivedMessage;
            MessageRepository.UpdateFileMessageEvent-= MessageRepository_UpdateFileMessage;
            ContactRepository.UpdateUserStatusEvent -= ContactRepository_UpdateUserStatus;
            PropertyChanged = null;
            if (timerAttach != null)
                timerAttach.Stop();
            messages.ClearAll();
        }

        public void Dispose()
        {
            MatchedStringChanged = null;
            messages = null;
            _imagePreview = null;
        }

        public readonly IMessageRepository MessageRepository;
        public readonly IContactRepository ContactRepository;
        public int server_id;
        public bool FromNotification;

        public int maxFileDimension;
        public bool openSearching;

        /// <summary>
        /// Read from the XML store on first access, with null stored as "", and then cached;
        /// SaveDraft writes only to the store.
        /// </summary>
        public string DraftText
        {
            get
            {
                if (_DraftText == null)
                {
                    var draft = persistentData.GetString(peer_id.ToString());
                    _DraftText = draft != null ? draft : "";
                }
                return _DraftText;
            }
        }

        public void SaveDraft(string text)
        {
            persistentData.SaveString(text, peer_id.ToString());
        }

        /// <summary>
        /// Serialised by System.Text.Json as {"list":[...]}; StartConference uses it for the peers
        /// arguments.
        /// </summary>
        public class ListJSON
        {
            public List<string> list { get; set; }
        }

        public delegate void CallBackOnScrollViewer(ScrollViewer scrollViewer);

        public delegate void CallBackTimer();

        /// <summary>
        /// ACTIVATED makes new messages send their read update at once; DEACTIVATED holds the
        /// newest one in LastReceivedMsg until WindowActivated.
        /// </summary>
        public enum StatusWindow
        {
            ACTIVATED = 0,
            DEACTIVATED = 1,
        }
    }

    
}
