/*
 * Shows desktop notifications for chat messages and opens the matching chat window when one is
 * activated. createNotification reads peer_id and filethumb from the message JSON and picks a
 * colour from ContactModel.ColorDictionary by peer id. It then calls Notification with the
 * application icon, either the group avatar or initials, an optional thumbnail, and the JSON as
 * payload. The callback registered in the constructor parses a JSON string with these field names
 * and passes the values to WindowsClass.OpenWindow. The icon images are loaded once and cached in
 * fields.
 */
using ChatWpfLibrary.Domain.Models;
using NotificationLibrary;
using ChatWpfLibrary.Connectors;
using ChatWpfLibrary.Domain.Util;
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Text.Json;

namespace ChatWpfLibrary.ViewModels
{
    /// <summary>
    /// Singleton class to Manage the notification action: create notification, set callback...
    /// </summary>
    class UserNotificationManager
    {

        private static UserNotificationManager instance;
        /// <summary>
        /// Application name shown on each notification.
        /// </summary>
        private string applicationName = "Zallevel";

        private BitmapImage applicationIcon;
        private BitmapImage avatarGroup;

        /// <summary>
        /// Creates the shared instance on the first call and returns it afterwards. The constructor
        /// is public, though, and each construction calls Notification.SetCallBack again.
        /// </summary>
        public static UserNotificationManager getInstance()
        {
            if (instance == null)
                instance = new UserNotificationManager();
            return instance;
        }


