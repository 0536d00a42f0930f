using System.Collections.Generic;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// The asset editor's road editor: while the prefab being edited is a net, it shows that net (or
/// the elevation picked in the drop-down) in its road editor panel, and after every change made
/// there it refreshes the road and its elevations so the nets placed in the editor use the change.
/// </summary>
public class RoadEditorMainPanel : UICustomControl
{
	private static readonly string[] kElevationNames = { "Basic", "Elevated", "Bridge", "Slope", "Tunnel" };

	public RoadEditorPanel m_Panel;

	public UIDropDown m_ElevationDropDown;

	private NetInfo m_Info;

	private readonly List<NetInfo> m_Elevations = new List<NetInfo>();

	private Coroutine m_Refresh;

	private void Awake()
	{
		if (m_Panel == null)
		{
			m_Panel = GetComponentInChildren<RoadEditorPanel>();
		}
		if (m_Panel != null)
		{
			m_Panel.owner = this;
		}
	}

	private void OnEnable()
	{
		if (m_Panel != null)
		{
			m_Panel.EventObjectModified += OnObjectModified;
		}
		if (m_ElevationDropDown != null)
		{
			m_ElevationDropDown.eventSelectedIndexChanged += OnElevationChanged;
		}
	}

	private void OnDisable()
	{
		if (m_Panel != null)
		{
			m_Panel.EventObjectModified -= OnObjectModified;
		}
		if (m_ElevationDropDown != null)
		{
			m_ElevationDropDown.eventSelectedIndexChanged -= OnElevationChanged;
		}
	}

	private void Update()
	{
		ToolController toolController = ToolsModifierControl.toolController;
		NetInfo info = (toolController != null) ? toolController.m_editPrefabInfo as NetInfo : null;
		if (info != m_Info)
		{
			SetRoad(info);
		}
	}

	private void SetRoad(NetInfo info)
	{
		if (m_Refresh != null)
		{
			StopCoroutine(m_Refresh);
			m_Refresh = null;
		}
		m_Info = info;
		m_Elevations.Clear();
		if (info == null)
		{
			if (m_Panel != null)
			{
				m_Panel.Clear();
			}
			component.Hide();
			return;
		}
		// Only the elevations the road has are offered, each under its own name.
		NetInfo[] elevations = { info, AssetEditorRoadUtils.TryGetElevated(info), AssetEditorRoadUtils.TryGetBridge(info), AssetEditorRoadUtils.TryGetSlope(info), AssetEditorRoadUtils.TryGetTunnel(info) };
		List<string> names = new List<string>();
		for (int i = 0; i < elevations.Length; i++)
		{
			if (elevations[i] != null)
			{
				m_Elevations.Add(elevations[i]);
				names.Add(kElevationNames[i]);
			}
		}
		component.Show();
		if (m_ElevationDropDown != null)
		{
			m_ElevationDropDown.eventSelectedIndexChanged -= OnElevationChanged;
			m_ElevationDropDown.items = names.ToArray();
			m_ElevationDropDown.selectedIndex = 0;
			if (m_ElevationDropDown.triggerButton != null)
			{
				m_ElevationDropDown.triggerButton.text = names[0];
			}
			m_ElevationDropDown.eventSelectedIndexChanged += OnElevationChanged;
		}
		if (m_Panel != null)
		{
			m_Panel.Initialize(info);
		}
	}

	private void OnElevationChanged(UIComponent comp, int index)
	{
		if (index < 0 || index >= m_Elevations.Count)
		{
			return;
		}
		if (m_ElevationDropDown.triggerButton != null)
		{
			m_ElevationDropDown.triggerButton.text = m_ElevationDropDown.items[index];
		}
		if (m_Panel != null)
		{
			m_Panel.Initialize(m_Elevations[index]);
		}
	}

	private void OnObjectModified()
	{
		if (m_Info == null)
		{
			return;
		}
		// The refresh covers the road and all its elevations, so a refresh still running for an
		// earlier change is replaced by one that sees this change too.
		if (m_Refresh != null)
		{
			StopCoroutine(m_Refresh);
		}
		m_Refresh = StartCoroutine(AssetEditorRoadUtils.RefreshNetsCoroutine(m_Info));
	}
}
