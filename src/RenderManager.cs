// Stand-in for the renderer, which the engine here does not have: nothing is drawn; it keeps the camera's
// view, the per-object render instances, the render groups the managers mark for rebuilding and the
// colour-map locations.
using System.Collections.Generic;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// Drives drawing; the managers and prefabs hand it what to draw.
/// </summary>
public class RenderManager : Singleton<RenderManager>
{
	/// <summary>
	/// The camera a frame is drawn for: where it is, where it looks, and the bounding planes of
	/// what it sees. One made without a camera sees nothing.
	/// </summary>
	public class CameraInfo
	{
		public Vector3 m_position;

		public Vector3 m_forward;

		public Vector3 m_right;

		private Vector3[] m_sideNormals;

		private float m_near;

		private float m_far;

		internal static CameraInfo FromCamera(Camera camera)
		{
			CameraInfo info = new CameraInfo();
			Transform transform = camera.transform;
			Quaternion rotation = transform.rotation;
			info.m_position = transform.position;
			info.m_forward = rotation * Vector3.forward;
			info.m_right = rotation * new Vector3(1f, 0f, 0f);
			info.m_near = camera.nearClipPlane;
			info.m_far = camera.farClipPlane;
			Rect rect = camera.rect;
			float x0 = rect.x * Screen.width;
			float y0 = rect.y * Screen.height;
			float x1 = (rect.x + rect.width) * Screen.width;
			float y1 = (rect.y + rect.height) * Screen.height;
			Vector3[] corners = new Vector3[4]
			{
				camera.ScreenPointToRay(new Vector3(x0, y0, 0f)).direction,
				camera.ScreenPointToRay(new Vector3(x1, y0, 0f)).direction,
				camera.ScreenPointToRay(new Vector3(x1, y1, 0f)).direction,
				camera.ScreenPointToRay(new Vector3(x0, y1, 0f)).direction
			};
			List<Vector3> normals = new List<Vector3>(4);
			for (int i = 0; i < 4; i++)
			{
				Vector3 normal = Vector3.Cross(corners[i], corners[(i + 1) & 3]);
				if (normal.sqrMagnitude < 1E-12f)
				{
					continue;
				}
				normal = normal.normalized;
				if (Vector3.Dot(normal, info.m_forward) < 0f)
				{
					normal = -normal;
				}
				normals.Add(normal);
			}
			info.m_sideNormals = normals.ToArray();
			return info;
		}

		/// <summary>
		/// Whether a sphere reaches into the view; a negative radius asks for the point to be that
		/// far inside.
		/// </summary>
		public bool Intersect(Vector3 point, float radius)
		{
			if (m_sideNormals == null)
			{
				return false;
			}
			Vector3 offset = point - m_position;
			float depth = Vector3.Dot(offset, m_forward);
			if (depth < m_near - radius || depth > m_far + radius)
			{
				return false;
			}
			for (int i = 0; i < m_sideNormals.Length; i++)
			{
				if (Vector3.Dot(offset, m_sideNormals[i]) < -radius)
				{
					return false;
				}
			}
			return true;
		}

		public bool Intersect(Bounds bounds)
		{
			return Intersect(bounds.center, bounds.extents.magnitude);
		}

		public bool CheckRenderDistance(Vector3 point, float maxDistance)
		{
			return (point - m_position).sqrMagnitude <= maxDistance * maxDistance;
		}
	}

	/// <summary>
	/// What a drawn object keeps between frames; m_dirty asks its owner to compute it again.
	/// </summary>
	public struct Instance
	{
		/// <summary>
		/// Small values an object caches per part (prop heights in 1/64 units...), by index.
		/// </summary>
		public struct ExtraData
		{
			private ushort[] m_values;

			public ushort GetUShort(int index)
			{
				return (m_values != null && index < m_values.Length) ? m_values[index] : (ushort)0;
			}

			public void SetUShort(int index, ushort value)
			{
				if (m_values == null || index >= m_values.Length)
				{
					System.Array.Resize(ref m_values, Mathf.Max(index + 1, (m_values != null) ? m_values.Length * 2 : 16));
				}
				m_values[index] = value;
			}
		}

		public bool m_dirty;

		public Vector3 m_position;

		public Quaternion m_rotation;

		public Matrix4x4 m_dataMatrix0;

		public Matrix4x4 m_dataMatrix1;

		public Matrix4x4 m_dataMatrix2;

		public Vector4 m_dataVector0;

		public Vector4 m_dataVector1;

		public Vector4 m_dataVector2;

		public Vector4 m_dataVector3;

		public Color m_dataColor0;

		public float m_dataFloat0;

		public int m_dataInt0;

		public Texture m_dataTexture0;

		public Texture m_dataTexture1;

		public ExtraData m_extraData;

		public InstanceManager.NameData m_nameData;
	}

	// Render groups split the map into 45 x 45 cells.
	private const int GROUP_RESOLUTION = 45;

	private const int LAYER_COUNT = 32;

