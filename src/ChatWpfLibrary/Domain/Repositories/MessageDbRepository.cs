/*
 * Adapts an IMessageDataSource to IMessageRepository for one chat. Most reads pass the stored
 * owner_id and peer_id to the data source and map each entity to a MessageModel with the stored
 * portal_id, keeping the int keys. The host reports changes by calling MessageReceived or
 * FileDownloaded, which raise the matching events; MessageReceived first reloads the message by
 * its sn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChatWpfLibrary.Connectors;
using ChatWpfLibrary.Domain.DataSources;
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Util;

namespace ChatWpfLibrary.Domain.Repositories
{
    /// <summary>
    /// Messages of one open chat, read from the host's database
    /// </summary>
    public class MessageDbRepository : IMessageRepository
    {
        private readonly IMessageDataSource dataSource;
        private readonly MessageMapper mapper = new MessageMapper();
        private readonly int owner_id;
        private readonly int peer_id;
        /// <summary>
        /// Used only for the lookup in MessageReceived; GetMessageModel takes its own server_id.
        /// </summary>
        private readonly int server_id;
        private readonly int portal_id;

        public event EventHandler<ReceivedMessageEventArgs> ReceivedMessageEvent;
        public event EventHandler<UpdateFileMessageEventArgs> UpdateFileMessageEvent;

        public MessageDbRepository(IMessageDataSource dataSource, int owner_id, int peer_id, int server_id, int portal_id)
        {
            this.dataSource = dataSource;
            this.owner_id = owner_id;
            this.peer_id = peer_id;
            this.server_id = server_id;
            this.portal_id = portal_id;
        }

        public SortedDictionary<int, MessageModel> GetMessageModels()
        {
            return ToModels(dataSource.GetMessageEntities(owner_id, peer_id));
        }

        public SortedDictionary<int, MessageModel> GetMessageModels(int sn)
        {
            return ToModels(dataSource.GetMessageEntities(owner_id, peer_id, sn));
        }

        public SortedDictionary<int, MessageModel> GetMessageModelsFromTagWithMargin(string tag, int margin)
        {
            return ToModels(dataSource.GetMessageEntitiesFromTagWithMargin(owner_id, peer_id, tag, margin));
        }

        public SortedDictionary<int, MessageModel> GetMessageModelsRange(int minSN, int maxSN)
        {
            return ToModels(dataSource.GetMessageEntitiesInRange(owner_id, peer_id, minSN, maxSN));
        }

        public SortedDictionary<int, MessageModel> GetMessageModelsRangeWithMargin(int sn, int minTotalSN)
        {
            // sn and minTotalSN fill the data source's minSN and maxSN slots, in that order.
            return ToModels(dataSource.GetMessageEntitiesInRangeWithMargin(owner_id, peer_id, sn, minTotalSN));
        }

        public void GetDateMessageModels(DelegateClass.CallbackListTuple callback)
        {
            // Runs the query on the thread pool and calls callback there, not on the UI thread;
            // the Task is not kept, so the caller sees no result or exception from it.
            Task.Run(() => callback(dataSource.GetDateFromMessages(owner_id, peer_id)));
        }

        public List<(int, string)> GetCountMessageModelsFromText(string text)
        {
            // Passes the pairs through unmapped.
            return dataSource.GetCountMessageEntitiesFromText(text, owner_id, peer_id);
        }

        public MessageModel GetMessageModel(int sn, int server_id, int owner_id, int peer_id)
        {
            // Uses the ids it is given, not the repository's own; when there is no entity, the
            // result is null.
            MessageEntity entity = dataSource.GetMessageEntity(sn, server_id, owner_id, peer_id);
            return entity == null ? null : mapper.EntityToModel(entity, portal_id);
        }

        /// <summary>
        /// The host wrote (type RECEIVED_MSG) or updated (type UPDATE_FLAG_MSG) the message sn of this chat
        /// </summary>
        public void MessageReceived(int sn, int type)
        {
            // NewMessage is null when this chat has no message with that sn; the type is handed on
            // unchanged.
            ReceivedMessageEvent?.Invoke(this, new ReceivedMessageEventArgs(GetMessageModel(sn, server_id, owner_id, peer_id), type));
        }

        /// <summary>
        /// The host finished downloading the file of a message of this chat
        /// </summary>
        public void FileDownloaded(string fileUid, int sn, int typeEvent)
        {
            UpdateFileMessageEvent?.Invoke(this, new UpdateFileMessageEventArgs(fileUid, sn, typeEvent));
        }

        private SortedDictionary<int, MessageModel> ToModels(SortedDictionary<int, MessageEntity> entities)
        {
            // ToDictionary keeps the keys, which are unique because they come from a dictionary,
            // and the SortedDictionary puts them back in key order. An empty source gives an empty
            // result; a null one throws.
            return new SortedDictionary<int, MessageModel>(entities.ToDictionary(e => e.Key, e => mapper.EntityToModel(e.Value, portal_id)));
        }
    }
}
