/*
 * Backs a window that forwards already chosen chat messages to contacts the user picks. Init
 * stores the repositories, the message list and the session values, and creates empty contact
 * collections. A JSON string array of contact ids arriving through ReceivedContactList is looked
 * up in the contact repository on a worker thread, and the results are added to ContactModels on
 * the window dispatcher, which also installs the search filter. ContactSelected keeps
 * SelectedContactModels in step with each contact's IsSelected flag and drives the send button and
 * selection panel. SendMessages then serializes one outgoing object per message per selected
 * contact and dispatches each to SendMessageManager and WindowsClass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ChatWpfLibrary.Domain.Repositories;
using ChatWpfLibrary.Domain.Util;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Documents;
using ChatWpfLibrary.Domain.Models;
using System.Windows;
using ChatWpfLibrary.Connectors;
using System.Text.Json;
using System.Collections.ObjectModel;

namespace ChatWpfLibrary.ViewModels
{
    public class ForwardViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Message fields plus a type number carried in the serialized JSON; SendMessages sets it
        /// to 0 and RequestListFromDelphi sets it to 2.
        /// </summary>
        [Serializable]
        public class SendMessageClass : MessageEntity
        {
            public int type { get; set; }
        }

        private IContactRepository contactRepository = null;
        private IMessageRepository messageRepository = null;

        private readonly string LOG_NAME = "ForwardViewModel";
        private Semaphore semaphoreDB = new Semaphore(1, 1);
        private bool atomicBoolDB = true;

        /// <summary>
        /// Stays 1 until Init replaces it with the portal id passed in.
        /// </summary>
        public int PortalId = 1;
        private List<MessageModel> selectedMessages;
        /// <summary>
        /// Both collections are null until Init runs, so the search setter, the layout update and
        /// ContactSelected all need Init to have been called first.
        /// </summary>
        public ObservableCollection<ContactModel> ContactModels { get; set; } = null;
        public ObservableCollection<ContactModel> SelectedContactModels { get; set; } = null;
        public string startPathChat;
        private int server_id;
        private int personalDbid;
        private string personalUsername = "";
        private int maxFileDimension;

        private string contactSearch = "";

        public ChatManager ChatManager { get { return ChatManager.Instance; } }
        public ForwardViewModel()
        {
        }

        /// <summary>
        /// Must run before any other member; a second call replaces both collections with new empty
        /// ones, dropping loaded contacts and selections.
        /// </summary>
        public void Init(IContactRepository contactRepository, IMessageRepository messageRepository, List<MessageModel> selectedMessages,
            int portal_id, string startPathChat, int server_id, int personalDbid, string personalUsername, int maxFileDimension)
        {
            this.contactRepository = contactRepository;
            this.messageRepository = messageRepository;
            this.selectedMessages = selectedMessages;
            PortalId = portal_id;
            this.startPathChat = startPathChat;
            this.server_id = server_id;
            this.personalDbid = personalDbid;
            this.personalUsername = personalUsername;
            this.maxFileDimension = maxFileDimension;
            SelectedContactModels = new ObservableCollection<ContactModel>();
            ContactModels = new ObservableCollection<ContactModel>();
        }

        /// <summary>
        /// Expects a JSON array of numeric strings, e.g. ["12","7","12"] becomes [12,7,12]; a null
        /// value or a JSON null is ignored, and int.Parse throws on any non-numeric entry.
        /// </summary>
        public void ReceivedContactList(object sender, SingleStringEventArgs e)
        {
            String json = e.value;
            if(json != null)
            {
                List<string>? list_str = JsonSerializer.Deserialize<List<string>>(json);
                if(list_str != null)
                {
                    List<Int32> list = list_str.ConvertAll(id => int.Parse(id));
                    updateContactList(list);
                }
            }
        }

        /// <summary>
        /// Serializes a SendMessageClass with type 2 and every inherited field left at its default.
        /// </summary>
        public void RequestListFromDelphi()
        {
            SendMessageManager.SendObject(JsonSerializer.Serialize(new SendMessageClass { type = 2 }));
        }

        private async void updateContactList()
        {
            await Task.Run(() =>
            {
                List<ContactModel> listOrdered = contactRepository.GetContactModelsOrderByMaxSN();

                if(listOrdered != null)
                {
                    ForwardWindow.MainContext.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                    new ThreadStart(delegate ()
                    {
                        updateContactListLayout(listOrdered);
                    }));
                }
            });
        }

        /// <summary>
        /// Queries the repository off the UI thread; Distinct reduces [12,7,12] to [12,7] before
        /// the lookup, and the result is posted to the dispatcher at Send priority.
        /// </summary>
        private async void updateContactList(List<int> list)
        {
            await Task.Run(() =>
            {
                List<ContactModel> listOrdered = contactRepository.GetContactsFromAListOfId(list.Distinct().ToList());

                if (listOrdered != null)
                {
                    ForwardWindow.MainContext.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                    new ThreadStart(delegate ()
                    {
                        updateContactListLayout(listOrdered);
                    }));
                }
            });
        }

        /// <summary>
        /// Runs on the dispatcher thread; contacts are appended to what is already there, and the
        /// filter is reassigned on every call.
        /// </summary>
        private void updateContactListLayout(List<ContactModel> list)
        {
            LoadingVisibility = System.Windows.Visibility.Collapsed;

            foreach (ContactModel model in list)
            {
                ContactModels.Add(model);
            }

            ContactModelsView.Filter = o => SearchContactFilter(o as ContactModel);
        }
        /// <summary>
        /// A GUID string with the current millisecond (0 to 999) appended, e.g. "…" + "437", giving
        /// each outgoing message its own tag.
        /// </summary>
        private String GenerateTag()
        {
            return Guid.NewGuid().ToString() + DateTime.Now.Millisecond.ToString();
        }

        /// <summary>
        /// Returns to the caller at once (async void); messages go out in ascending sn order, and
        /// each is sent to every selected contact, so 2 messages and 3 contacts give 6 sends and 6
        /// window openings.
        /// </summary>
        public async void SendMessages()
        {

            await Task.Run(() =>
            {
                foreach (MessageModel message in selectedMessages.OrderBy(msg => msg.sn).ToList())
                {
                    // create a new message in the selected peer and send it
                    foreach (ContactModel contact in SelectedContactModels)
                    {

                        int msgKind = message.kind;
                        // Audio whose file name lacks the ".m4a" ending, such as "note.wav", is
                        // forwarded as a plain file instead.
                        if (message.kind == MessageModel.AUDIO_TYPE && message.file_name.EndsWith(".m4a") == false)
                        {
                            msgKind = MessageModel.FILE_TYPE;
                        }

                        String path = getRightPath(message);

                        // Rewrites the text of the shared MessageModel itself, so the change
                        // persists after forwarding; repeating it for each contact has no further
                        // effect.
                        message.msg = message.msg.Replace('\n', '\r');
                        // sn 0 and parent_id -1 mark a fresh message with no parent, and srcname
                        // carries the recipient contact's display name.
                        SendMessageClass msg = new SendMessageClass
                        {
                            type = 0,
                            peer_id = contact.dbid,
                            sn = 0,
                            tag = GenerateTag(),
                            msg = message.msg,
                            file_name = path,
                            srcname = contact.nameSurname,
                            kind = msgKind,
                            parent_id = -1,
                            geopos_lat = message.geopos_lat,
                            geopos_long = message.geopos_long,
                            geopos_poslink = message.geopos_poslink
                        };

                        String json = JsonSerializer.Serialize(msg);


                        // Each dispatch is preceded by a 200 ms pause, so every message-contact
                        // pair costs about 400 ms, e.g. 6 pairs take roughly 2.4 seconds.
                        Thread.Sleep(200);

                        ForwardWindow.MainContext.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                        new ThreadStart(delegate ()
                        {
                            SendMessageManager.SendObject(json);
                        }));

                        Thread.Sleep(200);
                        ForwardWindow.MainContext.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                        new ThreadStart(delegate ()
                        {
                            try
                            {
                                // Opens the chat window for the recipient contact; any exception
                                // is reduced to its message and logged, so the remaining sends
                                // continue.
                                WindowsClass.OpenWindow("", IntPtr.Zero, server_id, contact.owner_id, contact.dbid, personalUsername,
                                        personalDbid, startPathChat, PortalId, "", 1,
                                        contact.name + " " + contact.username, maxFileDimension);
                            }
                            catch (Exception ex)
                            {
                                Logger.E(ex.Message, null);
                            }
                        }));

                    }
                }
            });

        }
        /// <summary>
        /// Picks the attachment path by kind: image, position, file, video and contact use
        /// MessageModelUtil, audio is built by hand, and every other kind gets an empty string.
        /// </summary>
        private String getRightPath(MessageModel message)
        {
            String path = "";
            if (message.kind == MessageModel.IMAGE_TYPE || message.kind == MessageModel.POSITION_TYPE ||
                    message.kind == MessageModel.FILE_TYPE || message.kind == MessageModel.VIDEO_TYPE || message.kind == MessageModel.CONTACT_TYPE)
            {
                path = MessageModelUtil.GetPath(message);
            }
            else if (message.kind == MessageModel.AUDIO_TYPE)
            {
                // Simple concatenation, e.g. startPathChat "C:\chat\" with peer 42 and "a.m4a"
                // gives "C:\chat\42\a.m4a", so startPathChat must end with a separator.
                path = startPathChat + message.peer_id.ToString() + "\\" + message.file_name;
            }
            return path;
        }

        /// <summary>
        /// Every space-separated term must appear in the name or the surname, ignoring case; "al
        /// be" matches name "Alpha" with surname "Beta", while an empty search shows all contacts.
        /// </summary>
        private bool SearchContactFilter(ContactModel contact)
        {
            if (ContactSearch.Length == 0) return true;
            var searchTextArray = ContactSearch.Trim().Split(" ");
            if (contact == null || searchTextArray.Where(t => contact.name.Contains(t, StringComparison.OrdinalIgnoreCase) ||
            contact.surname.Contains(t, StringComparison.OrdinalIgnoreCase)).Count() != searchTextArray.Length)
            {
                return false;
            }
            return true;
        }

        public string ContactSearch
        {
            get
            {
                return contactSearch;
            }
            set
            {
                contactSearch = value;
                OnPropertyChangedName("ContactSearch");
                ContactModelsView.Refresh();
            }
        }

        private bool _selectedContactVisible = false;
        /// <summary>
        /// Exposes a bool flag as Visible or Collapsed; any value other than Visible, including
        /// Hidden, is stored as not visible.
        /// </summary>
        public Visibility SelectedContactVisibility
        {
            get
            {
                if (!_selectedContactVisible)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
            set
            {
                if (value == System.Windows.Visibility.Visible)
                    _selectedContactVisible = true;
                else
                    _selectedContactVisible = false;
                OnPropertyChangedName("SelectedContactVisibility");
            }
        }

        /// <summary>
        /// The default view of ContactModels is the one that bindings also use, so the Filter and
        /// Refresh calls here change what the list shows.
        /// </summary>
        private System.ComponentModel.ICollectionView ContactModelsView
        {
            get
            {
                return System.Windows.Data.CollectionViewSource.GetDefaultView(ContactModels);
            }
        }

        public void SerachText(String text)
        {
            ContactModels.Where(c => text.Split(" ").Where(t => c.name.Contains(t, StringComparison.OrdinalIgnoreCase) ||
            c.surname.Contains(t, StringComparison.OrdinalIgnoreCase)).Count() != 0);
        }
        /// <summary>
        /// Reads IsSelected after it has changed; Add does not check for duplicates, so a contact
        /// reported selected twice is listed twice.
        /// </summary>
        public void ContactSelected(ContactModel contact)
        {
            if (contact.IsSelected)
            {
                SelectedContactModels.Add(contact);
            }
            else
            {
                SelectedContactModels.Remove(contact);
            }

            SendIsEnabled = SelectedContactModels.Count > 0;

            SelectedContactVisibility = SelectedContactModels.Count() == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Built from the size of the forwarded message list and never raises a change
        /// notification.
        /// </summary>
        public string InfoSendingText { get { return "Stai inviando " + selectedMessages.Count.ToString() + " messaggi"; } }
        /// <summary>
        /// The setter ignores its value and only raises the notification; the getter always
        /// recomputes the result from the selected count.
        /// </summary>
        public bool SendIsEnabled { get { return (SelectedContactModels.Count > 0 ? true : false); } set { OnPropertyChangedName("SendIsEnabled"); } }
        private System.Windows.Visibility _loadingVisibility = System.Windows.Visibility.Visible;
        public System.Windows.Visibility LoadingVisibility { get { return _loadingVisibility; } set { _loadingVisibility = value; OnPropertyChangedName("LoadingVisibility"); } }
        private bool _sortingEnabled = false;
        public bool SortingEnabled { get { return _sortingEnabled; } set { _sortingEnabled = value; OnPropertyChangedName("SortingEnabled"); } }
        private string _colorEnabled = "#e6e6e6";
        public String ColorEnabled { get { return _colorEnabled; } set { _colorEnabled = value; OnPropertyChangedName("ColorEnabled"); } } 
        private string _pathSorting = "pack://application:,,,/ChatWpfLibrary;component/images/time-left.png";
        public string PathSorting { get { return _pathSorting; } set { _pathSorting = value; OnPropertyChangedName("PathSorting"); } }


        /// <summary>
        /// Raises PropertyChanged with the given name so that WPF bindings reread the property.
        /// </summary>
        public void OnPropertyChangedName(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
