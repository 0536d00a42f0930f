/// <summary>
/// One legal document the publisher's service lists for the game: its type ("notice",
/// "privacy", "terms-of-use"...), its title and where its text is.
/// </summary>
public class LegalDocumentListEntry
{
	public string Type;

	public string Title;

	public string Url;
}
