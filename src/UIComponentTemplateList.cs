/*
 * Adds sorting for component lists: the list is reordered with the comparer, then each item's
 * `zOrder` is set to its new index.
 */
using System;
using System.Collections.Generic;
using ColossalFramework.UI;
using UnityEngine;

public class UIComponentTemplateList<T> : UITemplateList<T> where T : UIComponent
{
	public UIComponentTemplateList(UIComponent container, string templateName) : base(container, templateName)
	{
	}

	public void Sort(IComparer<T> comparer)
	{
		this.m_items.Sort(comparer);
		for (int i = 0; i < this.m_items.Count; i++)
		{
			T t = this.m_items[i];
			t.zOrder = i;
		}
	}
}
