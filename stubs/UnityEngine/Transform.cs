// Stand-in for the engine's Transform: position, rotation and scale in a parent/child hierarchy (real maths).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform m_Parent;
		readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = Vector3.zero;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		internal Transform()
		{
		}

		public Transform parent
		{
			get => m_Parent;
			set => SetParent(value, true);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.m_Parent != null)
				{
					t = t.m_Parent;
				}
				return t;
			}
		}

		public int childCount => m_Children.Count;

		/// <summary>
		/// An index out of range makes the list throw ArgumentOutOfRangeException here; Unity
		/// throws a UnityException saying the child is out of bounds.
		/// </summary>
		public Transform GetChild(int index) => m_Children[index];

		/// <summary>
		/// Walks a copy of the children, so moving children to another parent during a loop skips
		/// none; Unity's enumerator reads the live list by index.
		/// </summary>
		public IEnumerator GetEnumerator() => new List<Transform>(m_Children).GetEnumerator();

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if ((object)parent == m_Parent)
			{
				return;
			}
			for (Transform t = parent; (object)t != null; t = t.m_Parent)
			{
				if ((object)t == this)
				{
					Debug.LogError("Cannot make a transform a child of itself.");
					return;
				}
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			List<MonoBehaviour> behaviours = gameObject.Behaviours(true);
			if ((object)m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = parent;
			if ((object)parent != null)
			{
				parent.m_Children.Add(this);
			}
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = (object)parent == null ? Vector3.one : parent.lossyScale;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			foreach (MonoBehaviour b in behaviours)
			{
				b.RefreshActivation();
			}
		}

		static float Div(float a, float b) => b == 0f ? a : a / b;

		// Leaves the parent when the object is destroyed.
		internal void Detach()
		{
			if ((object)m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
				m_Parent = null;
			}
		}

		// A direct child by name, or a "a/b" path of names down the hierarchy.
		public Transform Find(string n)
		{
			if (n == null)
			{
				return null;
			}
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.m_Children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if ((object)next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Vector3 localPosition
		{
			get => m_LocalPosition;
			set => m_LocalPosition = value;
		}

		public Quaternion localRotation
		{
			get => m_LocalRotation;
			set => m_LocalRotation = value;
		}

		public Vector3 localScale
		{
			get => m_LocalScale;
			set => m_LocalScale = value;
		}

		public Vector3 position
		{
			get => (object)m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition);
			set => m_LocalPosition = (object)m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
		}

		public Quaternion rotation
		{
			get => (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => m_LocalRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}

		/// <summary>
		/// Internal here, like worldToLocalMatrix; both are public in Unity.
		/// </summary>
		internal Vector3 lossyScale
		{
			get
			{
				Vector3 s = m_LocalScale;
				for (Transform t = m_Parent; (object)t != null; t = t.m_Parent)
				{
					s = Vector3.Scale(s, t.m_LocalScale);
				}
				return s;
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return (object)m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
			}
		}

		internal Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		// Turns by angle degrees about an axis given in the transform's own space.
		public void Rotate(Vector3 axis, float angle)
		{
			m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
		}
	}
}
