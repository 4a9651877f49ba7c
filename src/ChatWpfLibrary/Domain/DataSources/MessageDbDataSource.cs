/*
 * Reads chat messages from the local encrypted SQLite file for one owner and peer. It serves the
 * newest page, older pages, text search, date lists and jumps to a tagged message. Every query
 * opens and disposes its own connection from a read-only connection string cached on first use, so
 * the token must be set before then. Query methods other than GetMessageEntitiesFromTagWithMargin
 * hold the instance's lock, which the same thread can re-enter, so locked methods can call each
 * other. Paged results are SortedDictionaries keyed by sn in ascending order. Most queries skip
 * rows whose msg is empty and whose kind is 0.
 */
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using SQLite;

namespace ChatWpfLibrary.Domain.DataSources
{
	/** Data source. Multi-Threaded calls */
	public sealed class MessageDbDataSource : IMessageDataSource
	{
		/// <summary>
		/// Maps only the sn and time_send columns of t_msg, so GetDateFromMessages loads just those
		/// two fields.
		/// </summary>
		[Table("t_msg")]
		private class Pair
		{
			[Column("sn")]
			public int sn { get; set; }
			[Column("time_send")]
			public string time_send { get; set; }
		}

		private const string sqlite_user_name = "user_fbk.sqlite";
		private static MessageDbDataSource instance = null;
		private SQLiteConnectionString sqliteConnectionString;
		private nint handleDB;


		/// <summary>
		/// Creates a new instance on every call, with its own lock and an empty token until
		/// setToken is called.
		/// </summary>
		public static MessageDbDataSource GetInstance(nint handleDB)
		{
			return new MessageDbDataSource(handleDB);
		}

		/// <summary>
		/// The first call fixes the token and WAL flag; later calls return the same instance and
		/// ignore their arguments.
		/// </summary>
		public static MessageDbDataSource GetInstance(string token, bool WAL)
		{
			instance ??= new MessageDbDataSource(token, WAL);
			return instance;
		}


		private string token = "";
		private readonly object locker = new Object();

		private MessageDbDataSource(nint handleDB)
		{
			this.handleDB = handleDB;
		}

		/// <summary>
		/// When WAL is true, it opens and disposes one read-write connection without executing any
		/// statement through it.
		/// </summary>
		private MessageDbDataSource(string token, bool WAL)
		{
			this.token = token;
			if (WAL)
			{
				using (var conn = new SQLiteConnection(getConnectionStringInWriteMode()))
				{
				}
			}
		}


		public void setHandleDB(nint handleDB)
		{
			this.handleDB = handleDB;
		}

		/// <summary>
		/// Affects queries only if called before the first query, because getConnectionString
		/// caches the string together with the token.
		/// </summary>
		public void setToken(string token)
		{
			this.token = token;
		}

		/// <summary>
		/// The query orders by sn descending so that LIMIT keeps the newest MAX_LIMIT_MESSSAGES
		/// messages. The SortedDictionary then reorders them in ascending sn. ToDictionary throws
		/// if two rows share an sn.
		/// </summary>
		public SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity> GetMessageEntities(int owner_id, int peer_id)
		{
			lock (locker)
			{
				SQLiteConnectionString connectionString = getConnectionString();
				SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity> dict;

				using (var conn = new SQLiteConnection(connectionString))
				{
					var query = @"SELECT * FROM t_msg WHERE owner_id = ? AND peer_id = ? AND NOT (msg = '' AND kind = 0) ORDER BY sn DESC LIMIT ?";
					dict = new SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity>(
						conn.Query<ChatWpfLibrary.Domain.Models.MessageEntity>(query, owner_id, peer_id, Const.MAX_LIMIT_MESSSAGES)
						.ToDictionary(m => m.sn)
					);
				}
				return dict;
			}
		}

		/// <summary>
		/// Fetches the page just older than sn, which is excluded. For example, sn 500 returns the
		/// newest messages with sn 499 or lower, up to the limit.
		/// </summary>
		public SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity> GetMessageEntities(int owner_id, int peer_id, int sn)
		{
			lock (locker)
			{
				SQLiteConnectionString connectionString = getConnectionString();
				SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity> dict;

				using (var conn = new SQLiteConnection(connectionString))
				{
					var query = @"SELECT * FROM t_msg WHERE owner_id = ? AND peer_id = ? AND sn < ? AND NOT (msg = '' AND kind = 0) ORDER BY sn DESC LIMIT ?";
					dict = new SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity>(
						conn.Query<ChatWpfLibrary.Domain.Models.MessageEntity>(query, owner_id, peer_id, sn, Const.MAX_LIMIT_MESSSAGES)
						.ToDictionary(m => m.sn)
					);
				}
				return dict;
			}
		}

