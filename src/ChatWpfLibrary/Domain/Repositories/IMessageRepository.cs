/*
 * Declares one chat's message reads as models keyed and sorted by an int, plus two events. One
 * carries a new or changed message with its type; the other says that a message's file changed,
 * with its uid, sn and event type. The event-argument classes are read-only and set once in their
 * constructors.
 */
using System;
using System.Collections.Generic;
using ChatWpfLibrary.Connectors;
using ChatWpfLibrary.Domain.Models;

namespace ChatWpfLibrary.Domain.Repositories
{
    /// <summary>
    /// Messages of one chat (owner_id, peer_id) as models
    /// </summary>
    public interface IMessageRepository
    {
        event EventHandler<ReceivedMessageEventArgs> ReceivedMessageEvent;
        event EventHandler<UpdateFileMessageEventArgs> UpdateFileMessageEvent;

        SortedDictionary<int, MessageModel> GetMessageModels();

        SortedDictionary<int, MessageModel> GetMessageModels(int sn);

        SortedDictionary<int, MessageModel> GetMessageModelsFromTagWithMargin(string tag, int margin);

        SortedDictionary<int, MessageModel> GetMessageModelsRange(int minSN, int maxSN);

        SortedDictionary<int, MessageModel> GetMessageModelsRangeWithMargin(int sn, int minTotalSN);

        /// <summary>
        /// Returns nothing: the dates come through callback, so an implementation may answer later
        /// and on another thread.
        /// </summary>
        void GetDateMessageModels(DelegateClass.CallbackListTuple callback);

        /// <summary>
        /// Returns raw (int, string) pairs, not models.
        /// </summary>
        List<(int, string)> GetCountMessageModelsFromText(string text);

        MessageModel GetMessageModel(int sn, int server_id, int owner_id, int peer_id);
    }

    public class ReceivedMessageEventArgs : EventArgs
    {
        public MessageModel NewMessage { get; }
        /// <summary>
        /// Const.RECEIVED_MSG or Const.UPDATE_FLAG_MSG
        /// </summary>
        public int type { get; }

        public ReceivedMessageEventArgs(MessageModel newMessage, int type)
        {
            NewMessage = newMessage;
            this.type = type;
        }
    }

    public class UpdateFileMessageEventArgs : EventArgs
    {
        public string fileUid { get; }
        public int sn { get; }
        public int typeEvent { get; }

        public UpdateFileMessageEventArgs(string fileUid, int sn, int typeEvent)
        {
            this.fileUid = fileUid;
            this.sn = sn;
            this.typeEvent = typeEvent;
        }
    }
}
