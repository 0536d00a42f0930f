using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tutorial spot placed on a game object and found by its tag name while it is enabled.
/// </summary>
public class MonoTutorialTag : MonoBehaviour, IUITag
{
	private static readonly List<MonoTutorialTag> sTags = new List<MonoTutorialTag>();

	public string m_Tag;

	/// <summary>
	/// The name the tag is found by.
	/// </summary>
	public string tutorialTag
	{
		get
		{
			return m_Tag;
		}
		set
		{
			m_Tag = value;
		}
	}

	public virtual bool isRelative
	{
		get
		{
			return false;
		}
	}

	public virtual bool locationLess
	{
		get
		{
			return false;
		}
	}

	public virtual bool isDynamic
	{
		get
		{
			return false;
		}
	}

	public virtual bool isValid
	{
		get
		{
			return this != null && base.enabled && base.gameObject.activeInHierarchy;
		}
	}

	public virtual Vector3 position
	{
		get
		{
			return base.transform.position;
		}
	}

	protected virtual void OnEnable()
	{
		if (!sTags.Contains(this))
		{
			sTags.Add(this);
		}
	}

	protected virtual void OnDisable()
	{
		sTags.Remove(this);
	}

	/// <summary>
	/// The most recently enabled tag with that name, or null.
	/// </summary>
	public static MonoTutorialTag Find(string tag)
	{
		for (int i = sTags.Count - 1; i >= 0; i--)
		{
			if (sTags[i] == null)
			{
				sTags.RemoveAt(i);
			}
			else if (sTags[i].m_Tag == tag)
			{
				return sTags[i];
			}
		}
		return null;
	}
}
