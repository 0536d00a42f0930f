using System;

/// <summary>
/// Base of what a package stores beside a save, map, asset or theme to describe it in lists.
/// The fields of the subclasses are what a package keeps; the get* properties are what the
/// content manager reads of any kind.
/// </summary>
public class MetaData
{
	private static readonly string[] kNoTags = new string[0];

	// When the described thing was saved; kinds that keep no time report none.
	public virtual DateTime getTimeStamp
	{
		get
		{
			return DateTime.MinValue;
		}
	}

	// Words the content manager's tag filters are matched against.
	public virtual string[] getTags
	{
		get
		{
			return kNoTags;
		}
	}

	// Whether the game shipped it.
	public virtual bool getBuiltin
	{
		get
		{
			return false;
		}
	}

	// The non-empty words of the list, in order.
	protected static string[] Tags(params string[] words)
	{
		int count = 0;
		for (int i = 0; i < words.Length; i++)
		{
			if (!string.IsNullOrEmpty(words[i]))
			{
				count++;
			}
		}
		string[] tags = new string[count];
		count = 0;
		for (int i = 0; i < words.Length; i++)
		{
			if (!string.IsNullOrEmpty(words[i]))
			{
				tags[count++] = words[i];
			}
		}
		return tags;
	}
}
