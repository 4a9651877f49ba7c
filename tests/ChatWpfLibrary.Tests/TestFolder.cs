using System.Runtime.CompilerServices;
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.ViewModels;
using SQLite;

namespace ChatWpfLibrary.Tests
{
    /// <summary>
    /// One temp folder for the whole test assembly, set before any test: the data sources keep the
    /// connection string (with Const.LocalPath) of their first use. It holds user_fbk.sqlite, the logs and the drafts.
    /// </summary>
    internal static class TestFolder
    {
        /// <summary>
        /// A new GUID per run keeps the database, logs and drafts apart from other or leftover
        /// runs.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ChatWpfLibrary.Tests-" + Guid.NewGuid().ToString("N"));

#pragma warning disable CA2255 // the settable paths must be set before the first test touches them
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            Directory.CreateDirectory(Root);
            // Ends in a separator because file names are appended directly, as with the database
            // path below.
            Const.LocalPath = Root + Path.DirectorySeparatorChar;
            Logger.LOG_PATH = Path.Combine(Root, "logs");
            PersistentDataXml.FILE_PATH = Path.Combine(Root, "xml") + Path.DirectorySeparatorChar;
            CreateDatabase(Const.LocalPath + "user_fbk.sqlite");
            // Removed only at process exit because every test in the assembly shares the folder.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Root, true);
        }

        /// <summary>
        /// Owner 1 talks with peer 2 (server 5): sn 0..250, then two empty text rows (251, 252).
        /// "needle" is in the texts 30, 120, 245 and in the file name 240; sn 200 is a file whose msg says "needle".
        /// Other conversations: owner 9 / peer 2 (253), owner 1 / peer 3 (254), owner 1 / peer 5 (255), owner 7 / peers 2 and 3 (both sn 1).
        /// Contacts of owner 1: bob (2), carol (3), dave (4, no message), erin (5, eliminated); owner 9 has its own contact 2, owner 7 has 2 and 3.
        /// </summary>
        private static void CreateDatabase(string path)
        {
            var messages = new List<MessageEntity>();
            for (int sn = 0; sn <= 250; sn++)
            {
                // "Needle" at sn 30 and 240 is capitalised, so those rows match only a
                // case-insensitive search; sn 240 holds it only in its file name.
                messages.Add(sn switch
                {
                    30 => Message(1, 2, sn, "Needle in the hay"),
                    120 => Message(1, 2, sn, "a needle"),
                    200 => Message(1, 2, sn, "needle", 104, "photo.jpg"),
                    240 => Message(1, 2, sn, "", 104, "Needle-notes.pdf"),
                    245 => Message(1, 2, sn, "needle again"),
                    _ => Message(1, 2, sn, "message " + sn),
                });
            }
            // Empty texts after the last numbered row, sn 251 and 252.
            messages.Add(Message(1, 2, 251, ""));
            messages.Add(Message(1, 2, 252, ""));
            // Same word under another owner or peer, so a search must filter by both to skip them.
            messages.Add(Message(9, 2, 253, "needle of another owner"));
            messages.Add(Message(1, 3, 254, "needle to another peer"));
            messages.Add(Message(1, 5, 255, "to an eliminated contact"));
            messages.Add(Message(7, 2, 1, "first message"));
            messages.Add(Message(7, 3, 1, "first message"));

            using var conn = new SQLiteConnection(path);
            conn.CreateTable<MessageEntity>();
            conn.CreateTable<ContactEntity>();
            conn.InsertAll(messages);
            // Contact dbid 2 exists for owners 1, 7 and 9, so a lookup by dbid alone is ambiguous.
            conn.InsertAll(new[]
            {
                new ContactEntity { owner_id = 9, dbid = 2, username = "other-owner" },
                new ContactEntity { owner_id = 1, dbid = 2, username = "bob" },
                new ContactEntity { owner_id = 1, dbid = 3, username = "carol" },
                new ContactEntity { owner_id = 1, dbid = 4, username = "dave" },
                new ContactEntity { owner_id = 1, dbid = 5, username = "erin", eliminated = 1 },
                new ContactEntity { owner_id = 7, dbid = 2, username = "frank" },
                new ContactEntity { owner_id = 7, dbid = 3, username = "grace" },
            });
        }

        /// <summary>
        /// Every row uses server 5; tag and time come from sn, e.g. sn 30 gives "tag30" and "t30",
        /// so they repeat across conversations.
        /// </summary>
        private static MessageEntity Message(int owner, int peer, int sn, string msg, int kind = 0, string fileName = "")
        {
            return new MessageEntity
            {
                owner_id = owner, peer_id = peer, server_id = 5, sn = sn, kind = kind, msg = msg,
                file_name = fileName, tag = "tag" + sn, time_send = "t" + sn,
            };
        }
    }
}
