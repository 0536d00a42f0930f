/*
 * Collects the localized chirp strings for the developer chirp tester by reflecting over the
 * public static string fields of LocaleID whose LocaleAttribute category, lower-cased, is
 * "chirps". Refresh resolves each id into Locale.Key entries through ResolveKeys and sorts them.
 * In the stored entries m_Index holds a string count. The enumerator expands each entry into one
 * key per string, and Format turns a key into a short button label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ColossalFramework;
using ColossalFramework.Globalization;
using UnityEngine;

public partial class DeveloperUI
{
	public class TestChirpCollection : IEnumerable
	{
		/// <summary>
		/// m_Chirps is only created here, so this must run before enumerating; ToggleChirpTest
		/// calls it each time the chirp panel opens.
		/// </summary>
		public void Refresh()
		{
			m_Chirps = new List<Locale.Key>();
			var fields = typeof(LocaleID).GetFields(BindingFlags.Static | BindingFlags.Public);

			foreach (var field in fields)
			{
				var chirpAttributes = field.GetCustomAttributes(typeof(LocaleAttribute), true);
				if (chirpAttributes.Length <= 0 || field.FieldType != typeof(string))
					continue;

				foreach (LocaleAttribute attribute in chirpAttributes)
				{
					if (attribute.category.ToLower() != "chirps")
						continue;

					var id = (string)field.GetValue(null);
					var keys = ResolveKeys(id);
					m_Chirps.AddRange(keys);

					foreach (var key in keys)
					{
						m_TotalCount += key.m_Index;
					}

					// Stops after the first chirps attribute so a field carrying several is added
					// only once.
					break;
				}
			}

			// Orders by identifier, then by key; under the same identifier, entries with a key
			// come before the keyless entry for the bare id.
			m_Chirps.Sort((l1, l2) =>
			{
				var identifierComparison = l1.m_Identifier.CompareTo(l2.m_Identifier);
				if (identifierComparison != 0)
					return identifierComparison;

				if (l1.m_Key != null && l2.m_Key != null)
					return l1.m_Key.CompareTo(l2.m_Key);

				if (l1.m_Key != null)
					return -1;
				if (l2.m_Key != null)
					return 1;

				return identifierComparison;
			});
		}

		/// <summary>
		/// Three ids are split by sub-key: one per district policy name, one per loaded disaster
		/// prefab name, and the current map environment for random themes. Only sub-keys that exist
		/// in the locale are kept, and m_Index carries the string count.
		/// </summary>
		private static List<Locale.Key> ResolveKeys(string id)
		{
			var output = new List<Locale.Key>();

			if (id == "CHIRP_POLICY")
			{
				var policies = System.Enum.GetValues(typeof(DistrictPolicies.Policies));

				foreach (DistrictPolicies.Policies policy in policies)
				{
					var key = policy.ToString();
					if (Locale.Exists(id, key))
					{
						output.Add(new Locale.Key { m_Identifier = id, m_Key = key, m_Index = (int)Locale.Count(id, key) });
					}
				}
			}
			else if (id == "CHIRP_DISASTER")
			{
				for (var i = 0; i < PrefabCollection<DisasterInfo>.LoadedCount(); i++)
				{
					var key = PrefabCollection<DisasterInfo>.GetLoaded((uint)i).name;
					if (Locale.Exists(id, key))
					{
						output.Add(new Locale.Key { m_Identifier = id, m_Key = key, m_Index = (int)Locale.Count(id, key) });
					}
				}
			}
			else if (id == "CHIRP_RANDOM_THEME")
			{
				var key = Singleton<SimulationManager>.instance.m_metaData.m_environment;
				if (Locale.Exists(id, key))
				{
					output.Add(new Locale.Key { m_Identifier = id, m_Key = key, m_Index = (int)Locale.Count(id, key) });
				}
			}

			// The bare id is also added as a keyless entry when it has strings of its own, so one
			// id can yield both kinds.
			if (Locale.Exists(id)) output.Add(new Locale.Key { m_Identifier = id, m_Index = (int)Locale.Count(id) });

			// An empty result is only logged, and the id adds no chirps.
			if (output.Count == 0)
			{
				Debug.LogWarning(
				    StringUtils.SafeFormat(
				        "Chirp testing: locale id {0} requires manually resolving locale keys",
				        id));
			}

			return output;
		}
		
		/// <summary>
		/// An entry with m_Index 3 yields three keys with indices 0, 1 and 2, sharing its
		/// identifier and key.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			foreach (Locale.Key chirp in m_Chirps)
			{
				for (var i = 0; i < chirp.m_Index; i++)
				{
					yield return new Locale.Key { m_Identifier = chirp.m_Identifier, m_Key = chirp.m_Key, m_Index = i };
				}
			}
		}

		public int TotalCount
		{
			get
			{
				return m_TotalCount;
			}
		}

		/// <summary>
		/// Cuts the six-character "CHIRP_" prefix, brackets a key and leaves off index 0, so
		/// ("CHIRP_POLICY", "Smoke", 2) gives "POLICY[Smoke]:2".
		/// </summary>
		public static string Format(string id, string key, int index)
		{
			var formattedId = (id.StartsWith("CHIRP_") ? id.Substring(6) : id);
			var formattedKey = (!String.IsNullOrEmpty(key) ? "[" + key + "]" : String.Empty);
			var formattedIndex = (index > 0 ? ":" + index : String.Empty);
			return formattedId + formattedKey + formattedIndex;
		}

		private List<Locale.Key> m_Chirps;
		private int m_TotalCount;
	}
}
