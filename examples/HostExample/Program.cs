using System.Globalization;
using System.Text.Json;
using ChatWpfLibrary;
using ChatWpfLibrary.Connectors;
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Util;
using SQLite;

namespace HostExample
{
    /// <summary>
    /// Plays the host's part: makes the ini and the database the library reads, answers the library's calls
    /// and opens one chat. A message sent in the chat is stored and marked delivered, a desktop notification opens
    /// the chat when clicked, and a line typed in the console arrives in the chat as a message of the peer.
    /// </summary>
    public static class Program
    {
        private const int ServerId = 1;
        private const int OwnerId = 1;      // the user: owner of the local data, own dbId and portal_id
        private const int PeerId = 2;       // the contact of the chat
        private const string OwnerName = "alice";
        private const string PeerName = "bob";

        /// <summary>
        /// The database lives in the library's local folder; CreateDatabaseIfMissing creates that
        /// folder before the first connection opens.
        /// </summary>
        private static readonly string DbPath = Const.LocalPath + "user_fbk.sqlite";
        // The library adds peer_id and the file name to the chat folder: it ends with a separator
        private static readonly string ChatPath = Path.Combine(Path.GetTempPath(), "HostExample") + Path.DirectorySeparatorChar;

        public static void Main()
        {
            CreateIniIfMissing();
            CreateDatabaseIfMissing();
            SetDelegates();

            // The owner id also stands for dbId and portal_id, as in the notification json below.
            // 10 * 1024 * 1024 = 10485760 is the same maxFileDimension the notification carries.
            WindowsClass.OpenWindow("", IntPtr.Zero, ServerId, OwnerId, PeerId, OwnerName, OwnerId, ChatPath, OwnerId, "", 1, "Alice Rossi", 10 * 1024 * 1024);
            // a click on the notification opens (or brings forward) the chat its json describes: every value a string
            WindowsClass.ShowNotification("Bob Bianchi", "Hello from the notification", "", "BB", JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["token"] = "", ["filethumb"] = "", ["server_id"] = ServerId.ToString(), ["owner_id"] = OwnerId.ToString(),
                ["peer_id"] = PeerId.ToString(), ["username"] = OwnerName, ["dbId"] = OwnerId.ToString(), ["chatPath"] = ChatPath,
                ["portal_id"] = OwnerId.ToString(), ["addedContact"] = "1", ["fullName"] = "Alice Rossi", ["maxFileDimension"] = (10 * 1024 * 1024).ToString()
            }));

