using System;
using UnityEngine;

/// <summary>
/// A moving vehicle in VehicleManager.m_vehicles. A train or trailer combination is a chain:
/// each part names the one ahead of it in m_leadingVehicle.
/// </summary>
public struct Vehicle
{
	[Flags]
	public enum Flags
	{
		None = 0,
		Created = 1,
		Spawned = 2,
		// Set by CreateVehicle: the transfer's material goes to the source or to the target.
		TransferToSource = 4,
		TransferToTarget = 8,
		Stopped = 16,
		GoingBack = 32,
		Importing = 64,
		Exporting = 128,
		Underground = 256,
		OnGravel = 512
	}

	[Flags]
	public enum Flags2
	{
		None = 0,
		Floating = 1
	}

	/// <summary>
	/// Where the vehicle is in one of the four frames kept for smooth movement between steps.
	/// </summary>
	public struct Frame
	{
		public Vector3 m_position;

		public Quaternion m_rotation;

		public Frame(Vector3 position, Quaternion rotation)
		{
			m_position = position;
			m_rotation = rotation;
		}
	}

	public Flags m_flags;

	public Flags2 m_flags2;

	public ushort m_infoIndex;

	public ushort m_leadingVehicle;

	public Frame m_frame0;

	public Frame m_frame1;

	public Frame m_frame2;

	public Frame m_frame3;

	/// <summary>
	/// Which of the four frames was written last.
	/// </summary>
	public byte m_lastFrame;

	/// <summary>
	/// The TransferManager.TransferReason the vehicle carries, and how much of it.
	/// </summary>
	public byte m_transferType;

	public ushort m_transferSize;

	public ushort m_sourceBuilding;

	public ushort m_targetBuilding;

	/// <summary>
	/// Next in the source building's list of own vehicles (Building.m_ownVehicles).
	/// </summary>
	public ushort m_nextOwnVehicle;

	/// <summary>
	/// Next in the target building's list of visiting vehicles (Building.m_guestVehicles).
	/// </summary>
	public ushort m_nextGuestVehicle;

	public ushort m_transportLine;

	/// <summary>
	/// Next in the line's list of vehicles (TransportLine.m_vehicles).
	/// </summary>
	public ushort m_nextLineVehicle;

	public VehicleInfo Info
	{
		get
		{
			return PrefabCollection<VehicleInfo>.GetPrefab(m_infoIndex);
		}
		set
		{
			m_infoIndex = (ushort)Math.Max(0, value.m_prefabDataIndex);
		}
	}

	public Vector3 GetLastFramePosition()
	{
		switch (m_lastFrame & 3)
		{
		case 0:
			return m_frame0.m_position;
		case 1:
			return m_frame1.m_position;
		case 2:
			return m_frame2.m_position;
		default:
			return m_frame3.m_position;
		}
	}

	/// <summary>
	/// Follows m_leadingVehicle to the front of the chain. A chain longer than the buffer can hold
	/// is broken data and gives 0.
	/// </summary>
	public ushort GetFirstVehicle(ushort vehicleID)
	{
		Vehicle[] buffer = ColossalFramework.Singleton<VehicleManager>.instance.m_vehicles.m_buffer;
		ushort current = vehicleID;
		ushort leading = m_leadingVehicle;
		int guard = 0;
		while (leading != 0)
		{
			current = leading;
			leading = buffer[current].m_leadingVehicle;
			if (++guard > VehicleManager.MAX_VEHICLE_COUNT)
			{
				Debug.LogError("Invalid vehicle chain at " + vehicleID);
				return 0;
			}
		}
		return current;
	}

	/// <summary>
	/// Draws one vehicle: the full mesh near the camera, the LOD mesh beyond the LOD distance,
	/// nothing beyond the max distance; sub meshes only when the flags and variation allow them.
	/// </summary>
	public static void RenderInstance(RenderManager.CameraInfo cameraInfo, VehicleInfo info, Vector3 position, Quaternion rotation, Vector3 swayPosition, Vector4 lightState, Vector4 tyrePosition, Vector3 velocity, float acceleration, Color color, Flags flags, int variationMask, InstanceID id, bool underground, bool overground)
	{
		if ((object)info == null || (!underground && !overground))
		{
			return;
		}
		float distance = Vector3.Distance(cameraInfo.m_position, position);
		if (distance > info.m_maxRenderDistance)
		{
			return;
		}
		Matrix4x4 matrix = Matrix4x4.TRS(position + swayPosition, rotation, Vector3.one);
		bool useLod = distance > info.m_lodRenderDistance && info.m_lodMesh != null;
		Mesh mesh = useLod ? info.m_lodMesh : info.m_mesh;
		Material material = useLod ? info.m_lodMaterial : info.m_material;
		if (mesh != null && material != null)
		{
			Graphics.DrawMesh(mesh, matrix, material, 0, null, 0, null);
		}
		if (useLod || info.m_subMeshes == null)
		{
			return;
		}
		for (int i = 0; i < info.m_subMeshes.Length; i++)
		{
			VehicleInfo.MeshInfo sub = info.m_subMeshes[i];
			VehicleInfoBase subInfo = sub.m_subInfo;
			if ((object)subInfo == null || subInfo.m_mesh == null || subInfo.m_material == null)
			{
				continue;
			}
			bool flagsMatch = (flags & sub.m_vehicleFlagsRequired) == sub.m_vehicleFlagsRequired && (flags & sub.m_vehicleFlagsForbidden) == Flags.None;
			bool variationMatch = sub.m_variationMask == 0 || (sub.m_variationMask & variationMask) != 0;
			if (flagsMatch && variationMatch)
			{
				Graphics.DrawMesh(subInfo.m_mesh, matrix, subInfo.m_material, 0, null, 0, null);
			}
		}
	}
}
