// Stands in for the service's database: accounts, sessions and campaigns, kept in memory.
using System;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo.Server
{
	public class PlayerStore
	{
		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();

		/// <summary>
		/// The campaigns on offer; none unless added.
		/// </summary>
		public readonly List<CampaignDto> Campaigns = new List<CampaignDto>();

		public int Count
		{
			get { return accounts.Count; }
		}

		public IEnumerable<Account> All
		{
			get { return accounts.Values; }
		}

		public Account Find(string username)
		{
			Account account;
			return username != null && accounts.TryGetValue(username, out account) ? account : null;
		}

		public void Add(Account account)
		{
			accounts.Add(account.Username, account);
		}

		public string OpenSession(Account account)
		{
			account.SessionId = Guid.NewGuid().ToString("N");
			sessions.Add(account.SessionId, account);
			return account.SessionId;
		}

		/// <summary>
		/// The account whose current session is among the ss-id cookies (the header may carry several
		/// copies); replaced tells whether one of them was a session that a later login replaced.
		/// </summary>
		public Account FindSession(string cookieHeader, out bool replaced)
		{
			replaced = false;
			foreach (string pair in (cookieHeader ?? string.Empty).Split(';', ','))
			{
				string[] parts = pair.Trim().Split('=', 2);
				Account account;
				if (parts.Length < 2 || parts[0] != "ss-id" || !sessions.TryGetValue(parts[1], out account))
				{
					continue;
				}
				if (account.SessionId == parts[1])
				{
					return account;
				}
				replaced = true;
			}
			return null;
		}
	}
}
