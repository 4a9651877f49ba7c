using System;
using System.Collections.Generic;
using System.IO;
using ChatWpfLibrary.Domain.Models;

namespace ChatWpfLibrary.Domain.Util
{
    /// <summary>
    /// Shared values of the chat library. The shown list keeps three database pages: MAX_SIZE_LIST
    /// = 3 * 100 = 300 messages.
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// Folder of the host's database (user_fbk.sqlite), beside the logs and AgentCOND.ini
        /// </summary>
        public static string LocalPath = Path.Combine(
                                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                        "Zallevel", "ConferenceOnCall") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Messages read from the database in one page
        /// </summary>
        public const int MAX_LIMIT_MESSSAGES = 100;

        /// <summary>
        /// Messages kept in the shown list (several pages)
        /// </summary>
        public const int MAX_SIZE_LIST = 3 * MAX_LIMIT_MESSSAGES;

        /// <summary>
        /// Type of a host push: a new message, or the update (sn, text, flag) of a sent one
        /// </summary>
        public const int RECEIVED_MSG = 0;
        /// <summary>
        /// The two push types must stay distinct, since a push is told apart by comparing its type
        /// with them.
        /// </summary>
        public const int UPDATE_FLAG_MSG = 1;

        /// <summary>
        /// Fragments of the MIME type: [0] file, [1] video, [2] image, [3] audio, [4] contact
        /// </summary>
        public static readonly string[] occurrencesFile = { "application", "video", "image", "audio", "vcard" };

        /// <summary>
        /// A news message has a tag that ends with VERSION + MESSAGE: "...|version|NEWS"
        /// </summary>
        public const string CUSTOM_VERSION_NEWS_TAG = "|1";
        /// <summary>
        /// A news tag ends with the version then the message marker, so the current suffix is
        /// "|1|NEWS".
        /// </summary>
        public const string CUSTOM_MESSAGE_NEWS_TAG = "|NEWS";

        /// <summary>
        /// A const is copied into every caller at compile time, so changing it needs those callers
        /// rebuilt.
        /// </summary>
        public const bool PRODUCTION = false;

        /// <summary>
        /// Marker of a participation to a scheduled call, inside the tag
        /// </summary>
        public const string start_tag_call = "$|$_Partecipation";

        /// <summary>
        /// Short text of a non text message (reply)
        /// </summary>
        public static readonly Dictionary<int, string> KindDescription = new Dictionary<int, string>
        {
            { MessageModel.POSITION_TYPE, "Position" },
            { MessageModel.CONTACT_TYPE, "Contact" },
            { MessageModel.IMAGE_TYPE, "Image" },
            { MessageModel.VIDEO_TYPE, "Video" },
            { MessageModel.AUDIO_TYPE, "Audio" },
            { MessageModel.FILE_TYPE, "File" },
        };

        /// <summary>
        /// Markers of the sender and of the target in the translated texts of the group events
        /// </summary>
        public const string PLACEHOLDER_SRC = "__SRC__";
        public const string PLACEHOLDER_DST = "__DST__";
    }
}
