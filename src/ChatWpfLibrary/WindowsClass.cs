using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ChatWpfLibrary.Connectors;
using ChatWpfLibrary.Domain.DataSources;
using ChatWpfLibrary.Domain.Repositories;
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.ViewModels;

namespace ChatWpfLibrary
{
    /// <summary>
    /// Entry of the host: opens one chat window per contact and hands the host's events to the open chats.
    /// The host calls from its own thread: all the work runs on the library's UI thread (dispatcher).
    /// </summary>
    public static class WindowsClass
    {
        private const string LOG_NAME = "WindowsClass";

        private sealed record Chat(MainWindow Window, MainViewModel ViewModel, MessageDbRepository Messages, ContactDbRepository Contacts);

        private static readonly Dictionary<(int, int), Chat> chats = new Dictionary<(int, int), Chat>();
        private static readonly Lazy<Dispatcher> uiThread = new Lazy<Dispatcher>(StartUiThread);

        /// <summary>
        /// Dispatcher of the library's UI thread, started on first use
        /// </summary>
        public static Dispatcher dispatcher => uiThread.Value;

        private static Dispatcher StartUiThread()
        {
            Dispatcher uiDispatcher = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    if (Application.Current == null)
                    {
                        new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                    }
                    uiDispatcher = Dispatcher.CurrentDispatcher;
                    // what escapes a handler is logged, not left to end the host
                    uiDispatcher.UnhandledException += (sender, e) =>
                    {
                        Logger.E(e.Exception.Message, LOG_NAME);
                        Logger.E(e.Exception.StackTrace, LOG_NAME);
                        e.Handled = true;
                    };
                    ready.Set();
                    Dispatcher.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.Wait();
            }
            return uiDispatcher;
        }

        /// <summary>
        /// Queues the work on the UI thread; what it throws is logged by the dispatcher's UnhandledException handler
        /// </summary>
        private static void Run(Action action)
        {
            dispatcher.BeginInvoke(action);
        }

        private static void ForChat(int owner_id, int peer_id, Action<Chat> action)
        {
            Run(() =>
            {
                if (chats.TryGetValue((owner_id, peer_id), out Chat chat))
                {
                    action(chat);
                }
            });
        }

        private static void ForEachChat(Action<Chat> action)
        {
            Run(() => chats.Values.ToList().ForEach(action));
        }

        /// <summary>
        /// Opens the chat of owner_id with peer_id, or brings it forward when it is open.
        /// json may hold "tag" (open at that message), "search" (search that text), "notification".
        /// </summary>
        public static void OpenWindow(string token, IntPtr handle, int server_id, int owner_id, int peer_id, string username, int dbId, string chatPath, int portal_id, string json, int addedContact, string fullName, int maxFileDimension)
        {
            Run(() =>
            {
                if (chats.TryGetValue((owner_id, peer_id), out Chat open))
                {
                    open.Window.BringForward(json);
                    return;
                }
                Logger.D("Open chat " + owner_id + " - " + peer_id, LOG_NAME);
                MessageModelUtil.ChatPaths[(owner_id, peer_id)] = chatPath;
                var messageRepository = new MessageDbRepository(MessageDbDataSource.GetInstance(token, true), owner_id, peer_id, server_id, portal_id);
                var contactRepository = new ContactDbRepository(ContactDbDataSource.GetInstance(handle, token), owner_id, server_id, portal_id);
                var viewModel = new MainViewModel(messageRepository, contactRepository, owner_id, peer_id, username, dbId, chatPath, portal_id, server_id, json, addedContact == 1, fullName, maxFileDimension);
                var window = new MainWindow(viewModel, json);
                chats[(owner_id, peer_id)] = new Chat(window, viewModel, messageRepository, contactRepository);
                window.Closed += (sender, e) => chats.Remove((owner_id, peer_id));
                window.Show();
            });
        }

        /// <summary>
        /// The host wrote a new message (type Const.RECEIVED_MSG) or updated the sn, text and flag of a sent one (Const.UPDATE_FLAG_MSG)
        /// </summary>
        public static void MessageReceived(int owner_id, int peer_id, int sn, int type)
        {
            ForChat(owner_id, peer_id, chat => chat.Messages.MessageReceived(sn, type));
        }

        /// <summary>
        /// The host finished downloading the file of a message
        /// </summary>
        public static void FileDownloaded(int owner_id, int peer_id, string file_uid, int sn, int type)
        {
            ForChat(owner_id, peer_id, chat => chat.Messages.FileDownloaded(file_uid, sn, type));
        }

        /// <summary>
        /// New status of a contact (0 offline, 1 online, 2 do not disturb, 3 conference, 101 away, 102 not available)
        /// </summary>
        public static void UpdateUserStatus(int peer_id, int state)
        {
            ForEachChat(chat =>
            {
                if (chat.ViewModel.peer_id == peer_id)
                {
                    chat.Contacts.UserStatusChanged(state);
                }
            });
        }

        /// <summary>
        /// An incoming call of peer_id shows (incoming) or ends; callType 1 is audio only
        /// </summary>
        public static void IncomingCall(int owner_id, int peer_id, bool incoming, int callType)
        {
            ForChat(owner_id, peer_id, chat => chat.ViewModel.IncomingCall(incoming, callType));
        }

        /// <summary>
        /// Calls became possible again
        /// </summary>
        public static void EnableCall()
        {
            ForEachChat(chat => chat.ViewModel.enableCall());
        }

        /// <summary>
        /// A call started: calls are busy, the chat of owner_id and peer_id is the one in the call
        /// </summary>
        public static void DisableCall(int owner_id, int peer_id)
        {
            var call = new UpdateCallButtonEventArgs(peer_id, owner_id);
            ForEachChat(chat => chat.ViewModel.disableCall(call));
        }

        /// <summary>
        /// The connection to the server was lost or came back
        /// </summary>
        public static void ConnectionChanged(bool connected)
        {
            ForEachChat(chat => chat.ViewModel.DisconnectionVisibility = connected ? Visibility.Collapsed : Visibility.Visible);
        }

        /// <summary>
        /// Answer to the forward window's request (type 2): a JSON array of contact dbids as strings
        /// </summary>
        public static void ReceivedContactList(string json)
        {
            Run(() =>
            {
                ForwardWindow window = ForwardWindow.MainContext;
                if (window != null && window.IsVisible && window.DataContext is ForwardViewModel forwardViewModel)
                {
                    forwardViewModel.ReceivedContactList(window, new SingleStringEventArgs(json));
                }
            });
        }

        /// <summary>
        /// Shows a desktop notification; clicking it opens (or brings forward) the chat the json describes.
        /// json holds, all as strings: token, filethumb (base64 thumbnail or ""), server_id, owner_id, peer_id, username,
        /// dbId, chatPath, portal_id, addedContact, fullName, maxFileDimension (the arguments of OpenWindow)
        /// </summary>
        public static void ShowNotification(string title, string message, string groupname, string initials, string json)
        {
            Run(() => UserNotificationManager.getInstance().createNotification(title, message, groupname, initials, json));
        }
    }
}