            Console.WriteLine("Type a line: it arrives in the chat from " + PeerName + ". An empty line ends.");
            string line;
            // The loop ends on an empty line and also on end of input, when ReadLine returns null.
            while (!string.IsNullOrEmpty(line = Console.ReadLine()))
            {
                // A typed line becomes a text from the peer with flag 0, replying to nothing (-1).
                int sn = AddMessage(PeerId, line, -1, 0);
                // RECEIVED_MSG makes the library load the new sn, while UPDATE_FLAG_MSG in the
                // send handler only refreshes a row it already shows.
                WindowsClass.MessageReceived(OwnerId, PeerId, sn, Const.RECEIVED_MSG);
            }
        }

        /// <summary>
        /// IniConfigurator reads and writes only an existing AgentCOND.ini; ChatManager needs [general] language (0 English)
        /// </summary>
        private static void CreateIniIfMissing()
        {
            // The ini is only created, never overwritten, so a language already chosen in an
            // existing file is kept.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zallevel", "ConferenceOnCall");
            string iniPath = Path.Combine(folder, "AgentCOND.ini");
            if (!File.Exists(iniPath))
            {
                Directory.CreateDirectory(folder);
                // The file holds only the section and key ChatManager needs, with CRLF line ends.
                File.WriteAllText(iniPath, "[general]\r\nlanguage=0\r\n");
            }
        }

        /// <summary>
        /// The host's database with the tables of the library's entities, the peer as contact and a few messages
        /// </summary>
        private static void CreateDatabaseIfMissing()
        {
            // An existing database is left untouched, so the seed contact and messages are written
            // only on the first run; deleting the file seeds them again.
            if (File.Exists(DbPath))
            {
                return;
            }
            Directory.CreateDirectory(Const.LocalPath);
            // This connection is closed before the AddMessage calls below, since each of them
            // opens its own.
            using (var db = new SQLiteConnection(DbPath))
            {
                db.CreateTable<MessageEntity>();
                db.CreateTable<ContactEntity>();
                // dbid is the peer's id and owner_id the user's, matching the owner/peer pair
                // every seeded message uses.
                db.Insert(new ContactEntity { id = 1, owner_id = OwnerId, dbid = PeerId, username = PeerName, name = "Bob", surname = "Bianchi", email = "bob@example.com" });
            }
            // The sn of the first message is kept so the fourth can reply to it; on a fresh
            // database it is 1.
            int hello = AddMessage(PeerId, "Hello Alice, are you there?", -1, 8);
            AddMessage(OwnerId, "Hi Bob, yes!", -1, 8);
            AddMessage(PeerId, "\U0001F600", -1, 8);
            AddMessage(OwnerId, "Sorry, I saw it late", hello, 8);
            // a contact card: its .vcf file is in the chat folder of the peer
            Directory.CreateDirectory(ChatPath + PeerId);
            // The card sits in the peer's folder under ChatPath; the message below names only the
            // file, not the path.
            File.WriteAllText(ChatPath + PeerId + "\\bob.vcf", "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Bob Bianchi\r\nTEL;TYPE=CELL:+39 333 1234567\r\nEND:VCARD\r\n");
            // A contact message carries an empty text, and its card is read from file_name.
            AddMessage(PeerId, "", -1, 8, MessageModel.CONTACT_TYPE, "bob.vcf");
        }

        /// <summary>
        /// Writes a message of the chat (a text, unless kind says else) with the next sn and returns the sn; parent_id is the sn it replies to, or -1;
        /// tag is the one the library gave a sent message, a new one when null
        /// </summary>
        private static int AddMessage(int src_id, string text, int parent_id, int msg_flag, int kind = MessageModel.TEXT_TYPE, string file_name = "", string tag = null)
        {
            using (var db = new SQLiteConnection(DbPath))
            {
                // The next sn is one past the largest of this owner/peer pair; with no rows IFNULL
                // gives 0, so the first message gets 1.
                int sn = db.ExecuteScalar<int>("SELECT IFNULL(MAX(sn), 0) FROM t_msg WHERE owner_id = ? AND peer_id = ?", OwnerId, PeerId) + 1;
                // dst_id, srcname and dstname mirror src_id. time_send must keep the "yyyy-MM-dd
                // HH:mm:ss.fffZ" form, because MessageModel.time_view parses it with ParseExact.
                db.Insert(new MessageEntity
                {
                    sn = sn,
                    src_id = src_id,
                    dst_id = src_id == OwnerId ? PeerId : OwnerId,
                    tag = tag ?? Guid.NewGuid().ToString(),
                    msg = text,
                    kind = kind,
                    file_name = file_name,
                    time_send = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffZ", CultureInfo.InvariantCulture),
                    msg_flag = msg_flag,
                    server_id = ServerId,
                    srcname = src_id == OwnerId ? OwnerName : PeerName,
                    owner_id = OwnerId,
                    peer_id = PeerId,
                    dstname = src_id == OwnerId ? PeerName : OwnerName,
                    parent_id = parent_id
                });
                return sn;
            }
        }

        /// <summary>
        /// What the library calls on the host: printed; a sent message is stored and marked delivered, the contact list is answered
        /// </summary>
        private static void SetDelegates()
        {
            DelegateClass.SendObjectHandler = json =>
            {
                Console.WriteLine("SendObject: " + json);
                // The type is read before deserialising; json without a numeric "type" throws
                // here.
                int type = JsonDocument.Parse(json).RootElement.GetProperty("type").GetInt32();
                // type 0: a message the user sent (a MessageEntity with type); the host stores it with the next sn, delivered (flag 4)
                if (type == 0)
                {
                    MessageEntity sent = JsonSerializer.Deserialize<MessageEntity>(json);
                    // A null parent_id is stored as -1 (no reply). The library's tag is kept, so
                    // the stored row carries the same tag as the message the library sent.
                    int sn = AddMessage(OwnerId, sent.msg, sent.parent_id ?? -1, 4, sent.kind, sent.file_name, sent.tag);
                    WindowsClass.MessageReceived(OwnerId, PeerId, sn, Const.UPDATE_FLAG_MSG);
                }
                // type 2: the forward window asks for the contacts it may forward to
                if (type == 2)
                {
                    // The answer is a json list of peer ids as strings, here only the peer of this
                    // chat.
                    WindowsClass.ReceivedContactList(JsonSerializer.Serialize(new List<string> { PeerId.ToString() }));
                }
            };
            // Discards drop every position except the ones printed.
            DelegateClass.SendMessageHandler = (sn, src_id, dst_id, tag, msg, kind, _, _, _, _, _, _, _, _, _, _, _, file_name, _, _, _, _, _, _, _, _, _, _, parent_id, _, _) =>
                Console.WriteLine("SendMessage: sn " + sn + " " + src_id + " -> " + dst_id + " kind " + kind + " msg '" + msg + "' file '" + file_name + "' reply to " + parent_id + " tag " + tag);
            DelegateClass.SendStartConference = (name, is_group, onlyAudio, length, list, emails) =>
                Console.WriteLine("StartConference: " + name + " group " + is_group + " audio only " + onlyAudio + " " + list + " " + emails);
            DelegateClass.SendSaveContact = id => Console.WriteLine("SaveContact: " + id);
            DelegateClass.DelegateDeleteMessages = json => Console.WriteLine("DeleteMessages: " + json);
            DelegateClass.RetryDownloadHandler = (tag, userId, messageId) => Console.WriteLine("RetryDownload: " + tag + " user " + userId + " message " + messageId);
            DelegateClass.GetContactStatusHandler = (dbId, portalId) =>
            {
                Console.WriteLine("GetContactStatus: " + dbId + " portal " + portalId);
                // 1 is shown as "online" by ContactModel.StatusText.
                return 1; // online
            };
        }
    }
}
