/*
 * Declares reads of an owner's contact entities: by a list of ids, ordered for a server, or a
 * single peer.
 */
using System.Collections.Generic;
using ChatWpfLibrary.Domain.Models;

namespace ChatWpfLibrary.Domain.DataSources
{
    public interface IContactDataSource
    {
        List<ContactEntity> GetContactEntitiesFromAListOfId(int owner_id, List<int> listID);

        List<ContactEntity> GetContactEntitiesOrderByMaxSN(int owner_id, int server_id);

        ContactEntity GetContactEntity(int owner_id, int peer_id);
    }
}
