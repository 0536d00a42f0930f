// Stand-in for the publisher service's result types: account details, linked accounts, legal documents, telemetry events, and the offline error.
using System;
using System.Collections.Generic;

namespace PopsApi
{
	public partial class PopsApiWrapper
	{
		public struct AccountGetDetailsResult
		{
			public struct AccountDetails
			{
				public string Email;
			}

			public AccountDetails Account;
		}

		// An account on another platform linked to the publisher account.
		public class Connection
		{
			public string Universe;
			public string UserId;
			public string AccountId;
		}

		public class LegalDocument
		{
			public string Type;
			public string Title;
			public string Url;
		}

		public class TelemetryEntry
		{
			public string eventName;
			public Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
		}

		public class OfflineException : Exception
		{
			public OfflineException() : base("The service is offline")
			{
			}
		}
	}
}
