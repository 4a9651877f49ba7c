using System;
using System.Windows.Media.Imaging;
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.objects;
using Languages;

namespace ChatWpfLibrary.ViewModels
{
    /// <summary>
    /// What a message and the message list ask to the chat that shows them
    /// </summary>
    public interface IMainViewModel
    {
        Language GetLanguage();
        /// <summary>
        /// Pair each register with a deregister that passes the same delegate instance. Removal
        /// matches by delegate equality, so a new lambda with the same body removes nothing.
        /// </summary>
        void registerMatchedStringAction(Action<string> actionToRegister);
        void registerSelectionModeAction(Action<bool> actionToRegister);
        void deregisterMatchedStringAction(Action<string> actionToDeregister);
        void deregisterSelectionModeAction(Action<bool> actionToDeregister);
        TimeZoneInfo GetTimeZone();
        int GetFontSize();
        int GetPersonalPeerID();
        UserClassInfo GetUserInfo();
        MessageModel getSingleMessageFromSN(int sn);
        string getUsernameContact(MessageModel message);
        string getMsgMessage(MessageModel message);
        double GetSizeScreen();
        BitmapSource GetBitmapMsg(MessageModel message);
        string GetMatchedText();
        bool GetSelectionMode();
        Poll2.CallCalendar getCallCalendar(int id);
        void addTextMsgMsg2(string textMsg, string textMsg2);
        void AddCallCalendarInstruction(string tag);
    }
}
