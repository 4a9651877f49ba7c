// Stand-in for the maker's Languages library: gives the string table of a culture.
// Only English has a table: every culture (Arabic, or a number the ini holds that Culture does not name) gets it.
// In the texts __SRC__ is the name of who did it and __DST__ the name of whom it was done to (or a number),
// the caller replaces them.
namespace Languages
{
    public static class TranslationManager
    {
        private static readonly Dictionary<string, string> english = new Dictionary<string, string>
        {
            { "ricerca", "Search" },
            { "impostazioni", "Settings" },
            { "gallery_picker", "Gallery" },
            { "file_picker", "File" },
            { "video_picker", "Video" },
            { "contacts_picker", "Contact" },
            { "drag_drop", "Drop your files here" },
            { "drag_drop_des", "Release them to attach them to the chat" },
            { "send_file", "Do you want to send __DST__ file(s)?" },
            { "alert_dialog", "Warning" },
            { "change_background", "Change background" },
            { "change_background_des", "Choose the background colour of the chat" },
            { "change_bubble", "Change bubbles" },
            { "change_bubble_des", "Choose the colour of your messages and of the others' messages" },
            { "change_header", "Change frame colour" },
            { "chat_settings", "Chat settings" },
            { "send_buttons", "Send keys" },
            { "send_buttons_des", "Choose the keys that send a message" },
            { "promoted", "You made __DST__ an administrator" },
            { "other_promoted_you", "__SRC__ made you an administrator" },
            { "other_promoted_other", "__SRC__ made __DST__ an administrator" },
            { "created", "You created the group" },
            { "other_created", "__SRC__ created the group" },
            { "added", "You added __DST__" },
            { "other_added_you", "__SRC__ added you" },
            { "other_added_other", "__SRC__ added __DST__" },
            { "remove_adm", "You removed __DST__ as administrator" },
            { "other_removed_adm", "__SRC__ removed you as administrator" },
            { "other_removed_adm_other", "__SRC__ removed __DST__ as administrator" },
            { "deleted", "You deleted the group" },
            { "other_deleted", "__SRC__ deleted the group" },
            { "removed", "You removed __DST__" },
            { "other_removed_you", "__SRC__ removed you" },
            { "other_removed_other", "__SRC__ removed __DST__" },
            { "left", "You left the group" },
            { "other_left", "__SRC__ left the group" },
            { "changed", "You changed the group name" },
            { "other_changed", "__SRC__ changed the group name" }
        };

        public static Language GetLanguage(Culture culture)
        {
            return new Language(english);
        }
    }
}
