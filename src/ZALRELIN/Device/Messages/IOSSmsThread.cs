using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The threads of one iOS message store. Its threads share the device's telephony capability
	/// and its message accounts: one account id per service and login, so that chats and messages
	/// written for the same login name the same account.
	/// </summary>
	internal class IOSSmsThreadList : BaseSmsThreadList<IOSSmsThread, IBaseIOSSmsThread>
	{
		readonly Dictionary<string, string> accounts = new Dictionary<string, string>();

		public IOSSmsThreadList(bool telephonyCapability)
		{
			TelephonyCapability = telephonyCapability;
		}

		public bool TelephonyCapability { get; private set; }

		/// <summary>
		/// The account id for the login on that service, a new upper-case GUID the first time;
		/// an empty login has none.
		/// </summary>
		public string CheckAddAccount(string accountLogin, bool isMadrid)
		{
			if (string.IsNullOrEmpty(accountLogin))
			{
				return string.Empty;
			}
			string key = (isMadrid ? "iMessage;" : "SMS;") + accountLogin;
			string accountId;
			if (!accounts.TryGetValue(key, out accountId))
			{
				accountId = Guid.NewGuid().ToString().ToUpper();
				accounts.Add(key, accountId);
			}
			return accountId;
		}
	}

	/// <summary>
	/// A thread of an iOS message store over its IOSThreadRecord; its messages are in Items.
	/// </summary>
	internal class IOSSmsThread : BaseSmsThread<IOSThreadRecord>, IBaseIOSSmsThread, ISmsThread, IMsgThread
	{
		readonly IOSSmsItemList items;
		string twoLetterRegionName;

		public IOSSmsThread(IOSThreadRecord record) : base(record)
		{
			items = new IOSSmsItemList(this);
		}

		public IOSSmsItemList Items
		{
			get { return items; }
		}

		ISmsItemList ISmsThread.Items
		{
			get { return items; }
		}

		IMsgItemList IMsgThread.Items
		{
			get { return items; }
		}

		/// <summary>
		/// Adds each message's number that the thread does not list yet.
		/// </summary>
		public void AddAllSmsNumbers()
		{
			foreach (IBaseIOSSmsItem item in items)
			{
				string number = item.Number;
				if (string.IsNullOrEmpty(number))
				{
					continue;
				}
				bool found = false;
				foreach (MsgNumber info in NumberInfos)
				{
					if (string.Equals(info.Number, number))
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					NumberInfos.Add(number);
				}
			}
		}

		/// <summary>
		/// The region the thread's numbers are read in: the one set, else the first number's.
		/// </summary>
		public string TwoLetterRegionName
		{
			get
			{
				if (twoLetterRegionName == null && NumberInfos.Count > 0)
				{
					return NumberInfos[0].Country;
				}
				return twoLetterRegionName;
			}
			set { twoLetterRegionName = value; }
		}

		/// <summary>
		/// Whether the device sends SMS; a thread outside a list counts as on a phone.
		/// </summary>
		public bool TelephonyCapability
		{
			get
			{
				var list = ownerList as IOSSmsThreadList;
				return list == null || list.TelephonyCapability;
			}
		}

		/// <summary>
		/// The chat identifier, else the room name the store gives (SMSDB6 reads the identifier
		/// there when a chat has no room).
		/// </summary>
		public string ChatIdentifier
		{
			get { return !string.IsNullOrEmpty(Record.chatId) ? Record.chatId : Record.roomName; }
		}

		/// <summary>
		/// iMessage or SMS when all messages are of that service, None when they are mixed; a
		/// thread without messages goes by IsMadrid.
		/// </summary>
		public SmsType SmsType
		{
			get
			{
				bool imessage = false, sms = false;
				foreach (IBaseIOSSmsItem item in items)
				{
					if (item.SmsType == SmsType.iMessage)
						imessage = true;
					else
						sms = true;
				}
				if (imessage && sms)
				{
					return SmsType.None;
				}
				if (imessage || (!sms && IsMadrid))
				{
					return SmsType.iMessage;
				}
				return SmsType.SMS;
			}
		}

		public bool IsMadrid
		{
			get { return Record.ismadrid; }
			set { Record.ismadrid = value; }
		}

		public string LastNumber
		{
			get { return NumberInfos.Count > 0 ? NumberInfos[NumberInfos.Count - 1].Number : null; }
		}

		public string CheckAddAccount(string accountLogin, bool isMadrid)
		{
			var list = ownerList as IOSSmsThreadList;
			return list == null ? string.Empty : list.CheckAddAccount(accountLogin, isMadrid);
		}

		/// <summary>
		/// The login as given, registered with its account.
		/// </summary>
		public string CheckAddAccountLogin(string accountLogin, bool isMadrid)
		{
			CheckAddAccount(accountLogin, isMadrid);
			return accountLogin ?? string.Empty;
		}
	}
}
