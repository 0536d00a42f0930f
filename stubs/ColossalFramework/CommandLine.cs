// Stand-in for the framework's process command line; a host may hand in its own arguments.
using System;

namespace ColossalFramework
{
	public static class CommandLine
	{
		private static string[] sArguments;

		// The arguments after the program name.
		public static string[] arguments
		{
			get
			{
				if (sArguments == null)
				{
					string[] all = Environment.GetCommandLineArgs();
					sArguments = all.Length > 1 ? all[1..] : new string[0];
				}
				return sArguments;
			}
			set
			{
				sArguments = value ?? new string[0];
			}
		}
	}
}