        public UserNotificationManager()
        {
        
            // Every field except maxFileDimension is required: GetProperty throws when one is
            // missing, the outer catch logs it, and no window opens. Values must be JSON strings,
            // since GetString throws on a number; ids such as "42" are then parsed with
            // Int32.Parse.
            Notification.SetCallBack((json) =>
            {
                try
                {
                    var token = "";
                    var id_conference = "";
                    var owner_id = "";
                    var peer_id = "";
                    var username = "";
                    var dbId = "";
                    var chatpath = "";
                    var portal_id = "";
                    var fileThumb = "";
                    var addedContact = "";
                    var fullName = "";
                    var maxFileDimension = "0";

                    if (json != null && json.Length > 0)
                    {
                        using JsonDocument doc = JsonDocument.Parse(json);
                        JsonElement root = doc.RootElement;
                        token = root.GetProperty("token").GetString();
                        root.GetProperty("filethumb").GetString();
                        id_conference = root.GetProperty("server_id").GetString();
                        owner_id = root.GetProperty("owner_id").GetString();
                        peer_id = root.GetProperty("peer_id").GetString();
                        username = root.GetProperty("username").GetString();
                        dbId = root.GetProperty("dbId").GetString();
                        chatpath = root.GetProperty("chatPath").GetString();
                        portal_id = root.GetProperty("portal_id").GetString();
                        addedContact = root.GetProperty("addedContact").GetString();
                        fullName = root.GetProperty("fullName").GetString();
                        try
                        {
                            // maxFileDimension is optional: when it is absent, the error is logged
                            // and the value stays "0".
                            maxFileDimension = root.GetProperty("maxFileDimension").GetString();
                        }
                        catch(Exception e)
                        {
                            Logger.E(e.Message);
                        }
                    }

                    // With null or empty JSON the values stay empty, so the first Int32.Parse
                    // throws and the catch below logs it.
                    WindowsClass.OpenWindow(token, IntPtr.Zero, Int32.Parse(id_conference), Int32.Parse(owner_id), Int32.Parse(peer_id), username, Int32.Parse(dbId), chatpath, Int32.Parse(portal_id), fileThumb, Int32.Parse(addedContact), fullName, Int32.Parse(maxFileDimension));
                }
                catch (Exception ex)
                {
                    Logger.E(ex.Message);
                    Logger.E(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// A peer id that is missing or not a number becomes 0. The colour key is the remainder of
        /// the id divided by 9, made non-negative, so keys run from 0 to 8: 40 gives 4 and -20
        /// gives 2.
        /// </summary>
        public void createNotification(string title, string message, string groupname, string initials, string json)
        {
            Int32.TryParse(getPeerIdFromJson(json), out int peerId);

            string thumbnail = getFilethumbFromJson(json);

            int modulus = Math.Abs(peerId % 9);
            ContactModel.ColorDictionary.TryGetValue(modulus, out string initialsBackgroundColor);
            System.Windows.Media.Color back = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(initialsBackgroundColor);

            // A non-empty group name shows the group avatar with the text "title: message".
            // Otherwise, title and message are passed separately, along with initials and the
            // computed colour. The results Notification returns are written to the debug log.
            if (groupname != null && groupname.Length > 0)
            {
                var result = Notification.InsertNotificationWithAvatar(getIcon(), applicationName, getAvatarGroup(), groupname, title + ": " + message, json, getThumbImage(thumbnail));

                
                foreach (var r in result)
                    Logger.D(r.ToString());
            }
            else
            {
                
                var result = Notification.InsertNotification(getIcon(), applicationName, title, message, getInitialsFromTitle(title), json, back, getThumbImage(thumbnail));

                foreach (var r in result)
                    Logger.D(r.ToString());
            }

            Logger.D("Show notification");
        }

        /// <summary>
        /// Decodes base64 thumbnail text into an image. Null or empty text gives null, and invalid
        /// base64 or image data is logged and also gives null.
        /// </summary>
        private BitmapImage getThumbImage(string thumb)
        {
            if (string.IsNullOrEmpty(thumb))
                return null;
            try
            {
                using (var mem = new MemoryStream(Convert.FromBase64String(thumb)))
                {
                    var myBitmapImage = new BitmapImage();
                    myBitmapImage.BeginInit();
                    myBitmapImage.StreamSource = mem;
                    // OnLoad decodes the whole stream during EndInit, so the image stays usable
                    // after the using block disposes the stream.
                    myBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }
            catch (Exception e)
            {
                Logger.E(e.Message);
                return null;
            }
        }

        /// <summary>
        /// With a comma, the result is the first letter of the second part followed by the first
        /// letter of the first part: "Doe,Jane" gives "JD", and "Doe, Jane" gives " D". Without a
        /// comma, it is the first two characters, or "" for a title shorter than two. An empty
        /// part, as in ",Jane", makes Substring throw.
        /// </summary>
        private string getInitialsFromTitle(string title)
        {
            var strarr = title.Split(',');
            var initials = "";
            if (strarr.Length > 1)
            {
                var initials1 = strarr[0].Substring(0, 1);
                var initials2 = strarr[1].Substring(0, 1);

                initials = initials2 + initials1;
            }
            else if (strarr.Length == 1)
            {
                initials = strarr[0].Length < 2 ? "" : strarr[0].Substring(0, 2);
            }
            else
                initials = "";

            return initials;
        }
        /// <summary>
        /// Returns the peer_id string, or "0" for null or empty JSON. When parsing fails or the
        /// property is missing, it logs the error and also returns "0".
        /// </summary>
        private string getPeerIdFromJson(string Json)
        {
            try
            {
                if (Json != null && Json.Length > 0)
                {
                    using JsonDocument doc = JsonDocument.Parse(Json);
                    JsonElement root = doc.RootElement;

                    return root.GetProperty("peer_id").GetString();
                }
            }
            catch (Exception e)
            {
                Logger.E(e.Message);
                Logger.E(e.StackTrace);
            }

            return "0";
        }

        /// <summary>
        /// filethumb is in base64 format
        /// </summary>
        private string getFilethumbFromJson(string Json)
        {
            // Same lookup for filethumb; a failure gives an empty string, which getThumbImage
            // turns into no thumbnail.
            try
            {
                if (Json != null && Json.Length > 0)
                {
                    using JsonDocument doc = JsonDocument.Parse(Json);
                    JsonElement root = doc.RootElement;

                    return root.GetProperty("filethumb").GetString();
                }
            }
            catch (Exception e)
            {
                Logger.E(e.Message);
                Logger.E(e.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// Loads the icon from the library's resources on first use, and Freeze makes it immutable
        /// so it can be shared across threads. On failure the field is reset to null, so callers
        /// may receive null and the next call tries again.
        /// </summary>
        private BitmapImage getIcon()
        {
            try
            {
                if (applicationIcon == null)
                {
                    applicationIcon = new BitmapImage();
                    applicationIcon.BeginInit();
                    applicationIcon.UriSource = new System.Uri("pack://application:,,,/ChatWpfLibrary;component/images/icon.png", System.UriKind.RelativeOrAbsolute);
                    applicationIcon.EndInit();
                    applicationIcon.Freeze();
                }
            }
            catch (Exception e)
            {
                Logger.E(e.Message);
                applicationIcon = null;
            }

            return applicationIcon;
        }
        /// <summary>
        /// Same loading, freezing and retry-on-failure caching as getIcon, for the group avatar.
        /// </summary>
        private BitmapImage getAvatarGroup()
        {
            try
            {
                if (avatarGroup == null)
                {
                    avatarGroup = new BitmapImage();
                    avatarGroup.BeginInit();
                    avatarGroup.UriSource = new System.Uri("pack://application:,,,/ChatWpfLibrary;component/images/ava_group_azure.png", System.UriKind.RelativeOrAbsolute);
                    avatarGroup.EndInit();
                    avatarGroup.Freeze();
                }
            }
            catch (Exception e)
            {
                Logger.E(e.Message);
                avatarGroup = null;
            }

            return avatarGroup;
        }
    }
}
