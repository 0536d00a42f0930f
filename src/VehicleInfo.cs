/*
 * Holds one vehicle prefab: its type and category flags, movement tuning, doors, trailers,
 * submeshes and effects, plus the setup that makes it renderable. InitializePrefab validates the
 * asset, claims or checks its shared generated info, fills mesh, LOD and variation colours,
 * initialises submeshes, effects and the AI, then derives render distances. DestroyPrefab undoes
 * those steps, and RefreshLevelOfDetail recomputes the distances. The category is stored as two
 * 32-bit halves that GetCategory and GetCategoryParts join into, and split from, one 64-bit flag
 * set.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using System;
using UnityEngine;

public class VehicleInfo : VehicleInfoBase
{
	/// <summary>
	/// Bit flags, so one value can combine several types; InitializePrefab tests a set of them to
	/// decide whether a vehicle counts as large.
	/// </summary>
	[Flags]
	public enum VehicleType
	{
		None = 0x0,
		Car = 0x1,
		Metro = 0x2,
		Train = 0x4,
		Ship = 0x8,
		Plane = 0x10,
		Bicycle = 0x20,
		Tram = 0x40,
		Helicopter = 0x80,
		Meteor = 0x100,
		Vortex = 0x200,
		Ferry = 0x400,
		Monorail = 0x800,
		CableCar = 0x1000,
		Blimp = 0x2000,
		Balloon = 0x4000,
		Rocket = 0x8000,
		Trolleybus = 0x10000,
		TrolleybusLeftPole = 0x20000,
		TrolleybusRightPole = 0x40000,
		All = 0x0FFFFF
	}

	/// <summary>
	/// The low 32 bits repeat VehicleCategoryPart1 and the high 32 bits repeat VehicleCategoryPart2
	/// shifted left by 32, so Part2.Ambulance (0x1) becomes 0x100000000; the named groups at the
	/// end each combine several members' bits into one mask.
	/// </summary>
	[Flags]
	public enum VehicleCategory : long
	{
		None = 0L,
		Bicycle = 1L,
		PassengerCar = 2L,
		CargoTruck = 4L,
		Bus = 8L,
		Trolleybus = 0x10L,
		Taxi = 0x20L,
		PassengerPlane = 0x40L,
		CargoPlane = 0x80L,
		PrivatePlane = 0x100L,
		PassengerCopter = 0x200L,
		PassengerBalloon = 0x400L,
		PassengerBlimp = 0x800L,
		PassengerShip = 0x1000L,
		CargoShip = 0x2000L,
		PassengerFerry = 0x4000L,
		FishingBoat = 0x8000L,
		PassengerTrain = 0x10000L,
		CargoTrain = 0x20000L,
		MetroTrain = 0x40000L,
		Monorail = 0x80000L,
		Tram = 0x100000L,
		CableCar = 0x200000L,
		Ambulance = 0x100000000L,
		Hearse = 0x200000000L,
		Police = 0x400000000L,
		Disaster = 0x800000000L,
		FireTruck = 0x1000000000L,
		PostTruck = 0x2000000000L,
		GarbageTruck = 0x4000000000L,
		MaintenanceTruck = 0x8000000000L,
		ParkTruck = 0x10000000000L,
		SnowTruck = 0x20000000000L,
		VacuumTruck = 0x40000000000L,
		AmbulanceCopter = 0x80000000000L,
		FireCopter = 0x100000000000L,
		PoliceCopter = 0x200000000000L,
		DisasterCopter = 0x400000000000L,
		Rocket = 0x800000000000L,
		Meteor = 0x1000000000000L,
		Vortex = 0x2000000000000L,
		BankTruck = 0x4000000000000L,
		All = -1L,
		RoadTransport = 0x407FF0000003EL,
		RegularRoadTransport = 0x6L,
		PublicTransport = 0x3D5E78L,
		PublicTransportRoad = 0x38L,
		Cargo = 0x22084L,
		Planes = 0x1C0L,
		Copters = 0x780000000200L,
		Trains = 0x30000L,
		Ships = 0x3000L,
		Emergency = 0x1F00000000L,
		CityServices = 0x407FF00000000L,
		CanTurnAnyWay = 0x1500000028L
	}

	/// <summary>
	/// Stored low half of VehicleCategory; All is -1, so every bit is set.
	/// </summary>
	[Flags]
	public enum VehicleCategoryPart1
	{
		None = 0x0,
		Bicycle = 0x1,
		PassengerCar = 0x2,
		CargoTruck = 0x4,
		Bus = 0x8,
		Trolleybus = 0x10,
		Taxi = 0x20,
		PassengerPlane = 0x40,
		CargoPlane = 0x80,
		PrivatePlane = 0x100,
		PassengerCopter = 0x200,
		PassengerBalloon = 0x400,
		PassengerBlimp = 0x800,
		PassengerShip = 0x1000,
		CargoShip = 0x2000,
		PassengerFerry = 0x4000,
		FishingBoat = 0x8000,
		PassengerTrain = 0x10000,
		CargoTrain = 0x20000,
		MetroTrain = 0x40000,
		Monorail = 0x80000,
		Tram = 0x100000,
		CableCar = 0x200000,
		All = -1
	}

	/// <summary>
	/// Stored high half of VehicleCategory, with values counted from bit 0 before the shift by 32.
	/// </summary>
	[Flags]
	public enum VehicleCategoryPart2
	{
		None = 0x0,
		Ambulance = 0x1,
		Hearse = 0x2,
		Police = 0x4,
		Disaster = 0x8,
		FireTruck = 0x10,
		PostTruck = 0x20,
		GarbageTruck = 0x40,
		MaintenanceTruck = 0x80,
		ParkTruck = 0x100,
		SnowTruck = 0x200,
		VacuumTruck = 0x400,
		AmbulanceCopter = 0x800,
		FireCopter = 0x1000,
		PoliceCopter = 0x2000,
		DisasterCopter = 0x4000,
		Rocket = 0x8000,
		Meteor = 0x10000,
		Vortex = 0x20000,
		BankTruck = 0x40000,
		All = -1
	}

	/// <summary>
	/// Enter and Exit are separate bits and Both is their union; Load is a further independent bit.
	/// </summary>
	[Flags]
	public enum DoorType
	{
		Enter = 0x1,
		Exit = 0x2,
		Both = 0x3,
		Load = 0x10
	}

	[Serializable]
	public struct VehicleDoor
	{
		public DoorType m_type;

		public Vector3 m_location;
	}

	[Serializable]
	public struct VehicleTrailer
	{
		public VehicleInfo m_info;

		public int m_probability;

		public int m_invertProbability;
	}

	[Serializable]
	public struct Effect
	{
		public EffectInfo m_effect;

		[BitMask]
		public Vehicle.Flags m_vehicleFlagsRequired;

		[BitMask]
		public Vehicle.Flags m_vehicleFlagsForbidden;

		[BitMask]
		public VehicleParked.Flags m_parkedFlagsRequired;

		[BitMask]
		public VehicleParked.Flags m_parkedFlagsForbidden;
	}

	/// <summary>
	/// A class rather than a struct, so array slots hold references;
	/// VehicleInfo.EditorInstantiateProperties copies each one before changing it.
	/// </summary>
	[Serializable]
	public class MeshInfo
	{
		public VehicleInfoBase m_subInfo;

		[BitMask]
		public Vehicle.Flags m_vehicleFlagsRequired;

		[BitMask]
		public Vehicle.Flags m_vehicleFlagsForbidden;

		[BitMask]
		public VehicleParked.Flags m_parkedFlagsRequired;

		[BitMask]
		public VehicleParked.Flags m_parkedFlagsForbidden;

		public int m_variationMask;

		public MeshInfo()
		{
		}

		/// <summary>
		/// Shallow copy: m_subInfo still points to the same object until
		/// EditorInstantiateProperties replaces it.
		/// </summary>
		public MeshInfo(MeshInfo other)
		{
			m_subInfo = other.m_subInfo;
			m_vehicleFlagsRequired = other.m_vehicleFlagsRequired;
			m_vehicleFlagsForbidden = other.m_vehicleFlagsForbidden;
			m_parkedFlagsRequired = other.m_parkedFlagsRequired;
			m_parkedFlagsForbidden = other.m_parkedFlagsForbidden;
			m_variationMask = other.m_variationMask;
		}

		/// <summary>
		/// Clones the sub info's game object, lets the clone copy its own properties, then points
		/// m_subInfo at the clone, so later changes go to the clone rather than to the original
		/// object.
		/// </summary>
		public void EditorInstantiateProperties()
		{
			if (m_subInfo != null)
			{
				GameObject original = UnityEngine.Object.Instantiate(m_subInfo.gameObject);
				VehicleInfoBase component = original.GetComponent<VehicleInfoBase>();
				component.EditorInstantiateProperties();
				m_subInfo = component;
			}
		}
	}

	public ItemClass m_class;

	public ItemClass.Placement m_placementStyle;

	public VehicleType m_vehicleType;

	public float m_attachOffsetFront;

	public float m_attachOffsetBack;

	public int m_maxTrailerCount;

	[CustomizableProperty("Position", "Lights")]
	public Vector3[] m_lightPositions;

	public VehicleDoor[] m_doors;

	public VehicleTrailer[] m_trailers;

	public MeshInfo[] m_subMeshes;

	public Effect[] m_effects;

	public ItemClass.Availability m_availableIn = ItemClass.Availability.All;

	public float m_acceleration = 1f;

	public float m_braking = 2f;

	public float m_turning = 0.2f;

	[CustomizableProperty("Max speed")]
	public float m_maxSpeed = 20f;

	public float m_springs = 0.9f;

	public float m_dampers = 0.5f;

	public float m_nodMultiplier = 1f;

	public float m_leanMultiplier = 1f;

	[CustomizableProperty("Use color variations", "Vehicle general")]
	public bool m_useColorVariations = true;

	/// <summary>
	/// Taken from the component on the same object the first time InitializePrefab runs, and
	/// cleared by DestroyPrefab.
	/// </summary>
	[NonSerialized]
	public VehicleAI m_vehicleAI;

	/// <summary>
	/// One of four variation colours, set by InitializePrefab from the main material, from the
	/// first submesh's material, or as white.
	/// </summary>
	[NonSerialized]
	public Color m_color0;

	[NonSerialized]
	public Color m_color1;

	[NonSerialized]
	public Color m_color2;

	[NonSerialized]
	public Color m_color3;

	[NonSerialized]
	public bool m_isLargeVehicle;

	public VehicleCategoryPart1 m_vehicleCategoryPart1;

	public VehicleCategoryPart2 m_vehicleCategoryPart2;

	/// <summary>
	/// When both stored halves are None the joined value is zero, so the category comes from the AI
	/// instead, which needs m_vehicleAI to be set.
	/// </summary>
	public VehicleCategory vehicleCategory
	{
		get
		{
			VehicleCategory category = GetCategory(m_vehicleCategoryPart1, m_vehicleCategoryPart2);
			if (category != 0)
			{
				return category;
			}
			return m_vehicleAI.vehicleCategory;
		}
	}

	public override void InitializePrefab()
	{
		base.InitializePrefab();
		// These checks come before any of this class's setup, so a prefab without a class or
		// generated info fails before shared generated info is touched.
		if (m_class == null)
		{
			throw new PrefabException(this, "Class missing");
		}
		if (m_generatedInfo == null)
		{
			throw new PrefabException(this, "Generated info missing");
		}
		// Helicopter, ferry, plane, meteor, vortex, rocket, blimp, balloon or ship makes the
		// vehicle large, which exempts it from the 2000 render-distance cap below.
		m_isLargeVehicle = ((m_vehicleType & (VehicleType.Helicopter | VehicleType.Ferry | VehicleType.Plane | VehicleType.Meteor | VehicleType.Vortex | VehicleType.Rocket | VehicleType.Blimp | VehicleType.Balloon | VehicleType.Ship)) != 0);
		// Records that the colours came from a material, so the submesh loop only fills them when
		// the main mesh did not.
		bool flag = false;
		MeshFilter component = GetComponent<MeshFilter>();
		if ((UnityEngine.Object)component != (UnityEngine.Object)null && (UnityEngine.Object)component.sharedMesh != (UnityEngine.Object)null)
		{
			m_mesh = component.sharedMesh;
			m_material = GetComponent<Renderer>().sharedMaterial;
			if (m_material == null)
			{
				throw new PrefabException(this, "Material missing");
			}
			// A render type of "Effect" suppresses the DXT5 and missing-LOD warnings below.
			string tag = m_material.GetTag("RenderType", false);
			if (m_generatedInfo.m_size == Vector3.zero)
			{
				throw new PrefabException(this, "Generated info has zero size");
			}
			// Several prefabs can share one generated info: the first to initialise claims it, and
			// later ones must use the same mesh or loading fails.
			if ((UnityEngine.Object)m_generatedInfo.m_vehicleInfo != (UnityEngine.Object)null)
			{
				if ((UnityEngine.Object)m_generatedInfo.m_vehicleInfo.m_mesh != (UnityEngine.Object)m_mesh)
				{
					throw new PrefabException(this, "Same generated info but different mesh (" + m_generatedInfo.m_vehicleInfo.gameObject.name + ")");
				}
			}
			else
			{
				m_generatedInfo.m_vehicleInfo = this;
			}
			// A missing tyre list is replaced by one entry at the origin whose w of 1 is drawn as
			// the sphere radius in OnDrawGizmosSelected.
			if (m_generatedInfo.m_tyres == null || m_generatedInfo.m_tyres.Length == 0)
			{
				CODebugBase<LogChannel>.Warn(LogChannel.Core, "Tyre array is null or zero size: " + base.gameObject.name, base.gameObject);
				m_generatedInfo.m_tyres = new Vector4[1]
				{
					new Vector4(0f, 0f, 0f, 1f)
				};
			}
			Texture2D texture2D = m_material.mainTexture as Texture2D;
			if ((UnityEngine.Object)texture2D != (UnityEngine.Object)null && texture2D.format == TextureFormat.DXT5 && tag != "Effect")
			{
				CODebugBase<LogChannel>.Warn(LogChannel.Core, "Diffuse is DXT5: " + base.gameObject.name, base.gameObject);
			}
			if ((UnityEngine.Object)m_lodObject != (UnityEngine.Object)null)
			{
				component = m_lodObject.GetComponent<MeshFilter>();
				m_lodMesh = component.sharedMesh;
				m_lodMaterial = m_lodObject.GetComponent<Renderer>().sharedMaterial;
				// A LOD shader that differs from the main material only logs a warning; the LOD is
				// still used.
				if ((UnityEngine.Object)m_lodMaterial.shader != (UnityEngine.Object)m_material.shader)
				{
					CODebugBase<LogChannel>.Warn(LogChannel.Core, "LOD has different shader: " + base.gameObject.name, base.gameObject);
				}
			}
			else if (tag != "Effect")
			{
				CODebugBase<LogChannel>.Warn(LogChannel.Core, "LOD missing: " + base.gameObject.name, base.gameObject);
			}
			// Uses the generated size, so it runs only after the zero-size check above.
			InitMeshInfo(m_generatedInfo.m_size);
			// With variations, the colours come from the _ColorV0 to _ColorV3 material properties;
			// without them, all four repeat the main colour.
			if (m_useColorVariations)
			{
				m_color0 = m_material.GetColor("_ColorV0");
				m_color1 = m_material.GetColor("_ColorV1");
				m_color2 = m_material.GetColor("_ColorV2");
				m_color3 = m_material.GetColor("_ColorV3");
			}
			else
			{
				m_color0 = m_material.color;
				m_color1 = m_material.color;
				m_color2 = m_material.color;
				m_color3 = m_material.color;
			}
			flag = true;
		}
		else
		{
			// With no main mesh, the colours start white, and the first submesh that has sub info
			// replaces them.
			m_color0 = Color.white;
			m_color1 = Color.white;
			m_color2 = Color.white;
			m_color3 = Color.white;
		}
		if (m_subMeshes != null)
		{
			// Each submesh must be a VehicleInfoSub and is initialised first, so its render
			// distance can raise this prefab's to the farthest of its parts.
			for (int i = 0; i < m_subMeshes.Length; i++)
			{
				if ((object)m_subMeshes[i].m_subInfo != null)
				{
					if (!(m_subMeshes[i].m_subInfo is VehicleInfoSub))
					{
						throw new PrefabException(this, "Submesh (" + m_subMeshes[i].m_subInfo.gameObject.name + ") is not VehicleInfoSub");
					}
					m_subMeshes[i].m_subInfo.InitializePrefab();
					m_maxRenderDistance = Mathf.Max(m_maxRenderDistance, m_subMeshes[i].m_subInfo.m_maxRenderDistance);
					if (!flag)
					{
						m_color0 = m_subMeshes[i].m_subInfo.m_material.color;
						m_color1 = m_subMeshes[i].m_subInfo.m_material.color;
						m_color2 = m_subMeshes[i].m_subInfo.m_material.color;
						m_color3 = m_subMeshes[i].m_subInfo.m_material.color;
						flag = true;
					}
				}
			}
		}
		if (m_effects != null)
		{
			for (int j = 0; j < m_effects.Length; j++)
			{
				if ((UnityEngine.Object)m_effects[j].m_effect != (UnityEngine.Object)null)
				{
					m_effects[j].m_effect.InitializeEffect();
				}
			}
		}
		// For example, a car with 5000 is cut to 2000, while a plane keeps 5000.
		if (!m_isLargeVehicle)
		{
			m_maxRenderDistance = Mathf.Min(m_maxRenderDistance, 2000f);
		}
		// The LOD switch is at a fifth of the max distance, capped at 1000, so 2000 gives 400 and
		// 8000 gives 1000; without a LOD mesh both distances match.
		if ((UnityEngine.Object)m_lodMesh != (UnityEngine.Object)null)
		{
			m_lodRenderDistance = Mathf.Min(m_maxRenderDistance * 0.2f, 1000f);
		}
		else
		{
			m_lodRenderDistance = m_maxRenderDistance;
		}
		// Fetched only once; DestroyPrefab nulls it, so a later InitializePrefab fetches it again.
		// The back reference m_info is set before InitializeAI runs.
		if (m_vehicleAI == null)
		{
			m_vehicleAI = GetComponent<VehicleAI>();
			m_vehicleAI.m_info = this;
			m_vehicleAI.InitializeAI();
		}
	}

	/// <summary>
	/// Releases in reverse of InitializePrefab's order: mesh data, then submeshes, effects and the
	/// AI, with the base class last.
	/// </summary>
	public override void DestroyPrefab()
	{
		DestroyMeshInfo();
		if (m_subMeshes != null)
		{
			for (int i = 0; i < m_subMeshes.Length; i++)
			{
				if ((object)m_subMeshes[i].m_subInfo != null)
				{
					m_subMeshes[i].m_subInfo.DestroyPrefab();
				}
			}
		}
		if (m_effects != null)
		{
			for (int j = 0; j < m_effects.Length; j++)
			{
				if ((UnityEngine.Object)m_effects[j].m_effect != (UnityEngine.Object)null)
				{
					m_effects[j].m_effect.ReleaseEffect();
				}
			}
		}
		if (m_vehicleAI != null)
		{
			m_vehicleAI.ReleaseAI();
			m_vehicleAI = null;
		}
		base.DestroyPrefab();
	}

	/// <summary>
	/// Reapplies the distance rules of InitializePrefab after the base recalculation, then
	/// refreshes each submesh; unlike InitializePrefab, submesh distances are not merged into this
	/// prefab's here.
	/// </summary>
	public override void RefreshLevelOfDetail()
	{
		if ((UnityEngine.Object)m_mesh != (UnityEngine.Object)null)
		{
			RefreshLevelOfDetail(m_generatedInfo.m_size);
		}
		if (!m_isLargeVehicle)
		{
			m_maxRenderDistance = Mathf.Min(m_maxRenderDistance, 2000f);
		}
		if ((UnityEngine.Object)m_lodMesh != (UnityEngine.Object)null)
		{
			m_lodRenderDistance = Mathf.Min(m_maxRenderDistance * 0.2f, 1000f);
		}
		else
		{
			m_lodRenderDistance = m_maxRenderDistance;
		}
		if (m_subMeshes != null)
		{
			for (int i = 0; i < m_subMeshes.Length; i++)
			{
				if (m_subMeshes[i].m_subInfo != null)
				{
					m_subMeshes[i].m_subInfo.RefreshLevelOfDetail();
				}
			}
		}
	}

	private void OnDrawGizmosSelected()
	{
		// Draws in the prefab's local space: tyre spheres with radius w, door boxes coloured by
		// type, and two cyan posts at the front and back attach points.
		Gizmos.matrix = base.transform.localToWorldMatrix;
		if (m_generatedInfo != null && m_generatedInfo.m_tyres != null)
		{
			Gizmos.color = new Color(1f, 0.2f, 1f, 0.75f);
			for (int i = 0; i < m_generatedInfo.m_tyres.Length; i++)
			{
				Gizmos.DrawSphere(m_generatedInfo.m_tyres[i], m_generatedInfo.m_tyres[i].w);
			}
		}
		if (m_doors != null)
		{
			for (int j = 0; j < m_doors.Length; j++)
			{
				// Only exact Enter, Exit or Both values get their colours; Load, or any value
				// combined with it, falls to white.
				switch (m_doors[j].m_type)
				{
				case DoorType.Enter:
					Gizmos.color = new Color(0f, 1f, 0f, 0.75f);
					break;
				case DoorType.Exit:
					Gizmos.color = new Color(1f, 0f, 0f, 0.75f);
					break;
				case DoorType.Both:
					Gizmos.color = new Color(1f, 1f, 0f, 0.75f);
					break;
				default:
					Gizmos.color = new Color(1f, 1f, 1f, 0.75f);
					break;
				}
				Vector3 center = m_doors[j].m_location;
				// Raising the centre by 1 puts the bottom of the 2-unit-tall box on the door
				// location.
				center.y += 1f;
				Gizmos.DrawCube(center, new Vector3(0.5f, 2f, 1f));
			}
		}
		if (m_generatedInfo != null)
		{
			Gizmos.color = new Color(0f, 1f, 1f, 0.75f);
			// The front post sits at half length minus the front offset and the back post at the
			// back offset minus half length; with length 10 and offsets of 1, they stand at z 4
			// and -4.
			Gizmos.DrawCube(new Vector3(0f, m_generatedInfo.m_size.y * 0.5f, m_generatedInfo.m_size.z * 0.5f - m_attachOffsetFront), new Vector3(0.25f, m_generatedInfo.m_size.y, 0.25f));
			Gizmos.DrawCube(new Vector3(0f, m_generatedInfo.m_size.y * 0.5f, m_attachOffsetBack - m_generatedInfo.m_size.z * 0.5f), new Vector3(0.25f, m_generatedInfo.m_size.y, 0.25f));
		}
	}

	public override PrefabAI GetAI()
	{
		return m_vehicleAI;
	}

	public override void RenderMesh(RenderManager.CameraInfo cameraInfo)
	{
		// The preview height comes from the AI when one is attached, otherwise it is zero.
		float num = 0f;
		if ((UnityEngine.Object)m_vehicleAI != (UnityEngine.Object)null)
		{
			num = m_vehicleAI.GetEditorVerticalOffset();
		}
		RenderMesh(cameraInfo, new Vector3(0f, num, 0f));
	}

	public void RenderMesh(RenderManager.CameraInfo cameraInfo, Vector3 offset, Vehicle.Flags flags = Vehicle.Flags.Spawned | Vehicle.Flags.Created)
	{
		// LOD mesh data is built once, on first render, and only for a LOD mesh that has vertices.
		if (m_lodMeshData == null && (UnityEngine.Object)m_lodMesh != (UnityEngine.Object)null && m_lodMesh.vertexCount > 0)
		{
			m_lodMeshData = new RenderGroup.MeshData(m_lodMesh);
			m_lodMeshData.UpdateBounds();
		}
		// The preview stands 60 units up plus the offset, unrotated, with the first variation
		// colour and an empty instance id.
		Vector3 position = new Vector3(0f, 60f, 0f) + offset;
		Quaternion rotation = Quaternion.identity;
		Vehicle.RenderInstance(cameraInfo, this, position, rotation, Vector3.zero, Vector4.zero, Vector4.zero, Vector3.zero, 0f, m_color0, flags, -1, InstanceID.Empty, false, true);
	}

	public override void EditorInstantiateProperties()
	{
		base.EditorInstantiateProperties();
		if (m_subMeshes != null)
		{
			for (int i = 0; i < m_subMeshes.Length; i++)
			{
				// The copy gets the cloned sub info, leaving the MeshInfo object the slot pointed
				// to before unchanged.
				m_subMeshes[i] = new MeshInfo(m_subMeshes[i]);
				m_subMeshes[i].EditorInstantiateProperties();
			}
		}
		else
		{
			// An absent array becomes an empty one.
			m_subMeshes = new MeshInfo[0];
		}
	}

	public override string GetUncheckedLocalizedTitle()
	{
		// Uses the localized title keyed by the game object's name when one exists, otherwise the
		// base title.
		if (Locale.Exists("VEHICLE_TITLE", base.gameObject.name))
		{
			return Locale.Get("VEHICLE_TITLE", base.gameObject.name);
		}
		return base.GetUncheckedLocalizedTitle();
	}

	public override ItemClass.Service GetService()
	{
		// Service, sub-service and level come from the item class when it is set, otherwise from
		// the base class.
		if ((object)m_class != null)
		{
			return m_class.m_service;
		}
		return base.GetService();
	}

	public override ItemClass.SubService GetSubService()
	{
		if ((object)m_class != null)
		{
			return m_class.m_subService;
		}
		return base.GetSubService();
	}

	public override ItemClass.Level GetClassLevel()
	{
		if ((object)m_class != null)
		{
			return m_class.m_level;
		}
		return base.GetClassLevel();
	}

	public static VehicleCategory GetCategory(VehicleCategoryPart1 part1, VehicleCategoryPart2 part2)
	{
		// All on both halves maps to All (-1); otherwise part1 fills the low 32 bits and part2 the
		// high 32. For example, PassengerCar (0x2) and Police (0x4) give 0x400000002, which is
		// PassengerCar | Police.
		if (part1 == VehicleCategoryPart1.All && part2 == VehicleCategoryPart2.All)
		{
			return VehicleCategory.All;
		}
		return (VehicleCategory)((int)part1 + ((long)part2 << 32));
	}

	public static void GetCategoryParts(VehicleCategory category, out VehicleCategoryPart1 part1, out VehicleCategoryPart2 part2)
	{
		// Inverse of GetCategory: the cast keeps the low 32 bits and the shift keeps the high 32.
		// All (-1) splits into -1 and -1, both All, because the right shift keeps the sign.
		part1 = (VehicleCategoryPart1)category;
		part2 = (VehicleCategoryPart2)((long)category >> 32);
	}
}
