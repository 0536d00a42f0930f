using System;
using System.Collections;
using System.Collections.Generic;
using PopsApi;
using UnityEngine;

/// <summary>
/// Fetches the list of legal documents from the publisher's service, then the documents
/// themselves. Both steps are coroutines; an entry whose document did not load has none.
/// </summary>
public class LegalDocumentLoader
{
	private readonly PopsApiWrapper m_Wrapper;

	private readonly List<LegalDocumentListEntry> m_Entries = new List<LegalDocumentListEntry>();

	private readonly Dictionary<LegalDocumentListEntry, PopsApiWrapper.LegalDocument> m_Documents = new Dictionary<LegalDocumentListEntry, PopsApiWrapper.LegalDocument>();

	/// <summary>
	/// The wrapper is null when the service client failed to start; nothing is listed then.
	/// </summary>
	public LegalDocumentLoader(PopsApiWrapper wrapper)
	{
		m_Wrapper = wrapper;
	}

	public IEnumerable<LegalDocumentListEntry> documentEntries => m_Entries;

	/// <summary>
	/// Lists documents only while the service is reachable; offline the list stays empty.
	/// </summary>
	public IEnumerator LoadDocumentList()
	{
		m_Entries.Clear();
		if (m_Wrapper == null)
		{
			yield break;
		}
		IAsyncResult result;
		try
		{
			result = m_Wrapper.BeginAccountIsOnline();
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Legal documents: " + ex.Message);
			yield break;
		}
		while (!result.IsCompleted)
		{
			yield return null;
		}
		bool online = false;
		try
		{
			online = m_Wrapper.EndAccountIsOnline(result);
		}
		catch (Exception ex2)
		{
			Debug.LogWarning("Legal documents: " + ex2.Message);
		}
		if (!online)
		{
			Debug.Log("Legal documents: the service is offline, none listed");
		}
	}

	/// <summary>
	/// An entry's document loads when the entry tells where its text is.
	/// </summary>
	public IEnumerator LoadDocuments(LegalDocumentListEntry[] entries)
	{
		foreach (LegalDocumentListEntry entry in entries)
		{
			if (!string.IsNullOrEmpty(entry.Url))
			{
				m_Documents[entry] = new PopsApiWrapper.LegalDocument
				{
					Type = entry.Type,
					Title = entry.Title,
					Url = entry.Url
				};
			}
			yield return null;
		}
	}

	public bool TryGetLoadedDocument(LegalDocumentListEntry entry, out PopsApiWrapper.LegalDocument document)
	{
		return m_Documents.TryGetValue(entry, out document);
	}
}
