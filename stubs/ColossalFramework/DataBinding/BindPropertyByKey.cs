// Stand-in for the framework's key binding component: each key of a TooltipHelper text is written to a member of a target component.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace ColossalFramework.DataBinding
{
	public class BindPropertyByKey : MonoBehaviour
	{
		[Serializable]
		public class BindingInfo
		{
			public string key;

			public Component target;

			// A field or property of target (e.g. "text", "spriteName", "isVisible").
			public string member;
		}

		public List<BindingInfo> m_Bindings = new List<BindingInfo>();

		// Writes each key's value to the members bound to that key.
		public void SetProperties(string properties)
		{
			foreach (KeyValuePair<string, string> pair in TooltipHelper.Parse(properties))
			{
				foreach (BindingInfo binding in m_Bindings)
				{
					if (binding.key == pair.Key && binding.target != null)
					{
						Assign(binding.target, binding.member, pair.Value);
					}
				}
			}
		}

		// The hash of the bound key set, equal to TooltipHelper.GetHashCode of a text with the same keys.
		public override int GetHashCode()
		{
			List<string> keys = new List<string>();
			foreach (BindingInfo binding in m_Bindings)
			{
				keys.Add(binding.key);
			}
			return TooltipHelper.HashKeys(keys);
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		private static void Assign(object target, string member, string value)
		{
			Type type = target.GetType();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			PropertyInfo property = type.GetProperty(member, flags);
			if (property != null && property.CanWrite)
			{
				property.SetValue(target, Convert(value, property.PropertyType));
				return;
			}
			FieldInfo field = type.GetField(member, flags);
			if (field != null)
			{
				field.SetValue(target, Convert(value, field.FieldType));
				return;
			}
			UnityEngine.Debug.LogWarning("No member " + member + " on " + type.Name);
		}

		private static object Convert(string value, Type type)
		{
			if (type == typeof(string) || type == typeof(object))
			{
				return value;
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, value, true);
			}
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