	// The colour map has a pixel per holder: buildings, then segments from 49152, then nodes
	// from 86016.
	private const int COLOR_MAP_WIDTH = 256;

	private const int COLOR_MAP_HEIGHT = 512;

	public Instance[] m_instances = new Instance[1024];

	/// <summary>
	/// The groups drawn in the current frame (none: there is no renderer).
	/// </summary>
	public FastList<RenderGroup> m_renderedGroups = new FastList<RenderGroup>();

	/// <summary>
	/// The material each layer's batched groups are drawn with, when the level sets one.
	/// </summary>
	public Material[] m_groupLayerMaterials = new Material[LAYER_COUNT];

	private readonly Dictionary<uint, uint> m_instanceIndices = new Dictionary<uint, uint>();

	private uint m_instanceCount;

	private readonly RenderGroup[] m_groups = new RenderGroup[GROUP_RESOLUTION * GROUP_RESOLUTION];

	private readonly OverlayEffect m_overlayEffect = new OverlayEffect();

	private CameraInfo m_cameraInfo = new CameraInfo();

	public OverlayEffect OverlayEffect => m_overlayEffect;

	/// <summary>
	/// Width over height the next frames must have (while a snapshot is taken); 0 for any.
	/// </summary>
	public float RequiredAspect { get; set; }

	internal CameraInfo CurrentCameraInfo => m_cameraInfo;

	public static Vector4 DefaultColorLocation => GetColorLocation(0u);

	private void LateUpdate()
	{
		UpdateCameraInfo();
		if (Singleton<InfoManager>.exists)
		{
			Singleton<InfoManager>.instance.UpdateInfoMode();
		}
	}

	/// <summary>
	/// Takes the main camera's view again (none without a camera).
	/// </summary>
	public void UpdateCameraInfo()
	{
		Camera camera = Camera.main;
		m_cameraInfo = (camera != null) ? CameraInfo.FromCamera(camera) : new CameraInfo();
	}

	/// <summary>
	/// Finds or makes the render instances of a holder (count in a row); a new one is dirty.
	/// </summary>
	public bool RequireInstance(uint holder, uint count, out uint instanceIndex)
	{
		lock (m_instanceIndices)
		{
			if (m_instanceIndices.TryGetValue(holder, out instanceIndex))
			{
				return true;
			}
			instanceIndex = m_instanceCount;
			if (m_instanceCount + count > m_instances.Length)
			{
				System.Array.Resize(ref m_instances, Mathf.Max(m_instances.Length * 2, (int)(m_instanceCount + count)));
			}
			for (uint i = 0u; i < count; i++)
			{
				m_instances[instanceIndex + i] = default(Instance);
				m_instances[instanceIndex + i].m_dirty = true;
			}
			m_instanceCount += count;
			m_instanceIndices.Add(holder, instanceIndex);
			return true;
		}
	}

	public bool GetInstanceIndex(uint holder, out uint instanceIndex)
	{
		lock (m_instanceIndices)
		{
			return m_instanceIndices.TryGetValue(holder, out instanceIndex);
		}
	}

	/// <summary>
	/// The holder's instance is computed again the next time it is drawn.
	/// </summary>
	public void UpdateInstance(uint holder)
	{
		lock (m_instanceIndices)
		{
			if (m_instanceIndices.TryGetValue(holder, out uint index))
			{
				m_instances[index].m_dirty = true;
			}
		}
	}

	/// <summary>
	/// Marks a layer of a render group for rebuilding.
	/// </summary>
	public void UpdateGroup(int x, int z, int layer)
	{
		if (x < 0 || z < 0 || x >= GROUP_RESOLUTION || z >= GROUP_RESOLUTION || layer < 0 || layer >= LAYER_COUNT)
		{
			return;
		}
		lock (m_groups)
		{
			int index = z * GROUP_RESOLUTION + x;
			if (m_groups[index] == null)
			{
				m_groups[index] = new RenderGroup(x, z);
			}
			m_groups[index].m_layersDirty |= 1 << layer;
		}
	}

	public static Vector4 GetColorLocation(uint holder)
	{
		GetColorLocation(holder, out int x, out int y);
		return new Vector4((x + 0.5f) / COLOR_MAP_WIDTH, (y + 0.5f) / COLOR_MAP_HEIGHT, 0f, 0f);
	}

	/// <summary>
	/// The holder's pixel in the colour map.
	/// </summary>
	public static void GetColorLocation(uint holder, out int x, out int y)
	{
		x = (int)(holder % COLOR_MAP_WIDTH);
		y = (int)(holder / COLOR_MAP_WIDTH);
	}

	/// <summary>
	/// Once the prefabs are loaded: every renderable manager checks what it refers to.
	/// </summary>
	public static void Managers_CheckReferences()
	{
		foreach (IRenderableManager manager in SimulationManager.GetManagers<IRenderableManager>())
		{
			manager.CheckReferences();
		}
	}

	public static void Managers_InitRenderData()
	{
		foreach (IRenderableManager manager in SimulationManager.GetManagers<IRenderableManager>())
		{
			manager.InitRenderData();
		}
	}
}
