/*
 * Keeps a list of UI template instances attached to one container and grows or shrinks it to a
 * requested count. `AddItem` takes an instance from `UITemplateManager` and attaches it.
 * `RemoveItem` detaches and hides the instance, then destroys it after a delay. `SetItemCount` and
 * `Clear` are built on these two methods.
 */
using System;
using System.Collections.Generic;
using ColossalFramework.UI;
using UnityEngine;

public class UITemplateList<T> where T : MonoBehaviour
{
	public UITemplateList(UIComponent container, string templateName)
	{
		this.m_templateName = templateName;
		this.m_container = container;
		if (container == null)
		{
			Debug.LogError("Created UITemplateList with null container.");
		}
		this.m_items = new List<T>();
	}

	public List<T> items
	{
		get
		{
			return this.m_items;
		}
	}

	public T[] SetItemCount(int count)
	{
		while (this.m_items.Count < count)
		{
			this.AddItem();
		}
		// Extra items are removed from the end, so the first `count` items and their order are
		// kept.
		while (this.m_items.Count > 0 && this.m_items.Count > count)
		{
			this.RemoveItem(this.m_items.Count - 1);
		}
		return this.m_items.ToArray();
	}

	public T AddItem()
	{
		T t = UITemplateManager.Get<T>(this.m_templateName);
		this.m_container.AttachUIComponent(t.gameObject);
		this.m_items.Add(t);
		return t;
	}

	public void RemoveItem(int index)
	{
		T t = this.m_items[index];
		UIComponent component = t.gameObject.GetComponent<UIComponent>();
		if (component != null)
		{
			this.m_container.RemoveUIComponent(component);
			component.isVisible = false;
		}
		else
		{
			Debug.LogError("Could not find UIComponent on gameObject " + t.gameObject.name);
		}
		// The object is destroyed two seconds later, but it leaves the list and container at once.
		UnityEngine.Object.Destroy(t.gameObject, 2f);
		this.m_items.RemoveAt(index);
	}

	public void RemoveItem(T item)
	{
		// An item not found in the list is only logged, and nothing is removed.
		int itemIndex = this.m_items.IndexOf(item);
		if (itemIndex == -1)
		{
			Debug.LogError("Could not delete item as it was not found in list.");
		}
		else
		{
			this.RemoveItem(itemIndex);
		}
	}

	public void Clear()
	{
		for (int i = this.m_items.Count - 1; i >= 0; i--)
		{
			this.RemoveItem(i);
		}
	}

	private string m_templateName;

	protected List<T> m_items;

	protected UIComponent m_container;
}
