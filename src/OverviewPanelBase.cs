/*
 * Shared helpers for overview lists. NaturalCompare orders names so that digit runs compare by
 * numeric value, and Quicksort sorts UI components in place while giving each swapped element a
 * z-order equal to its new index.
 */
using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.UI;

public class OverviewPanelBase : UICustomControl
{
	protected static int NaturalCompare(string left, string right)
	{
		// A null on either side counts as equal rather than throwing.
		if (left == null || right == null)
		{
			return 0;
		}
		int length = left.Length;
		int length2 = right.Length;
		int i = 0;
		int num = 0;
		// Each pass takes one run of all-digit or all-non-digit characters from each side. The
		// arrays are sized to the whole string, but only the filled part of each is compared.
		while (i < length && num < length2)
		{
			char c = left[i];
			char c2 = right[num];
			char[] array = new char[length];
			int num2 = 0;
			char[] array2 = new char[length2];
			int num3 = 0;
			do
			{
				array[num2++] = c;
				i++;
				if (i < length)
				{
					c = left[i];
					continue;
				}
				break;
			}
			while (char.IsDigit(c) == char.IsDigit(array[0]));
			do
			{
				array2[num3++] = c2;
				num++;
				if (num < length2)
				{
					c2 = right[num];
					continue;
				}
				break;
			}
			while (char.IsDigit(c2) == char.IsDigit(array2[0]));
			string strA = new string(array, 0, num2);
			string strB = new string(array2, 0, num3);
			int num4;
			if (char.IsDigit(array[0]) && char.IsDigit(array2[0]))
			{
				int num5 = int.Parse(strA);
				num4 = num5.CompareTo(int.Parse(strB));
			}
			else
			{
				num4 = strA.CompareTo(strB);
			}
			if (num4 != 0)
			{
				return num4;
			}
		}
		// If every run matched, the full string lengths decide the order: "a1" against "a1b" gives
		// 2 - 3 = -1, and "a01" against "a1" gives 3 - 2 = 1, because 01 and 1 parse to the same
		// number.
		return length - length2;
	}

	public static void Quicksort(IList<UIComponent> elements, Comparison<UIComponent> comp)
	{
		Quicksort(elements, 0, elements.Count - 1, comp);
	}

	/// <summary>
	/// Hoare-style partition around the middle element. The comparison follows the Comparison
	/// convention, where a negative result sorts first.
	/// </summary>
	public static void Quicksort(IList<UIComponent> elements, int left, int right, Comparison<UIComponent> comp)
	{
		int num = left;
		int num2 = right;
		UIComponent arg = elements[(left + right) / 2];
		while (num <= num2)
		{
			while (comp(elements[num], arg) < 0)
			{
				num++;
			}
			while (comp(elements[num2], arg) > 0)
			{
				num2--;
			}
			if (num <= num2)
			{
				UIComponent uIComponent = elements[num];
				elements[num] = elements[num2];
				// Setting forceZOrder to the new slot makes the UI draw order follow the sorted
				// list.
				elements[num].forceZOrder = num;
				elements[num2] = uIComponent;
				elements[num2].forceZOrder = num2;
				num++;
				num2--;
			}
		}
		if (left < num2)
		{
			Quicksort(elements, left, num2, comp);
		}
		if (num < right)
		{
			Quicksort(elements, num, right, comp);
		}
	}
}
