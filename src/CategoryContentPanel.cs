using System.Collections.Generic;
using ColossalFramework.UI;

/// <summary>
/// One category page of the content manager: its rows (EntryData) are shown when they match the
/// search box and the chosen tag filters.
/// </summary>
public class CategoryContentPanel : UICustomControl
{
	/// <summary>
	/// A search: the words typed (any of them in a row's name or author matches) and the tag
	/// filters chosen (one tag holding any of them matches).
	/// </summary>
	public class SearchTokens
	{
		public readonly List<string> searchTerms = new List<string>();

		public readonly List<string> filters = new List<string>();
	}
}
