/*
 * Caches the tooltip boxes shared by build-menu panels in static fields, so every instance uses
 * the same references. Each box is looked up by name in the UI view on first use. Awake hides all
 * boxes and fills a map from the hash code of each box's binding component to the box. In game
 * mode, GetTooltipBox uses that map to pick a box, and in all other cases it falls back to the
 * plain tooltip. OnDestroy clears the map and the cached references so the next Awake looks them
 * up again.
 */
using ColossalFramework;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using System.Collections.Generic;
using UnityEngine;

public abstract class GeneratedPanel : ToolsModifierControl
{
	protected static bool m_IsRefreshing;
	private static UIComponent m_Tooltip;
	private static UIComponent m_RoadTooltip;
	private static UIComponent m_AdvancedTooltip;
	private static UIComponent m_AdvancedTooltipDetail;
	private static UIComponent m_ParkTooltipDetail;
	private static UIComponent m_IndustryBuildingTooltipDetail;
	private static UIComponent m_IndustryMainBuildingTooltipDetail;
	private static UIComponent m_UniqueFactoryTooltipDetail;
	private static UIComponent m_LandscapingTooltip;
	private static UIComponent m_AirportBuildingTooltip;
	/// <summary>
	/// Filled once by ComputeTooltipHashMap and emptied in OnDestroy, shared by all panels.
	/// </summary>
	private static Dictionary<int, UIComponent> m_TooltipHashMap = new Dictionary<int, UIComponent>();
	public static UIComponent tooltipBox
	{
		get
		{
			if (m_Tooltip == null)
			{
				m_Tooltip = UIView.Find("InfoTooltip");
			}
			return m_Tooltip;
		}
	}
	public static UIComponent airportBuildingTooltipBox
    {
        get
		{
			if (m_AirportBuildingTooltip == null)
			{
				m_AirportBuildingTooltip = UIView.Find("InfoTooltipAirportBuilding");
			}
			return m_AirportBuildingTooltip;
		}
    }
	public static UIComponent roadTooltipBox
	{
		get
		{
			if (m_RoadTooltip == null)
			{
				m_RoadTooltip = UIView.Find("InfoRoadTooltip");
			}
			return m_RoadTooltip;
		}
	}
	public static UIComponent landscapingTooltipBox
	{
		get
		{
			if (m_LandscapingTooltip == null)
			{
				m_LandscapingTooltip = UIView.Find("InfoLandscapingTooltip");
			}
			return m_LandscapingTooltip;
		}
	}
	public static UIComponent advancedTooltipBox
	{
		get
		{
			if (m_AdvancedTooltip == null)
			{
				m_AdvancedTooltip = UIView.Find("InfoAdvancedTooltip");
			}
			return m_AdvancedTooltip;
		}
	}
	public static UIComponent advancedDetailTooltipBox
	{
		get
		{
			if (m_AdvancedTooltipDetail == null)
			{
				m_AdvancedTooltipDetail = UIView.Find("InfoAdvancedTooltipDetail");
			}
			return m_AdvancedTooltipDetail;
		}
	}
	public static UIComponent parkTooltipBox
	{
		get
		{
			if (m_ParkTooltipDetail == null)
			{
				m_ParkTooltipDetail = UIView.Find("InfoParkTooltipDetail");
			}
			return m_ParkTooltipDetail;
		}
	}
	public static UIComponent industryBuildingTooltipBox
	{
		get
		{
			if (m_IndustryBuildingTooltipDetail == null)
			{
				m_IndustryBuildingTooltipDetail = UIView.Find("InfoIndustryBuildingTooltipDetail");
			}
			return m_IndustryBuildingTooltipDetail;
		}
	}
	public static UIComponent industryMainBuildingTooltipBox
	{
		get
		{
			if (m_IndustryMainBuildingTooltipDetail == null)
			{
				m_IndustryMainBuildingTooltipDetail = UIView.Find("InfoIndustryMainBuildingTooltipDetail");
			}
			return m_IndustryMainBuildingTooltipDetail;
		}
	}
	public static UIComponent uniqueFactoryTooltipBox
	{
		get
		{
			if (m_UniqueFactoryTooltipDetail == null)
			{
				m_UniqueFactoryTooltipDetail = UIView.Find("InfoUniqueFactoryTooltipDetail");
			}
			return m_UniqueFactoryTooltipDetail;
		}
	}
	public virtual void CleanPanel()
	{
	}
	public virtual void RefreshPanel()
	{
	}
	/// <summary>
	/// Reading each property here also caches each box before the map is built from them.
	/// </summary>
	protected virtual void Awake()
	{
        tooltipBox.Hide();
		roadTooltipBox.Hide();
		advancedTooltipBox.Hide();
		advancedDetailTooltipBox.Hide();
		landscapingTooltipBox.Hide();
		parkTooltipBox.Hide();
		industryBuildingTooltipBox.Hide();
		industryMainBuildingTooltipBox.Hide();
		uniqueFactoryTooltipBox.Hide();
		airportBuildingTooltipBox.Hide();
		ComputeTooltipHashMap();
	}
	private void ComputeTooltipHashMap()
    {
		// The map is rebuilt only when empty, so later panels reuse the entries from the first
		// Awake after OnDestroy.
		if(m_TooltipHashMap.Count == 0)
        {
			ComputeTooltipHashMap(tooltipBox);
			ComputeTooltipHashMap(airportBuildingTooltipBox);
			ComputeTooltipHashMap(roadTooltipBox);
			ComputeTooltipHashMap(advancedTooltipBox);
			ComputeTooltipHashMap(advancedDetailTooltipBox);
			ComputeTooltipHashMap(landscapingTooltipBox);
			ComputeTooltipHashMap(parkTooltipBox);
			ComputeTooltipHashMap(industryBuildingTooltipBox);
			ComputeTooltipHashMap(industryMainBuildingTooltipBox);
			ComputeTooltipHashMap(uniqueFactoryTooltipBox);
		}
    }
	/// <summary>
	/// Each box's binding component must give a distinct hash code, because Dictionary.Add throws
	/// on a repeated key.
	/// </summary>
	private void ComputeTooltipHashMap(UIComponent comp)
    {
		var bindComponents = comp.GetComponent<ColossalFramework.DataBinding.BindPropertyByKey>();
		m_TooltipHashMap.Add((bindComponents as object).GetHashCode(), comp);
    }
	/// <summary>
	/// The map is consulted only when the tool mode includes Game. An unknown hash or any other
	/// mode returns the plain tooltip.
	/// </summary>
	public static UIComponent GetTooltipBox(int hash)
    {
		UIComponent comp;
		if((ToolsModifierControl.toolController.m_mode & ItemClass.Availability.Game) != ItemClass.Availability.None && m_TooltipHashMap.TryGetValue(hash, out comp))
        {
			return comp;
        }
		return tooltipBox;
    }
	protected virtual void OnDestroy()
	{
		m_TooltipHashMap.Clear();
		m_Tooltip = null;
		m_RoadTooltip = null;
		m_AdvancedTooltip = null;
		m_AdvancedTooltipDetail = null;
		m_LandscapingTooltip = null;
		m_ParkTooltipDetail = null;
		m_IndustryBuildingTooltipDetail = null;
		m_IndustryMainBuildingTooltipDetail = null;
		m_UniqueFactoryTooltipDetail = null;
		m_AirportBuildingTooltip = null;
		m_IsRefreshing = false;
	}
	protected virtual void OnEnable()
    {

    }
	protected virtual void OnDisable()
    {

    }
}
