/*
 * Declares an owner's contact lookups as models and an event that carries a new user status, and
 * holds the event-argument types. UpdateCallButtonEventArgs keeps its chat ids private, so a
 * handler can only ask isTargeted whether the event belongs to its own chat.
 */
using System;
using System.Collections.Generic;
using ChatWpfLibrary.Domain.Models;

namespace ChatWpfLibrary.Domain.Repositories
{
    /// <summary>
    /// Contacts of one owner as models
    /// </summary>
    public interface IContactRepository
    {
        event EventHandler<UpdateUserStatusEventArgs> UpdateUserStatusEvent;

        ContactModel GetContactModel(int owner_id, int peer_id);

        List<ContactModel> GetContactModelsOrderByMaxSN();

        List<ContactModel> GetContactsFromAListOfId(List<int> ids);
    }

    public class UpdateUserStatusEventArgs : EventArgs
    {
        public int state { get; }

        public UpdateUserStatusEventArgs(int state)
        {
            this.state = state;
        }
    }

    /// <summary>
    /// Calls became busy: the call is of the chat (peer_id, owner_id)
    /// </summary>
    public class UpdateCallButtonEventArgs : EventArgs
    {
        private readonly int peer_id;
        private readonly int owner_id;

        public UpdateCallButtonEventArgs(int peer_id, int owner_id)
        {
            this.peer_id = peer_id;
            this.owner_id = owner_id;
        }

        /// <summary>
        /// True only when both ids match; the arguments come in the same peer-then-owner order as
        /// the constructor's.
        /// </summary>
        public bool isTargeted(int peer_id, int owner_id)
        {
            return this.peer_id == peer_id && this.owner_id == owner_id;
        }
    }
}
