// Stand-in for the framework's string formatting helper (global namespace, as every caller reaches it without a using).
using System;

public static class StringUtils
{
	// string.Format that never throws: a bad format or missing argument gives the format followed by the arguments.
	public static string SafeFormat(string format, params object[] args)
	{
		if (format == null)
		{
			return string.Empty;
		}
		if (args == null || args.Length == 0)
		{
			return format;
		}
		try
		{
			return string.Format(format, args);
		}
		catch (FormatException)
		{
			return format + " [" + string.Join(", ", args) + "]";
		}
	}
}
