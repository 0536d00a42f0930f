using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.PlatformServices;

/// <summary>
/// Facts about the running city that are saved with it (ahead of the simulation data). A
/// start's settings come in a second instance that Merge lays over the loaded one: only what it
/// sets (non-null, non-default, not Undefined) replaces the saved values.
/// </summary>
public class SimulationMetaData : IDataContainer
{
	/// <summary>
	/// A yes/no that can also be left unset, so a merge keeps the saved answer.
	/// </summary>
	public enum MetaBool
	{
		Undefined,
		False,
		True
	}

	public string m_CityName;

	/// <summary>
	/// Name of the map's environment (theme), e.g. the locale key part of environment texts.
	/// </summary>
	public string m_environment;

	public string m_MapName;

	/// <summary>
	/// "package.asset" of the scenario the game started from; empty when none.
	/// </summary>
	public string m_ScenarioAsset;

	public string m_ScenarioName;

	public string m_gameInstanceIdentifier;

	public SimulationManager.UpdateMode m_updateMode;

	public MetaBool m_invertTraffic;

	public MetaBool m_disableAchievements;

	public DateTime m_startingDateTime;

	public DateTime m_currentDateTime;

	/// <summary>
	/// Version of the application that started the game.
	/// </summary>
	public uint m_newGameAppVersion;

	/// <summary>
	/// Version of the application that wrote the loaded save (this one for a game never saved).
	/// </summary>
	public uint m_saveAppVersion = BuildConfig.applicationVersionNumber;

	/// <summary>
	/// Data format of the loaded save (the current one for a game never saved).
	/// </summary>
	public uint m_dataFormatVersion = BuildConfig.SAVE_DATA_FORMAT_VERSION;

	public PublishedFileId m_WorkshopPublishedFileId = PublishedFileId.invalid;

	public MapThemeMetaData m_MapThemeMetaData;

	/// <summary>
	/// Per-mod forced state, by "Builtin/name" or "User/name".
	/// </summary>
	public Dictionary<string, bool> m_modOverride;

	public void Merge(SimulationMetaData other)
	{
		if (other == null)
		{
			return;
		}
		m_CityName = other.m_CityName ?? m_CityName;
		m_environment = other.m_environment ?? m_environment;
		m_MapName = other.m_MapName ?? m_MapName;
		m_ScenarioAsset = other.m_ScenarioAsset ?? m_ScenarioAsset;
		m_ScenarioName = other.m_ScenarioName ?? m_ScenarioName;
		m_gameInstanceIdentifier = other.m_gameInstanceIdentifier ?? m_gameInstanceIdentifier;
		if (other.m_updateMode != SimulationManager.UpdateMode.Undefined)
		{
			m_updateMode = other.m_updateMode;
		}
		if (other.m_invertTraffic != MetaBool.Undefined)
		{
			m_invertTraffic = other.m_invertTraffic;
		}
		if (other.m_disableAchievements != MetaBool.Undefined)
		{
			m_disableAchievements = other.m_disableAchievements;
		}
		if (other.m_startingDateTime != default(DateTime))
		{
			m_startingDateTime = other.m_startingDateTime;
		}
		if (other.m_currentDateTime != default(DateTime))
		{
			m_currentDateTime = other.m_currentDateTime;
		}
		if (other.m_newGameAppVersion != 0)
		{
			m_newGameAppVersion = other.m_newGameAppVersion;
		}
		if (!other.m_WorkshopPublishedFileId.Equals(PublishedFileId.invalid))
		{
			m_WorkshopPublishedFileId = other.m_WorkshopPublishedFileId;
		}
		m_MapThemeMetaData = other.m_MapThemeMetaData ?? m_MapThemeMetaData;
		if (other.m_modOverride != null)
		{
			if (m_modOverride == null)
			{
				m_modOverride = new Dictionary<string, bool>();
			}
			foreach (KeyValuePair<string, bool> entry in other.m_modOverride)
			{
				m_modOverride[entry.Key] = entry.Value;
			}
		}
	}

	public void Serialize(DataSerializer s)
	{
		s.WriteUniqueString(m_CityName);
		s.WriteUniqueString(m_environment);
		s.WriteUniqueString(m_MapName);
		s.WriteUniqueString(m_ScenarioAsset);
		s.WriteUniqueString(m_ScenarioName);
		s.WriteUniqueString(m_gameInstanceIdentifier);
		s.WriteInt32((int)m_updateMode);
		s.WriteUInt8((uint)m_invertTraffic);
		s.WriteUInt8((uint)m_disableAchievements);
		s.WriteLong64(m_startingDateTime.Ticks);
		s.WriteLong64(m_currentDateTime.Ticks);
		s.WriteUInt32(m_newGameAppVersion);
		s.WriteUInt32(BuildConfig.applicationVersionNumber);
		s.WriteULong64(m_WorkshopPublishedFileId.AsUInt64);
		s.WriteBool(m_MapThemeMetaData != null);
		if (m_MapThemeMetaData != null)
		{
			s.WriteUniqueString(m_MapThemeMetaData.name);
			s.WriteUniqueString(m_MapThemeMetaData.mapThemeRef);
		}
		if (m_modOverride == null)
		{
			s.WriteInt32(-1);
			return;
		}
		s.WriteInt32(m_modOverride.Count);
		foreach (KeyValuePair<string, bool> entry in m_modOverride)
		{
			s.WriteUniqueString(entry.Key);
			s.WriteBool(entry.Value);
		}
	}

	public void Deserialize(DataSerializer s)
	{
		m_dataFormatVersion = s.version;
		m_CityName = s.ReadUniqueString();
		m_environment = s.ReadUniqueString();
		m_MapName = s.ReadUniqueString();
		m_ScenarioAsset = s.ReadUniqueString();
		m_ScenarioName = s.ReadUniqueString();
		m_gameInstanceIdentifier = s.ReadUniqueString();
		m_updateMode = (SimulationManager.UpdateMode)s.ReadInt32();
		m_invertTraffic = (MetaBool)s.ReadUInt8();
		m_disableAchievements = (MetaBool)s.ReadUInt8();
		m_startingDateTime = new DateTime(s.ReadLong64());
		m_currentDateTime = new DateTime(s.ReadLong64());
		m_newGameAppVersion = s.ReadUInt32();
		m_saveAppVersion = s.ReadUInt32();
		m_WorkshopPublishedFileId = new PublishedFileId(s.ReadULong64());
		m_MapThemeMetaData = null;
		if (s.ReadBool())
		{
			m_MapThemeMetaData = new MapThemeMetaData();
			m_MapThemeMetaData.name = s.ReadUniqueString();
			m_MapThemeMetaData.mapThemeRef = s.ReadUniqueString();
		}
		int count = s.ReadInt32();
		m_modOverride = null;
		if (count >= 0)
		{
			m_modOverride = new Dictionary<string, bool>(count);
			for (int i = 0; i < count; i++)
			{
				string key = s.ReadUniqueString();
				m_modOverride[key] = s.ReadBool();
			}
		}
	}

	public void AfterDeserialize(DataSerializer s)
	{
	}
}
