/*
 * Code-behind of a chat window that passes user actions on to a MainViewModel and keeps the
 * message list's scroll position right after each change. The constructor wires the view model's
 * callbacks and the message collection to this window. List changes come back through
 * UpdateItemsSource or a Reset notification, and both are queued to KeepScroll at Background
 * priority. KeepScroll reads the collection's typeOfScroll, moves the ScrollViewer, then clears
 * that state. ScrollChanged drives paging: an upward move that reaches the top loads older
 * messages, and reaching the end loads newer ones. Closing sets closed so queued work stops, then
 * detaches and disposes the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ChatWpfLibrary.Connectors;
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.ViewModels;
using Microsoft.Win32;
using TypeOfScroll = ChatWpfLibrary.Domain.Util.ObservableCollectionRange<ChatWpfLibrary.Domain.Models.MessageModel>.TypeOfScroll;

namespace ChatWpfLibrary
{
    /// <summary>
    /// The window of one chat
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string LOG_NAME = "MainWindow";
        /// <summary>
        /// Changes of the list that come with no callback: keep the scroll only for these
        /// </summary>
        private const int LIST_RESET = -2;

        /// <summary>
        /// Set by the constructor to its own window's Dispatcher, so with several windows open it
        /// holds the last one created.
        /// </summary>
        public static Dispatcher MainDispatcher;

        private readonly MainViewModel viewModel;
        private readonly string openJson;
        private ScrollViewer scroll;
        /// <summary>
        /// True while the view is within one unit of the end. It starts true so that a type 2
        /// change before any user scroll still scrolls to the end.
        /// </summary>
        private bool atBottom = true;
        /// <summary>
        /// Guards the one-time first-load work in KeepScroll.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Set first when the window closes; queued KeepScroll calls and ScrollChanged events check
        /// it and then do nothing.
        /// </summary>
        private bool closed;

        public MainWindow(MainViewModel viewModel, string json)
        {
            // The callbacks and DataContext are set before InitializeComponent, so bindings
            // created while the XAML loads already see the view model.
            MainDispatcher = Dispatcher;
            this.viewModel = viewModel;
            openJson = json;
            viewModel.CallBackUpdateItemsSource = UpdateItemsSource;
            viewModel.CallBackMessageScroll = ScrollToMessage;
            viewModel.mainWindow = this;
            DataContext = viewModel;
            InitializeComponent();

            MessageList.ItemTemplateSelector = new CustomDataTemplateSelector(viewModel.owner_id, viewModel.peer_id, viewModel.chatPath);
            MessageList.ItemsSource = viewModel.messages;
            viewModel.messages.CollectionChanged += Messages_CollectionChanged;
            // The collection gets this window's Dispatcher and the same callback the view model
            // holds, so its changes end in KeepScroll.
            viewModel.messages.updateInit(Dispatcher, UpdateItemsSource);
            ReplyCloseButton.Click += viewModel.RemoveReplyMsg;
            MessageTextBox.Text = viewModel.DraftText;
            // Puts the caret after the restored draft text.
            MessageTextBox.CaretIndex = MessageTextBox.Text.Length;
        }

        #region Window

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is activated only when it was opened from a notification; focus goes to
            // the text box in every case.
            if (viewModel.FromNotification)
            {
                Activate();
            }
            MessageTextBox.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Order matters: closed is set first so pending dispatcher work stops, and the draft
            // is saved while the text box still holds it. The list is detached from the collection
            // before the view model is closed and disposed.
            closed = true;
            viewModel.SaveDraft(MessageTextBox.Text);
            MediaPlayerManager.getInstance().Clear(viewModel.peer_id);
            viewModel.messages.CollectionChanged -= Messages_CollectionChanged;
            MessageList.ItemsSource = null;
            viewModel.CloseAll(true);
            viewModel.Dispose();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            viewModel.WindowActivated();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            viewModel.WindowDeactivated();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            viewModel.SizeChanged(this);
        }

        /// <summary>
        /// The host asked again for this chat: bring it forward and run the search its json asks for
        /// </summary>
        public void BringForward(string json)
        {
            // A minimized window is restored before Activate; then the json's search or tag runs,
            // as it does on first open.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
            SearchFromJson(json);
        }

        #endregion

        #region List and scroll

        /// <summary>
        /// After a change of the list keep the scroll where the list says (CallBackUpdateItemsSource)
        /// </summary>
        private void UpdateItemsSource(int type)
        {
            // Background priority is below Render and Loaded, so KeepScroll runs after the list
            // has laid out the changed items and the extent is current.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => KeepScroll(type)));
        }

        private void Messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Reset notifications are handled here; this handler ignores other change
            // actions.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                UpdateItemsSource(LIST_RESET);
            }
        }

        private void KeepScroll(int type)
        {
            var messages = viewModel.messages;
            // The window may close while this call waits in the dispatcher queue.
            if (closed)
            {
                return;
            }
            // A Reset with any other scroll type returns before ClearState, so the list's scroll
            // state is left for a later KeepScroll call with a real type.
            if (type == LIST_RESET && messages.typeOfScroll != TypeOfScroll.NEW_RANGE && messages.typeOfScroll != TypeOfScroll.NEW_RANGE_WITH_SELECTION && messages.typeOfScroll != TypeOfScroll.BOTTOM)
            {
                return;
            }
            LoadingOlder.Visibility = Visibility.Collapsed;
            // Found once in the visual tree and cached; ScrollChanged also replaces it with the
            // viewer it reports.
            scroll ??= viewModel.FindDescendant(MessageList, typeof(ScrollViewer)) as ScrollViewer;
            // With no viewer or an empty list nothing moves, but the state is still cleared below.
            if (scroll != null && messages.Count > 0)
            {
                switch (messages.typeOfScroll)
                {
                    case TypeOfScroll.ADD:
                    case TypeOfScroll.REPLACE_UP:
                        // a page was added above: the message that was the first stays at the top
                        scroll.ScrollToVerticalOffset(messages.GetAddedItemsCount());
                        break;
                    case TypeOfScroll.ADD_TOP:
                        // the page of the chosen date was added above
                        scroll.ScrollToVerticalOffset(0);
                        break;
                    case TypeOfScroll.REPLACE_DOWN:
                        // a page was added below: the message that was the last stays at the bottom
                        scroll.ScrollToVerticalOffset(messages.Count - messages.GetAddedItemsCount() - scroll.ViewportHeight);
                        // Example: 50 items with 20 added and a viewport of 10 give offset 20.
                        // That shows items 20 to 29, so item 29, the former last, sits at the
                        // bottom.
                        break;
                    case TypeOfScroll.NEW_RANGE_WITH_SELECTION:
                        // Example: 15 added items give offset 14.
                        scroll.ScrollToVerticalOffset(messages.GetAddedItemsCount() - 1);
                        break;
                    case TypeOfScroll.NEW_RANGE:
                        // Scrolls to the sn the view model reports for its last date tuple;
                        // nothing moves when that sn is not in the list.
                        ScrollToSN(viewModel.GetLastSNFromTupleDate());
                        break;
                    default:
                        // The view stays put and the unseen counter grows by one only when the
                        // callback type is 2, the user has scrolled away from the end and the last
                        // message's src_id differs from portal_id. Any other case scrolls to the
                        // end.
                        if (type == 2 && !atBottom && messages.Last().src_id != viewModel.portal_id)
                        {
                            viewModel.addMessagesTextNumber(1);
                        }
                        else
                        {
                            scroll.ScrollToEnd();
                        }
                        break;
                }
            }
            // Runs whenever the early returns are passed, so the next change starts from a fresh
            // state.
            messages.ClearState();
            // The first type -1 callback that finds messages does the one-time work: it calls
            // updateUnread and runs the opening json's search. loaded stops it from running again.
            if (type == -1 && !loaded && messages.Count > 0)
            {
                loaded = true;
                viewModel.updateUnread();
                SearchFromJson(openJson);
            }
        }

        private void ScrollToMessage(MessageModel message)
        {
            // Queued on the dispatcher, so the view model may call it from any thread.
            Dispatcher.BeginInvoke(new Action(() => MessageList.ScrollIntoView(message)));
        }

        private void ScrollToSN(int sn)
        {
            // A linear search over a copy of the collection; index -1 means the sn is absent, and
            // nothing scrolls.
            int index = viewModel.messages.ToList().FindIndex(m => m.sn == sn);
            if (index >= 0)
            {
                scroll.ScrollToVerticalOffset(index);
            }
        }

        private void MessageList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only events whose original source is a ScrollViewer are used, and none after
            // closing.
            if (e.OriginalSource is not ScrollViewer scrollViewer || closed)
            {
                return;
            }
            // The reporting viewer becomes both the window's and the view model's scroll, which
            // keeps both current.
            scroll = scrollViewer;
            viewModel.scroll = scrollViewer;
            // A change of extent comes from items being added or removed, not from the user, and a
            // zero vertical change means no movement; neither should trigger paging.
            if (e.ExtentHeightChange != 0 || e.VerticalChange == 0)
            {
                return;
            }
            // The minus one allows for fractional offsets: with a ScrollableHeight of 40, any
            // offset from 39 up counts as the bottom.
            atBottom = scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight - 1;
            // Only an upward move that lands at offset 0 loads older messages; a list already
            // resting at the top does not reload when other changes happen.
            if (scrollViewer.VerticalOffset == 0 && e.VerticalChange < 0)
            {
                viewModel.LoadNewMessages(MessageList, ShowLoadingOlder, EndOfHistory);
            }
            else if (atBottom && !viewModel.IsListToTheBottom)
            {
                // Reaching the end while the list does not yet hold the newest messages loads the
                // next ones below.
                viewModel.LoadNewMessagesToTheBottom();
            }
            // The counter is cleared only when both the view and the list are at the real end;
            // otherwise addMessagesTextNumber(0) is called.
            if (atBottom && viewModel.IsListToTheBottom)
            {
                viewModel.clearMessagesTextNumber();
            }
            else
            {
                viewModel.addMessagesTextNumber(0);
            }
            // The date scroll bar is shown and synced only when the view model has date entries.
            if (viewModel.DateMessages.Count > 0)
            {
                viewModel.DateScrollBarVisibility = Visibility.Visible;
                viewModel.ScrollScrollBarOnMainScroll(MessageList, scrollViewer.VerticalOffset);
            }
        }

        private void ShowLoadingOlder(ScrollViewer scrollViewer)
        {
            // BeginInvoke lets the view model call this and EndOfHistory from any thread.
            Dispatcher.BeginInvoke(new Action(() => LoadingOlder.Visibility = Visibility.Visible));
        }

        private void EndOfHistory(ScrollViewer scrollViewer)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadingOlder.Visibility = Visibility.Collapsed;
            }));
        }

        private void ScrollDown_Click(object sender, RoutedEventArgs e)
        {
            // If the list already holds the newest messages, this is a plain scroll; otherwise the
            // collection is asked to reload its bottom range. The counter is cleared either way.
            if (viewModel.IsListToTheBottom)
            {
                scroll?.ScrollToEnd();
            }
            else
            {
                viewModel.messages.GoToTheBottom(Dispatcher);
            }
            viewModel.clearMessagesTextNumber();
        }

        private void DateScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // The thumb position is passed as a fraction: a value of 30 with a maximum of 100
            // gives 0.3.
            viewModel.ManageDatePanel(e.NewValue / DateScrollBar.Maximum, DateScrollBar, DateText, DatePanel);
            // a thumb drag ends with EndScroll; a click on the track or an arrow moves at once
            if (e.ScrollEventType != ScrollEventType.ThumbTrack)
            {
                DatePanel.Visibility = Visibility.Collapsed;
                viewModel.GotToLastTupleScrolled(Dispatcher);
                return;
            }
            // The panel stays visible only while the thumb is being dragged.
            DatePanel.Visibility = Visibility.Visible;
        }

        #endregion

        #region Calendar

        private void Calendar_Click(object sender, RoutedEventArgs e)
        {
            // Without messages there is nothing to build a calendar for; 0, -1 and 1 are the
            // offsets these handlers pass to open, go back and go forward.
            if (viewModel.messages.Count == 0)
            {
                return;
            }
            viewModel.CreateCalendar(CalendarGrid, CalendarTitle, 0);
            CalendarPanel.Visibility = Visibility.Visible;
        }

        private void CalendarPrevious_Click(object sender, RoutedEventArgs e)
        {
            viewModel.CreateCalendar(CalendarGrid, CalendarTitle, -1);
        }

        private void CalendarNext_Click(object sender, RoutedEventArgs e)
        {
            viewModel.CreateCalendar(CalendarGrid, CalendarTitle, 1);
        }

        private void CalendarClose_Click(object sender, RoutedEventArgs e)
        {
            CalendarPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A day was chosen (the view model's handler of its border jumps there): close the calendar
        /// </summary>
        private void CalendarGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Closes only when the click lands on a day Border tagged with a DateTime; clicks on
            // other parts of the grid leave it open.
            if (CalendarGrid.Children.OfType<Border>().Any(day => day.Tag is DateTime && day.IsMouseOver))
            {
                CalendarPanel.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Send

        private void MessageTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown runs before the TextBox handles the key, so marking it handled keeps
            // the send combination from being typed into the box.
            if (viewModel.ChatManager.ComboToSendMessage(e))
            {
                e.Handled = true;
                SendText();
            }
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            SendText();
        }

        private void SendText()
        {
            // The text is passed as typed, even when empty, and then the box is cleared.
            viewModel.addTextMsg(MessageTextBox.Text);
            MessageTextBox.Clear();
        }

        private void Attach_Click(object sender, RoutedEventArgs e)
        {
            // The menu is opened in code on a left click, anchored to the button.
            AttachButton.ContextMenu.PlacementTarget = AttachButton;
            AttachButton.ContextMenu.IsOpen = true;
        }

        private void Picker_Click(object sender, RoutedEventArgs e)
        {
            // The filter string comes from the clicked MenuItem's Tag. Each chosen file is added
            // as its own message, with the type GetFileType gives.
            var dialog = new OpenFileDialog { Multiselect = true, Filter = ((MenuItem)sender).Tag.ToString() };
            if (dialog.ShowDialog(this) == true)
            {
                foreach (string path in dialog.FileNames)
                {
                    viewModel.AddFileMsg(path, viewModel.GetFileType(path));
                }
            }
        }

        private void Window_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // The overlay covers the window during a drag; it hides when the drag leaves it or
            // something is dropped.
            DragOverlay.Visibility = Visibility.Visible;
        }

        private void DragOverlay_DragLeave(object sender, DragEventArgs e)
        {
            DragOverlay.Visibility = Visibility.Collapsed;
        }

        private void DragOverlay_Drop(object sender, DragEventArgs e)
        {
            DragOverlay.Visibility = Visibility.Collapsed;
            // Files are paired with their types, and a drop without files clears any previous drop
            // list. Non-blank text in the same drop is added too, and the dialog opens only if
            // DropFiles holds something.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                viewModel.AddDropFiles(files.Select(file => new KeyValuePair<string, int>(file, viewModel.GetFileType(file))).ToList());
            }
            else
            {
                viewModel.ClearDropFiles();
            }
            if (e.Data.GetData(DataFormats.UnicodeText) is string text && text.Trim().Length > 0)
            {
                viewModel.AddingTextInToTheDropFiles(text);
            }
            if (viewModel.DropFiles.Count > 0)
            {
                viewModel.OpenDialogDragAndDrop(DialogContainer);
            }
        }

        #endregion

        #region Messages

        private static MessageModel MessageOf(object sender)
        {
            // Reads the message bound to the clicked element; the result is null when its
            // DataContext is not a MessageModel.
            return ((FrameworkElement)sender).DataContext as MessageModel;
        }

        private void Message_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MessageModel message = MessageOf(sender);
            if (message == null)
            {
                return;
            }
            // The Ctrl and Shift state is read at click time and passed as the two flags.
            viewModel.MessageSelected(new List<MessageModel> { message },
                (Keyboard.Modifiers & ModifierKeys.Control) != 0, (Keyboard.Modifiers & ModifierKeys.Shift) != 0);
            viewModel.SetForwardTitle();
        }

        private void Reply_Click(object sender, RoutedEventArgs e)
        {
            viewModel.SetReplyMessage(MessageOf(sender));
            MessageTextBox.Focus();
        }

        private void LongText_Click(object sender, RoutedEventArgs e)
        {
            MessageModel message = MessageOf(sender);
            viewModel.NameMessage = viewModel.getMessageName(message);
            viewModel.LongTextClick(message.msg);
            // The name and text are set on the shared view model before the reader opens, so the
            // reader shows this message.
            new LongTextReader(viewModel).Show();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            viewModel.MessageSelected(new List<MessageModel> { MessageOf(sender) }, removeItemSelection: false);
            viewModel.selectionModeEnable = true;
            viewModel.SetForwardTitle();
        }

        private void OpenFile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks on a file or position do nothing in selection mode.
            if (viewModel.selectionModeEnable)
            {
                return;
            }
            MessageModel message = MessageOf(sender);
            string path = message.kind == MessageModel.POSITION_TYPE ? message.geopos_poslink : viewModel.GetFilePathFromTAG(message.tag);
            // a position opens its link, a file its local copy
            if (message.kind == MessageModel.POSITION_TYPE ? !string.IsNullOrEmpty(path) : MessageModelUtil.ExistingFile(path))
            {
                // UseShellExecute lets the shell open the link or file with its associated
                // program.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            MessageModel message = MessageOf(sender);
            Logger.D("Download of " + message.tag, LOG_NAME);
            // Passes this message's tag, the chat's peer_id and the sender's src_id to the
            // retry-download handler.
            DelegateClass.RetryDownloadHandler(message.tag, viewModel.peer_id, message.src_id);
        }

        #endregion

        #region Selection

        private void CloseSelection_Click(object sender, RoutedEventArgs e)
        {
            viewModel.closeSelection();
            viewModel.selectionModeEnable = false;
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            (string text, int count) = viewModel.createMultipleMessageToCopy();
            // The clipboard is written only when at least one message gave text; the selection
            // closes either way.
            if (count > 0)
            {
                Clipboard.SetText(text);
            }
            CloseSelection_Click(sender, e);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OpenDialogDelete(DialogContainer);
        }

        private void Forward_Click(object sender, RoutedEventArgs e)
        {
            var forwardViewModel = new ForwardViewModel();
            // ToList takes a snapshot of the selection before CloseSelection_Click runs below.
            forwardViewModel.Init(viewModel.ContactRepository, viewModel.MessageRepository, viewModel.selectedMessages.ToList(), viewModel.portal_id,
                viewModel.chatPath, viewModel.server_id, viewModel.dbId, viewModel.username, viewModel.maxFileDimension);
            new ForwardWindow(forwardViewModel).Show();
            CloseSelection_Click(sender, e);
        }

        #endregion

        #region Menu and search

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OpenSideMenu(DialogContainer);
        }

        /// <summary>
        /// Shows or hides the search bar; returns whether it is shown now
        /// </summary>
        public bool ManageSearchBarLayout()
        {
            return viewModel.SearchGridVisibility != Visibility.Visible;
        }

        public void FocusOnTextBox()
        {
            // Input priority lets the layout and render of a changed visibility run first. The
            // search box gets focus when the search grid is shown, otherwise the message box does.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (viewModel.SearchGridVisibility == Visibility.Visible)
                {
                    SearchBox.Focus();
                }
                else
                {
                    MessageTextBox.Focus();
                }
            }));
        }

        private void Search(bool up)
        {
            // Blank search text does nothing; Enter in the box searches upward, like the up
            // button.
            if (SearchBox.Text.Trim().Length > 0)
            {
                viewModel.SearchInList(SearchBox.Text, up, MessageList);
            }
        }

        private void SearchUp_Click(object sender, RoutedEventArgs e)
        {
            Search(true);
        }

        private void SearchDown_Click(object sender, RoutedEventArgs e)
        {
            Search(false);
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Search(true);
            }
        }

        private void SearchClose_Click(object sender, RoutedEventArgs e)
        {
            viewModel.SearchButtonClick();
        }

        /// <summary>
        /// The json of an open asks for a search (search) or for a message (tag)
        /// </summary>
        private void SearchFromJson(string json)
        {
            // A missing search gives empty text, and with no text and no tag there is nothing to
            // do. Text also fills the box and shows the search bar, while a tag alone is passed on
            // with empty text.
            string text = viewModel.getSearchFromJson(json) ?? "";
            string tag = viewModel.getTagFromJson(json);
            if (text.Length == 0 && tag == null)
            {
                return;
            }
            if (text.Length > 0)
            {
                SearchBox.Text = text;
                viewModel.SearchGridVisibility = Visibility.Visible;
            }
            viewModel.SearchFromOutside(text, tag, MessageList);
        }

        #endregion

        #region Calls and contact

        private void AudioCall_Click(object sender, RoutedEventArgs e)
        {
            // Audio passes 1 and video 0 to StartConference; accept and decline pass 1 and 0 to
            // ResponseIncomingCall and hide the calling state.
            viewModel.StartConference(1);
        }

        private void VideoCall_Click(object sender, RoutedEventArgs e)
        {
            viewModel.StartConference(0);
        }

        private void AcceptCall_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ResponseIncomingCall(1);
            viewModel.CallingStateVisibility = Visibility.Collapsed;
        }

        private void DeclineCall_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ResponseIncomingCall(0);
            viewModel.CallingStateVisibility = Visibility.Collapsed;
        }

        private void AddContact_Click(object sender, RoutedEventArgs e)
        {
            viewModel.addContact();
        }

        #endregion
    }

    /// <summary>
    /// Background of a text message: highlighted when its text holds the searched text (case-insensitive, as the search)
    /// </summary>
    public class MatchedTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is the message text and values[1] the searched text; a non-string or empty
            // searched text gives Transparent. Example: "Hello World" with "world" matches. A new
            // brush is made on each call.
            return values[0] is string text && values[1] is string matched && matched.Length > 0 && text.Contains(matched, StringComparison.OrdinalIgnoreCase)
                ? new SolidColorBrush(Color.FromArgb(0x66, 0xFF, 0xD5, 0x4F)) : Brushes.Transparent;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter works one way only; converting back is not supported.
            throw new NotSupportedException();
        }
    }
}
