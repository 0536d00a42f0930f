/*
 * At start, sets the attached component visible or hidden per m_Show, only if the DLC numbered
 * m_DLC_AppID is owned.
 */
using ColossalFramework.UI;
using System;
using UnityEngine;

public class DLCToggle : UICustomControl
{
	public enum Action
	{
		Show,
		Hide
	}

	public int m_DLC_AppID;

	public Action m_Show;

	private void Start()
	{
		if (SteamHelper.IsDLCOwned((SteamHelper.DLC)this.m_DLC_AppID))
		{
			base.component.isVisible = (this.m_Show == Action.Show ? true : false);
		}
	}
}
