/*
 * Fills a world info panel for a selected vehicle with its owner building, passenger load, route
 * progress, transport line and type icon, and offers buttons that open the line's panel or the
 * transport overview. Every handler resolves the selected vehicle through GetFirstVehicle and
 * reads the data stored on that first vehicle. OnSetTarget toggles the line buttons when a target
 * is set, while UpdateBindings refreshes the labels on each call and keeps the last good progress
 * values in three cached fields between calls. Start must run first, since it looks up the child
 * controls by name and wires the owner click and icon resize handlers.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.PlatformServices;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using UnityEngine;
using Random = UnityEngine.Random;

public sealed class PublicTransportVehicleWorldInfoPanel : VehicleWorldInfoPanel
{
	private UIButton m_Owner;

	private UISprite m_VehicleType;

	private UILabel m_Line;

	private UILabel m_Passengers;

	private UIProgressBar m_DistanceTraveled;

	private UILabel m_DistanceProgress;

	/// <summary>
	/// Last progress pair kept for reuse by UpdateBindings when GetProgressStatus returns false for
	/// the same first vehicle.
	/// </summary>
	private float m_cachedCurrentProgress;

	private float m_cachedTotalProgress;

	/// <summary>
	/// First vehicle the cached progress belongs to; a different vehicle forces the cache to be
	/// overwritten even when the AI reports no fresh data.
	/// </summary>
	private ushort m_cachedProgressVehicle;

	private UIButton m_modifyLine;

	private UIButton m_linesOverview;

	protected override void Start()
	{
		base.Start();
		// Children are looked up by name, so these strings must match the panel's layout.
		m_Line = base.Find<UILabel>("Line");
		m_Owner = base.Find<UIButton>("Owner");
		m_Owner.eventClick += OnTargetClick;
		m_VehicleType = base.Find<UISprite>("VehicleType");
		// Each sprite change resizes the icon to that sprite's native pixel size.
		m_VehicleType.eventSpriteNameChanged += IconChanged;
		m_Passengers = base.Find<UILabel>("Passengers");
		m_DistanceTraveled = base.Find<UIProgressBar>("DistanceTraveled");
		m_DistanceProgress = base.Find<UILabel>("DistanceProgress");
		m_modifyLine = base.Find<UIButton>("ModifyLine");
		m_linesOverview = base.Find<UIButton>("LinesOverview");
	}

	private void IconChanged(UIComponent comp, string text)
	{
		// When the atlas has no entry for the name, the icon keeps its previous size.
		UITextureAtlas.SpriteInfo spriteInfo = m_VehicleType.atlas[text];
		if (spriteInfo != null)
		{
			m_VehicleType.size = spriteInfo.pixelSize;
		}
	}

	protected override void OnSetTarget()
	{
		base.OnSetTarget();
		// Only vehicle targets with a nonzero ID are handled; any other target leaves the line
		// buttons as they were.
		if (m_InstanceID.Type == InstanceType.Vehicle && m_InstanceID.Vehicle != 0)
		{
			InstanceID targetId = m_InstanceID;
			ushort vehicle = m_InstanceID.Vehicle;
			ushort firstVehicle = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[vehicle].GetFirstVehicle(vehicle);
			if (firstVehicle != 0)
			{
				targetId.Vehicle = firstVehicle;
				// Both line buttons appear only when the first vehicle has a transport line, since
				// their handlers read that line; ID 0 means none.
				bool hasLine = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle].m_transportLine != 0;
				m_modifyLine.isVisible = hasLine;
				m_linesOverview.isVisible = hasLine;
			}
		}
	}

	protected override void UpdateBindings()
	{
		base.UpdateBindings();
		if (m_InstanceID.Type == InstanceType.Vehicle && m_InstanceID.Vehicle != 0)
		{
			InstanceID targetId = m_InstanceID;
			ushort vehicle = m_InstanceID.Vehicle;
			ushort firstVehicle = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[vehicle].GetFirstVehicle(vehicle);
			if (firstVehicle != 0)
			{
				targetId.Vehicle = firstVehicle;
				VehicleInfo info = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle].Info;
				// Only a building owner is shown; any other owner hides the whole owner row.
				InstanceID ownerID = info.m_vehicleAI.GetOwnerID(firstVehicle, ref Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle]);
				if (ownerID.Building != 0)
				{
					m_Owner.parent.isVisible = true;
					// The owner ID is stored on the button for the click handler wired in Start.
					m_Owner.objectUserData = ownerID;
					m_Owner.text = Singleton<BuildingManager>.instance.GetBuildingName(ownerID.Building, targetId);
					ShortenTextToFitParent(m_Owner);
					// The button is disabled when the owner building carries any IncomingOutgoing
					// flag bit.
					m_Owner.isEnabled = (Singleton<BuildingManager>.instance.m_buildings.m_buffer[ownerID.Building].m_flags & Building.Flags.IncomingOutgoing) == Building.Flags.None;
				}
				else
				{
					m_Owner.parent.isVisible = false;
				}
				string bufferLocaleID;
				int passengerCount;
				int passengerCapacity;
				info.m_vehicleAI.GetBufferStatus(firstVehicle, ref Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle], out bufferLocaleID, out passengerCount, out passengerCapacity);
				// Capacity 0 hides the passenger label; otherwise, for example, 12 of 30 is
				// formatted through the VEHICLE_PASSENGERS locale entry.
				if (passengerCapacity != 0)
				{
					m_Passengers.text = LocaleFormatter.FormatGeneric("VEHICLE_PASSENGERS", passengerCount, passengerCapacity);
					m_Passengers.isVisible = true;
				}
				else
				{
					m_Passengers.isVisible = false;
				}
				float currentProgress;
				float totalProgress;
				// Fresh values, or a change of first vehicle, overwrite the cache; otherwise the
				// cached pair replaces what the AI wrote to the out values. For a new vehicle the
				// AI's values are taken even when it returns false, so progress from the previous
				// vehicle never carries over.
				if (info.m_vehicleAI.GetProgressStatus(firstVehicle, ref Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle], out currentProgress, out totalProgress) || firstVehicle != m_cachedProgressVehicle)
				{
					m_cachedCurrentProgress = currentProgress;
					m_cachedTotalProgress = totalProgress;
					m_cachedProgressVehicle = firstVehicle;
				}
				else
				{
					currentProgress = m_cachedCurrentProgress;
					totalProgress = m_cachedTotalProgress;
				}
				// A total of 0 hides both progress rows and avoids dividing by zero. Example: 300
				// of 1200 gives 0.25 on the bar and 25 as the percentage text.
				if (totalProgress != 0f)
				{
					m_DistanceTraveled.parent.Show();
					m_DistanceProgress.parent.Show();
					float progress = currentProgress / totalProgress;
					int percentage = Mathf.RoundToInt(progress * 100f);
					m_DistanceTraveled.value = progress;
					m_DistanceProgress.text = LocaleFormatter.FormatPercentage(percentage);
				}
				else
				{
					m_DistanceTraveled.parent.Hide();
					m_DistanceProgress.parent.Hide();
				}
				// Without a TransportManager, the line row and the icon keep their previous state.
				if (Singleton<TransportManager>.exists)
				{
					ushort transportLine = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle].m_transportLine;
					if (transportLine != 0)
					{
						m_Line.parent.isVisible = true;
						m_Line.text = Singleton<TransportManager>.instance.GetLineName(transportLine);
						TransportInfo transportInfo = Singleton<TransportManager>.instance.m_lines.m_buffer[transportLine].Info;
						// With a line, the icon follows the line's transport type; otherwise it
						// comes from the vehicle's own service, sub-service and vehicle type.
						m_VehicleType.spriteName = PublicTransportWorldInfoPanel.GetVehicleTypeIcon(transportInfo.m_transportType);
					}
					else
					{
						m_VehicleType.spriteName = GetVehicleIcon(info.GetService(), info.GetSubService(), info.m_vehicleType);
						m_Line.parent.isVisible = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Public transport vehicles get a sprite name by sub-service, with an empty name for
	/// sub-services not listed, such as tram or monorail; any other service falls back to the
	/// vehicle type mapping.
	/// </summary>
	public static string GetVehicleIcon(ItemClass.Service service, ItemClass.SubService subService, VehicleInfo.VehicleType type)
	{
		if (service == ItemClass.Service.PublicTransport)
		{
			switch (subService)
			{
			case ItemClass.SubService.PublicTransportBus:
				return "SubBarPublicTransportBus";
			case ItemClass.SubService.PublicTransportTaxi:
				return "SubBarPublicTransportTaxi";
			case ItemClass.SubService.PublicTransportMetro:
				return "SubBarPublicTransportMetro";
			case ItemClass.SubService.PublicTransportTrain:
				return "SubBarPublicTransportTrain";
			case ItemClass.SubService.PublicTransportShip:
				return "SubBarPublicTransportShip";
			case ItemClass.SubService.PublicTransportPlane:
				return "SubBarPublicTransportPlane";
			case ItemClass.SubService.PublicTransportCableCar:
				return "SubBarPublicTransportCableCar";
			case ItemClass.SubService.PublicTransportTours:
				return "SubBarPublicTransportTours";
			case ItemClass.SubService.PublicTransportTrolleybus:
				return "SubBarPublicTransportTrolleybus";
			default:
				return string.Empty;
			}
		}
		return GetVehicleTypeIcon(type);
	}

	/// <summary>
	/// Car maps to the taxi sprite, and Ship and Ferry share the ship sprite; any unlisted type
	/// gives an empty string.
	/// </summary>
	public static string GetVehicleTypeIcon(VehicleInfo.VehicleType type)
	{
		switch (type)
		{
		case VehicleInfo.VehicleType.Car:
			return "SubBarPublicTransportTaxi";
		case VehicleInfo.VehicleType.Metro:
			return "SubBarPublicTransportMetro";
		case VehicleInfo.VehicleType.Train:
			return "SubBarPublicTransportTrain";
		case VehicleInfo.VehicleType.Ship:
		case VehicleInfo.VehicleType.Ferry:
			return "SubBarPublicTransportShip";
		case VehicleInfo.VehicleType.Plane:
			return "SubBarPublicTransportPlane";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Opens the line panel at the last world mouse position for the first vehicle's line.
	/// OnSetTarget hides this button when that vehicle has no line, so the line ID is read here
	/// without a check.
	/// </summary>
	public void OnModifyLineClicked()
	{
		if (m_InstanceID.Type == InstanceType.Vehicle && m_InstanceID.Vehicle != 0)
		{
			ushort vehicle = m_InstanceID.Vehicle;
			ushort firstVehicle = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[vehicle].GetFirstVehicle(vehicle);
			if (firstVehicle != 0)
			{
				ushort transportLine = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle].m_transportLine;
				InstanceID empty = InstanceID.Empty;
				empty.TransportLine = transportLine;
				Show<PublicTransportWorldInfoPanel>(m_WorldMousePosition, empty);
			}
		}
	}

	public void OnLinesOverviewClicked()
	{
		if (m_InstanceID.Type == InstanceType.Vehicle && m_InstanceID.Vehicle != 0)
		{
			ushort vehicle = m_InstanceID.Vehicle;
			ushort firstVehicle = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[vehicle].GetFirstVehicle(vehicle);
			if (firstVehicle != 0)
			{
				// -1 means no tab matched, which leaves the detail panel on its current tab. No
				// sub-service here maps to 8 or 9, and Tours maps to 10.
				int tabIndex = -1;
				VehicleInfo info = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle].Info;
				if ((object)info != null)
				{
					switch (info.m_class.m_subService)
					{
					case ItemClass.SubService.PublicTransportBus:
						tabIndex = 0;
						break;
					case ItemClass.SubService.PublicTransportTrolleybus:
						tabIndex = 1;
						break;
					case ItemClass.SubService.PublicTransportTram:
						tabIndex = 2;
						break;
					case ItemClass.SubService.PublicTransportMetro:
						tabIndex = 3;
						break;
					case ItemClass.SubService.PublicTransportTrain:
						tabIndex = 4;
						break;
					case ItemClass.SubService.PublicTransportShip:
						tabIndex = 5;
						break;
					case ItemClass.SubService.PublicTransportPlane:
						tabIndex = 6;
						break;
					case ItemClass.SubService.PublicTransportMonorail:
						tabIndex = 7;
						break;
					case ItemClass.SubService.PublicTransportTours:
						tabIndex = 10;
						break;
					}
				}
				// The detail panel is shown whether or not a tab matched; only the tab switch
				// depends on the match.
				PublicTransportDetailPanel publicTransportDetailPanel = UIView.library.Show<PublicTransportDetailPanel>("PublicTransportDetailPanel", true, true);
				if (tabIndex != -1)
				{
					publicTransportDetailPanel.SetActiveTab(tabIndex);
				}
			}
		}
	}
}
