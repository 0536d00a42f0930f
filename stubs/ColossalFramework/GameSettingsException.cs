// Stand-in for the framework's settings error.
using System;

namespace ColossalFramework
{
	public class GameSettingsException : Exception
	{
		public GameSettingsException(string message) : base(message)
		{
		}

		public GameSettingsException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
