// Stand-in for the engine's Component: something attached to a GameObject, forwarding lookups to it.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject m_GameObject;

		internal void Attach(GameObject owner)
		{
			m_GameObject = owner;
		}

		public GameObject gameObject => m_GameObject;

		public Transform transform => (object)m_GameObject == null ? null : m_GameObject.transform;

		public override string name
		{
			get => (object)m_GameObject == null ? base.name : m_GameObject.name;
			set
			{
				if ((object)m_GameObject != null)
				{
					m_GameObject.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

		internal override void DestroyNow()
		{
			if (m_Destroyed)
			{
				return;
			}
			OnDestroying();
			if ((object)m_GameObject != null)
			{
				m_GameObject.m_Components.Remove(this);
			}
			base.DestroyNow();
		}

		// Lets a behaviour run OnDisable/OnDestroy before it goes.
		internal virtual void OnDestroying()
		{
		}
	}
}
