/*
 * Paints and erases district and park areas on a grid where each cell blends up to four ids by
 * alpha; airport parks also get flattened terrain under the brush. OnToolGUI turns mouse presses
 * and releases into iterator actions queued on the SimulationManager. OnToolLateUpdate runs on the
 * frame side: it sets highlights, overlays, the brush preview and the mouse ray. SimulationStep
 * casts that ray, snaps the hit to roads and, while painting or erasing, applies the brush. The
 * tool's fields carry state between these two sides, and painting ends in the static ApplyBrush,
 * which writes cell alphas and then smooths them against neighbouring cells.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using ColossalFramework.Threading;
using System;
using System.Collections;
using UnityEngine;

public class DistrictTool : ToolBase
{
	/// <summary>
	/// Paint and Erase drive brush strokes, Select opens an info panel, and Specialize and
	/// Unspecialize set or clear a policy at the cursor; OnToolGUI maps each mode to a queued
	/// action.
	/// </summary>
	public enum Mode
	{
		[EnumPosition(0)]
		Paint,
		[EnumPosition(1)]
		Erase,
		Select,
		Specialize,
		Unspecialize
	}

	/// <summary>
	/// Bit flags that choose the grid the tool works on. Both carries both bits, and every helper
	/// here tests Districts first, so with Both the district grid is the one used.
	/// </summary>
	[Flags]
	public enum Layer
	{
		Districts = 1,
		Parks = 2,
		Both = 3
	}

	public Layer m_layer = Layer.Districts;

	public Mode m_mode;

	/// <summary>
	/// Kind of park created on the park layer. Airport sends strokes down the landscaping path in
	/// SimulationStep and switches the cursor and tool info in OnToolUpdate.
	/// </summary>
	public DistrictPark.ParkType m_parkType = DistrictPark.ParkType.Generic;

	/// <summary>
	/// Policy that Specialize and Unspecialize apply; it also picks the cursor, and OnDisable
	/// resets it to None.
	/// </summary>
	public DistrictPolicies.Policies m_specialization = DistrictPolicies.Policies.None;

	public Texture2D m_brush;

	public CursorInfo m_paintCursor;

	public CursorInfo m_eraseCursor;

	public CursorInfo m_oilSpecializationCursor;

	public CursorInfo m_oreSpecializationCursor;

	public CursorInfo m_farmingSpecializationCursor;

	public CursorInfo m_forestSpecializationCursor;

	public CursorInfo m_genericSpecializationCursor;

	public CursorInfo m_wallToWallCommercialSpecializationCursor;

	public CursorInfo m_leisureSpecializationCursor;

	public CursorInfo m_touristSpecializationCursor;

	public CursorInfo m_organicSpecializationCursor;

	public CursorInfo m_genericCommercialSpecializationCursor;

	public CursorInfo m_wallToWallResidentialSpecializationCursor;

	public CursorInfo m_selfsufficientSpecializationCursor;

	public CursorInfo m_genericResidentialSpecializationCursor;

	public CursorInfo m_wallToWallOfficeSpecializationCursor;

	public CursorInfo m_hightechSpecializationCursor;

	public CursorInfo m_genericOfficeSpecializationCursor;

	public CursorInfo m_financialOfficeSpecializationCursor;

	public CursorInfo m_airportAreaCursor;

	/// <summary>
	/// Brush size in world units. The district radius is 0.35 times the size plus 19.2, the terrain
	/// radius is half the size and the tree radius a quarter: 200 gives 89.2, 100 and 50.
	/// </summary>
	public float m_brushSize = 200f;

	/// <summary>
	/// Raw id of the district being hovered or painted, 0 for none. Code that must respect the
	/// current layer reads it through districtID instead.
	/// </summary>
	private byte m_district;

	private byte m_park;

	private Vector3 m_mousePosition;

	/// <summary>
	/// Previous brush point of the stroke. The -100000 sentinel means there is no previous point,
	/// and ApplyBrush then paints a single dab at the current position instead of a segment.
	/// </summary>
	private Vector3 m_lastPaintPosition;

	/// <summary>
	/// Written on the frame side in OnToolLateUpdate and read by SimulationStep, which casts the
	/// ray up to m_mouseRayLength.
	/// </summary>
	private Ray m_mouseRay;

	private float m_mouseRayLength;

	/// <summary>
	/// Set by the start and stop actions; SimulationStep paints while m_painting holds a live id
	/// and erases while m_erasing is set, and otherwise only samples what is under the cursor.
	/// </summary>
	private bool m_painting;

	private bool m_erasing;

	private bool m_mouseRayValid;

	/// <summary>
	/// Multiplies the sampled brush weight in ApplyTerrainBrush, which then only tests whether the
	/// result is above zero.
	/// </summary>
	private readonly float kFlatteningStrength = 1f;

	/// <summary>
	/// Number of SimulationStep calls at the start of an airport stroke that only landscape before
	/// area painting and tree removal begin.
	/// </summary>
	private readonly ushort kLandscapingFramesBeforePaintingAirportArea = 3;

	/// <summary>
	/// Error from the latest SimulationStep (raycast failed, too many objects or none); GetErrors
	/// merges it with m_landscapingErrors.
	/// </summary>
	[NonSerialized]
	private ToolBase.ToolErrors m_errors;

	/// <summary>
	/// Bounding box, in terrain grid indices, of the heights changed during the current airport
	/// stroke. EndTerrainStroke resets it to min 1080 and max 0, an empty box that the first
	/// changed cell replaces.
	/// </summary>
	private int m_strokeXmin;

	private int m_strokeXmax;

	private int m_strokeZmin;

	private int m_strokeZmax;

	internal Vector3 m_startPosition;

	/// <summary>
	/// Scratch buffer for the target heights of one ApplyTerrainBrush call. It is reallocated only
	/// when the brush box needs more room, so it is reused across steps.
	/// </summary>
	private ushort[] m_tempBuffer;

	/// <summary>
	/// Landscaping cost gathered over the current airport stroke. EndTerrainStroke charges a
	/// positive total and refunds a negative one, and OnToolUpdate divides it by 100 for display.
	/// </summary>
	private int m_currentCost;

	private bool m_strokeInProgress;

	/// <summary>
	/// Result of the latest ApplyTerrainBrush. While it is anything other than None, SimulationStep
	/// skips the airport branch, so an error halts the stroke until EndTerrainStroke resets it.
	/// </summary>
	[NonSerialized]
	private ToolBase.ToolErrors m_landscapingErrors;

	/// <summary>
	/// Countdown from kLandscapingFramesBeforePaintingAirportArea; SimulationStep paints the
	/// airport area only after it reaches zero.
	/// </summary>
	private ushort m_landscapingFramesLeft;

	private bool isDistrictLayer => (m_layer & Layer.Districts) != 0;

	private bool isParkLayer => (m_layer & Layer.Parks) != 0;

	/// <summary>
	/// Yields m_district only while the district bit is set, so switching layers hides a stale id
	/// without clearing it; parkID works the same way for parks.
	/// </summary>
	private byte districtID => (!isDistrictLayer) ? ((byte)0) : m_district;

	private byte parkID => (!isParkLayer) ? ((byte)0) : m_park;

	/// <summary>
	/// True for any district under the tool, and for a park only if it is a pedestrian zone.
	/// OnToolLateUpdate uses it to decide whether to highlight.
	/// </summary>
	private bool allowSpecialization
	{
		get
		{
			bool result = false;
			if (districtID != 0)
			{
				result = true;
			}
			else if (parkID != 0 && Singleton<DistrictManager>.instance.m_parks.m_buffer[(uint)parkID].IsPedestrianZone)
			{
				result = true;
			}
			return result;
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Only MouseDown is guarded by the inside-UI check. MouseUp is handled anywhere, so a release
	/// over the UI still ends the stroke.
	/// </summary>
	protected override void OnToolGUI(Event e)
	{
		if (!m_toolController.IsInsideUI && e.type == EventType.MouseDown)
		{
			if (e.button == 0)
			{
				if (m_mode == Mode.Paint)
				{
					// AddAction takes the iterator without running it. Because these methods are
					// iterator blocks, their bodies execute only when the simulation side advances
					// them, and only then does the state they change take effect.
					Singleton<SimulationManager>.instance.AddAction(StartPaintDistrict());
				}
				else if (m_mode == Mode.Erase)
				{
					Singleton<SimulationManager>.instance.AddAction(StartErasingDistrict());
				}
				else if (m_mode == Mode.Select)
				{
					Singleton<SimulationManager>.instance.AddAction(SelectDistrict());
				}
				else if (m_mode == Mode.Specialize)
				{
					Singleton<SimulationManager>.instance.AddAction(SetSpecialization(value: true, m_specialization));
				}
				else if (m_mode == Mode.Unspecialize)
				{
					Singleton<SimulationManager>.instance.AddAction(ResetSpecialization(m_specialization));
				}
			}
			else if (e.button == 1)
			{
				// The right button erases in Paint mode and unsets the chosen policy in Specialize
				// mode; in other modes it does nothing.
				if (m_mode == Mode.Paint)
				{
					Singleton<SimulationManager>.instance.AddAction(StartErasingDistrict());
				}
				else if (m_mode == Mode.Specialize)
				{
					Singleton<SimulationManager>.instance.AddAction(SetSpecialization(value: false, m_specialization));
				}
			}
		}
		else if (e.type == EventType.MouseUp)
		{
			if (m_mode == Mode.Paint)
			{
				if (e.button == 0)
				{
					Singleton<SimulationManager>.instance.AddAction(StopPaintingDistrict());
				}
				else if (e.button == 1)
				{
					Singleton<SimulationManager>.instance.AddAction(StopErasingDistrict());
				}
			}
			else if (m_mode == Mode.Erase && e.button == 0)
			{
				Singleton<SimulationManager>.instance.AddAction(StopErasingDistrict());
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		m_painting = false;
		m_erasing = false;
		m_errors = ToolBase.ToolErrors.Pending;
		// Queued on every enable, so districts and parks left with no painted cells are released
		// before new painting starts.
		Singleton<SimulationManager>.instance.AddAction(CheckDistricts());
	}

	/// <summary>
	/// Turns off everything the tool switched on: cursor, brush preview, grid visibility and both
	/// highlights. Pending makes GetErrors report no settled result until the next SimulationStep.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		ToolCursor = null;
		m_toolController.SetBrush(null, Vector3.zero, 1f);
		m_specialization = DistrictPolicies.Policies.None;
		Singleton<DistrictManager>.instance.DistrictsVisible = false;
		Singleton<DistrictManager>.instance.ParksVisible = false;
		Singleton<DistrictManager>.instance.HighlightDistrict = -1;
		Singleton<DistrictManager>.instance.HighlightPark = -1;
		m_painting = false;
		m_erasing = false;
		m_mouseRayValid = false;
		m_errors = ToolBase.ToolErrors.Pending;
	}

	protected override void OnToolUpdate()
	{
		// The normal branch covers every case except an airport park type with the district bit
		// clear; that case falls to the landscaping branch further down.
		if (m_parkType != DistrictPark.ParkType.Airport || isDistrictLayer)
		{
			if (m_mode == Mode.Specialize)
			{
				// A policy with no case of its own, such as None, leaves the tool without a
				// cursor.
				switch (m_specialization)
				{
				case DistrictPolicies.Policies.Oil:
					ToolCursor = m_oilSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Ore:
					ToolCursor = m_oreSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Forest:
					ToolCursor = m_forestSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Farming:
					ToolCursor = m_farmingSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Leisure:
					ToolCursor = m_leisureSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Tourist:
					ToolCursor = m_touristSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Organic:
					ToolCursor = m_organicSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Selfsufficient:
					ToolCursor = m_selfsufficientSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Hightech:
					ToolCursor = m_hightechSpecializationCursor;
					break;
				case DistrictPolicies.Policies.ResidentialWallToWall:
					ToolCursor = m_wallToWallResidentialSpecializationCursor;
					break;
				case DistrictPolicies.Policies.CommercialWallToWall:
					ToolCursor = m_wallToWallCommercialSpecializationCursor;
					break;
				case DistrictPolicies.Policies.OfficeWallToWall:
					ToolCursor = m_wallToWallOfficeSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Financial:
					ToolCursor = m_financialOfficeSpecializationCursor;
					break;
				default:
					ToolCursor = null;
					break;
				}
			}
			else if (m_mode == Mode.Unspecialize)
			{
				// Each group of specializations shows the cursor of the generic zone it returns
				// to, matching the groups ResetSpecialization clears. Wall-to-wall policies keep
				// their own cursors, and any other policy clears the cursor.
				switch (m_specialization)
				{
				case DistrictPolicies.Policies.Forest:
				case DistrictPolicies.Policies.Farming:
				case DistrictPolicies.Policies.Oil:
				case DistrictPolicies.Policies.Ore:
					ToolCursor = m_genericSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Leisure:
				case DistrictPolicies.Policies.Tourist:
				case DistrictPolicies.Policies.Organic:
					ToolCursor = m_genericCommercialSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Selfsufficient:
					ToolCursor = m_genericResidentialSpecializationCursor;
					break;
				case DistrictPolicies.Policies.Hightech:
					ToolCursor = m_genericOfficeSpecializationCursor;
					break;
				case DistrictPolicies.Policies.ResidentialWallToWall:
					ToolCursor = m_wallToWallResidentialSpecializationCursor;
					break;
				case DistrictPolicies.Policies.CommercialWallToWall:
					ToolCursor = m_wallToWallCommercialSpecializationCursor;
					break;
				case DistrictPolicies.Policies.OfficeWallToWall:
					ToolCursor = m_wallToWallOfficeSpecializationCursor;
					break;
				default:
					ToolCursor = null;
					break;
				}
			}
			else if (m_mode == Mode.Paint)
			{
				ToolCursor = m_paintCursor;
			}
			else if (m_mode == Mode.Erase)
			{
				ToolCursor = m_eraseCursor;
			}
			else
			{
				ToolCursor = null;
			}
			if (!m_toolController.IsInsideUI && Cursor.visible)
			{
				ShowToolInfo(show: true, null, m_mousePosition);
			}
			else
			{
				ShowToolInfo(show: false, null, m_mousePosition);
			}
		}
		else
		{
			if (m_mode == Mode.Paint)
			{
				ToolCursor = m_airportAreaCursor;
			}
			else
			{
				ToolCursor = m_eraseCursor;
			}
			// Tool info stays hidden until ApplyTerrainBrush has produced a result, that is, while
			// m_landscapingErrors is still Pending.
			if (!m_toolController.IsInsideUI && Cursor.visible && m_landscapingErrors != ToolBase.ToolErrors.Pending)
			{
				int currentCost = m_currentCost;
				if (m_strokeInProgress)
				{
					string text = null;
					if (currentCost > 0)
					{
						// Integer division by 100, so a cost of 12345 shows as 123 and anything
						// under 100 shows as 0. A negative cost is negated and shown as a refund.
						text = StringUtils.SafeFormat(Locale.Get("TOOL_LANDSCAPING_COST"), currentCost / 100);
					}
					else if (currentCost < 0)
					{
						text = StringUtils.SafeFormat(Locale.Get("TOOL_REFUND_AMOUNT"), -currentCost / 100);
					}
					ShowToolInfo(show: true, text, m_mousePosition);
				}
				else
				{
					ShowToolInfo(show: false, null, m_mousePosition);
				}
			}
			else
			{
				ShowToolInfo(show: false, null, m_mousePosition);
			}
		}
	}

	protected override void OnToolLateUpdate()
	{
		byte districtID = this.districtID;
		if (districtID == 0 || m_toolController.IsInsideUI || !Cursor.visible || !allowSpecialization)
		{
			Singleton<DistrictManager>.instance.HighlightDistrict = -1;
		}
		else
		{
			Singleton<DistrictManager>.instance.HighlightDistrict = districtID;
		}
		byte parkID = this.parkID;
		// The XOR hides a park whose airport status differs from whether the tool's park type is
		// Airport. With ParkType.None, a park is highlighted only if allowSpecialization holds.
		if (parkID == 0 || m_toolController.IsInsideUI || !Cursor.visible || (m_parkType == DistrictPark.ParkType.Airport) ^ Singleton<DistrictManager>.instance.m_parks.m_buffer[(uint)parkID].IsAirport || ((m_parkType == DistrictPark.ParkType.None) && !allowSpecialization))
		{
			Singleton<DistrictManager>.instance.HighlightPark = -1;
		}
		else
		{
			Singleton<DistrictManager>.instance.HighlightPark = parkID;
		}
		Singleton<DistrictManager>.instance.DistrictsVisible = isDistrictLayer;
		Singleton<DistrictManager>.instance.ParksVisible = isParkLayer;
		// An overlay is forced only while painting or erasing on the park layer, chosen by the
		// category of m_parkType; every other case clears it.
		if (m_mode == Mode.Paint || m_mode == Mode.Erase)
		{
			if (isParkLayer)
			{
				if (DistrictPark.IsIndustryType(m_parkType))
				{
					ForceInfoMode(InfoManager.InfoMode.NaturalResources, InfoManager.SubInfoMode.None);
				}
				else if (DistrictPark.IsParkType(m_parkType))
				{
					ForceInfoMode(InfoManager.InfoMode.Entertainment, InfoManager.SubInfoMode.WindPower);
				}
				else if (DistrictPark.IsCampusType(m_parkType))
				{
					ForceInfoMode(InfoManager.InfoMode.Education, InfoManager.SubInfoMode.WindPower);
				}
				else if (DistrictPark.IsAirportType(m_parkType))
				{
					ForceInfoMode(InfoManager.InfoMode.TerrainHeight, InfoManager.SubInfoMode.WaterPower);
				}
				else if (DistrictPark.IsPedestrianZoneType(m_parkType))
				{
					ForceInfoMode(InfoManager.InfoMode.ServicePoint, InfoManager.SubInfoMode.Default);
				}
				else
				{
					ForceInfoMode(InfoManager.InfoMode.None, InfoManager.SubInfoMode.None);
				}
			}
			else
			{
				ForceInfoMode(InfoManager.InfoMode.None, InfoManager.SubInfoMode.None);
			}
		}
		else
		{
			ForceInfoMode(InfoManager.InfoMode.None, InfoManager.SubInfoMode.None);
		}
		if (m_toolController.IsInsideUI)
		{
			return;
		}
		// The ray is built here because Input and Camera.main are read on the frame side.
		// SimulationStep only uses it while m_mouseRayValid holds, and otherwise reports
		// RaycastFailed.
		Vector3 mousePosition = Input.mousePosition;
		m_mouseRay = Camera.main.ScreenPointToRay(mousePosition);
		m_mouseRayLength = Camera.main.farClipPlane;
		m_mouseRayValid = (!m_toolController.IsInsideUI && Cursor.visible);
		// Click-only modes show no brush preview; paint and erase modes show m_brush at the last
		// simulated hit position.
		if (m_mode == Mode.Select || m_mode == Mode.Specialize || m_mode == Mode.Unspecialize)
		{
			m_toolController.SetBrush(null, Vector3.zero, 1f);
		}
		else
		{
			m_toolController.SetBrush(m_brush, m_mousePosition, m_brushSize);
		}
	}

	/// <summary>
	/// Acts on the district at m_mousePosition, the point SimulationStep last hit. A park there is
	/// only considered when no district is present, and value decides between setting and unsetting
	/// the policy.
	/// </summary>
	private IEnumerator SetSpecialization(bool value, DistrictPolicies.Policies policy)
	{
		byte district = Singleton<DistrictManager>.instance.GetDistrict(m_mousePosition);
		if (district != 0)
		{
			if (value)
			{
				Singleton<DistrictManager>.instance.SetDistrictPolicy(policy, district);
			}
			else
			{
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(policy, district);
			}
		}
		else
		{
			byte park = Singleton<DistrictManager>.instance.GetPark(m_mousePosition);
			if (park != 0)
			{
				if (value)
				{
					Singleton<DistrictManager>.instance.SetParkPolicy(policy, park);
				}
				else
				{
					Singleton<DistrictManager>.instance.UnsetParkPolicy(policy, park);
				}
			}
		}
		yield return 0;
	}

	private IEnumerator ResetSpecialization(DistrictPolicies.Policies policy)
	{
		byte district = Singleton<DistrictManager>.instance.GetDistrict(m_mousePosition);
		if (district != 0)
		{
			// The policy's numeric value is used as a bit index into
			// DistrictPolicies.Specialization: a policy with value n tests bit n against each
			// group. When a bit matches, every policy in that group is cleared, so resetting
			// Leisure also clears Tourist, Organic and CommercialWallToWall.
			DistrictPolicies.Specialization specialization = (DistrictPolicies.Specialization)(1 << (int)policy);
			if ((specialization & (DistrictPolicies.Specialization.Forest | DistrictPolicies.Specialization.Farming | DistrictPolicies.Specialization.Oil | DistrictPolicies.Specialization.Ore)) != 0)
			{
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.Oil, district);
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.Ore, district);
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.Forest, district);
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.Farming, district);
			}
			else if ((specialization & (DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.CommercialWallToWall)) != 0)
			{
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.Leisure, district);
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.Tourist, district);
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.Organic, district);
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.CommercialWallToWall, district);
			}
			else if ((specialization & (DistrictPolicies.Specialization.Selfsufficient | DistrictPolicies.Specialization.ResidentialWallToWall)) != 0)
			{
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.Selfsufficient, district);
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.ResidentialWallToWall, district);
			}
			else if ((specialization & (DistrictPolicies.Specialization.Hightech | DistrictPolicies.Specialization.OfficeWallToWall | DistrictPolicies.Specialization.Financial)) != 0)
			{
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.Hightech, district);
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.OfficeWallToWall, district);
				Singleton<DistrictManager>.instance.UnsetDistrictPolicy(DistrictPolicies.Policies.Financial, district);
			}
		}
		// Unlike SetSpecialization, the park at the cursor is reset whether or not a district was
		// found there.
		byte park = Singleton<DistrictManager>.instance.GetPark(m_mousePosition);
		if (park != 0)
		{
			DistrictPolicies.Specialization parkSpecialization = (DistrictPolicies.Specialization)(1 << (int)policy);
			if ((parkSpecialization & (DistrictPolicies.Specialization.Forest | DistrictPolicies.Specialization.Farming | DistrictPolicies.Specialization.Oil | DistrictPolicies.Specialization.Ore)) != 0)
			{
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.Oil, park);
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.Ore, park);
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.Forest, park);
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.Farming, park);
			}
			else if ((parkSpecialization & (DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.CommercialWallToWall)) != 0)
			{
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.Leisure, park);
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.Tourist, park);
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.Organic, park);
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.CommercialWallToWall, park);
			}
			else if ((parkSpecialization & (DistrictPolicies.Specialization.Selfsufficient | DistrictPolicies.Specialization.ResidentialWallToWall)) != 0)
			{
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.Selfsufficient, park);
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.ResidentialWallToWall, park);
			}
			else if ((parkSpecialization & (DistrictPolicies.Specialization.Hightech | DistrictPolicies.Specialization.OfficeWallToWall | DistrictPolicies.Specialization.Financial)) != 0)
			{
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.Hightech, park);
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.OfficeWallToWall, park);
				Singleton<DistrictManager>.instance.UnsetParkPolicy(DistrictPolicies.Policies.Financial, park);
			}
		}
		yield return 0;
	}

	/// <summary>
	/// Releases every district and park that has flags set but a zero total alpha, meaning it was
	/// created but holds no painted cells.
	/// </summary>
	private IEnumerator CheckDistricts()
	{
		District[] districts = Singleton<DistrictManager>.instance.m_districts.m_buffer;
		// Starts at 1 because id 0 means no district or park throughout this tool; the loop covers
		// ids 1 to 127.
		for (int i = 1; i < 128; i++)
		{
			if (districts[i].m_flags != District.Flags.None && districts[i].m_totalAlpha == 0)
			{
				Singleton<DistrictManager>.instance.ReleaseDistrict((byte)i);
			}
		}
		DistrictPark[] parks = Singleton<DistrictManager>.instance.m_parks.m_buffer;
		for (int j = 1; j < 128; j++)
		{
			if (parks[j].m_flags != DistrictPark.Flags.None && parks[j].m_totalAlpha == 0)
			{
				Singleton<DistrictManager>.instance.ReleasePark((byte)j);
			}
		}
		yield return 0;
	}

	private IEnumerator StartPaintDistrict()
	{
		// A new district or park is created only when nothing is hovered and the cursor is inside
		// the game area. Otherwise the stroke extends whatever id SimulationStep last sampled.
		if (m_district == 0 && m_park == 0 && !Singleton<GameAreaManager>.instance.PointOutOfArea(m_mousePosition))
		{
			if (isDistrictLayer)
			{
				if (Singleton<DistrictManager>.instance.CreateDistrict(out byte district))
				{
					m_district = district;
					m_park = 0;
				}
			}
			else if (isParkLayer)
			{
				// Parks start at Level1 and airports at ParkLevel.None.
				DistrictPark.ParkLevel parkLevel = (m_parkType != DistrictPark.ParkType.Airport) ? DistrictPark.ParkLevel.Level1 : DistrictPark.ParkLevel.None;
				if (Singleton<DistrictManager>.instance.CreatePark(out byte park, m_parkType, parkLevel))
				{
					m_park = park;
					m_district = 0;
					if (m_parkType == DistrictPark.ParkType.Airport)
					{
						// The cursor's height at stroke start becomes the height ApplyTerrainBrush
						// flattens the airport area to.
						Singleton<DistrictManager>.instance.m_parks.m_buffer[park].m_terrainHeight = m_mousePosition.y;
						// The UI panel refresh is dispatched to the main thread because this
						// iterator runs on the simulation side.
						ThreadHelper.dispatcher.Dispatch(delegate
						{
							PublicTransportGroupPanel publicTransportGroupPanel = UnityEngine.Object.FindObjectOfType<PublicTransportGroupPanel>();
							if (publicTransportGroupPanel != null)
							{
								publicTransportGroupPanel.RefreshPanel();
							}
						});
					}
				}
			}
		}
		// Sentinel so the first ApplyBrush of the stroke paints a single dab instead of a segment
		// from an old point.
		m_lastPaintPosition = new Vector3(-100000f, -100000f, -100000f);
		// If creation failed, for example because CreateDistrict returned false, and nothing was
		// hovered, both ids stay 0 and the stroke does nothing.
		m_painting = (m_district != 0 || m_park != 0);
		m_erasing = false;
		byte parkID = this.parkID;
		// Only a live airport park starts the landscaping stroke and its frame countdown.
		if (parkID != 0 && m_parkType == DistrictPark.ParkType.Airport && Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].IsAirport)
		{
			OnStartPaintingAirport();
		}
		yield return 0;
	}

	private void OnStartPaintingAirport()
	{
		m_strokeInProgress = true;
		m_landscapingFramesLeft = kLandscapingFramesBeforePaintingAirportArea;
	}

	/// <summary>
	/// Ends a paint stroke and marks names as modified for the active layer. On the airport path it
	/// settles the terrain cost, refreshes building requirements and, if the airport now covers at
	/// least 25000 cells, unlocks an achievement on the main thread.
	/// </summary>
	private IEnumerator StopPaintingDistrict()
	{
		m_painting = false;
		m_erasing = false;
		if (isDistrictLayer)
		{
			Singleton<DistrictManager>.instance.NamesModified();
		}
		else if (isParkLayer)
		{
			Singleton<DistrictManager>.instance.ParkNamesModified();
			if (m_parkType == DistrictPark.ParkType.Airport)
			{
				// EndTerrainStroke charges or refunds the stroke's cost and clears
				// m_strokeInProgress, which hides the cost readout in OnToolUpdate.
				EndTerrainStroke();
				Singleton<DistrictManager>.instance.RefreshAirportBuildingRequirements();
				if (parkID != 0 && Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].IsAirport)
				{
					float sizeInCells = Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].sizeInCells;
					if (sizeInCells >= 25000f)
					{
						ThreadHelper.dispatcher.Dispatch(delegate
						{
							SteamHelper.UnlockAchievement("AirfieldExpertise");
						});
					}
				}
			}
		}
		yield return 0;
	}

	private IEnumerator StartErasingDistrict()
	{
		// With both ids cleared, SimulationStep skips the paint branch and takes the erase branch,
		// which calls ApplyBrush with id 0.
		m_district = 0;
		m_park = 0;
		m_lastPaintPosition = new Vector3(-100000f, -100000f, -100000f);
		m_painting = false;
		m_erasing = true;
		yield return 0;
	}

	private IEnumerator StopErasingDistrict()
	{
		m_painting = false;
		m_erasing = false;
		if (isDistrictLayer)
		{
			Singleton<DistrictManager>.instance.NamesModified();
		}
		else if (isParkLayer)
		{
			Singleton<DistrictManager>.instance.ParkNamesModified();
		}
		// Airport building requirements are refreshed whenever the park type is Airport, whichever
		// layer is active.
		if (m_parkType == DistrictPark.ParkType.Airport)
		{
			Singleton<DistrictManager>.instance.RefreshAirportBuildingRequirements();
		}
		yield return 0;
	}

	/// <summary>
	/// Samples the layer under the cursor, district first, and either opens that id's world info
	/// panel or hides all such panels. Both UI calls are dispatched to the main thread.
	/// </summary>
	private IEnumerator SelectDistrict()
	{
		if (isDistrictLayer)
		{
			byte district = Singleton<DistrictManager>.instance.SampleDistrict(m_mousePosition);
			if (district > 0)
			{
				InstanceID id = InstanceID.Empty;
				id.District = district;
				ThreadHelper.dispatcher.Dispatch(delegate
				{
					DefaultTool.OpenWorldInfoPanel(id, m_mousePosition);
				});
			}
			else
			{
				ThreadHelper.dispatcher.Dispatch(delegate
				{
					WorldInfoPanel.HideAllWorldInfoPanels();
				});
			}
		}
		else if (isParkLayer)
		{
			byte park = Singleton<DistrictManager>.instance.SamplePark(m_mousePosition);
			if (park > 0)
			{
				InstanceID parkId = InstanceID.Empty;
				parkId.Park = park;
				ThreadHelper.dispatcher.Dispatch(delegate
				{
					DefaultTool.OpenWorldInfoPanel(parkId, m_mousePosition);
				});
			}
			else
			{
				ThreadHelper.dispatcher.Dispatch(delegate
				{
					WorldInfoPanel.HideAllWorldInfoPanels();
				});
			}
		}
		yield return 0;
	}

	/// <summary>
	/// Runs each simulation step. It casts the ray from OnToolLateUpdate, then paints, erases or
	/// samples the hovered id depending on mode and stroke state, and records the outcome in
	/// m_errors.
	/// </summary>
	public override void SimulationStep()
	{
		RaycastInput input = new RaycastInput(m_mouseRay, m_mouseRayLength);
		// Rays are cast against road nets so a hit on a node or segment can be snapped below.
		input.m_netService = new RaycastService(ItemClass.Service.Road, ItemClass.SubService.None, ItemClass.Layer.Default);
		input.m_ignoreNodeFlags = NetNode.Flags.None;
		input.m_ignoreSegmentFlags = NetSegment.Flags.None;
		if (m_mouseRayValid && RayCast(input, out RaycastOutput output))
		{
			// A node hit snaps to the node's position and a segment hit to the closest point on
			// the segment, so brush strokes follow roads.
			if (output.m_netNode != 0)
			{
				output.m_hitPos = Singleton<NetManager>.instance.m_nodes.m_buffer[output.m_netNode].m_position;
			}
			else if (output.m_netSegment != 0)
			{
				output.m_hitPos = Singleton<NetManager>.instance.m_segments.m_buffer[output.m_netSegment].GetClosestPosition(output.m_hitPos);
			}
			m_mousePosition = output.m_hitPos;
			if (m_mode == Mode.Paint || m_mode == Mode.Erase)
			{
				// Drops an id whose district was released. A park id is also dropped when its
				// airport status no longer matches the tool's park type.
				if (districtID != 0 && Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_flags == District.Flags.None)
				{
					m_district = 0;
				}
				if (parkID != 0 && (Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].m_flags == DistrictPark.Flags.None || (m_parkType == DistrictPark.ParkType.Airport) ^ Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].IsAirport))
				{
					m_park = 0;
				}
				// Painting needs a live raw id. The filtered ids then pick the layer, so
				// districtID takes precedence when both are set.
				if (m_painting && (m_district != 0 || m_park != 0))
				{
					if (districtID != 0)
					{
						ApplyBrush(districtID);
						m_lastPaintPosition = m_mousePosition;
						m_errors = ToolBase.ToolErrors.None;
					}
					else if (parkID != 0)
					{
						if (m_parkType != DistrictPark.ParkType.Airport)
						{
							ApplyBrush(parkID);
							m_lastPaintPosition = m_mousePosition;
						}
						else if (Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].IsAirport && m_landscapingErrors == ToolBase.ToolErrors.None)
						{
							// Landscaping runs on every step of the stroke. Area painting waits
							// for the countdown: starting from 3, the first three steps count down
							// and only flatten, and the fourth step onward paints the park and
							// clears trees.
							ApplyTerrainBrush();
							if (m_landscapingFramesLeft > 0)
							{
								m_landscapingFramesLeft--;
							}
							else
							{
								ApplyBrush(parkID);
								ApplyAntiTreeBrush();
							}
							m_lastPaintPosition = m_mousePosition;
						}
						m_errors = ToolBase.ToolErrors.None;
					}
				}
				else if (m_erasing)
				{
					// Id 0 erases: SetDistrictAlpha matches empty slots, and the smoothing pass in
					// ApplyBrush pulls other ids down at the brush.
					ApplyBrush(0);
					m_lastPaintPosition = m_mousePosition;
					m_errors = ToolBase.ToolErrors.None;
				}
				else
				{
					// Neither painting nor erasing, so the tool samples what is under the cursor
					// and resets the last paint point. TooManyObjects is reported only when the
					// cursor is over empty ground and the manager's limit check fails.
					if (isDistrictLayer)
					{
						m_district = Singleton<DistrictManager>.instance.SampleDistrict(m_mousePosition);
						m_park = 0;
						m_lastPaintPosition = new Vector3(-100000f, -100000f, -100000f);
						if (districtID == 0 && !Singleton<DistrictManager>.instance.CheckLimits())
						{
							m_errors = ToolBase.ToolErrors.TooManyObjects;
						}
						else
						{
							m_errors = ToolBase.ToolErrors.None;
						}
					}
					// The park layer is sampled only when no district was found, so with both
					// layers a district under the cursor hides the park.
					if (districtID == 0 && isParkLayer)
					{
						m_park = Singleton<DistrictManager>.instance.SamplePark(m_mousePosition);
						m_district = 0;
						m_lastPaintPosition = new Vector3(-100000f, -100000f, -100000f);
						if (parkID == 0 && !Singleton<DistrictManager>.instance.CheckParkLimits())
						{
							m_errors = ToolBase.ToolErrors.TooManyObjects;
						}
						else
						{
							m_errors = ToolBase.ToolErrors.None;
						}
					}
				}
			}
			else
			{
				// Select and the specialization modes only track the hovered id and never report
				// errors after a successful hit.
				if (isDistrictLayer)
				{
					m_district = Singleton<DistrictManager>.instance.SampleDistrict(m_mousePosition);
					m_park = 0;
				}
				if (districtID == 0 && isParkLayer)
				{
					m_park = Singleton<DistrictManager>.instance.SamplePark(m_mousePosition);
					m_district = 0;
				}
				m_lastPaintPosition = new Vector3(-100000f, -100000f, -100000f);
				m_errors = ToolBase.ToolErrors.None;
			}
		}
		else
		{
			// A failed or disabled ray resets the last paint point, so the next successful hit
			// starts a fresh segment.
			m_lastPaintPosition = new Vector3(-100000f, -100000f, -100000f);
			m_errors = ToolBase.ToolErrors.RaycastFailed;
		}
	}

	/// <summary>
	/// With the default size of 200 the radius is 200 times 0.35 plus 19.2, which is 89.2 world
	/// units.
	/// </summary>
	private void ApplyBrush(byte districtOrPark)
	{
		ApplyBrush(m_layer, districtOrPark, m_brushSize * 0.35f + 19.2f, m_lastPaintPosition, m_mousePosition);
	}

	/// <summary>
	/// Flattens the terrain under the brush toward the airport's stored height, limited by the dirt
	/// buffer and by money. A first pass writes target heights to m_tempBuffer and tallies dirt and
	/// cost. If the money check passes, a second pass scales the changes to the allowed dirt,
	/// writes the heights and updates the dirt buffer, the running cost and the stroke bounds.
	/// </summary>
	private void ApplyTerrainBrush()
	{
		TerrainManager terrainManager = Singleton<TerrainManager>.instance;
		GameAreaManager gameAreaManager = Singleton<GameAreaManager>.instance;
		SimulationManager simulationManager = Singleton<SimulationManager>.instance;
		float[] brushData = m_toolController.BrushData;
		float brushRadius = m_brushSize * 0.5f;
		float cellSize = 16f;
		// The terrain grid is 1080 cells of 16 units each way; the height arrays use a row stride
		// of 1081.
		int resolution = 1080;
		ushort[] rawHeights = terrainManager.RawHeights;
		ushort[] backupHeights = terrainManager.BackupHeights;
		float strength = kFlatteningStrength;
		// Raw heights are 64 units per world unit, so a world height of 100 is stored as 6400.
		float rawToHeight = 0.015625f;
		float heightToRaw = 64f;
		Vector3 mousePosition = m_mousePosition;
		// Fixed to true, so the area, dirt and cost branches below always run.
		bool useDirt = true;
		int dirtAdded = 0;
		int dirtRemoved = 0;
		int cost = m_currentCost;
		int dirtBuffer = terrainManager.DirtBuffer;
		int maxDirt = TerrainManager.DIRT_CAPACITY;
		int dirtPrice = 0;
		if (useDirt)
		{
			// A cursor outside the game area sets OutOfArea and returns before any height is
			// touched.
			if (gameAreaManager.PointOutOfArea(mousePosition))
			{
				m_landscapingErrors = ToolBase.ToolErrors.OutOfArea;
				return;
			}
			TerrainProperties properties = terrainManager.m_properties;
			if (properties != null)
			{
				dirtPrice = properties.m_dirtPrice;
			}
		}
		// With the mouse at x = 0 and a 100-unit radius, minX is (int)(-6.25 + 540) = 533 and maxX
		// is (int)(6.25 + 540) + 1 = 547. The loops include both ends, which gives 15 columns.
		int minX = Mathf.Max((int)((mousePosition.x - brushRadius) / cellSize + (float)(resolution * 0.5f)), 0);
		int minZ = Mathf.Max((int)((mousePosition.z - brushRadius) / cellSize + (float)(resolution * 0.5f)), 0);
		int maxX = Mathf.Min((int)((mousePosition.x + brushRadius) / cellSize + (float)(resolution * 0.5f)) + 1, resolution);
		int maxZ = Mathf.Min((int)((mousePosition.z + brushRadius) / cellSize + (float)(resolution * 0.5f)) + 1, resolution);
		// Holds one raw height per cell of the inclusive box: 15 by 15, or 225, in the example
		// above.
		if (m_tempBuffer == null || m_tempBuffer.Length < (maxZ - minZ + 1) * (maxX - minX + 1))
		{
			m_tempBuffer = new ushort[(maxZ - minZ + 1) * (maxX - minX + 1)];
		}
		for (int i = minZ; i <= maxZ; i++)
		{
			float worldZ = ((float)i - (float)resolution * 0.5f) * cellSize;
			// Maps the world position onto the 64-by-64 brush map. A cell directly under the
			// cursor with a size of 200 gives 100 / 200 * 64 - 0.5 = 31.5, so it blends brush rows
			// 31 and 32.
			float brushZ = (worldZ - mousePosition.z + brushRadius) / m_brushSize * 64f - 0.5f;
			int brushZMin = Mathf.FloorToInt(brushZ);
			int brushZMax = Mathf.CeilToInt(brushZ);
			brushZMin = Mathf.Clamp(brushZMin, 0, 63);
			brushZMax = Mathf.Clamp(brushZMax, 0, 63);
			for (int j = minX; j <= maxX; j++)
			{
				float worldX = ((float)j - (float)resolution * 0.5f) * cellSize;
				float brushX = (worldX - mousePosition.x + brushRadius) / m_brushSize * 64f - 0.5f;
				int brushXMin = Mathf.FloorToInt(brushX);
				int brushXMax = Mathf.CeilToInt(brushX);
				brushXMin = Mathf.Clamp(brushXMin, 0, 63);
				brushXMax = Mathf.Clamp(brushXMax, 0, 63);
				// Raw heights use a row stride of resolution + 1.
				int oldHeight = rawHeights[i * (resolution + 1) + j];
				float oldHeightWorld = (float)oldHeight * rawToHeight;
				float targetHeight = 0f;
				// Cells near or beyond the edge of the game area keep their height.
				if (useDirt && gameAreaManager.PointOutOfArea(new Vector3(worldX, mousePosition.y, worldZ), cellSize * 0.5f))
				{
					m_tempBuffer[(i - minZ) * (maxX - minX + 1) + j - minX] = (ushort)oldHeight;
				}
				else
				{
					// Bilinear sample of the brush map from the four nearest texels, using the
					// fractional parts of brushX and brushZ.
					float brush00 = brushData[brushZMin * 64 + brushXMin];
					float brush01 = brushData[brushZMin * 64 + brushXMax];
					float brush10 = brushData[brushZMax * 64 + brushXMin];
					float brush11 = brushData[brushZMax * 64 + brushXMax];
					float brush0 = brush00 + (brush01 - brush00) * (brushX - (float)brushXMin);
					float brush1 = brush10 + (brush11 - brush10) * (brushX - (float)brushXMin);
					float brushValue = brush0 + (brush1 - brush0) * (brushZ - (float)brushZMin);
					brushValue *= strength;
					// Cells where the brush weight is zero keep their height, so only the brush's
					// footprint is flattened.
					if (brushValue <= 0f)
					{
						m_tempBuffer[(i - minZ) * (maxX - minX + 1) + j - minX] = (ushort)oldHeight;
					}
					else
					{
						// The target is the airport's stored height; if the park is not an
						// airport, the target stays 0.
						if (Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].IsAirport)
						{
							targetHeight = Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].m_terrainHeight;
						}
						float finalHeight = targetHeight;
						// Clamped to the ushort range used by raw heights.
						int newHeight = Mathf.Clamp(Mathf.RoundToInt(targetHeight * heightToRaw), 0, 65535);
						if (newHeight == oldHeight)
						{
							int finalRaw = Mathf.Clamp(Mathf.RoundToInt(finalHeight * heightToRaw), 0, 65535);
							if (finalRaw > oldHeight)
							{
								if ((targetHeight - oldHeightWorld) * heightToRaw > (float)simulationManager.m_randomizer.Int32(0, 10000) * 0.0001f)
								{
									newHeight++;
								}
							}
							else if (finalRaw < oldHeight && (oldHeightWorld - targetHeight) * heightToRaw > (float)simulationManager.m_randomizer.Int32(0, 10000) * 0.0001f)
							{
								newHeight--;
							}
						}
						m_tempBuffer[(i - minZ) * (maxX - minX + 1) + j - minX] = (ushort)newHeight;
						if (useDirt)
						{
							if (newHeight > oldHeight)
							{
								dirtAdded += newHeight - oldHeight;
							}
							else if (newHeight < oldHeight)
							{
								dirtRemoved += oldHeight - newHeight;
							}
							int backupHeight = backupHeights[i * (resolution + 1) + j];
							// Cost is measured against the backup heights: moving away from the
							// backup costs dirtPrice per raw unit, and moving back earns it. With
							// backup 6400, old 6400 and new 6464, the change is 64 times
							// dirtPrice.
							int costChange = Mathf.Abs(newHeight - backupHeight) - Mathf.Abs(oldHeight - backupHeight);
							cost += costChange * dirtPrice;
						}
					}
				}
			}
		}
		int allowedAdded = dirtAdded;
		int allowedRemoved = dirtRemoved;
		ToolErrors toolErrors = ToolErrors.None;
		if (useDirt)
		{
			// Net dirt added can't exceed the stored buffer plus what this step removes; net
			// removed can't push the buffer over maxDirt. The excess is scaled down below.
			if (dirtAdded > dirtRemoved)
			{
				// Example: 300 raw units added, 100 removed and a buffer of 150 give an allowed
				// 250, so NotEnoughDirt is set and additions are later scaled by 250/300.
				allowedAdded = Mathf.Min(dirtAdded, dirtBuffer + dirtRemoved);
				if (allowedAdded < dirtAdded)
				{
					toolErrors |= ToolErrors.NotEnoughDirt;
					GuideController guideProperties = Singleton<GuideManager>.instance.m_properties;
					if (guideProperties != null)
					{
						Singleton<TerrainManager>.instance.m_notEnoughDirt.Activate(guideProperties.m_notEnoughDirt);
					}
				}
				GenericGuide tooMuchDirt = Singleton<TerrainManager>.instance.m_tooMuchDirt;
				if (tooMuchDirt != null)
				{
					tooMuchDirt.Deactivate();
				}
			}
			else if (dirtRemoved > dirtAdded)
			{
				// A net removal may not push the buffer past DIRT_CAPACITY; the amount over that
				// limit is cut the same way.
				allowedRemoved = Mathf.Min(dirtRemoved, maxDirt - dirtBuffer + dirtAdded);
				if (allowedRemoved < dirtRemoved)
				{
					toolErrors |= ToolErrors.TooMuchDirt;
					GuideController guideProperties = Singleton<GuideManager>.instance.m_properties;
					if (guideProperties != null)
					{
						Singleton<TerrainManager>.instance.m_tooMuchDirt.Activate(guideProperties.m_tooMuchDirt);
					}
				}
				GenericGuide notEnoughDirt = Singleton<TerrainManager>.instance.m_notEnoughDirt;
				if (notEnoughDirt != null)
				{
					notEnoughDirt.Deactivate();
				}
			}
			// If PeekResource cannot return the full cost, NotEnoughMoney is recorded and the
			// method returns before any height is written. SimulationStep then skips the rest of
			// the stroke.
			if (cost != Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.Landscaping, cost))
			{
				m_landscapingErrors = (toolErrors | ToolErrors.NotEnoughMoney);
				return;
			}
			// The running cost is reset here and rebuilt in the second pass from the scaled
			// changes that are actually applied.
			cost = m_currentCost;
		}
		m_landscapingErrors = toolErrors;
		if ((allowedAdded != 0 || allowedRemoved != 0) && Singleton<TerrainManager>.instance.m_terrainToolNotUsed != null && !Singleton<TerrainManager>.instance.m_terrainToolNotUsed.m_disabled)
		{
			Singleton<TerrainManager>.instance.m_terrainToolNotUsed.Disable();
		}
		// The second pass shares the remaining totals across the cells in scan order. It compares
		// each target with the current raw height, which is still unchanged for that cell.
		for (int k = minZ; k <= maxZ; k++)
		{
			for (int l = minX; l <= maxX; l++)
			{
				int currentHeight = rawHeights[k * (resolution + 1) + l];
				int targetRaw = m_tempBuffer[(k - minZ) * (maxX - minX + 1) + l - minX];
				if (useDirt)
				{
					int delta = targetRaw - currentHeight;
					if (delta > 0)
					{
						if (dirtAdded > allowedAdded)
						{
							// Integer ceiling of delta * allowed / total. With delta 30, total 300
							// and allowed 250, (299 + 7500) / 300 = 25; after this cell the totals
							// drop to 270 and 225.
							delta = (dirtAdded - 1 + delta * allowedAdded) / dirtAdded;
						}
						dirtAdded -= targetRaw - currentHeight;
						allowedAdded -= delta;
						targetRaw = currentHeight + delta;
						dirtBuffer -= delta;
					}
					else if (delta < 0)
					{
						if (dirtRemoved > allowedRemoved)
						{
							// Same proportional cut for removals; here delta is negative and
							// allowedRemoved moves toward zero.
							delta = -((dirtRemoved - 1 - delta * allowedRemoved) / dirtRemoved);
						}
						dirtRemoved -= currentHeight - targetRaw;
						allowedRemoved += delta;
						targetRaw = currentHeight + delta;
						dirtBuffer -= delta;
					}
					int backupHeight = backupHeights[k * (resolution + 1) + l];
					int costChange = Mathf.Abs(targetRaw - backupHeight) - Mathf.Abs(currentHeight - backupHeight);
					cost += costChange * dirtPrice;
				}
				// Only changed cells are written, and each one widens the stroke bounds.
				if (targetRaw != currentHeight)
				{
					ushort height = (ushort)targetRaw;
					rawHeights[k * (resolution + 1) + l] = height;
					m_strokeXmin = Math.Min(m_strokeXmin, l);
					m_strokeXmax = Math.Max(m_strokeXmax, l);
					m_strokeZmin = Math.Min(m_strokeZmin, k);
					m_strokeZmax = Math.Max(m_strokeZmax, k);
				}
			}
		}
		if (useDirt)
		{
			terrainManager.DirtBuffer = dirtBuffer;
			m_currentCost = cost;
		}
		// Terrain is updated over the brush box plus a two-cell margin, which takes in the
		// neighbours of the edge cells.
		TerrainModify.UpdateArea(minX - 2, minZ - 2, maxX + 2, maxZ + 2, corner: true, heights: false, zero: false);
	}

	/// <summary>
	/// Settles the stroke. In a mode that includes Game, a positive cost is fetched as landscaping
	/// and a negative one is added as a refund, after which the cost returns to 0. Errors and
	/// stroke bounds are always reset.
	/// </summary>
	private void EndTerrainStroke()
	{
		if ((m_toolController.m_mode & ItemClass.Availability.Game) != 0)
		{
			if (m_currentCost > 0)
			{
				Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Landscaping, m_currentCost, ItemClass.Service.Beautification, ItemClass.SubService.None);
			}
			else if (m_currentCost < 0)
			{
				Singleton<EconomyManager>.instance.AddResource(EconomyManager.Resource.RefundAmount, -m_currentCost, ItemClass.Service.Beautification, ItemClass.SubService.None);
			}
			m_currentCost = 0;
		}
		m_strokeInProgress = false;
		m_landscapingErrors = ToolBase.ToolErrors.None;
		m_strokeXmin = 1080;
		m_strokeXmax = 0;
		m_strokeZmin = 1080;
		m_strokeZmax = 0;
	}

	/// <summary>
	/// Removes trees in every 32-unit tree-grid cell under half the terrain radius. Every tree
	/// in each cell's grid list is passed to ReleaseTree.
	/// </summary>
	private void ApplyAntiTreeBrush()
	{
		// Radius is a quarter of the brush size, for example 50 for a size of 200.
		float radius = m_brushSize * 0.25f;
		float cellSize = TreeManager.TREEGRID_CELL_SIZE;
		int resolution = TreeManager.TREEGRID_RESOLUTION;
		uint[] treeGrid = Singleton<TreeManager>.instance.m_treeGrid;
		Vector3 mousePosition = m_mousePosition;
		// Bounds are clamped to valid grid indices 0 to resolution - 1, and the loops include both
		// ends.
		int minX = Mathf.Max((int)((mousePosition.x - radius) / cellSize + (float)(resolution / 2)), 0);
		int minZ = Mathf.Max((int)((mousePosition.z - radius) / cellSize + (float)(resolution / 2)), 0);
		int maxX = Mathf.Min((int)((mousePosition.x + radius) / cellSize + (float)(resolution / 2)), resolution - 1);
		int maxZ = Mathf.Min((int)((mousePosition.z + radius) / cellSize + (float)(resolution / 2)), resolution - 1);
		for (int i = minZ; i <= maxZ; i++)
		{
			for (int j = minX; j <= maxX; j++)
			{
				// Each grid entry is the head of a linked list of trees, with 0 ending the list.
				uint tree = treeGrid[i * resolution + j];
				while (tree != 0)
				{
					// The next link is read before ReleaseTree, so the walk continues from a value
					// saved before the tree was released.
					uint nextTree = Singleton<TreeManager>.instance.m_trees.m_buffer[tree].m_nextGridTree;
					Singleton<TreeManager>.instance.ReleaseTree(tree);
					tree = nextTree;
				}
			}
		}
	}

	/// <summary>
	/// Paints one id, or 0 to erase, along the segment from startPosition to endPosition on the
	/// grid chosen by layer. Cells get an alpha that fades over two cells at the brush edge. Up to
	/// ten smoothing passes then keep neighbouring alphas within 120 of each other, and the manager
	/// is told which box changed. When notOverride is true, the id only takes alpha that other ids
	/// leave free.
	/// </summary>
	public static void ApplyBrush(Layer layer, byte districtOrPark, float brushRadius, Vector3 startPosition, Vector3 endPosition, bool notOverride = false)
	{
		GameAreaManager gameAreaManager = Singleton<GameAreaManager>.instance;
		DistrictManager.Cell[] cells;
		if ((layer & Layer.Districts) != 0)
		{
			cells = Singleton<DistrictManager>.instance.m_districtGrid;
		}
		else
		{
			if ((layer & Layer.Parks) == 0)
			{
				return;
			}
			cells = Singleton<DistrictManager>.instance.m_parkGrid;
		}
		float cellSize = DistrictManager.DISTRICTGRID_CELL_SIZE;
		int resolution = DistrictManager.DISTRICTGRID_RESOLUTION;
		// The -100000 sentinel from the tool falls below -50000, so the segment collapses to a
		// single point.
		if (startPosition.x < -50000f)
		{
			startPosition = endPosition;
		}
		// Heights are dropped so every distance is measured on the ground plane.
		startPosition.y = 0f;
		endPosition.y = 0f;
		Vector3 minPosition = Vector3.Min(startPosition, endPosition);
		Vector3 maxPosition = Vector3.Max(startPosition, endPosition);
		// Box of grid cells the brush can reach along the segment, clamped to the grid.
		int minX = Mathf.Max((int)((minPosition.x - brushRadius) / cellSize + (float)(resolution * 0.5f)), 0);
		int minZ = Mathf.Max((int)((minPosition.z - brushRadius) / cellSize + (float)(resolution * 0.5f)), 0);
		int maxX = Mathf.Min((int)((maxPosition.x + brushRadius) / cellSize + (float)(resolution * 0.5f)), resolution - 1);
		int maxZ = Mathf.Min((int)((maxPosition.z + brushRadius) / cellSize + (float)(resolution * 0.5f)), resolution - 1);
		int changedMinX = resolution;
		int changedMaxX = -1;
		int changedMinZ = resolution;
		int changedMaxZ = -1;
		for (int i = minZ; i <= maxZ; i++)
		{
			for (int j = minX; j <= maxX; j++)
			{
				Vector3 center = new Vector3(((float)j - (float)resolution * 0.5f + 0.5f) * cellSize, 0f, ((float)i - (float)resolution * 0.5f + 0.5f) * cellSize);
				Vector3 position = center;
				// Only cells for which ClampPoint returns true are painted. The distance it moved
				// the center then acts as an extra distance, fading cells near the area boundary.
				if (gameAreaManager.ClampPoint(ref position))
				{
					// Both distances are measured from the brush edge. A cell center one cellSize
					// inside the radius gets a distance of -cellSize and a strength of 0.5, which
					// gives alpha 128; two or more cells inside gives 256, clamped to 255.
					float segmentDistance = Mathf.Sqrt(global::ColossalFramework.Math.Segment3.DistanceSqr(startPosition, endPosition, center)) - brushRadius + cellSize * 2f;
					float clampDistance = Vector3.Distance(position, center);
					float distance = Mathf.Max(segmentDistance, clampDistance) - cellSize * 2f;
					float strength = Mathf.Clamp01((0f - distance) / (cellSize * 2f));
					if (!(strength == 0f))
					{
						int alpha = Mathf.Clamp((int)(256f * strength), 0, 255);
						bool changed;
						// When painting a nonzero id into a cell whose center was moved by more
						// than one unit, the cell is overwritten outright by ForceDistrictAlpha.
						// Otherwise SetDistrictAlpha raises the id's alpha to at least the brush
						// value.
						if (clampDistance > 1f && districtOrPark != 0)
						{
							changed = ForceDistrictAlpha(j, i, layer, districtOrPark, alpha, 255);
						}
						else
						{
							changed = SetDistrictAlpha(j, i, layer, districtOrPark, alpha, 255, notOverride);
						}
						if (changed)
						{
							changedMinX = Mathf.Min(changedMinX, j);
							changedMaxX = Mathf.Max(changedMaxX, j);
							changedMinZ = Mathf.Min(changedMinZ, i);
							changedMaxZ = Mathf.Max(changedMaxZ, i);
						}
					}
				}
			}
		}
		int areaMinX = changedMinX;
		int areaMaxX = changedMaxX;
		int areaMinZ = changedMinZ;
		int areaMaxZ = changedMaxZ;
		// Each pass revisits the box of cells that changed in the previous pass, grown by one
		// cell. The total area touched across passes is reported at the end.
		int iteration = 0;
		bool anyChanged = false;
		do
		{
			minX = Mathf.Max(changedMinX - 1, 0);
			maxX = Mathf.Min(changedMaxX + 1, resolution - 1);
			minZ = Mathf.Max(changedMinZ - 1, 0);
			maxZ = Mathf.Min(changedMaxZ + 1, resolution - 1);
			changedMinX = resolution;
			changedMaxX = -1;
			changedMinZ = resolution;
			changedMaxZ = -1;
			anyChanged = false;
			for (int k = minZ; k <= maxZ; k++)
			{
				for (int l = minX; l <= maxX; l++)
				{
					DistrictManager.Cell cell = cells[k * resolution + l];
					bool containsTarget = false;
					bool cellChanged = false;
					if (cell.m_alpha1 != 0)
					{
						bool isTarget1 = (cell.m_district1 == districtOrPark);
						CheckNeighbourCells(l, k, layer, cell.m_district1, out int neighbourMin1, out int neighbourMax1);
						// Rule for each slot: another id is capped at 120 below its strongest
						// neighbour, and the painted id is raised to 120 above its weakest
						// neighbour. For example, a target at 50 whose neighbours are all at least
						// 200 rises to min(255, 320) = 255.
						if (!isTarget1 && Mathf.Min(cell.m_alpha1 + 120, 255) > neighbourMax1)
						{
							cellChanged = (cellChanged || SetDistrictAlpha(l, k, layer, cell.m_district1, 0, Mathf.Max(0, neighbourMax1 - 120), notOverride));
						}
						else if (isTarget1 && Mathf.Max(cell.m_alpha1 - 120, 0) < neighbourMin1)
						{
							cellChanged = (cellChanged || SetDistrictAlpha(l, k, layer, cell.m_district1, Mathf.Min(255, neighbourMin1 + 120), 255, notOverride));
						}
						if (isTarget1)
						{
							containsTarget = true;
						}
					}
					if (cell.m_alpha2 != 0)
					{
						bool isTarget2 = (cell.m_district2 == districtOrPark);
						CheckNeighbourCells(l, k, layer, cell.m_district2, out int neighbourMin2, out int neighbourMax2);
						if (!isTarget2 && Mathf.Min(cell.m_alpha2 + 120, 255) > neighbourMax2)
						{
							cellChanged = (cellChanged || SetDistrictAlpha(l, k, layer, cell.m_district2, 0, Mathf.Max(0, neighbourMax2 - 120), notOverride));
						}
						else if (isTarget2 && Mathf.Max(cell.m_alpha2 - 120, 0) < neighbourMin2)
						{
							cellChanged = (cellChanged || SetDistrictAlpha(l, k, layer, cell.m_district2, Mathf.Min(255, neighbourMin2 + 120), 255, notOverride));
						}
						if (isTarget2)
						{
							containsTarget = true;
						}
					}
					if (cell.m_alpha3 != 0)
					{
						bool isTarget3 = (cell.m_district3 == districtOrPark);
						CheckNeighbourCells(l, k, layer, cell.m_district3, out int neighbourMin3, out int neighbourMax3);
						if (!isTarget3 && Mathf.Min(cell.m_alpha3 + 120, 255) > neighbourMax3)
						{
							cellChanged = (cellChanged || SetDistrictAlpha(l, k, layer, cell.m_district3, 0, Mathf.Max(0, neighbourMax3 - 120), notOverride));
						}
						else if (isTarget3 && Mathf.Max(cell.m_alpha3 - 120, 0) < neighbourMin3)
						{
							cellChanged = (cellChanged || SetDistrictAlpha(l, k, layer, cell.m_district3, Mathf.Min(255, neighbourMin3 + 120), 255, notOverride));
						}
						if (isTarget3)
						{
							containsTarget = true;
						}
					}
					if (cell.m_alpha4 != 0)
					{
						bool isTarget4 = (cell.m_district4 == districtOrPark);
						CheckNeighbourCells(l, k, layer, cell.m_district4, out int neighbourMin4, out int neighbourMax4);
						if (!isTarget4 && Mathf.Min(cell.m_alpha4 + 120, 255) > neighbourMax4)
						{
							cellChanged = (cellChanged || SetDistrictAlpha(l, k, layer, cell.m_district4, 0, Mathf.Max(0, neighbourMax4 - 120), notOverride));
						}
						else if (isTarget4 && Mathf.Max(cell.m_alpha4 - 120, 0) < neighbourMin4)
						{
							cellChanged = (cellChanged || SetDistrictAlpha(l, k, layer, cell.m_district4, Mathf.Min(255, neighbourMin4 + 120), 255, notOverride));
						}
						if (isTarget4)
						{
							containsTarget = true;
						}
					}
					// A cell without the id gains it when every neighbour has some of it, which
					// fills holes in the painted area.
					if (!containsTarget)
					{
						CheckNeighbourCells(l, k, layer, districtOrPark, out int targetMin, out int _);
						if (0 < targetMin)
						{
							cellChanged = (cellChanged || SetDistrictAlpha(l, k, layer, districtOrPark, Mathf.Min(255, targetMin + 120), 255, notOverride));
						}
					}
					if (cellChanged)
					{
						changedMinX = Mathf.Min(changedMinX, l);
						changedMaxX = Mathf.Max(changedMaxX, l);
						changedMinZ = Mathf.Min(changedMinZ, k);
						changedMaxZ = Mathf.Max(changedMaxZ, k);
						anyChanged = true;
					}
				}
			}
			areaMinX = Mathf.Min(areaMinX, changedMinX);
			areaMaxX = Mathf.Max(areaMaxX, changedMaxX);
			areaMinZ = Mathf.Min(areaMinZ, changedMinZ);
			areaMaxZ = Mathf.Max(areaMaxZ, changedMaxZ);
			// Smoothing stops after a pass with no change, or after ten passes at most.
			iteration++;
		}
		while (iteration < 10 && anyChanged);
		// Compared for equality, so only exactly Layer.Districts calls AreaModified; any other
		// value calls ParksAreaModified.
		if (layer == Layer.Districts)
		{
			Singleton<DistrictManager>.instance.AreaModified(areaMinX, areaMinZ, areaMaxX, areaMaxZ, fullUpdate: true);
			Singleton<DistrictManager>.instance.m_districtsNotUsed.Disable();
		}
		else
		{
			Singleton<DistrictManager>.instance.ParksAreaModified(areaMinX, areaMinZ, areaMaxX, areaMaxZ, fullUpdate: true);
		}
	}

	/// <summary>
	/// Replaces the cell with the id alone: the id's existing alpha is clamped into [min, max], and
	/// the remainder goes to an empty slot 2. Called with (alpha, 255), the id keeps the larger of
	/// its old and new alpha, so an existing 100 and a brush of 200 give 200 and 55. Returns true
	/// only when the cell differs and was written.
	/// </summary>
	private static bool ForceDistrictAlpha(int x, int z, Layer layer, byte districtOrPark, int min, int max)
	{
		int resolution = DistrictManager.DISTRICTGRID_RESOLUTION;
		DistrictManager.Cell[] cells;
		if ((layer & Layer.Districts) != 0)
		{
			cells = Singleton<DistrictManager>.instance.m_districtGrid;
		}
		else
		{
			if ((layer & Layer.Parks) == 0)
			{
				return false;
			}
			cells = Singleton<DistrictManager>.instance.m_parkGrid;
		}
		DistrictManager.Cell cell = cells[z * resolution + x];
		int alpha = GetAlpha(ref cell, districtOrPark);
		alpha = Mathf.Clamp(alpha, min, max);
		DistrictManager.Cell newCell = new DistrictManager.Cell
		{
			m_district1 = districtOrPark,
			m_district2 = 0,
			m_alpha1 = (byte)alpha,
			m_alpha2 = (byte)(255 - alpha)
		};
		if (((newCell.m_alpha1 != cell.m_alpha1 || newCell.m_alpha2 != cell.m_alpha2) || newCell.m_alpha3 != cell.m_alpha3) || newCell.m_alpha4 != cell.m_alpha4 || newCell.m_district1 != cell.m_district1 || newCell.m_district2 != cell.m_district2 || newCell.m_district3 != cell.m_district3 || newCell.m_district4 != cell.m_district4)
		{
			if ((layer & Layer.Districts) != 0)
			{
				Singleton<DistrictManager>.instance.ModifyCell(x, z, newCell);
				return true;
			}
			if ((layer & Layer.Parks) != 0)
			{
				Singleton<DistrictManager>.instance.ModifyParkCell(x, z, newCell);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Clamps the id's alpha in the cell into [min, max], normalizes the other slots and writes the
	/// cell. It returns true only if something changed. If the id is absent and min is above zero,
	/// the id takes over the weakest slot.
	/// </summary>
	private static bool SetDistrictAlpha(int x, int z, Layer layer, byte districtOrPark, int min, int max, bool notOverride)
	{
		int resolution = DistrictManager.DISTRICTGRID_RESOLUTION;
		DistrictManager.Cell[] cells;
		if ((layer & Layer.Districts) != 0)
		{
			cells = Singleton<DistrictManager>.instance.m_districtGrid;
		}
		else
		{
			if ((layer & Layer.Parks) == 0)
			{
				return false;
			}
			cells = Singleton<DistrictManager>.instance.m_parkGrid;
		}
		DistrictManager.Cell cell = cells[z * resolution + x];
		// With notOverride, other ids keep their share: another id at alpha 200 lowers max to 55,
		// and min is pulled down to 55 as well.
		if (notOverride)
		{
			if (cell.m_district1 != 0 && cell.m_district1 != districtOrPark)
			{
				max = Mathf.Max(0, max - cell.m_alpha1);
			}
			if (cell.m_district2 != 0 && cell.m_district2 != districtOrPark)
			{
				max = Mathf.Max(0, max - cell.m_alpha2);
			}
			if (cell.m_district3 != 0 && cell.m_district3 != districtOrPark)
			{
				max = Mathf.Max(0, max - cell.m_alpha3);
			}
			if (cell.m_district4 != 0 && cell.m_district4 != districtOrPark)
			{
				max = Mathf.Max(0, max - cell.m_alpha4);
			}
			min = Math.Min(min, max);
		}
		// Only the first slot holding the id is adjusted. The other slots are then scaled down by
		// Normalize so the cell's total stays within 255.
		if (cell.m_district1 == districtOrPark)
		{
			int alpha1 = Mathf.Clamp(cell.m_alpha1, min, max);
			if (alpha1 != cell.m_alpha1)
			{
				cell.m_alpha1 = (byte)alpha1;
				Normalize(ref cell, 1);
				if ((layer & Layer.Districts) != 0)
				{
					Singleton<DistrictManager>.instance.ModifyCell(x, z, cell);
				}
				else if ((layer & Layer.Parks) != 0)
				{
					Singleton<DistrictManager>.instance.ModifyParkCell(x, z, cell);
				}
				return true;
			}
		}
		else if (cell.m_district2 == districtOrPark)
		{
			int alpha2 = Mathf.Clamp(cell.m_alpha2, min, max);
			if (alpha2 != cell.m_alpha2)
			{
				cell.m_alpha2 = (byte)alpha2;
				Normalize(ref cell, 2);
				if ((layer & Layer.Districts) != 0)
				{
					Singleton<DistrictManager>.instance.ModifyCell(x, z, cell);
				}
				else if ((layer & Layer.Parks) != 0)
				{
					Singleton<DistrictManager>.instance.ModifyParkCell(x, z, cell);
				}
				return true;
			}
		}
		else if (cell.m_district3 == districtOrPark)
		{
			int alpha3 = Mathf.Clamp(cell.m_alpha3, min, max);
			if (alpha3 != cell.m_alpha3)
			{
				cell.m_alpha3 = (byte)alpha3;
				Normalize(ref cell, 3);
				if ((layer & Layer.Districts) != 0)
				{
					Singleton<DistrictManager>.instance.ModifyCell(x, z, cell);
				}
				else if ((layer & Layer.Parks) != 0)
				{
					Singleton<DistrictManager>.instance.ModifyParkCell(x, z, cell);
				}
				return true;
			}
		}
		else if (cell.m_district4 == districtOrPark)
		{
			int alpha4 = Mathf.Clamp(cell.m_alpha4, min, max);
			if (alpha4 != cell.m_alpha4)
			{
				cell.m_alpha4 = (byte)alpha4;
				Normalize(ref cell, 4);
				if ((layer & Layer.Districts) != 0)
				{
					Singleton<DistrictManager>.instance.ModifyCell(x, z, cell);
				}
				else if ((layer & Layer.Parks) != 0)
				{
					Singleton<DistrictManager>.instance.ModifyParkCell(x, z, cell);
				}
				return true;
			}
		}
		else if (min > 0)
		{
			// Looks for the slot with the smallest alpha; on ties the lowest slot index wins, so
			// alphas of 255, 0, 0, 0 pick slot 2.
			int lowestAlpha = 256;
			int lowestIndex = -1;
			if (cell.m_alpha1 < lowestAlpha)
			{
				lowestAlpha = cell.m_alpha1;
				lowestIndex = 1;
			}
			if (cell.m_alpha2 < lowestAlpha)
			{
				lowestAlpha = cell.m_alpha2;
				lowestIndex = 2;
			}
			if (cell.m_alpha3 < lowestAlpha)
			{
				lowestAlpha = cell.m_alpha3;
				lowestIndex = 3;
			}
			if (cell.m_alpha4 < lowestAlpha)
			{
				lowestAlpha = cell.m_alpha4;
				lowestIndex = 4;
			}
			// A slot is taken over only if its alpha does not exceed min, so a cell whose four
			// slots are all stronger keeps its ids.
			if (lowestAlpha <= min)
			{
				if (lowestIndex == 1)
				{
					cell.m_district1 = districtOrPark;
					cell.m_alpha1 = (byte)min;
					Normalize(ref cell, 1);
					if ((layer & Layer.Districts) != 0)
					{
						Singleton<DistrictManager>.instance.ModifyCell(x, z, cell);
					}
					else if ((layer & Layer.Parks) != 0)
					{
						Singleton<DistrictManager>.instance.ModifyParkCell(x, z, cell);
					}
					return true;
				}
				if (lowestIndex == 2)
				{
					cell.m_district2 = districtOrPark;
					cell.m_alpha2 = (byte)min;
					Normalize(ref cell, 2);
					if ((layer & Layer.Districts) != 0)
					{
						Singleton<DistrictManager>.instance.ModifyCell(x, z, cell);
					}
					else if ((layer & Layer.Parks) != 0)
					{
						Singleton<DistrictManager>.instance.ModifyParkCell(x, z, cell);
					}
					return true;
				}
				if (lowestIndex == 3)
				{
					cell.m_district3 = districtOrPark;
					cell.m_alpha3 = (byte)min;
					Normalize(ref cell, 3);
					if ((layer & Layer.Districts) != 0)
					{
						Singleton<DistrictManager>.instance.ModifyCell(x, z, cell);
					}
					else if ((layer & Layer.Parks) != 0)
					{
						Singleton<DistrictManager>.instance.ModifyParkCell(x, z, cell);
					}
					return true;
				}
				if (lowestIndex == 4)
				{
					cell.m_district4 = districtOrPark;
					cell.m_alpha4 = (byte)min;
					Normalize(ref cell, 4);
					if ((layer & Layer.Districts) != 0)
					{
						Singleton<DistrictManager>.instance.ModifyCell(x, z, cell);
					}
					else if ((layer & Layer.Parks) != 0)
					{
						Singleton<DistrictManager>.instance.ModifyParkCell(x, z, cell);
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Scales every slot except ignoreIndex so the others fit in what the pinned slot leaves of
	/// 255. With a pinned 200 and others at 100 and 55, the remaining 55 gives 100 * 55 / 155 = 35
	/// and 55 * 55 / 155 = 19. Truncation can leave the sum slightly below 255.
	/// </summary>
	private static void Normalize(ref DistrictManager.Cell cell, int ignoreIndex)
	{
		int otherTotal = 0;
		if (ignoreIndex != 1)
		{
			otherTotal += cell.m_alpha1;
		}
		if (ignoreIndex != 2)
		{
			otherTotal += cell.m_alpha2;
		}
		if (ignoreIndex != 3)
		{
			otherTotal += cell.m_alpha3;
		}
		if (ignoreIndex != 4)
		{
			otherTotal += cell.m_alpha4;
		}
		if (otherTotal != 0)
		{
			int remaining = 255;
			if (ignoreIndex == 1)
			{
				remaining -= cell.m_alpha1;
			}
			if (ignoreIndex == 2)
			{
				remaining -= cell.m_alpha2;
			}
			if (ignoreIndex == 3)
			{
				remaining -= cell.m_alpha3;
			}
			if (ignoreIndex == 4)
			{
				remaining -= cell.m_alpha4;
			}
			if (otherTotal > remaining)
			{
				if (ignoreIndex != 1)
				{
					cell.m_alpha1 = (byte)(cell.m_alpha1 * remaining / otherTotal);
				}
				if (ignoreIndex != 2)
				{
					cell.m_alpha2 = (byte)(cell.m_alpha2 * remaining / otherTotal);
				}
				if (ignoreIndex != 3)
				{
					cell.m_alpha3 = (byte)(cell.m_alpha3 * remaining / otherTotal);
				}
				if (ignoreIndex != 4)
				{
					cell.m_alpha4 = (byte)(cell.m_alpha4 * remaining / otherTotal);
				}
			}
		}
	}

	/// <summary>
	/// Returns the smallest and largest alpha of the id across the up to eight neighbours of (x,
	/// z), skipping neighbours off the grid. If the layer has neither bit, it returns 255 and 0.
	/// </summary>
	private static void CheckNeighbourCells(int x, int z, Layer layer, byte districtOrPark, out int min, out int max)
	{
		min = 255;
		max = 0;
		int resolution = DistrictManager.DISTRICTGRID_RESOLUTION;
		DistrictManager.Cell[] cells;
		if ((layer & Layer.Districts) != 0)
		{
			cells = Singleton<DistrictManager>.instance.m_districtGrid;
		}
		else
		{
			if ((layer & Layer.Parks) == 0)
			{
				return;
			}
			cells = Singleton<DistrictManager>.instance.m_parkGrid;
		}
		if (z > 0)
		{
			if (x > 0)
			{
				DistrictManager.Cell topLeft = cells[(z - 1) * resolution + x - 1];
				int alphaTopLeft = GetAlpha(ref topLeft, districtOrPark);
				min = Mathf.Min(min, alphaTopLeft);
				max = Mathf.Max(max, alphaTopLeft);
			}
			DistrictManager.Cell top = cells[(z - 1) * resolution + x];
			int alphaTop = GetAlpha(ref top, districtOrPark);
			min = Mathf.Min(min, alphaTop);
			max = Mathf.Max(max, alphaTop);
			if (x < resolution - 1)
			{
				DistrictManager.Cell topRight = cells[(z - 1) * resolution + x + 1];
				int alphaTopRight = GetAlpha(ref topRight, districtOrPark);
				min = Mathf.Min(min, alphaTopRight);
				max = Mathf.Max(max, alphaTopRight);
			}
		}
		if (x > 0)
		{
			DistrictManager.Cell left = cells[z * resolution + x - 1];
			int alphaLeft = GetAlpha(ref left, districtOrPark);
			min = Mathf.Min(min, alphaLeft);
			max = Mathf.Max(max, alphaLeft);
		}
		if (x < resolution - 1)
		{
			DistrictManager.Cell right = cells[z * resolution + x + 1];
			int alphaRight = GetAlpha(ref right, districtOrPark);
			min = Mathf.Min(min, alphaRight);
			max = Mathf.Max(max, alphaRight);
		}
		// The bottom row has no lower neighbours.
		if (z >= resolution - 1)
		{
			return;
		}
		if (x > 0)
		{
			DistrictManager.Cell bottomLeft = cells[(z + 1) * resolution + x - 1];
			int alphaBottomLeft = GetAlpha(ref bottomLeft, districtOrPark);
			min = Mathf.Min(min, alphaBottomLeft);
			max = Mathf.Max(max, alphaBottomLeft);
		}
		DistrictManager.Cell bottom = cells[(z + 1) * resolution + x];
		int alphaBottom = GetAlpha(ref bottom, districtOrPark);
		min = Mathf.Min(min, alphaBottom);
		max = Mathf.Max(max, alphaBottom);
		if (x < resolution - 1)
		{
			DistrictManager.Cell bottomRight = cells[(z + 1) * resolution + x + 1];
			int alphaBottomRight = GetAlpha(ref bottomRight, districtOrPark);
			min = Mathf.Min(min, alphaBottomRight);
			max = Mathf.Max(max, alphaBottomRight);
		}
	}

	/// <summary>
	/// Alpha of the first slot holding the id, or 0 if no slot does. Id 0 matches empty slots.
	/// </summary>
	private static int GetAlpha(ref DistrictManager.Cell cell, byte districtOrPark)
	{
		if (cell.m_district1 == districtOrPark)
		{
			return cell.m_alpha1;
		}
		if (cell.m_district2 == districtOrPark)
		{
			return cell.m_alpha2;
		}
		if (cell.m_district3 == districtOrPark)
		{
			return cell.m_alpha3;
		}
		if (cell.m_district4 == districtOrPark)
		{
			return cell.m_alpha4;
		}
		return 0;
	}

	/// <summary>
	/// Merges the general error from SimulationStep with the landscaping error from the airport
	/// path.
	/// </summary>
	public override ToolBase.ToolErrors GetErrors()
	{
		return m_errors | m_landscapingErrors;
	}
}
