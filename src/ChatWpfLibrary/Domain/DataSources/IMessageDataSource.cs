/*
 * Declares the reads of one chat's message entities; every method takes owner_id and peer_id. Most
 * return a SortedDictionary keyed by int, so callers get messages in key order. The others return
 * date pairs, text-match counts as (int, string) pairs, or one entity looked up also by sn and
 * server_id.
 */
using System;
using System.Collections.Generic;
using ChatWpfLibrary.Domain.Models;

namespace ChatWpfLibrary.Domain.DataSources
{
    public interface IMessageDataSource
    {
        SortedDictionary<int, MessageEntity> GetMessageEntities(int owner_id, int peer_id);

        SortedDictionary<int, MessageEntity> GetMessageEntities(int owner_id, int peer_id, int sn);

        List<Tuple<int, string>> GetDateFromMessages(int owner_id, int peer_id);

        SortedDictionary<int, MessageEntity> GetMessageEntitiesInRange(int owner_id, int peer_id, int minSN, int maxSN);

        SortedDictionary<int, MessageEntity> GetMessageEntitiesInRangeWithMargin(int owner_id, int peer_id, int minSN, int maxSN);

        SortedDictionary<int, MessageEntity> GetMessageEntitiesFromTagWithMargin(int owner_id, int peer_id, string tag, int Limit);

        MessageEntity GetMessageEntity(int sn, int server_id, int owner_id, int peer_id);

        List<(int, string)> GetCountMessageEntitiesFromText(string text, int owner_id, int peer_id);
    }
}
