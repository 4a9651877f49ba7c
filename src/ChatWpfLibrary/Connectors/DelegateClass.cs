/*
 * Declares the delegate types and static delegate fields through which this library calls out to
 * its host, along with small event-argument classes. The host assigns the static fields.
 * SendMessageManager then flattens a MessageModel into the positional DelegateSendMessage call, or
 * passes a JSON string through SendObjectHandler. Invoking a field that was never assigned throws
 * NullReferenceException.
 */
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Util;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace ChatWpfLibrary.Connectors
{
	public class DelegateClass
	{
		/// <summary>
		/// Arguments are positional, so the order here must match both
		/// SendMessageManager.SendMessage and the host's handler; swapping two same-typed
		/// parameters such as src_id and dst_id still compiles.
		/// </summary>
		public delegate void DelegateSendMessage(
		int sn,
		int src_id,
							int dst_id,
		string tag,
		string msg,
		int kind,
		string time_send,
		string time_deliv,
		string time_read,
		int msg_flag,
		int server_id,
		string geopos_lat,
		string geopos_long,
		string geopos_elev,
		string geopos_poslink,
		string geopos_thumb,
		string vcard_body,
		string file_name,
		string file_uid,
		string file_size,
		string file_thumb,
		string file_upDate,
		string file_downDate,
		int msg_opt,
		string srcname,
		int owner_id,
		int peer_id,
		string dstname,
		int parent_id,
		string msg2,
		int portal_id);

		public delegate void DelegateSendObject(string jsonString);
		public delegate void DelegateSendSaveContact(int id);
		public delegate void DelegateSendStartConference(string name, int is_group, int onlyAudio, int lengthConference, string jsonStringList, string jsonStringListEmail);
		public delegate void DelegateIntSendCallaback(int id);

		public delegate void DelegateIntStringStringSendCallBack(int id, string value1, string value2);
		public static DelegateIntStringStringSendCallBack handler;
		public static DelegateSendMessage SendMessageHandler;
		public static DelegateSendObject SendObjectHandler;
		public static DelegateSendStartConference SendStartConference;
		public static DelegateSendSaveContact SendSaveContact;
		public delegate void DelegateInfoFile(string tag, int userId, int messageID);
		public static DelegateInfoFile RetryDownloadHandler;
		/// <summary>
		/// Unlike the other delegates it returns a value, so the library receives a contact status
		/// computed by the host for a dbId and portalId.
		/// </summary>
		public delegate int DelegateGetContactStatus(int dbId, int portalId);
		public static DelegateGetContactStatus GetContactStatusHandler;
		public delegate void CallbackLog(List<Logger.LogObject> list);
		public delegate void CallbackMessageModel(MessageModel msg);
		public delegate void CallbackVoid();
		public delegate void CallbackInt(int value);
		public delegate void CallbackListTuple(List<Tuple<int, string>> list);
		public delegate void DelegateStringSendCallBack(string value);
		public static DelegateStringSendCallBack DelegateDeleteMessages;
	}

	/// <summary>
	/// Does not derive from EventArgs, unlike FocusEventArgs and OwnerArgs.
	/// </summary>
	public class SingleStringEventArgs
	{
		public string value
		{
			get;
		}
		public SingleStringEventArgs(string value)
		{
			this.value = value;
		}
	}

	public class FocusEventArgs : EventArgs
	{
		public int PeerId { get; }
		public int ServerId { get; }
		public int OwnerId { get; }
		public int Type { get; }
		public string Json { get; }

		/// <summary>
		/// Type is optional and defaults to 0 when callers omit it.
		/// </summary>
		public FocusEventArgs(int peerId, int serverId, int ownerId, string json, int type = 0)
		{
			PeerId = peerId;
			ServerId = serverId;
			OwnerId = ownerId;
			Json = json;
			Type = type;
		}
	}

	public class OwnerArgs : EventArgs
	{
		public int OwnerId { get; }
		public int Type { get; }
		public OwnerArgs(int ownerId, int type)
		{
			OwnerId = ownerId;
			Type = type;
		}
	}
	public class SendMessageManager
	{
		/// <summary>
		/// Nullable fields are passed as -1 when null: msg_opt, peer_id and parent_id. For example,
		/// a model with peer_id null reaches the handler with peer_id -1. The model's portalID
		/// fills the portal_id parameter.
		/// </summary>
		public static void SendMessage(MessageModel msg)
		{
			DelegateClass.SendMessageHandler(msg.sn, msg.src_id, msg.dst_id, msg.tag, msg.msg, msg.kind, msg.time_send, msg.time_deliv, msg.time_read,
				msg.msg_flag, msg.server_id, msg.geopos_lat, msg.geopos_long, msg.geopos_elev, msg.geopos_poslink, msg.geopos_thumb, msg.vcard_body,
				msg.file_name, msg.file_uid, msg.file_size, msg.file_thumb, msg.file_upDate, msg.file_downDate, msg.msg_opt ?? -1, msg.srcname,
				msg.owner_id, msg.peer_id ?? -1, msg.dstname, msg.parent_id ?? -1, msg.msg2, msg.portalID);
		}
		/// <summary>
		/// Throws NullReferenceException if the host never set SendObjectHandler.
		/// </summary>
		public static void SendObject(string jsonString)
		{
			DelegateClass.SendObjectHandler(jsonString);
		}
	}
}
