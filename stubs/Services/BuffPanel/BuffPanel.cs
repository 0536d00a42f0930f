// Stand-in for the marketing tracker: offline, a tracked event is dropped and the callback told it was not sent.
using System;
using System.Collections.Generic;

namespace BuffPanel
{
	public static class BuffPanel
	{
		public static void Track(string gameToken, string playerToken, bool isExistingPlayer, Dictionary<string, string> attributes = null, Action<bool> onDone = null)
		{
			onDone?.Invoke(false);
		}
	}
}
