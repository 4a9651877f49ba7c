using System;
using System.Collections.Generic;
using System.Linq;
using ChatWpfLibrary.Domain.DataSources;
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Util;

namespace ChatWpfLibrary.Domain.Repositories
{
    /// <summary>
    /// Contacts of the owner of an open chat, read from the host's database
    /// </summary>
    public class ContactDbRepository : IContactRepository
    {
        private readonly IContactDataSource dataSource;
        private readonly IModelMapper<ContactEntity, ContactModel> mapper = new ContactMapper();
        private readonly int owner_id;
        private readonly int server_id;
        private readonly int portal_id;

        public event EventHandler<UpdateUserStatusEventArgs> UpdateUserStatusEvent;

        public ContactDbRepository(IContactDataSource dataSource, int owner_id, int server_id, int portal_id)
        {
            this.dataSource = dataSource;
            this.owner_id = owner_id;
            this.server_id = server_id;
            this.portal_id = portal_id;
        }

        /// <summary>
        /// The contact, or one that only knows its ids when the peer is not in t_contacts
        /// </summary>
        public ContactModel GetContactModel(int owner_id, int peer_id)
        {
            ContactEntity entity = dataSource.GetContactEntity(owner_id, peer_id);
            return entity != null ? mapper.EntityToModel(entity, portal_id) : new ContactModel { owner_id = owner_id, dbid = peer_id, portal_id = portal_id };
        }

        public List<ContactModel> GetContactModelsOrderByMaxSN()
        {
            return dataSource.GetContactEntitiesOrderByMaxSN(owner_id, server_id).Select(e => mapper.EntityToModel(e, portal_id)).ToList();
        }

        public List<ContactModel> GetContactsFromAListOfId(List<int> ids)
        {
            return dataSource.GetContactEntitiesFromAListOfId(owner_id, ids).Select(e => mapper.EntityToModel(e, portal_id)).ToList();
        }

        /// <summary>
        /// The host tells the new status of the contact of this chat
        /// </summary>
        public void UserStatusChanged(int state)
        {
            UpdateUserStatusEvent?.Invoke(this, new UpdateUserStatusEventArgs(state));
        }
    }
}
