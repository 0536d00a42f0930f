/*
 * Handles two jobs for the building manager: checking building prefabs during loading, and drawing
 * the info-view highlight overlay. CheckReferences and InitRenderData do their base work, then
 * queue coroutines on the LoadingManager so the per-prefab work runs later in the loading
 * sequence. For the overlay, BeginOverlayImpl turns the current info mode and sub mode into a
 * service, a required sub-service, an excluded sub-service and a level bitmask.
 * DrawHighlightMeshes passes each building in the matching service lists to DrawHighlightMesh.
 * That method filters each building, then draws one box or circle highlight mesh tinted with the
 * building AI's colour and sized to the building and its sub-buildings.
 */
using ColossalFramework;
using System;
using System.Collections;
using UnityEngine;

public partial class BuildingManager : SimulationManagerBase<BuildingManager, BuildingProperties>, ISimulationManager, IRenderableManager, IAudibleManager, ITerrainManager
{
	public override void CheckReferences()
	{
		base.CheckReferences();
		// The prefab checks are queued rather than run here, so they run when the LoadingManager
		// reaches this action in its queue.
		Singleton<LoadingManager>.instance.QueueLoadingAction(this.CheckReferencesImpl());
	}

	/// <summary>
	/// Checks the references of every loaded building prefab. A failing prefab is logged and
	/// recorded as broken, and the loop goes on to the next prefab. After the loop it rebuilds the
	/// area and style building lists.
	/// </summary>
	private IEnumerator CheckReferencesImpl()
	{
        Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("BuildingManager.CheckReferences");
		int num = PrefabCollection<BuildingInfo>.LoadedCount();
		for (int i = 0; i < num; i++)
		{
			BuildingInfo loaded = PrefabCollection<BuildingInfo>.GetLoaded((uint)i);
			// Loaded slots can be null; those are skipped.
			if ((object)loaded != null)
			{
				try
				{
					loaded.CheckReferences();
				}
				catch (PrefabException ex)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, ex.m_prefabInfo.gameObject.name + ": " + ex.Message + "\n" + ex.StackTrace, ex.m_prefabInfo.gameObject);
					LoadingManager instance = Singleton<LoadingManager>.instance;
					string brokenAssets = instance.m_brokenAssets;
					// Broken assets pile up as newline-separated "name: message" entries in the
					// shared LoadingManager string, one per prefab that threw.
					instance.m_brokenAssets = brokenAssets + "\n" + ex.m_prefabInfo.gameObject.name + ": " + ex.Message;
				}
			}
		}
		// Every prefab and style is loaded now: the lists zoned lots spawn from are made.
		RefreshAreaBuildings();
		RefreshStyleBuildings();
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		// Yields once so the loading queue can treat this method as a coroutine step.
		yield return 0;
	}

	protected override void BeginOverlayImpl(RenderManager.CameraInfo cameraInfo)
	{
		InfoManager.InfoMode currentMode = Singleton<InfoManager>.instance.CurrentMode;
		InfoManager.SubInfoMode currentSubMode = Singleton<InfoManager>.instance.CurrentSubMode;
		// Nothing is highlighted outside an info view, or before the highlight mesh and material
		// exist.
		if (currentMode == InfoManager.InfoMode.None || this.m_highlightMesh == null || this.m_highlightMaterial == null)
		{
			return;
		}
		InfoManager.SubInfoMode currentSubMode2 = Singleton<InfoManager>.instance.CurrentSubMode;
		// service picks the building list to draw. subService, when not None, must match exactly.
		// subService2 is a sub-service to leave out. levels is a bitmask of allowed levels, where
		// 0 means any level. specificSubService makes the subService match apply even when it is
		// None.
		ItemClass.Service service = ItemClass.Service.None;
		ItemClass.SubService subService = ItemClass.SubService.None;
		ItemClass.SubService subService2 = ItemClass.SubService.None;
		int levels = 0;
		bool specificSubService = false;
		switch (currentMode)
		{
		case InfoManager.InfoMode.CrimeRate:
			service = ItemClass.Service.PoliceDepartment;
			subService = ItemClass.SubService.None;
			subService2 = ItemClass.SubService.PoliceDepartmentBank;
			levels = 0;
			break;
		case InfoManager.InfoMode.Education:
			service = ItemClass.Service.Education;
			subService = ItemClass.SubService.None;
			switch (currentSubMode2)
			{
			case InfoManager.SubInfoMode.Default:
				// Bit n allows the level whose integer value is n. For example, 17 = 1 + 16 lets
				// through levels 0 and 4.
				levels = 17;
				break;
			case InfoManager.SubInfoMode.WaterPower:
				levels = 18;
				break;
			case InfoManager.SubInfoMode.WindPower:
				levels = 20;
				break;
			case InfoManager.SubInfoMode.LibraryEducation:
				levels = 24;
				break;
			case InfoManager.SubInfoMode.PipeWater:
				// This sub mode switches to the PlayerEducation list and keeps levels at 0, so
				// every level is drawn.
				service = ItemClass.Service.PlayerEducation;
				break;
			}
			break;
		case InfoManager.InfoMode.Electricity:
			service = ItemClass.Service.Electricity;
			subService = ItemClass.SubService.None;
			levels = 0;
			break;
		case InfoManager.InfoMode.FireSafety:
			service = ItemClass.Service.FireDepartment;
			subService = ItemClass.SubService.None;
			levels = 1;
			break;
		case InfoManager.InfoMode.Garbage:
			service = ItemClass.Service.Garbage;
			subService = ItemClass.SubService.None;
			levels = 15;
			break;
		case InfoManager.InfoMode.Health:
			service = ItemClass.Service.HealthCare;
			subService = ItemClass.SubService.None;
			switch (currentSubMode2)
			{
			case InfoManager.SubInfoMode.Default:
				levels = 5;
				break;
			case InfoManager.SubInfoMode.WaterPower:
				levels = 2;
				break;
			case InfoManager.SubInfoMode.WindPower:
				levels = 8;
				break;
			case InfoManager.SubInfoMode.PipeWater:
				levels = 16;
				break;
			}
			break;
		case InfoManager.InfoMode.Transport:
			service = ItemClass.Service.PublicTransport;
			subService = ItemClass.SubService.None;
			subService2 = ItemClass.SubService.PublicTransportTours;
			levels = 0;
			break;
		case InfoManager.InfoMode.Water:
			service = ItemClass.Service.Water;
			subService = ItemClass.SubService.None;
			levels = 5;
			break;
		case InfoManager.InfoMode.Heating:
			service = ItemClass.Service.Water;
			subService = ItemClass.SubService.None;
			levels = 2;
			break;
		case InfoManager.InfoMode.Wind:
			service = ItemClass.Service.Electricity;
			subService = ItemClass.SubService.None;
			levels = 2;
			break;
		case InfoManager.InfoMode.Entertainment:
			switch (currentSubMode2)
			{
			case InfoManager.SubInfoMode.WaterPower:
				service = ItemClass.Service.Beautification;
				subService = ItemClass.SubService.None;
				// With subService None, this flag limits the Beautification list to buildings
				// whose sub-service is None.
				specificSubService = true;
				break;
			case InfoManager.SubInfoMode.Default:
				service = ItemClass.Service.Monument;
				subService = ItemClass.SubService.None;
				break;
			case InfoManager.SubInfoMode.WindPower:
				service = ItemClass.Service.Beautification;
				subService = ItemClass.SubService.BeautificationParks;
				break;
			case InfoManager.SubInfoMode.LibraryEducation:
				service = ItemClass.Service.VarsitySports;
				subService = ItemClass.SubService.None;
				break;
			case InfoManager.SubInfoMode.PipeWater:
				service = ItemClass.Service.Education;
				subService = ItemClass.SubService.None;
				levels = 24;
				break;
			}
			// Every Entertainment sub mode ends with levels 0. Education buildings in this mode
			// are instead limited to Level4 inside DrawHighlightMesh.
			levels = 0;
			break;
		case InfoManager.InfoMode.Maintenance:
			service = ItemClass.Service.Road;
			subService = ItemClass.SubService.None;
			switch (currentSubMode2)
			{
			case InfoManager.SubInfoMode.Default:
				levels = 2;
				break;
			case InfoManager.SubInfoMode.WaterPower:
				levels = 1;
				break;
			}
			break;
		case InfoManager.InfoMode.Snow:
			service = ItemClass.Service.Road;
			subService = ItemClass.SubService.None;
			switch (currentSubMode2)
			{
			case InfoManager.SubInfoMode.Default:
				levels = 8;
				break;
			case InfoManager.SubInfoMode.WaterPower:
				levels = 1;
				break;
			}
			break;
		case InfoManager.InfoMode.EscapeRoutes:
			service = ItemClass.Service.Disaster;
			subService = ItemClass.SubService.None;
			levels = 8;
			break;
		case InfoManager.InfoMode.Radio:
			service = ItemClass.Service.Disaster;
			subService = ItemClass.SubService.None;
			levels = 16;
			break;
		case InfoManager.InfoMode.Destruction:
			service = ItemClass.Service.Disaster;
			subService = ItemClass.SubService.None;
			levels = 2;
			break;
		case InfoManager.InfoMode.DisasterDetection:
			service = ItemClass.Service.Disaster;
			subService = ItemClass.SubService.None;
			levels = 4;
			break;
		case InfoManager.InfoMode.DisasterHazard:
			service = ItemClass.Service.Disaster;
			subService = ItemClass.SubService.None;
			levels = 8;
			break;
		case InfoManager.InfoMode.Tours:
			service = ItemClass.Service.PublicTransport;
			subService = ItemClass.SubService.PublicTransportTours;
			levels = 0;
			break;
		case InfoManager.InfoMode.ParkMaintenance:
			service = ItemClass.Service.Beautification;
			subService = ItemClass.SubService.BeautificationParks;
			levels = 2;
			break;
		case InfoManager.InfoMode.Post:
			service = ItemClass.Service.PublicTransport;
			subService = ItemClass.SubService.PublicTransportPost;
			levels = 0;
			break;
		case InfoManager.InfoMode.Industry:
			service = ItemClass.Service.PlayerIndustry;
			switch (currentSubMode2)
			{
			case InfoManager.SubInfoMode.Default:
				subService = ItemClass.SubService.PlayerIndustryForestry;
				break;
			case InfoManager.SubInfoMode.WaterPower:
				subService = ItemClass.SubService.PlayerIndustryFarming;
				break;
			case InfoManager.SubInfoMode.WindPower:
				subService = ItemClass.SubService.PlayerIndustryOre;
				break;
			case InfoManager.SubInfoMode.PipeWater:
				subService = ItemClass.SubService.PlayerIndustryOil;
				break;
			}
			break;
		case InfoManager.InfoMode.Fishing:
			service = ItemClass.Service.Fishing;
			subService = ItemClass.SubService.None;
			levels = 0;
			break;
		case InfoManager.InfoMode.ServicePoint:
			service = ItemClass.Service.ServicePoint;
			subService = ItemClass.SubService.None;
			levels = 0;
			break;
		case InfoManager.InfoMode.Financial:
			// currentSubMode and currentSubMode2 are read from the same property. Any other
			// Financial sub mode leaves service None, so nothing is drawn.
			if (currentSubMode == InfoManager.SubInfoMode.Default)
			{
				service = ItemClass.Service.Monument;
				subService = ItemClass.SubService.None;
				levels = 0;
			}
			else if (currentSubMode == InfoManager.SubInfoMode.WaterPower)
			{
				service = ItemClass.Service.PoliceDepartment;
				subService = ItemClass.SubService.PoliceDepartmentBank;
				levels = 0;
			}
			break;
		}
		// Modes not listed above leave service at None and draw nothing.
		if (service != ItemClass.Service.None)
		{
			FastList<ushort> serviceBuildings = this.GetServiceBuildings(service);
			// In this sub mode PlayerEducation buildings are drawn as well, with the same filters,
			// before the main Education list.
			if (currentMode == InfoManager.InfoMode.Education && currentSubMode2 == InfoManager.SubInfoMode.WindPower)
			{
				FastList<ushort> serviceBuildings2 = this.GetServiceBuildings(ItemClass.Service.PlayerEducation);
				if (serviceBuildings2 != null)
				{
					this.DrawHighlightMeshes(currentMode, currentSubMode, subService, subService2, levels, specificSubService, serviceBuildings2);
				}
			}
			// Fishing buildings are also checked here, but only those whose AI is a MarketAI. They
			// still go through DrawHighlightMesh's sub-service filter.
			if (currentMode == InfoManager.InfoMode.Entertainment && currentSubMode2 == InfoManager.SubInfoMode.WaterPower)
			{
				FastList<ushort> serviceBuildings3 = this.GetServiceBuildings(ItemClass.Service.Fishing);
				if (serviceBuildings3 != null)
				{
					for (int i = 0; i < serviceBuildings3.m_size; i++)
					{
						ushort num = serviceBuildings3.m_buffer[i];
						if ((object)this.m_buildings.m_buffer[(int)num].Info != null)
						{
							BuildingAI buildingAI = this.m_buildings.m_buffer[(int)num].Info.m_buildingAI;
							if (buildingAI is MarketAI)
							{
								this.DrawHighlightMesh(currentMode, currentSubMode, subService, subService2, levels, specificSubService, num);
							}
						}
					}
				}
			}
			if (serviceBuildings != null)
			{
				this.DrawHighlightMeshes(currentMode, currentSubMode, subService, subService2, levels, specificSubService, serviceBuildings);
			}
		}
	}

	/// <summary>
	/// Draws each id in the list's used part, m_buffer[0..m_size), in order.
	/// </summary>
	private void DrawHighlightMeshes(InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode, ItemClass.SubService subService, ItemClass.SubService disableSubService, int levels, bool specificSubService, FastList<ushort> buildings)
	{
		for (int i = 0; i < buildings.m_size; i++)
		{
			ushort id = buildings.m_buffer[i];
			this.DrawHighlightMesh(infoMode, subInfoMode, subService, disableSubService, levels, specificSubService, id);
		}
	}

	/// <summary>
	/// Filters run in order: the Entertainment/Education level check, the Financial stock-exchange
	/// check, the required sub-service, the excluded sub-service, then the level bitmask. A
	/// building that fails any of them gets no draw.
	/// </summary>
	private void DrawHighlightMesh(InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode, ItemClass.SubService subService, ItemClass.SubService disableSubService, int levels, bool specificSubService, ushort id)
	{
		BuildingInfo info = this.m_buildings.m_buffer[(int)id].Info;
		if (infoMode == InfoManager.InfoMode.Entertainment && info.m_class.m_service == ItemClass.Service.Education && info.m_class.m_level != ItemClass.Level.Level4)
		{
			return;
		}
		// The Financial default view keeps only stock exchange and international trade building
		// AIs out of the Monument list.
		if (infoMode == InfoManager.InfoMode.Financial && subInfoMode == InfoManager.SubInfoMode.Default && !(info.m_buildingAI is StockExchangeAI) && !(info.m_buildingAI is InternationalTradeBuildingAI))
		{
			return;
		}
		if (subService != ItemClass.SubService.None || specificSubService)
		{
			if (info.m_class.m_subService != subService)
			{
				return;
			}
		}
		if (disableSubService != ItemClass.SubService.None && info.m_class.m_subService == disableSubService)
		{
			return;
		}
		// Example: with levels 5 (binary 101), a building of level value 1 tests 5 & 2 = 0 and is
		// skipped.
		if (levels != 0 && (levels & 1 << (int)info.m_class.m_level) == 0)
		{
			return;
		}
		// The shared material's colour is overwritten for every building, so it must be set before
		// SetPass below.
		this.m_highlightMaterial.color = info.m_buildingAI.GetColor(id, ref this.m_buildings.m_buffer[(int)id], infoMode, subInfoMode);
		int width = this.m_buildings.m_buffer[(int)id].Width;
		int length = this.m_buildings.m_buffer[(int)id].Length;
		Vector3 position;
		Quaternion rotation;
		this.m_buildings.m_buffer[(int)id].CalculateMeshPosition(out position, out rotation);
		Vector3 max = info.m_generatedInfo.m_max;
		Vector3 min = info.m_generatedInfo.m_min;
		// Width and Length count lot cells. The fallback below sizes a cell as 8 units, so 4 per
		// cell is the half-extent. A 3-wide lot clamps x to [-12, 12].
		float num = (float)width * 4f;
		float num2 = (float)length * 4f;
		// Clamps the generated mesh bounds to the lot footprint in x and z. In y, min rises to at
		// least 0 and max drops to at most 0.
		min = Vector3.Max(min, new Vector3(-num, 0f, -num2));
		max = Vector3.Min(max, new Vector3(num, 0f, num2));
		// Sub-buildings form a chain through m_subBuilding that ends at 0. Each one widens the
		// main building's bounds.
		ushort subBuilding = this.m_buildings.m_buffer[(int)id].m_subBuilding;
		if (subBuilding != 0)
		{
			// The inverse of the main rotation brings sub-building corners into the main
			// building's local frame, where min and max live.
			Quaternion quaternion = Quaternion.Inverse(rotation);
			int num3 = 0;
			while (subBuilding != 0)
			{
				BuildingInfo info2 = this.m_buildings.m_buffer[(int)subBuilding].Info;
				int width2 = this.m_buildings.m_buffer[(int)subBuilding].Width;
				int length2 = this.m_buildings.m_buffer[(int)subBuilding].Length;
				Vector3 position2;
				Quaternion rotation2;
				this.m_buildings.m_buffer[(int)subBuilding].CalculateMeshPosition(out position2, out rotation2);
				Vector3 max2 = info2.m_generatedInfo.m_max;
				Vector3 min2 = info2.m_generatedInfo.m_min;
				float num4 = (float)width2 * 4f;
				float num5 = (float)length2 * 4f;
				// Unlike the main building, each sub-building bound is clamped to both ends of the
				// footprint range. This keeps min2 and max2 inside the lot even if the mesh lies
				// wholly outside it.
				min2 = Vector3.Min(Vector3.Max(min2, new Vector3(-num4, 0f, -num5)), new Vector3(num4, 0f, num5));
				max2 = Vector3.Max(Vector3.Min(max2, new Vector3(num4, 0f, num5)), new Vector3(-num4, 0f, -num5));
				// Each of the four footprint corners goes to world space through the
				// sub-building's rotation and position, then back into the main building's local
				// frame.
				Vector3 vector = quaternion * (position2 + rotation2 * new Vector3(min2.x, 0f, min2.z) - position);
				Vector3 vector2 = quaternion * (position2 + rotation2 * new Vector3(min2.x, 0f, max2.z) - position);
				Vector3 vector3 = quaternion * (position2 + rotation2 * new Vector3(max2.x, 0f, min2.z) - position);
				Vector3 vector4 = quaternion * (position2 + rotation2 * new Vector3(max2.x, 0f, max2.z) - position);
				min = Vector3.Min(min, vector);
				min = Vector3.Min(min, vector2);
				min = Vector3.Min(min, vector3);
				min = Vector3.Min(min, vector4);
				max = Vector3.Max(max, vector);
				max = Vector3.Max(max, vector2);
				max = Vector3.Max(max, vector3);
				max = Vector3.Max(max, vector4);
				subBuilding = this.m_buildings.m_buffer[(int)subBuilding].m_subBuilding;
				// A chain longer than MAX_BUILDING_COUNT counts as a cycle. It is logged and the
				// walk stops, using the bounds gathered so far.
				if (++num3 > MAX_BUILDING_COUNT)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
		}
		Vector4 vector5 = max - min;
		// A circular highlight uses the larger horizontal extent for both axes, so the circle
		// covers the whole box.
		if (info.m_circular)
		{
			vector5.x = Mathf.Max(vector5.x, vector5.z);
			vector5.z = vector5.x;
		}
		// The local bounds centre is rotated into world space and added to the mesh position, with
		// height ignored, so an off-centre mesh still gets a centred highlight.
		Vector3 vector6 = (max + min) * 0.5f;
		vector6 = rotation * vector6;
		vector6.y = 0f;
		position += vector6;
		// If the bounds area is under 6 square units per lot cell, the full lot is used instead. A
		// cell is 64 square units, so for a 2x2 lot the threshold is 24 against a lot area of 256.
		if (vector5.x * vector5.z < (float)(width * length) * 6f)
		{
			position = this.m_buildings.m_buffer[(int)id].m_position;
			vector5 = new Vector4((float)width * 8f, info.m_size.y, (float)length * 8f);
		}
		// w tells the shader whether the shape is circular (1) or a box (0).
		vector5.w = ((!info.m_circular) ? 0f : 1f);
		this.m_highlightMaterial.SetVector(this.ID_BuildingSize, vector5);
		// The draw and the overlay call count happen only when the material pass can be set.
		// Circular buildings use the second highlight mesh.
		if (this.m_highlightMaterial.SetPass(0))
		{
			Singleton<BuildingManager>.instance.m_drawCallData.m_overlayCalls++;
			if (info.m_circular)
			{
				Graphics.DrawMeshNow(this.m_highlightMesh2, position, rotation);
			}
			else
			{
				Graphics.DrawMeshNow(this.m_highlightMesh, position, rotation);
			}
		}
	}

	public override void InitRenderData()
	{
		base.InitRenderData();
		// Render data setup is likewise deferred to the loading queue after the base
		// initialisation.
		Singleton<LoadingManager>.instance.QueueLoadingAction(this.InitRenderDataImpl());
	}
}
