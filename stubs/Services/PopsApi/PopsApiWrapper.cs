// Stand-in for the publisher's account and telemetry service client: offline, nobody signed in; every request ends at once and fails.
using System;
using System.Collections.Generic;
using System.Threading;

namespace PopsApi
{
	public partial class PopsApiWrapper : IDisposable
	{
		private readonly Action<string> m_Log;

		private bool m_Disposed;

		public PopsApiWrapper(string gameId, string gameVersion, string platformId, string distributionPlatform, string distributionStore, string userId, bool debug, bool useTelemetry, bool useAccount, Action<string> logCallback, int retries, bool useSandbox, bool useDevEnvironment)
		{
			m_Log = logCallback;
		}

		private void Log(string message)
		{
			m_Log?.Invoke(message);
		}

		private IAsyncResult Offline(string request)
		{
			if (m_Disposed)
			{
				throw new ObjectDisposedException(nameof(PopsApiWrapper));
			}
			Log(request + ": the service is offline");
			return new CompletedResult();
		}

		// The token kept from the last sign-in: there is none.
		public string AuthTokenRetrieve()
		{
			return null;
		}

		public void AuthTokenRemove()
		{
		}

		public string AccountGuidRetrieve()
		{
			return null;
		}

		public IAsyncResult BeginAccountIsOnline()
		{
			return Offline("AccountIsOnline");
		}

		public bool EndAccountIsOnline(IAsyncResult result)
		{
			return false;
		}

		public IAsyncResult BeginAccountCreate(string email, string password, string firstName, string country, DateTime dateOfBirth, string sourceService, string language, string sourceGame, string lastName, string address1, string address2, string city, string state, string zipCode, string phone, string gender, string company, string title, string referrer, string timezone, string campaign, string partner, bool marketingPermission, List<string> productNewsletters)
		{
			return Offline("AccountCreate");
		}

		public bool EndAccountCreate(IAsyncResult result)
		{
			throw new OfflineException();
		}

		public IAsyncResult BeginAccountLogin(string username, string password)
		{
			return Offline("AccountLogin");
		}

		public bool EndAccountLogin(IAsyncResult result)
		{
			throw new OfflineException();
		}

		public IAsyncResult BeginAccountLoginWithAuthToken(string token)
		{
			return Offline("AccountLoginWithAuthToken");
		}

		public bool EndAccountLoginWithAuthToken(IAsyncResult result)
		{
			throw new OfflineException();
		}

		public IAsyncResult BeginAccountLoginSteamTicket(string appId, string ticket)
		{
			return Offline("AccountLoginSteamTicket");
		}

		public bool EndAccountLoginSteamTicket(IAsyncResult result)
		{
			throw new OfflineException();
		}

		public IAsyncResult BeginAccountConnectAccountSteam(string appId, string ticket)
		{
			return Offline("AccountConnectAccountSteam");
		}

		public bool EndAccountConnectAccountSteam(IAsyncResult result)
		{
			throw new OfflineException();
		}

		public IAsyncResult BeginAccountDisconnectAccountSteamTicket(string appId, string ticket)
		{
			return Offline("AccountDisconnectAccountSteamTicket");
		}

		public bool EndAccountDisconnectAccountSteamTicket(IAsyncResult result)
		{
			throw new OfflineException();
		}

		public IAsyncResult BeginAccountConnections()
		{
			return Offline("AccountConnections");
		}

		public ICollection<Connection> EndAccountConnections(IAsyncResult result)
		{
			throw new OfflineException();
		}

		public IAsyncResult BeginAccountGetDetails()
		{
			return Offline("AccountGetDetails");
		}

		public AccountGetDetailsResult EndAccountGetDetails(IAsyncResult result)
		{
			throw new OfflineException();
		}

		// Telemetry goes nowhere offline.
		public void SendTelemetry(string eventName, Dictionary<string, string> keyValuePairs)
		{
			Offline("SendTelemetry " + eventName);
		}

		public void SendTelemetryMulti(List<TelemetryEntry> entries)
		{
			Offline("SendTelemetryMulti (" + entries.Count + " events)");
		}

		public void Dispose()
		{
			m_Disposed = true;
		}

		private sealed class CompletedResult : IAsyncResult
		{
			private readonly ManualResetEvent m_Handle = new ManualResetEvent(true);

			public object AsyncState
			{
				get { return null; }
			}

			public WaitHandle AsyncWaitHandle
			{
				get { return m_Handle; }
			}

			public bool CompletedSynchronously
			{
				get { return true; }
			}

			public bool IsCompleted
			{
				get { return true; }
			}
		}
	}
}
