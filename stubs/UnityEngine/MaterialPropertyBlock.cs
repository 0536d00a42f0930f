// Stand-in for the engine's MaterialPropertyBlock: per-draw property values, kept until cleared.
namespace UnityEngine
{
	public sealed class MaterialPropertyBlock
	{
		readonly PropertyStore m_Properties = new PropertyStore();

		public void Clear() => m_Properties.Clear();

		public void SetTexture(int nameID, Texture value) => m_Properties.Set(nameID, value);
		public void SetColor(int nameID, Color value) => m_Properties.Set(nameID, value);
		public void SetFloat(int nameID, float value) => m_Properties.Set(nameID, value);
		public void SetVector(int nameID, Vector4 value) => m_Properties.Set(nameID, value);
		public void SetMatrix(int nameID, Matrix4x4 value) => m_Properties.Set(nameID, value);
		/// <summary>
		/// Stores any length; the engine fixes the size at the name's first call.
		/// </summary>
		public void SetVectorArray(int nameID, Vector4[] values) => m_Properties.Set(nameID, (Vector4[])values.Clone());
		public void SetMatrixArray(int nameID, Matrix4x4[] values) => m_Properties.Set(nameID, (Matrix4x4[])values.Clone());
	}
}
