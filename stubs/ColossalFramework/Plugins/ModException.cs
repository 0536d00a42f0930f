// Stand-in for the framework's ModException: an error a mod caused.
using System;

namespace ColossalFramework.Plugins
{
	public class ModException : Exception
	{
		public ModException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
