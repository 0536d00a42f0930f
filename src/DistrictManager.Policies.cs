/*
 * Manages district and park policies, names, name-label placement and redraw bookkeeping for the
 * district manager. Policy changes write per-slot flags into m_districts or m_parks and fire
 * EventPoliciesChanged. They then compute the affected grid rectangle, add it to the dirty
 * rectangle under m_modifyLock, and rerun name-label placement. Label placement does a
 * breadth-first pass over a district or park grid, storing results in m_tempData and the shared
 * distance and index buffers. Each caller reads m_tempData straight after its own grid pass,
 * because the next pass overwrites it. RayCast then hit-tests the stored label positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ColossalFramework;
using ColossalFramework.Math;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using UnityEngine;

public partial class DistrictManager : SimulationManagerBase<DistrictManager, DistrictProperties>, ISimulationManager, IRenderableManager
{
	/// <summary>
	/// Encodes bits 0–3 of the id into the R, G, B and A channels. A set bit raises its channel to
	/// at least alpha, and a clear bit caps it at 255 - alpha. For example, district 5 (binary
	/// 0101) with alpha 200 gives r ≥ 200, g ≤ 55, b ≥ 200 and a ≤ 55.
	/// </summary>
	private void AddDistrictColor1(byte district, byte alpha, ref Color32 color1)
	{
		if ((district & 1) != 0)
		{
			color1.r = (byte)Mathf.Max(color1.r, alpha);
		}
		else
		{
			color1.r = (byte)Mathf.Min(color1.r, 255 - alpha);
		}
		if ((district & 2) != 0)
		{
			color1.g = (byte)Mathf.Max(color1.g, alpha);
		}
		else
		{
			color1.g = (byte)Mathf.Min(color1.g, 255 - alpha);
		}
		if ((district & 4) != 0)
		{
			color1.b = (byte)Mathf.Max(color1.b, alpha);
		}
		else
		{
			color1.b = (byte)Mathf.Min(color1.b, 255 - alpha);
		}
		if ((district & 8) != 0)
		{
			color1.a = (byte)Mathf.Max(color1.a, alpha);
		}
		else
		{
			color1.a = (byte)Mathf.Min(color1.a, 255 - alpha);
		}
	}

	/// <summary>
	/// Encodes bits 4–6 of the id into R, G and B, as AddDistrictColor1 does for the low bits. The
	/// A channel marks whether the policy is set on this district; slot 0 counts only when inArea
	/// is true. With policy None, A is always pushed toward low.
	/// </summary>
	private void AddDistrictColor2(byte district, DistrictPolicies.Policies policy, byte alpha, bool inArea, ref Color32 color2)
	{
		if ((district & 0x10) != 0)
		{
			color2.r = (byte)Mathf.Max(color2.r, alpha);
		}
		else
		{
			color2.r = (byte)Mathf.Min(color2.r, 255 - alpha);
		}
		if ((district & 0x20) != 0)
		{
			color2.g = (byte)Mathf.Max(color2.g, alpha);
		}
		else
		{
			color2.g = (byte)Mathf.Min(color2.g, 255 - alpha);
		}
		if ((district & 0x40) != 0)
		{
			color2.b = (byte)Mathf.Max(color2.b, alpha);
		}
		else
		{
			color2.b = (byte)Mathf.Min(color2.b, 255 - alpha);
		}
		if (policy != DistrictPolicies.Policies.None)
		{
			if (m_districts.m_buffer[district].IsPolicySet(policy) && (inArea || district != 0))
			{
				color2.a = (byte)Mathf.Max(color2.a, alpha);
			}
			else
			{
				color2.a = (byte)Mathf.Min(color2.a, 255 - alpha);
			}
		}
		else
		{
			color2.a = (byte)Mathf.Min(color2.a, 255 - alpha);
		}
	}

	/// <summary>
	/// The policy value packs a category in bits 5 and up and a bit index in bits 0–4. For example,
	/// value 37 selects category 1 and sets mask 1 &lt;&lt; 5 = 32 in that category's loaded set. A
	/// category not listed in the switch is ignored.
	/// </summary>
	public void LoadPolicy(DistrictPolicies.Policies policy)
	{
		switch ((DistrictPolicies.Types)((int)policy >> 5))
		{
		case DistrictPolicies.Types.Specialization:
			m_industryPoliciesLoaded |= (DistrictPolicies.Specialization)(1 << ((int)policy & 31));
			break;
		case DistrictPolicies.Types.Services:
			m_servicePoliciesLoaded |= (DistrictPolicies.Services)(1 << ((int)policy & 31));
			break;
		case DistrictPolicies.Types.Taxation:
			m_taxationPoliciesLoaded |= (DistrictPolicies.Taxation)(1 << ((int)policy & 31));
			break;
		case DistrictPolicies.Types.CityPlanning:
			m_cityPlanningPoliciesLoaded |= (DistrictPolicies.CityPlanning)(1 << ((int)policy & 31));
			break;
		case DistrictPolicies.Types.Special:
			m_specialPoliciesLoaded |= (DistrictPolicies.Special)(1 << ((int)policy & 31));
			break;
		case DistrictPolicies.Types.Event:
			m_eventPoliciesLoaded |= (DistrictPolicies.Event)(1 << ((int)policy & 31));
			break;
		case DistrictPolicies.Types.Park:
			m_parkPoliciesLoaded |= (DistrictPolicies.Park)(1 << ((int)policy & 31));
			break;
		}
	}

	/// <summary>
	/// Mirror of LoadPolicy: the same category and bit decoding, clearing the bit instead of
	/// setting it.
	/// </summary>
	public void UnloadPolicy(DistrictPolicies.Policies policy)
	{
		switch ((DistrictPolicies.Types)((int)policy >> 5))
		{
		case DistrictPolicies.Types.Specialization:
			m_industryPoliciesLoaded &= (DistrictPolicies.Specialization)(~(1 << ((int)policy & 31)));
			break;
		case DistrictPolicies.Types.Services:
			m_servicePoliciesLoaded &= (DistrictPolicies.Services)(~(1 << ((int)policy & 31)));
			break;
		case DistrictPolicies.Types.Taxation:
			m_taxationPoliciesLoaded &= (DistrictPolicies.Taxation)(~(1 << ((int)policy & 31)));
			break;
		case DistrictPolicies.Types.CityPlanning:
			m_cityPlanningPoliciesLoaded &= (DistrictPolicies.CityPlanning)(~(1 << ((int)policy & 31)));
			break;
		case DistrictPolicies.Types.Special:
			m_specialPoliciesLoaded &= (DistrictPolicies.Special)(~(1 << ((int)policy & 31)));
			break;
		case DistrictPolicies.Types.Event:
			m_eventPoliciesLoaded &= (DistrictPolicies.Event)(~(1 << ((int)policy & 31)));
			break;
		case DistrictPolicies.Types.Park:
			m_parkPoliciesLoaded &= (DistrictPolicies.Park)(~(1 << ((int)policy & 31)));
			break;
		}
	}

	public void OnAcademicYearEnded()
	{
		// The list is rebuilt on every call and later read by the dispatched UI delegate. The
		// delegate reads the field when it runs, not a snapshot taken here.
		m_activeCampusAreas.Clear();
		for (byte b = 0; b < m_parks.m_buffer.Length; b = (byte)(b + 1))
		{
			// Only areas in use that are campuses and have a main gate take part in the year-end
			// step and the report.
			if (m_parks.m_buffer[b].m_flags != 0 && m_parks.m_buffer[b].IsCampus && m_parks.m_buffer[b].m_mainGate != 0)
			{
				m_parks.m_buffer[b].OnAcademicYearEnded(b);
				m_activeCampusAreas.Add(b);
			}
		}
		// Panel work is posted through the dispatcher rather than done inline on the calling
		// thread.
		ThreadHelper.dispatcher.Dispatch(delegate
		{
			UIView.library.Get<AcademicYearReportPanel>("AcademicYearReportPanel").PopupPanel(m_activeCampusAreas, 0, false);
			CampusWorldInfoPanel campusWorldInfoPanel = UIView.library.Get<CampusWorldInfoPanel>("CampusWorldInfoPanel");
			if (campusWorldInfoPanel.component.isVisible)
			{
				campusWorldInfoPanel.OnAcademicYearEnded();
			}
		});
	}

	public bool CheckLimits()
	{
		// At 127 or more existing districts no new one may be created.
		if (m_districtCount >= 127)
		{
			return false;
		}
		return true;
	}

	public bool CheckParkLimits()
	{
		if (m_parkCount >= 127)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Coroutine-style setter that yields one bool. It yields false for slot 0 or an unused slot,
	/// and true otherwise, even when nothing changed.
	/// </summary>
	public IEnumerator<bool> SetDistrictName(int district, string name)
	{
		bool result = false;
		District.Flags flags = m_districts.m_buffer[district].m_flags;
		if (district != 0 && flags != 0)
		{
			// An empty name, or one equal to the generated default, is treated as a request to
			// drop the custom name.
			if (!string.IsNullOrEmpty(name) && name != GenerateName(district))
			{
				m_districts.m_buffer[district].m_flags = (flags | District.Flags.CustomName);
				InstanceID id = default(InstanceID);
				id.District = (byte)district;
				Singleton<InstanceManager>.instance.SetName(id, name);
				Singleton<GuideManager>.instance.m_renameNotUsed.Disable();
				NamesModified();
			}
			else if ((flags & District.Flags.CustomName) != 0)
			{
				m_districts.m_buffer[district].m_flags = (flags & ~District.Flags.CustomName);
				InstanceID id2 = default(InstanceID);
				id2.District = (byte)district;
				Singleton<InstanceManager>.instance.SetName(id2, null);
				NamesModified();
			}
			result = true;
		}
		yield return result;
	}

	/// <summary>
	/// Same protocol as SetDistrictName, applied to park slots and their generated names.
	/// </summary>
	public IEnumerator<bool> SetParkName(int park, string name)
	{
		bool result = false;
		DistrictPark.Flags flags = m_parks.m_buffer[park].m_flags;
		if (park != 0 && flags != 0)
		{
			if (!string.IsNullOrEmpty(name) && name != GenerateParkName(park))
			{
				m_parks.m_buffer[park].m_flags = (flags | DistrictPark.Flags.CustomName);
				InstanceID id = default(InstanceID);
				id.Park = (byte)park;
				Singleton<InstanceManager>.instance.SetName(id, name);
				Singleton<GuideManager>.instance.m_renameNotUsed.Disable();
				ParkNamesModified();
			}
			else if ((flags & DistrictPark.Flags.CustomName) != 0)
			{
				m_parks.m_buffer[park].m_flags = (flags & ~DistrictPark.Flags.CustomName);
				InstanceID id2 = default(InstanceID);
				id2.Park = (byte)park;
				Singleton<InstanceManager>.instance.SetName(id2, null);
				ParkNamesModified();
			}
			result = true;
		}
		yield return result;
	}

	public void AreaModified(int minX, int minZ, int maxX, int maxZ, bool fullUpdate)
	{
		// Spins until the lock is obtained; each attempt waits up to the synchronize timeout.
		while (!Monitor.TryEnter(m_modifyLock, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			// Grows the pending dirty rectangle to the union with the new one. A full update, once
			// requested, stays requested until the rectangle is consumed.
			m_districtsModifiedX1 = Mathf.Min(m_districtsModifiedX1, minX);
			m_districtsModifiedZ1 = Mathf.Min(m_districtsModifiedZ1, minZ);
			m_districtsModifiedX2 = Mathf.Max(m_districtsModifiedX2, maxX);
			m_districtsModifiedZ2 = Mathf.Max(m_districtsModifiedZ2, maxZ);
			m_fullDistrictsUpdate = (m_fullDistrictsUpdate || fullUpdate);
		}
		finally
		{
			Monitor.Exit(m_modifyLock);
		}
	}

	/// <summary>
	/// Park counterpart of AreaModified. It has its own rectangle and flag but shares m_modifyLock.
	/// </summary>
	public void ParksAreaModified(int minX, int minZ, int maxX, int maxZ, bool fullUpdate)
	{
		while (!Monitor.TryEnter(m_modifyLock, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			m_parksModifiedX1 = Mathf.Min(m_parksModifiedX1, minX);
			m_parksModifiedZ1 = Mathf.Min(m_parksModifiedZ1, minZ);
			m_parksModifiedX2 = Mathf.Max(m_parksModifiedX2, maxX);
			m_parksModifiedZ2 = Mathf.Max(m_parksModifiedZ2, maxZ);
			m_fullParksUpdate = (m_fullParksUpdate || fullUpdate);
		}
		finally
		{
			Monitor.Exit(m_modifyLock);
		}
	}

	public bool RayCast(Segment3 ray, Vector3 rayRight, out Vector3 hit, out byte district, out byte park)
	{
		// Flattens the camera's right vector onto the XZ plane and builds its perpendicular. Label
		// offsets are then measured along the label's screen-aligned width and height axes.
		Vector3 normalized = new Vector3(rayRight.x, 0f, rayRight.z).normalized;
		Vector3 forward = new Vector3(0f - normalized.z, 0f, normalized.x);
		float rayLength = ray.Length();
		district = 0;
		park = 0;
		hit = Vector3.zero;
		// bestT carries over from the district loop into the park loop. A park label replaces a
		// district hit only if the ray crosses it strictly earlier.
		float bestT = 1f;
		for (int i = 1; i < MAX_DISTRICT_COUNT; i++)
		{
			if (m_districts.m_buffer[i].m_flags != 0)
			{
				Vector3 nameLocation = m_districts.m_buffer[i].m_nameLocation;
				// Finds t where the ray's height equals the label height. Labels the ray never
				// reaches at that height, or reaches later than the current best, are skipped.
				if (!Segment1.Intersect(ray.a.y, ray.b.y, nameLocation.y, out var t) || !(t < bestT))
				{
					continue;
				}
				Vector3 offset = ray.Position(t) - nameLocation;
				// Rejects crossings more than 350 units (350² = 122500) from the label.
				if (offset.sqrMagnitude >= 122500f)
				{
					continue;
				}
				Vector2 nameSize = m_districts.m_buffer[i].m_nameSize;
				nameSize.x += 10f;
				nameSize.y += 10f;
				float distance = t * rayLength;
				// The hit box grows with distance along the ray. At 1000 units the scale is 0.45 +
				// 0.1 / 2 = 0.5, so a padded 100-wide label accepts |dx| < 25.
				float scale = distance * 0.00045f + 0.1f / (1f + distance * 0.001f);
				float dx = Mathf.Abs(Vector3.Dot(normalized, offset));
				float dz = Mathf.Abs(Vector3.Dot(forward, offset));
				if (dx < nameSize.x * scale * 0.5f && dz < nameSize.y * scale * 0.5f)
				{
					district = (byte)i;
					park = 0;
					hit = nameLocation;
					bestT = t;
				}
			}
		}
		for (int j = 1; j < MAX_DISTRICT_COUNT; j++)
		{
			if (m_parks.m_buffer[j].m_flags == 0)
			{
				continue;
			}
			Vector3 nameLocation2 = m_parks.m_buffer[j].m_nameLocation;
			if (!Segment1.Intersect(ray.a.y, ray.b.y, nameLocation2.y, out var t2) || !(t2 < bestT))
			{
				continue;
			}
			Vector3 offset2 = ray.Position(t2) - nameLocation2;
			if (offset2.sqrMagnitude >= 122500f)
			{
				continue;
			}
			Vector2 nameSize2 = m_parks.m_buffer[j].m_nameSize;
			nameSize2.x += 10f;
			nameSize2.y += 10f;
			float distance2 = t2 * rayLength;
			float scale2 = distance2 * 0.00045f + 0.1f / (1f + distance2 * 0.001f);
			float dx2 = Mathf.Abs(Vector3.Dot(normalized, offset2));
			float dz2 = Mathf.Abs(Vector3.Dot(forward, offset2));
			if (dx2 < nameSize2.x * scale2 * 0.5f && dz2 < nameSize2.y * scale2 * 0.5f)
			{
				district = 0;
				park = (byte)j;
				hit = nameLocation2;
				bestT = t2;
			}
		}
		// At most one of district and park is non-zero; hit is the label position, not the ray
		// point.
		return district != 0 || park != 0;
	}

	public void NamesModified()
	{
		// Must run directly after the grid pass, which fills m_tempData that this loop reads.
		NamesModified(m_districtGrid);
		for (int i = 0; i < MAX_DISTRICT_COUNT; i++)
		{
			ushort bestLocation = m_tempData[i].m_bestLocation;
			Vector3 nameLocation = default(Vector3);
			// Maps a 0–255 sample index to world space at 38.4 units per step, centred on the
			// origin. For example, x = 128 gives 19.2 * 128 * 2 - 4915.2 = 0. Slots the pass never
			// scored keep bestLocation 0, which lands at the -4915.2 corner.
			nameLocation.x = 19.2f * (float)(bestLocation & 0xFF) * 2f - 4915.2f;
			nameLocation.y = 0f;
			nameLocation.z = 19.2f * (float)(bestLocation >> 8) * 2f - 4915.2f;
			// Places the label on the smoothed terrain-or-water surface height.
			nameLocation.y = Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(nameLocation, timeLerp: false, 0f);
			m_districts.m_buffer[i].m_nameLocation = nameLocation;
		}
		m_namesModified = true;
	}

	public void ParkNamesModified()
	{
		// Reuses m_tempData, so it overwrites the district results left by NamesModified.
		NamesModified(m_parkGrid);
		for (int i = 0; i < MAX_DISTRICT_COUNT; i++)
		{
			ushort bestLocation = m_tempData[i].m_bestLocation;
			Vector3 nameLocation = default(Vector3);
			nameLocation.x = 19.2f * (float)(bestLocation & 0xFF) * 2f - 4915.2f;
			nameLocation.y = 0f;
			nameLocation.z = 19.2f * (float)(bestLocation >> 8) * 2f - 4915.2f;
			nameLocation.y = Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(nameLocation, timeLerp: false, 0f);
			m_parks.m_buffer[i].m_nameLocation = nameLocation;
		}
		m_namesModified = true;
	}

	/// <summary>
	/// Picks a label point per id on a 256×256 sampling of the grid. The grid is stepped two cells
	/// per column (xStep) and two 512-cell rows per sample row (zStep = 1024).
	/// </summary>
	private void NamesModified(Cell[] grid)
	{
		int length = m_distanceBuffer.Length;
		for (int i = 0; i < length; i++)
		{
			m_distanceBuffer[i] = 0;
		}
		for (int j = 0; j < MAX_DISTRICT_COUNT; j++)
		{
			m_tempData[j] = default(TempDistrictData);
		}
		int xStep = 2;
		int zStep = 1024;
		int readPos = 0;
		int writePos = 0;
		for (int k = 0; k < 256; k++)
		{
			for (int l = 0; l < 256; l++)
			{
				int cellIndex = k * zStep + l * xStep;
				byte district = grid[cellIndex].m_district1;
				// Seeds the flood fill with cells whose id is non-zero and which lie on the map
				// edge or differ from any four-way neighbour. Fully surrounded interior cells are
				// skipped for now, and id 0 is never seeded.
				if (district == 0 || (l != 0 && k != 0 && l != 255 && k != 255 && grid[cellIndex - zStep].m_district1 == district && grid[cellIndex - xStep].m_district1 == district && grid[cellIndex + xStep].m_district1 == district && grid[cellIndex + zStep].m_district1 == district))
				{
					continue;
				}
				int location = (k << 8) + l;
				m_distanceBuffer[location] = 1;
				m_indexBuffer[writePos] = (ushort)location;
				writePos = (writePos + 1) & 0xFFFF;
				// Sums the seed coordinates per id so their centroid can be found.
				m_tempData[district].m_averageX += l;
				m_tempData[district].m_averageZ += k;
				m_tempData[district].m_divider++;
			}
		}
		for (int m = 0; m < MAX_DISTRICT_COUNT; m++)
		{
			int divider = m_tempData[m].m_divider;
			if (divider != 0)
			{
				// Rounded integer mean. For example, a sum of 7 over 2 cells gives (7 + 1) / 2 =
				// 4.
				m_tempData[m].m_averageX = (m_tempData[m].m_averageX + (divider >> 1)) / divider;
				m_tempData[m].m_averageZ = (m_tempData[m].m_averageZ + (divider >> 1)) / divider;
			}
		}
		// Breadth-first flood inward from the seeds through the ring queue. A non-zero distance
		// marks a visited cell, so each cell is queued at most once and the distance counts steps
		// from the boundary plus one.
		while (readPos != writePos)
		{
			int current = m_indexBuffer[readPos];
			readPos = (readPos + 1) & 0xFFFF;
			int x = current & 0xFF;
			int z = current >> 8;
			int gridIndex = z * zStep + x * xStep;
			byte district2 = grid[gridIndex].m_district1;
			int dx = x - m_tempData[district2].m_averageX;
			int dz = z - m_tempData[district2].m_averageZ;
			// Favours cells deep inside the area and near the boundary centroid. Distance 1 scores
			// 131072 and distance 4 scores 229376, before subtracting the squared offset. The
			// squared offset is at most 2 * 255² = 130050, so every reached cell scores above the
			// initial best of 0 and every seeded id gets a location.
			int score = 262144 - 131072 / m_distanceBuffer[current] - dx * dx - dz * dz;
			if (score > m_tempData[district2].m_bestScore)
			{
				m_tempData[district2].m_bestScore = score;
				m_tempData[district2].m_bestLocation = (ushort)current;
			}
			// Neighbour indices step by 1 and 256 in sample space, and by xStep and zStep in the
			// grid. The spread stays within the same id, so it never crosses into another area.
			int neighbor = current - 1;
			if (x > 0 && m_distanceBuffer[neighbor] == 0 && grid[gridIndex - xStep].m_district1 == district2)
			{
				m_distanceBuffer[neighbor] = (ushort)(m_distanceBuffer[current] + 1);
				m_indexBuffer[writePos] = (ushort)neighbor;
				writePos = (writePos + 1) & 0xFFFF;
			}
			neighbor = current + 1;
			if (x < 255 && m_distanceBuffer[neighbor] == 0 && grid[gridIndex + xStep].m_district1 == district2)
			{
				m_distanceBuffer[neighbor] = (ushort)(m_distanceBuffer[current] + 1);
				m_indexBuffer[writePos] = (ushort)neighbor;
				writePos = (writePos + 1) & 0xFFFF;
			}
			neighbor = current - 256;
			if (z > 0 && m_distanceBuffer[neighbor] == 0 && grid[gridIndex - zStep].m_district1 == district2)
			{
				m_distanceBuffer[neighbor] = (ushort)(m_distanceBuffer[current] + 1);
				m_indexBuffer[writePos] = (ushort)neighbor;
				writePos = (writePos + 1) & 0xFFFF;
			}
			neighbor = current + 256;
			if (z < 255 && m_distanceBuffer[neighbor] == 0 && grid[gridIndex + zStep].m_district1 == district2)
			{
				m_distanceBuffer[neighbor] = (ushort)(m_distanceBuffer[current] + 1);
				m_indexBuffer[writePos] = (ushort)neighbor;
				writePos = (writePos + 1) & 0xFFFF;
			}
		}
	}

	public bool IsCityPolicySet(DistrictPolicies.Policies policy)
	{
		// Category 6 policies are read from park slot 0; all other categories from district slot
		// 0.
		if ((int)policy >> 5 == 6)
		{
			return m_parks.m_buffer[0].IsPolicySet(policy);
		}
		return m_districts.m_buffer[0].IsPolicySet(policy);
	}

	public void SetCityPolicy(DistrictPolicies.Policies policy)
	{
		if ((int)policy >> 5 == 6)
		{
			// A city-wide change applies to every slot, marks the whole 0–511 range dirty, and
			// recomputes every label.
			for (int i = 0; i < MAX_DISTRICT_COUNT; i++)
			{
				m_parks.m_buffer[i].SetPolicy(policy);
			}
			ParksAreaModified(0, 0, 511, 511, fullUpdate: false);
			ParkNamesModified();
		}
		else
		{
			for (int j = 0; j < MAX_DISTRICT_COUNT; j++)
			{
				m_districts.m_buffer[j].SetPolicy(policy);
			}
			AreaModified(0, 0, 511, 511, fullUpdate: false);
			NamesModified();
			// Category 0 policies skip the "policies not used" hint and the uniqueness check.
			if ((int)policy >> 5 != 0)
			{
				m_policiesNotUsed.Disable();
				CheckUniquePolicies();
			}
		}
		// Listeners are notified after all the flag and area updates above.
		if (EventPoliciesChanged != null)
		{
			EventPoliciesChanged(policy);
		}
	}

	public void UnsetCityPolicy(DistrictPolicies.Policies policy)
	{
		if ((int)policy >> 5 == 6)
		{
			for (int i = 0; i < MAX_DISTRICT_COUNT; i++)
			{
				m_parks.m_buffer[i].UnsetPolicy(policy);
			}
			ParksAreaModified(0, 0, 511, 511, fullUpdate: false);
			ParkNamesModified();
		}
		else
		{
			for (int j = 0; j < MAX_DISTRICT_COUNT; j++)
			{
				m_districts.m_buffer[j].UnsetPolicy(policy);
			}
			AreaModified(0, 0, 511, 511, fullUpdate: false);
			NamesModified();
			if ((int)policy >> 5 != 0)
			{
				// Unsetting does not re-enable the unused-policy hint.
				CheckUniquePolicies();
			}
		}
		if (EventPoliciesChanged != null)
		{
			EventPoliciesChanged(policy);
		}
	}

	/// <summary>
	/// Reads the flag on one district slot only; the city slot 0 is not consulted.
	/// </summary>
	public bool IsDistrictPolicySet(DistrictPolicies.Policies policy, byte district)
	{
		return m_districts.m_buffer[district].IsPolicySet(policy);
	}

	public bool IsParkPolicySet(DistrictPolicies.Policies policy, byte park)
	{
		return m_parks.m_buffer[park].IsPolicySet(policy);
	}

	public void SetDistrictPolicy(DistrictPolicies.Policies policy, byte district)
	{
		// Here listeners fire before the area is marked dirty, unlike the city-wide path.
		m_districts.m_buffer[district].SetPolicy(policy);
		if (EventPoliciesChanged != null)
		{
			EventPoliciesChanged(policy);
		}
		// If the district owns no cells, the sentinel box (10000, -10000) leaves the union in
		// AreaModified unchanged.
		GetDistrictArea(district, out var minX, out var minZ, out var maxX, out var maxZ);
		AreaModified(minX, minZ, maxX, maxZ, fullUpdate: false);
		NamesModified();
		if ((int)policy >> 5 == 0)
		{
			return;
		}
		m_policiesNotUsed.Disable();
		// The counter counts only non-category-0 sets. The achievement is attempted only when the
		// count first becomes 1, and only when achievements are not disabled; the unlock call is
		// dispatched rather than made here.
		if (++m_districtPoliciesSet == 1 && (Singleton<SimulationManager>.instance.m_metaData.m_disableAchievements != SimulationMetaData.MetaBool.True))
		{
			ThreadHelper.dispatcher.Dispatch(delegate
			{
				SteamHelper.UnlockAchievement("Lawmaker");
			});
		}
		CheckUniquePolicies();
	}

	public void SetParkPolicy(DistrictPolicies.Policies policy, byte park)
	{
		// Park policies skip the unused-policy hint, the counter and the uniqueness check.
		m_parks.m_buffer[park].SetPolicy(policy);
		if (EventPoliciesChanged != null)
		{
			EventPoliciesChanged(policy);
		}
		GetParkArea(park, out var minX, out var minZ, out var maxX, out var maxZ);
		ParksAreaModified(minX, minZ, maxX, maxZ, fullUpdate: false);
		ParkNamesModified();
	}

	public void UnsetDistrictPolicy(DistrictPolicies.Policies policy, byte district)
	{
		m_districts.m_buffer[district].UnsetPolicy(policy);
		if (EventPoliciesChanged != null)
		{
			EventPoliciesChanged(policy);
		}
		GetDistrictArea(district, out var minX, out var minZ, out var maxX, out var maxZ);
		AreaModified(minX, minZ, maxX, maxZ, fullUpdate: false);
		NamesModified();
		if ((int)policy >> 5 != 0)
		{
			CheckUniquePolicies();
		}
	}

	public void UnsetParkPolicy(DistrictPolicies.Policies policy, byte park)
	{
		m_parks.m_buffer[park].UnsetPolicy(policy);
		if (EventPoliciesChanged != null)
		{
			EventPoliciesChanged(policy);
		}
		GetParkArea(park, out var minX, out var minZ, out var maxX, out var maxZ);
		ParksAreaModified(minX, minZ, maxX, maxZ, fullUpdate: false);
		ParkNamesModified();
	}

	/// <summary>
	/// Returns the cell bounding box of every cell where any of the four layers holds the id with
	/// non-zero alpha. The else-if chain counts a cell once even when several layers match. If no
	/// cell matches, the result stays min = 10000 and max = -10000.
	/// </summary>
	public void GetDistrictArea(byte district, out int minX, out int minZ, out int maxX, out int maxZ)
	{
		minX = 10000;
		minZ = 10000;
		maxX = -10000;
		maxZ = -10000;
		for (int i = 0; i < DISTRICTGRID_RESOLUTION; i++)
		{
			for (int j = 0; j < DISTRICTGRID_RESOLUTION; j++)
			{
				int index = i * DISTRICTGRID_RESOLUTION + j;
				Cell cell = m_districtGrid[index];
				if (cell.m_alpha1 != 0 && cell.m_district1 == district)
				{
					if (j < minX)
					{
						minX = j;
					}
					if (i < minZ)
					{
						minZ = i;
					}
					if (j > maxX)
					{
						maxX = j;
					}
					if (i > maxZ)
					{
						maxZ = i;
					}
				}
				else if (cell.m_alpha2 != 0 && cell.m_district2 == district)
				{
					if (j < minX)
					{
						minX = j;
					}
					if (i < minZ)
					{
						minZ = i;
					}
					if (j > maxX)
					{
						maxX = j;
					}
					if (i > maxZ)
					{
						maxZ = i;
					}
				}
				else if (cell.m_alpha3 != 0 && cell.m_district3 == district)
				{
					if (j < minX)
					{
						minX = j;
					}
					if (i < minZ)
					{
						minZ = i;
					}
					if (j > maxX)
					{
						maxX = j;
					}
					if (i > maxZ)
					{
						maxZ = i;
					}
				}
				else if (cell.m_alpha4 != 0 && cell.m_district4 == district)
				{
					if (j < minX)
					{
						minX = j;
					}
					if (i < minZ)
					{
						minZ = i;
					}
					if (j > maxX)
					{
						maxX = j;
					}
					if (i > maxZ)
					{
						maxZ = i;
					}
				}
			}
		}
	}

	/// <summary>
	/// Same bounding-box scan as GetDistrictArea, run over m_parkGrid.
	/// </summary>
	public void GetParkArea(byte park, out int minX, out int minZ, out int maxX, out int maxZ)
	{
		minX = 10000;
		minZ = 10000;
		maxX = -10000;
		maxZ = -10000;
		for (int i = 0; i < DISTRICTGRID_RESOLUTION; i++)
		{
			for (int j = 0; j < DISTRICTGRID_RESOLUTION; j++)
			{
				int index = i * DISTRICTGRID_RESOLUTION + j;
				Cell cell = m_parkGrid[index];
				if (cell.m_alpha1 != 0 && cell.m_district1 == park)
				{
					if (j < minX)
					{
						minX = j;
					}
					if (i < minZ)
					{
						minZ = i;
					}
					if (j > maxX)
					{
						maxX = j;
					}
					if (i > maxZ)
					{
						maxZ = i;
					}
				}
				else if (cell.m_alpha2 != 0 && cell.m_district2 == park)
				{
					if (j < minX)
					{
						minX = j;
					}
					if (i < minZ)
					{
						minZ = i;
					}
					if (j > maxX)
					{
						maxX = j;
					}
					if (i > maxZ)
					{
						maxZ = i;
					}
				}
				else if (cell.m_alpha3 != 0 && cell.m_district3 == park)
				{
					if (j < minX)
					{
						minX = j;
					}
					if (i < minZ)
					{
						minZ = i;
					}
					if (j > maxX)
					{
						maxX = j;
					}
					if (i > maxZ)
					{
						maxZ = i;
					}
				}
				else if (cell.m_alpha4 != 0 && cell.m_district4 == park)
				{
					if (j < minX)
					{
						minX = j;
					}
					if (i < minZ)
					{
						minZ = i;
					}
					if (j > maxX)
					{
						maxX = j;
					}
					if (i > maxZ)
					{
						maxZ = i;
					}
				}
			}
		}
	}
}
