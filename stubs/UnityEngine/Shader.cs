// Stand-in for the engine's Shader: property ids, global keywords and values are kept; nothing is compiled.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly HashSet<string> s_keywords = new HashSet<string>();
		internal static readonly PropertyStore s_globals = new PropertyStore();

		Shader(string name)
		{
			this.name = name;
		}

		// One id per property name, the same for the whole run.
		public static int PropertyToID(string name)
		{
			lock (s_ids)
			{
				if (!s_ids.TryGetValue(name, out int id))
				{
					id = s_ids.Count + 1;
					s_ids[name] = id;
				}
				return id;
			}
		}

		// The shader of that name (one object per name).
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			lock (s_shaders)
			{
				if (!s_shaders.TryGetValue(name, out Shader shader))
				{
					shader = new Shader(name);
					s_shaders[name] = shader;
				}
				return shader;
			}
		}

		public static void EnableKeyword(string keyword)
		{
			lock (s_keywords)
			{
				s_keywords.Add(keyword);
			}
		}

		public static void DisableKeyword(string keyword)
		{
			lock (s_keywords)
			{
				s_keywords.Remove(keyword);
			}
		}

		public static void SetGlobalColor(string name, Color value) => s_globals.Set(PropertyToID(name), value);
		public static void SetGlobalVector(string name, Vector4 value) => s_globals.Set(PropertyToID(name), value);
		public static void SetGlobalTexture(string name, Texture value) => s_globals.Set(PropertyToID(name), value);
	}
}
