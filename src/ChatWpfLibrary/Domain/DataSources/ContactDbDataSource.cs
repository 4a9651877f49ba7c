/*
 * Reads contacts from the local encrypted SQLite file, opened read-only with the token as its key.
 * One instance is kept per process: the first GetInstance call fixes the handle and token, and
 * later calls return that instance. Each query opens and disposes its own connection from a
 * connection string built once and cached. GetContactEntitiesOrderByMaxSN returns contacts ordered
 * by the sn of their latest message.
 */
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SQLite;

namespace ChatWpfLibrary.Domain.DataSources
{
	public sealed class ContactDbDataSource : IContactDataSource
	{
		private static readonly string sqlite_user_name = "user_fbk.sqlite";
		private static ContactDbDataSource instance = null;
		private SQLiteConnectionString sqliteConnectionString;
		private readonly nint handleDB;
		private readonly string token;
		private readonly string LOG_NAME = "ContactDbDataSource";

		/// <summary>
		/// Later calls ignore their arguments, so a different token passed afterwards has no
		/// effect.
		/// </summary>
		public static ContactDbDataSource GetInstance(nint handleDb, string token)
		{
			instance ??= new ContactDbDataSource(handleDb, token);
			return instance;
		}

		private ContactDbDataSource(nint handleDb, string token)
		{
			handleDB = handleDb;
			this.token = token;
		}


		private ContactDbDataSource()
		{
			token = "";
		}

		/// <summary>
		/// Runs one query per id. Ids with no matching row are skipped, results keep the order of
		/// listID, and a duplicated id yields a duplicated entry.
		/// </summary>
		public List<ContactEntity> GetContactEntitiesFromAListOfId(int owner_id, List<int> listID)
		{
			SQLiteConnectionString connectionString = getConnectionString();
			List<ContactEntity> listToReturn = new();
			using (var conn = new SQLiteConnection(connectionString))
			{
				foreach (int itemId in listID)
				{
					List<ContactEntity> list = new List<ContactEntity>();
					var query = @"SELECT c.* FROM t_contacts c WHERE c.owner_id = ? AND c.dbid = ? GROUP BY c.dbid LIMIT 1";
					list = conn.Query<ChatWpfLibrary.Domain.Models.ContactEntity>(query, owner_id, itemId);
					if (list != null && list.Count > 0)
					{
						listToReturn.Add(list.First());
					}
				}
			}
			return listToReturn;
		}
		/// <summary>
		/// Runs two passes, each timed and logged. Only the second pass's list is returned; the
		/// first pass contributes only its logged size.
		/// </summary>
		public List<ChatWpfLibrary.Domain.Models.ContactEntity> GetContactEntitiesOrderByMaxSN(int owner_id, int server_id)
		{
			SQLiteConnectionString connectionString = getConnectionString();
			List<ChatWpfLibrary.Domain.Models.ContactEntity> list = new List<ChatWpfLibrary.Domain.Models.ContactEntity>();
			using (var conn = new SQLiteConnection(connectionString))
			{
				using (var timer = new ChatWpfLibrary.Domain.Util.Timer(LOG_NAME, "First forward query"))
				{
					var query = @"SELECT c.* FROM t_contacts c WHERE c.owner_id = ? AND c.eliminated = 0 GROUP BY c.dbid";
					list = conn.Query<ChatWpfLibrary.Domain.Models.ContactEntity>(query, owner_id);
					SortedDictionary<int, ChatWpfLibrary.Domain.Models.ContactEntity> dict = new SortedDictionary<int, ChatWpfLibrary.Domain.Models.ContactEntity>();
					list.ForEach((ChatWpfLibrary.Domain.Models.ContactEntity contact) =>
					{
						var queryL = @"SELECT *, MAX(sn) FROM t_msg m WHERE m.owner_id = ? AND m.peer_id = ? GROUP BY peer_id LIMIT 1";
						List<ChatWpfLibrary.Domain.Models.MessageEntity> queryForContact = conn.Query<ChatWpfLibrary.Domain.Models.MessageEntity>(queryL, owner_id, contact.dbid);
						if (queryForContact != null && queryForContact.Count > 0)
						{
							// Keys the contact by its newest message sn, so a later contact with
							// the same sn replaces the earlier one.
							dict[queryForContact.First().sn] = contact;
						}
						else
						{
							// Contacts with no messages get the negative dbid as key; for example,
							// dbid 7 becomes -7, which sorts before every non-negative sn. Add
							// throws if that key already exists.
							dict.Add(-contact.dbid, contact);
						}
					});
					Logger.D("Query size : " + dict.Values.Count.ToString(), LOG_NAME);
				}

				using (var timer = new ChatWpfLibrary.Domain.Util.Timer(LOG_NAME, "Second forward query"))
				{
					// The LEFT JOIN gives each contact its highest message sn as msn, or NULL if
					// it has none. In SQLite, NULLs sort last under DESC, so a contact with msn
					// 120 comes before one with msn 45, and contacts without messages come after
					// both.
					var query = @"SELECT c.* FROM t_contacts c LEFT OUTER JOIN(SELECT peer_id, MAX(sn) as msn FROM t_msg m WHERE m.owner_id = ? GROUP BY peer_id) as p ON p.peer_id = c.dbid WHERE c.owner_id = ? and c.eliminated = 0 GROUP BY c.dbid ORDER BY msn DESC";
					list = conn.Query<ChatWpfLibrary.Domain.Models.ContactEntity>(query, owner_id, owner_id);
					Logger.D("Query size : " + list.Count.ToString(), LOG_NAME);
				}
			}
			return list;
		}

		public ContactEntity GetContactEntity(int owner_id, int peer_id)
		{
			SQLiteConnectionString connectionString = getConnectionString();
			ContactEntity contactEntity = null;

			using (var conn = new SQLiteConnection(connectionString))
			{
				// Returns null when no contact matches the owner and peer.
				contactEntity = conn.Table<ContactEntity>().Where(c => c.owner_id == owner_id).Where(c => c.dbid == peer_id).FirstOrDefault();
			}
			return contactEntity;
		}

		private SQLiteConnectionString getConnectionString()
		{
			sqliteConnectionString ??= new SQLiteConnectionString(
				databasePath: Const.LocalPath + sqlite_user_name,
				openFlags: SQLiteOpenFlags.ReadOnly,
				storeDateTimeAsTicks: true,
				key: token,
				preKeyAction: db => { db.Execute("PRAGMA cipher_compatibility = 3;"); },
				dateTimeStringFormat: "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff",
				storeTimeSpanAsTicks: true);
			return sqliteConnectionString;
		}
	}
}
