using UnityEngine;

/// <summary>
/// Base of the visual and sound effects that prefabs share; each kind sets up its resources in
/// InitializeEffect and frees them in ReleaseEffect, draws in RenderEffect and sounds in
/// PlayEffect. The base kind draws and plays nothing.
/// </summary>
public class EffectInfo : MonoBehaviour
{
	/// <summary>
	/// Where an effect appears: a disc (position, normal, radius, and a height above it), or the
	/// surface of a mesh placed by a matrix.
	/// </summary>
	public struct SpawnArea
	{
		public Matrix4x4 m_matrix;

		public Vector3 m_normal;

		public float m_radius;

		public float m_height;

		public RenderGroup.MeshData m_meshData;

		public SpawnArea(Vector3 position, Vector3 normal, float radius)
			: this(position, normal, radius, 0f)
		{
		}

		public SpawnArea(Vector3 position, Vector3 normal, float radius, float height)
		{
			m_matrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
			m_normal = normal;
			m_radius = radius;
			m_height = height;
			m_meshData = null;
		}

		public SpawnArea(Matrix4x4 matrix, RenderGroup.MeshData meshData)
		{
			m_matrix = matrix;
			m_normal = matrix.MultiplyVector(Vector3.up);
			m_radius = 0f;
			m_height = 0f;
			m_meshData = meshData;
		}
	}

	public virtual void InitializeEffect()
	{
	}

	public virtual void ReleaseEffect()
	{
	}

	/// <summary>
	/// Draws the effect for one camera; timeOffset below 0 means "now", timeDelta is the
	/// simulated time of this frame.
	/// </summary>
	public virtual void RenderEffect(InstanceID id, SpawnArea area, Vector3 velocity, float acceleration, float magnitude, float timeOffset, float timeDelta, RenderManager.CameraInfo cameraInfo)
	{
	}

	public virtual void PlayEffect(InstanceID id, SpawnArea area, Vector3 velocity, float acceleration, float magnitude, AudioManager.ListenerInfo listenerInfo, AudioGroup audioGroup)
	{
	}
}
