/*
 * Mesh helpers that transform a mesh by a matrix, copy or reset mesh data, and prepare an imported
 * model by rotating it, then optionally moving its bottom center to the origin while scaling.
 * ProcessMeshTransform calls TransformMesh twice and measures the rotated result in between.
 */
using UnityEngine;

public static class RuntimeMeshUtils
{
	/// <summary>
	/// Positions are transformed as points and normals by the inverse transpose, then renormalized;
	/// colors, uv, tangents and triangles are copied unchanged. All arrays are read before dest is
	/// cleared, so source and dest may be the same mesh.
	/// </summary>
	public static void TransformMesh(Mesh source, Mesh dest, Matrix4x4 trans)
	{
		var vert		= source.vertices;
		var norm		= source.normals;
		var color		= source.colors;
		var uv 			= source.uv;
		var tangent		= source.tangents;
		var triangles	= source.triangles;

		// Transform vert
		for (int i = 0; i < vert.Length; i++) {
			vert[i] = trans.MultiplyPoint(vert[i]);
		}
		
		// Transform normal
		var normalMatrix = trans.inverse;
		// Only the upper 3x3 part of the inverse is kept; its transpose keeps normals
		// perpendicular to the surface under non-uniform scale.
		normalMatrix.m30 = normalMatrix.m31 = normalMatrix.m32 = 0f;
		normalMatrix.m33 = 1f;
		
		normalMatrix.m23 = normalMatrix.m13 = normalMatrix.m03 = 0f; // no scaling or shear in normals

		normalMatrix = normalMatrix.transpose;
		for (int i = 0; i < norm.Length; i++) {
			norm[i] = normalMatrix.MultiplyVector(norm[i]);
			norm[i].Normalize();
		}

		// Clearing first drops the old triangle list, which could otherwise index vertices that no
		// longer exist.
		dest.Clear();
		dest.vertices = vert;
		dest.normals = norm;
		dest.colors = color;
		dest.uv = uv;
		dest.tangents = tangent;
		dest.triangles = triangles;
	}
	
	public static Mesh CopyMesh(Mesh mesh) {
		Mesh dest = new Mesh() {
			name = mesh.name,
			vertices = mesh.vertices,
			normals = mesh.normals,
			colors = mesh.colors,
			uv = mesh.uv,
			tangents = mesh.tangents,
			triangles = mesh.triangles
		};
		return dest;
	}
	
	public static void ResetMesh(Mesh source, Mesh dest) {
		dest.name = source.name;
		dest.vertices = source.vertices;
		dest.normals = source.normals;
		dest.colors = source.colors;
		dest.uv = source.uv;
		dest.tangents = source.tangents;
		dest.triangles = source.triangles;
	}
	
	// Find the buttom center position of the mesh
	public static Vector3 CalculatePivotOffset(Mesh source) {
		var vert		= source.vertices;

		float minY = float.PositiveInfinity;
		float minX = float.PositiveInfinity;
		float maxX = float.NegativeInfinity;
		float minZ = float.PositiveInfinity;
		float maxZ = float.NegativeInfinity;
		
		for (int i = 0; i < vert.Length; i++) {
			if (vert[i].y < minY) {
				minY = vert[i].y;
			}
			if (vert[i].x < minX) {
				minX = vert[i].x;
			}
			if (vert[i].x > maxX) {
				maxX = vert[i].x;
			}
			if (vert[i].z < minZ) {
				minZ = vert[i].z;
			}
			if (vert[i].z > maxZ) {
				maxZ = vert[i].z;
			}
		}
		
		return new Vector3(-(minX + maxX) * 0.5f, -minY, -(minZ + maxZ) * 0.5f);
	}
	
	public static void ProcessMeshTransform(Mesh source, Mesh dest, Vector3 scale, bool adjustPivot, Vector3 rotation) {
		// Create rotation matrix
		TransformMesh(source, dest, Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(rotation), Vector3.one));	

		Vector3 pivotOffset = Vector3.zero;
		if (adjustPivot) {
			// The offset is scaled per axis, because the second transform applies the scale before
			// the translation and would otherwise leave it unscaled.
			pivotOffset = Vector3.Scale(CalculatePivotOffset(dest), scale);
		}

		// Create a matrix to represent our transformation
		TransformMesh(dest, dest, Matrix4x4.TRS(pivotOffset, Quaternion.identity, scale));
	}
}
