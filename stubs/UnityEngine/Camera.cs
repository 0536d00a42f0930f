// Stand-in for the engine's Camera: settings held, real projection maths for rays and screen points; Render draws nothing.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Object obj in EngineLoop.LiveObjects(typeof(Camera)))
				{
					Camera c = (Camera)obj;
					if (c.enabled && c.gameObject.tag == "MainCamera")
					{
						return c;
					}
				}
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public bool useOcclusionCulling { get; set; } = true;
		public RenderTexture targetTexture { get; set; }

		// Normalised viewport rectangle on the target.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		Rect pixelRect
		{
			get
			{
				float w = (object)targetTexture != null ? targetTexture.width : Screen.width;
				float h = (object)targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}

		/// <summary>
		/// Private and always derived from the viewport here (1 for a zero-height one); Unity's
		/// Camera.aspect is public and can be set to override that ratio.
		/// </summary>
		float aspect
		{
			get
			{
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
		}

		// There is no renderer: nothing is drawn into the target.
		public void Render()
		{
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Rect p = pixelRect;
			float halfH = orthographic ? orthographicSize : local.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			float halfW = halfH * aspect;
			float nx = halfW == 0f ? 0f : local.x / halfW;
			float ny = halfH == 0f ? 0f : local.y / halfH;
			return new Vector3(p.x + (nx + 1f) * 0.5f * p.width, p.y + (ny + 1f) * 0.5f * p.height, local.z);
		}

		// A ray from the near plane through the given screen pixel.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect p = pixelRect;
			float nx = p.width > 0f ? (position.x - p.x) / p.width * 2f - 1f : 0f;
			float ny = p.height > 0f ? (position.y - p.y) / p.height * 2f - 1f : 0f;
			Quaternion rot = transform.rotation;
			if (orthographic)
			{
				Vector3 offset = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
				return new Ray(transform.position + rot * offset, rot * Vector3.forward);
			}
			float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			Vector3 dir = new Vector3(nx * t * aspect, ny * t, 1f);
			return new Ray(transform.position + rot * (dir * nearClipPlane), rot * dir);
		}
	}
}
