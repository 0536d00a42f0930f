/*
 * Lists the meshes of other loaded nets and hands the chosen one, as copies, to a caller.
 * ImportModel stores the caller's callback, rebuilds the list from every loaded net, and shows the
 * panel on top. Each net adds its segments first, then its nodes, and only those that have a mesh.
 * Import passes the chosen entry's meshes, materials and the net's required expansion and modder
 * pack bits to the callback once. Cancel closes the panel without calling back.
 */
using System.Collections.Generic;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Lets a segment or node take its model from a segment or node of another loaded net: lists
/// those models and hands copies of the chosen one's meshes and materials on, with the expansion
/// and modder pack bits its net requires.
/// </summary>
public class RoadEditorCrossImportPanel : UICustomControl
{
	public delegate void CrossImportHandler(Mesh mesh, Mesh lodMesh, Material material, Material lodMaterial, SteamHelper.ExpansionBitMask expansionMask, SteamHelper.ModderPackBitMask modderPackMask);

	private struct Source
	{
		public NetInfo m_info;

		public Mesh m_mesh;

		public Mesh m_lodMesh;

		public Material m_material;

		public Material m_lodMaterial;
	}

	public UIListBox m_Models;

	public UIButton m_ImportButton;

	public UIButton m_CancelButton;

	private readonly List<Source> m_Sources = new List<Source>();

	private CrossImportHandler m_Callback;

	private void OnEnable()
	{
		if (m_ImportButton != null)
		{
			m_ImportButton.eventClick += OnImport;
		}
		if (m_CancelButton != null)
		{
			m_CancelButton.eventClick += OnCancel;
		}
	}

	private void OnDisable()
	{
		if (m_ImportButton != null)
		{
			m_ImportButton.eventClick -= OnImport;
		}
		if (m_CancelButton != null)
		{
			m_CancelButton.eventClick -= OnCancel;
		}
	}

	public void ImportModel(CrossImportHandler callback)
	{
		m_Callback = callback;
		RefreshModels();
		component.Show();
		component.BringToFront();
	}

	private void RefreshModels()
	{
		// m_Sources and names are filled in step, so an entry's index in the list box is its index
		// in m_Sources, which is how OnImport finds the source.
		m_Sources.Clear();
		List<string> names = new List<string>();
		int count = PrefabCollection<NetInfo>.LoadedCount();
		for (int i = 0; i < count; i++)
		{
			NetInfo info = PrefabCollection<NetInfo>.GetLoaded((uint)i);
			if (info == null)
			{
				continue;
			}
			if (info.m_segments != null)
			{
				for (int j = 0; j < info.m_segments.Length; j++)
				{
					NetInfo.Segment segment = info.m_segments[j];
					if (segment != null && segment.m_mesh != null)
					{
						m_Sources.Add(new Source { m_info = info, m_mesh = segment.m_mesh, m_lodMesh = segment.m_lodMesh, m_material = segment.m_material, m_lodMaterial = segment.m_lodMaterial });
						// The shown number counts from 1, so the segment at j = 0 is listed as
						// "segment 1".
						names.Add(info.name + " segment " + (j + 1));
					}
				}
			}
			if (info.m_nodes != null)
			{
				for (int j = 0; j < info.m_nodes.Length; j++)
				{
					NetInfo.Node node = info.m_nodes[j];
					if (node != null && node.m_mesh != null)
					{
						m_Sources.Add(new Source { m_info = info, m_mesh = node.m_mesh, m_lodMesh = node.m_lodMesh, m_material = node.m_material, m_lodMaterial = node.m_lodMaterial });
						names.Add(info.name + " node " + (j + 1));
					}
				}
			}
		}
		if (m_Models != null)
		{
			m_Models.items = names.ToArray();
			// After a refresh no entry is selected, so Import does nothing until the user picks
			// one.
			m_Models.selectedIndex = -1;
		}
	}

	private void OnImport(UIComponent comp, UIMouseEventParameter p)
	{
		int index = (m_Models != null) ? m_Models.selectedIndex : -1;
		// Without a pending callback or a valid selection the click is ignored and the panel stays
		// open.
		if (m_Callback == null || index < 0 || index >= m_Sources.Count)
		{
			return;
		}
		// The callback is taken and cleared before the panel hides and it runs, so a second click
		// finds m_Callback null and returns: each ImportModel call is answered at most once.
		CrossImportHandler callback = m_Callback;
		m_Callback = null;
		component.Hide();
		// Copies, so that releasing the edited model later never destroys the other net's model.
		Source source = m_Sources[index];
		callback(AssetEditorRoadUtils.CopyMesh(source.m_mesh), AssetEditorRoadUtils.CopyMesh(source.m_lodMesh), AssetEditorRoadUtils.CopyMaterial(source.m_material), AssetEditorRoadUtils.CopyMaterial(source.m_lodMaterial), source.m_info.m_requiredExpansion, source.m_info.m_requiredModderPack);
	}

	private void OnCancel(UIComponent comp, UIMouseEventParameter p)
	{
		// Cancel drops the callback without calling it, so the caller gets no answer.
		m_Callback = null;
		component.Hide();
	}
}
