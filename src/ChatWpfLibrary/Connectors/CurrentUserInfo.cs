/*
 * Maps sender objects to UserData through one lazily created, process-wide instance. SetTest only
 * queues its mapping on a static stack. SetTestSingle stores its parent against the current test
 * value and then runs the queued actions, newest first. A queued child copies its parent's entry,
 * or both take test as it is when the action runs. GetInfo throws KeyNotFoundException for a
 * sender that was never mapped.
 */
using System;
using System.Collections.Generic;

namespace ChatWpfLibrary.Connectors
{
	public sealed class UserData
	{
		public readonly int owner_id;
		internal UserData(int owner_id)
		{
			this.owner_id = owner_id;
		}
	}

	public class CurrentUserInfo
	{
		static readonly Lazy<CurrentUserInfo> _instance =
		   new Lazy<CurrentUserInfo>(() => new CurrentUserInfo());

		public static CurrentUserInfo Instance
		{
			get
			{
				return _instance.Value;
			}
		}

		private CurrentUserInfo() {}

		private static Stack<System.Action> ActionStack = new Stack<System.Action>();

		IDictionary<object, UserData> SenderReferenceDictionary = new Dictionary<object, UserData>();
		public static UserData test { get; set; } = null;
		public void SetTest(object parent, object child)
		{
			// The lambda reads CurrentUserInfo.test when SetTestSingle runs it, not when SetTest
			// queues it.
			ActionStack.Push(() => {
				{
					if (!SenderReferenceDictionary.ContainsKey(parent))
					{
						SenderReferenceDictionary[parent] = CurrentUserInfo.test;
						SenderReferenceDictionary[child] = CurrentUserInfo.test;
					}
					else
					{
						SenderReferenceDictionary[child] = SenderReferenceDictionary[parent];
					}
				}
			});
		}

		public void SetTestSingle(object parent)
		{
			SenderReferenceDictionary[parent] = CurrentUserInfo.test;
			System.Action action;
			while (ActionStack.TryPop(out action))
			{
				action();
			}
		}


		public UserData GetInfo(object sender)
		{
			return SenderReferenceDictionary[sender];
		}
	}
}