		/// <summary>
		/// The subquery finds the newest message below sn whose lower-cased msg contains the
		/// lower-cased text; % and _ in text act as LIKE wildcards. The outer query takes up to the
		/// limit of messages at or below that match, and the oldest of them becomes the lower
		/// bound. For example, with sn 1000, a match at 800 and a limit of 50 over consecutive sn
		/// values, the result is the range from 751 up to 999. Returns null when nothing matches.
		/// </summary>
		public SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity> GetMessageEntities(int owner_id, int peer_id, int sn, string text)
		{
			lock (locker)
			{
				SQLiteConnectionString connectionString = getConnectionString();
				text = text.ToLower();

				using (var conn = new SQLiteConnection(connectionString))
				{
					var query = @"SELECT * FROM t_msg WHERE owner_id = ? AND peer_id = ? AND NOT (msg = '' AND kind = 0) AND sn <= ( SELECT sn FROM t_msg WHERE owner_id = ? AND peer_id = ? AND sn < ? AND (LOWER(msg) LIKE ?) ORDER BY sn DESC LIMIT 1) ORDER BY sn DESC LIMIT ?";
					List<ChatWpfLibrary.Domain.Models.MessageEntity> messageEntities = conn.Query<ChatWpfLibrary.Domain.Models.MessageEntity>(query, owner_id, peer_id, owner_id, peer_id, sn, "%" + text + "%", Const.MAX_LIMIT_MESSSAGES);
					if (messageEntities.Count >= 1)
					{
						return GetMessageEntitiesInRange(owner_id, peer_id, messageEntities.Last().sn, sn);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Returns (sn, time_send) pairs in ascending sn order and leaves out sn 0.
		/// </summary>
		public List<Tuple<int, string>> GetDateFromMessages(int owner_id, int peer_id)
		{
			lock (locker)
			{
				SQLiteConnectionString connectionString = getConnectionString();
				List<Pair> listpair = new List<Pair>();
				List<Tuple<int, string>> listTuple = new List<Tuple<int, string>>();

				using (var conn = new SQLiteConnection(connectionString))
				{
					var query = @"SELECT sn, time_send FROM t_msg WHERE owner_id = ? AND peer_id = ? AND NOT (msg = '' AND kind = 0) AND sn != 0 ORDER BY sn";
					listpair = conn.Query<Pair>(query, owner_id, peer_id);
				}
				listpair.ForEach(p => { listTuple.Add(new Tuple<int, string>(p.sn, p.time_send)); });
				return listTuple;
			}
		}

		/// <summary>
		/// minSN is inclusive and maxSN is exclusive.
		/// </summary>
		public SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity> GetMessageEntitiesInRange(int owner_id, int peer_id, int minSN, int maxSN)
		{
			lock (locker)
			{
				SQLiteConnectionString connectionString = getConnectionString();
				SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity> dict;
				using (var conn = new SQLiteConnection(connectionString))
				{
					var query = @"SELECT * FROM t_msg WHERE owner_id = ? AND peer_id = ? AND NOT (msg = '' AND kind = 0) AND sn >= ? AND sn < ? ORDER BY sn DESC";
					dict = new SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity>(
						conn.Query<ChatWpfLibrary.Domain.Models.MessageEntity>(query, owner_id, peer_id, minSN, maxSN)
						.ToDictionary(m => m.sn)
					);
				}
				return dict;
			}
		}

		/// <summary>
		/// Adds up to 99 messages just below minSN to the messages in the range. If the range
		/// itself is empty, the result is an empty dictionary and the margin is dropped as well.
		/// </summary>
		public SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity> GetMessageEntitiesInRangeWithMargin(int owner_id, int peer_id, int minSN, int maxSN)
		{
			lock (locker)
			{
				SQLiteConnectionString connectionString = getConnectionString();
				SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity> dict = new SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity>();
				using (var conn = new SQLiteConnection(connectionString))
				{
					var AboveQuery = @"SELECT * FROM t_msg WHERE owner_id = ? AND peer_id = ? AND NOT (msg = '' AND kind = 0) AND sn < ? ORDER BY sn DESC LIMIT ?";
					var aboveMessages = conn.Query<ChatWpfLibrary.Domain.Models.MessageEntity>(AboveQuery, owner_id, peer_id, minSN, 99);

					var Query = @"SELECT * FROM t_msg WHERE owner_id = ? AND peer_id = ? AND sn >= ? AND sn < ? AND NOT (msg = '' AND kind = 0) ORDER BY sn DESC";
					List<ChatWpfLibrary.Domain.Models.MessageEntity> withoutABOVE = conn.Query<ChatWpfLibrary.Domain.Models.MessageEntity>(Query, owner_id, peer_id, minSN, maxSN);
					if (withoutABOVE.Count > 0)
					{
						withoutABOVE.AddRange(aboveMessages);
						dict = new SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity>(withoutABOVE.ToDictionary(m => m.sn));
					}
				}
				return dict;
			}
		}

		/// <summary>
		/// Takes no lock itself; each method it calls takes the lock separately. It falls back to
		/// the newest page when the tag is not found, or when the tagged message and everything
		/// after it, plus the margin, total fewer than MAX_LIMIT_MESSSAGES.
		/// </summary>
		public SortedDictionary<int, ChatWpfLibrary.Domain.Models.MessageEntity> GetMessageEntitiesFromTagWithMargin(int owner_id, int peer_id, string tag, int Limit)
		{
			SQLiteConnectionString connectionString = getConnectionString();
			int sn = 0;
			using (var conn = new SQLiteConnection(connectionString))
			{
				// Without ORDER BY, the row SQLite returns is unspecified if several messages
				// share the tag.
				var query = @"SELECT * FROM t_msg WHERE owner_id = ? AND peer_id = ? AND tag = ? AND NOT (msg = '' AND kind = 0) LIMIT 1";
				List<ChatWpfLibrary.Domain.Models.MessageEntity> entities = conn.Query<ChatWpfLibrary.Domain.Models.MessageEntity>(query, owner_id, peer_id, tag);
				if ((entities == null) || (entities.Count == 0))
				{
					return GetMessageEntities(owner_id, peer_id);
				}
				sn = entities.First().sn;
			}
			var ret = GetMessageEntitiesInRangeWithMargin(owner_id, peer_id, sn, int.MaxValue);
			if (ret.Count < Const.MAX_LIMIT_MESSSAGES)
			{
				return GetMessageEntities(owner_id, peer_id);
			}
			return ret;
		}

		/// <summary>
		/// Returns null when no row matches all four values.
		/// </summary>
		public ChatWpfLibrary.Domain.Models.MessageEntity GetMessageEntity(int sn, int server_id, int owner_id, int peer_id)
		{
			lock (locker)
			{
				SQLiteConnectionString connectionString = getConnectionString();

				ChatWpfLibrary.Domain.Models.MessageEntity messageEntity;
				using (var conn = new SQLiteConnection(connectionString))
				{
					messageEntity = conn.Table<ChatWpfLibrary.Domain.Models.MessageEntity>().Where(m => (m.owner_id == owner_id && m.peer_id == peer_id)).Where(m => m.server_id == server_id).Where(m => m.sn == sn).FirstOrDefault();
				}
				return messageEntity;
			}
		}

		public ChatWpfLibrary.Domain.Models.MessageEntity GetLastMessageEntity(int server_id, int owner_id, int peer_id)
		{
			lock (locker)
			{
				SQLiteConnectionString connectionString = getConnectionString();
				ChatWpfLibrary.Domain.Models.MessageEntity messageEntity = null;
				using (var conn = new SQLiteConnection(connectionString))
				{
					// Returns the row with the highest sn for this owner and peer, or null if
					// there is none. This query does not filter empty messages.
					var query = @"SELECT * FROM t_msg WHERE owner_id = ? AND peer_id = ? AND sn = ( SELECT MAX(sn) FROM t_msg WHERE owner_id = ? AND peer_id = ?)";
					messageEntity = conn.Query<ChatWpfLibrary.Domain.Models.MessageEntity>(query, owner_id, peer_id, owner_id, peer_id).FirstOrDefault();
				}
				return messageEntity;
			}
		}

		public int GetLastSN(int server_id, int owner_id, int peer_id)
		{
			lock (locker)
			{
				SQLiteConnectionString connectionString = getConnectionString();
				int res;
				using (var conn = new SQLiteConnection(connectionString))
				{
					// Casting to int? makes Max over no rows yield null instead of throwing, and
					// that null becomes -1.
					res = conn.Table<ChatWpfLibrary.Domain.Models.MessageEntity>().Where(m => (m.owner_id == owner_id && m.peer_id == peer_id)).Where(m => m.server_id == server_id).Max(m => (int?)m.sn) ?? -1;
				}
				return res;
			}
		}

		public List<(int, string)> GetCountMessageEntitiesFromText(string text, int owner_id, int peer_id)
		{
			lock (locker)
			{
				SQLiteConnectionString connectionString = getConnectionString();
				using (var conn = new SQLiteConnection(connectionString))
				{
					// Matches text messages (kind 0) by msg, or any message by file_name, and
					// returns (sn, tag) pairs in the order SQLite returns them.
					var query = @"SELECT * FROM t_msg WHERE owner_id = ? AND peer_id = ? AND (((LOWER(msg) LIKE ?) AND kind = 0) OR (LOWER(file_name) LIKE ?))";
					List<ChatWpfLibrary.Domain.Models.MessageEntity> list = conn.Query<ChatWpfLibrary.Domain.Models.MessageEntity>(query, owner_id, peer_id, "%" + text + "%", "%" + text + "%");
					if (list != null)
					{
						return list.Select(msg => (msg.sn, msg.tag)).ToList();
					}
				}
				return new List<(int, string)>();
			}
		}

		/// <summary>
		/// Read-only and cached after the first call, so every later query uses the token that was
		/// set at that moment.
		/// </summary>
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

		private SQLiteConnectionString getConnectionStringInWriteMode()
		{
			return new SQLiteConnectionString(
				databasePath: Const.LocalPath + sqlite_user_name,
				openFlags: SQLiteOpenFlags.ReadWrite,
				storeDateTimeAsTicks: true,
				key: token,
				preKeyAction: db => { db.Execute("PRAGMA cipher_compatibility = 3;"); },
				dateTimeStringFormat: "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff",
				storeTimeSpanAsTicks: true);
		}
	}
}
