/*
 * Describes a radio channel prefab. Its title comes from the RADIO_CHANNEL_TITLE locale key looked
 * up with the GameObject's name, and its state chain lists content types, each with a count range.
 */
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using System;


public class RadioChannelInfo : PrefabInfo
{
	public override void InitializePrefab()
	{
		base.InitializePrefab();
	}

	public override void DestroyPrefab()
	{
		base.DestroyPrefab();
	}

	public override string GetLocalizedTitle()
	{
		return Locale.Get("RADIO_CHANNEL_TITLE", gameObject.name);
	}

	public override GeneratedString GetGeneratedTitle()
	{
		return new GeneratedString.Locale("RADIO_CHANNEL_TITLE", gameObject.name);
	}

	public RadioChannelInfo.State[] m_stateChain;

	/// <summary>
	/// Marked NonSerialized, so this flag is not stored with the prefab data.
	/// </summary>
	[NonSerialized]
	public bool m_hasChannelData;

	[Serializable]
	public struct State
	{
		public RadioContentInfo.ContentType m_contentType;

		public int m_minCount;

		public int m_maxCount;
	}
}
