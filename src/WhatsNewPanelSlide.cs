/*
 * Treats a slide as applicable only if the player owns an expansion in m_Expansion, or if
 * m_Expansion is None. Both serialization hooks fold the obsolete m_DLC mask into m_Expansion and
 * clear m_DLC, so old data migrates on load and the old field is saved as empty.
 */
using System;
using ColossalFramework;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using UnityEngine;

public class WhatsNewPanelSlide : UICustomControl, ISerializationCallbackReceiver {

	[Obsolete("Use m_Expansion")]
	public SteamHelper.DLC_BitMask m_DLC;

	public SteamHelper.ExpansionBitMask m_Expansion;

	public bool shouldShow{
		get
		{
			return (SteamHelper.GetOwnedExpansionMask() & m_Expansion) != 0 || m_Expansion == SteamHelper.ExpansionBitMask.None;
		}
	}

	public void OnAfterDeserialize()
	{
		ReplaceOldBitMask();
	}

	public void OnBeforeSerialize()
	{
		ReplaceOldBitMask();
	}

	private void ReplaceOldBitMask()
	{
		if(m_DLC != 0)
		{
			m_Expansion |= SteamHelper.ConvertOldBitMaskToExpansion(m_DLC, SteamHelper.DLC_BitMask2.None);
			m_DLC = SteamHelper.DLC_BitMask.None;
		}
	}

}
