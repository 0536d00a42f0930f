// Stand-in for the engine's Material: a shader, its keywords and the property values set on it (draws nothing).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		internal PropertyStore m_Properties = new PropertyStore();
		internal HashSet<string> m_Keywords = new HashSet<string>();
		static readonly int ID_MainTex = Shader.PropertyToID("_MainTex");
		static readonly int ID_Color = Shader.PropertyToID("_Color");

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_Properties.CopyFrom(source.m_Properties);
			m_Keywords.UnionWith(source.m_Keywords);
		}

		public Shader shader { get; set; }

		public Texture mainTexture
		{
			get => GetTexture(ID_MainTex);
			set => SetTexture(ID_MainTex, value);
		}

		public Color color
		{
			get => GetColor(ID_Color);
			set => SetColor(ID_Color, value);
		}

		public void CopyPropertiesFromMaterial(Material mat)
		{
			m_Properties.CopyFrom(mat.m_Properties);
			m_Keywords = new HashSet<string>(mat.m_Keywords);
		}

		// No shader source exists: a property is there once a value was set for it.
		public bool HasProperty(string name) => m_Properties.Has(Shader.PropertyToID(name));
		public bool HasProperty(int nameID) => m_Properties.Has(nameID);

		public void SetTexture(string name, Texture value) => m_Properties.Set(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => m_Properties.Set(nameID, value);
		public Texture GetTexture(string name) => m_Properties.Get<Texture>(Shader.PropertyToID(name));
		public Texture GetTexture(int nameID) => m_Properties.Get<Texture>(nameID);

		public void SetColor(string name, Color value) => m_Properties.Set(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => m_Properties.Set(nameID, value);
		public Color GetColor(string name) => m_Properties.Get<Color>(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => m_Properties.Get<Color>(nameID);

		public void SetFloat(string name, float value) => m_Properties.Set(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => m_Properties.Set(nameID, value);

		public void SetVector(int nameID, Vector4 value) => m_Properties.Set(nameID, value);

		public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
		public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

		// Readies the pass for drawing: possible once the material has a shader and the pass index is not negative.
		public bool SetPass(int pass) => shader != null && pass >= 0;

		// No shader source is loaded, so no shader declares tags: the default answer the engine gives for a missing tag.
		public string GetTag(string tag, bool searchFallbacks) => string.Empty;

		internal override Object CloneData()
		{
			Material copy = (Material)base.CloneData();
			copy.m_Properties = new PropertyStore();
			copy.m_Properties.CopyFrom(m_Properties);
			copy.m_Keywords = new HashSet<string>(m_Keywords);
			return copy;
		}
	}
}
