using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ColossalFramework.IO;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// The import step of the asset importer: lists the model files (Wavefront .obj) of the import
/// folder and reads the chosen one into a mesh, with a material of the asked shader. A model
/// "name.obj" takes its level-of-detail mesh from "name_lod.obj" when there is one (a copy of the
/// mesh otherwise) and its textures from "name_d.png", "name_xys.png" and "name_apr.png" (the LOD
/// material from "name_lod_*.png", falling back to the model's own).
/// </summary>
public class AssetImporterAssetImport : AssetImporterPanelBase
{
	public delegate void ModelImportedHandler(Mesh mesh, Material material, Mesh lodMesh, Material lodMaterial);

	private static readonly string kLodSuffix = "_lod";

	private static readonly string[] kTextureSuffixes = { "_d", "_xys", "_apr" };

	private static readonly string[] kTextureSamplers = { "_MainTex", "_XYSMap", "_APRMap" };

	private UIListBox m_Files;

	private UIButton m_ContinueButton;

	private UIButton m_BackButton;

	private string[] m_Paths = new string[0];

	private Shader m_Shader;

	private ModelImportedHandler m_Callback;

	public static string importFolder
	{
		get
		{
			string path = Path.Combine(DataLocation.localApplicationData, "Import");
			Directory.CreateDirectory(path);
			return path;
		}
	}

	private void Awake()
	{
		m_Files = Find<UIListBox>("Files");
		m_ContinueButton = Find<UIButton>("Continue");
		if (m_ContinueButton != null)
		{
			m_ContinueButton.eventClick += OnContinue;
		}
		m_BackButton = Find<UIButton>("Back");
		if (m_BackButton != null)
		{
			m_BackButton.eventClick += OnBack;
		}
	}

	/// <summary>
	/// Called by the wizard before the step is shown: the file list is read again and nothing is
	/// chosen.
	/// </summary>
	public void OnEnter()
	{
		m_Callback = null;
		m_Shader = null;
		RefreshFiles();
	}

	/// <summary>
	/// Shows the panel for one model; the callback gets the model once a file is chosen and
	/// continued with, and is dropped if the panel is left with Back.
	/// </summary>
	public void ImportModel(Shader shader, ModelImportedHandler callback)
	{
		m_Shader = shader;
		m_Callback = callback;
		RefreshFiles();
		component.Show();
		component.BringToFront();
	}

	private void RefreshFiles()
	{
		List<string> paths = new List<string>();
		foreach (string path in Directory.GetFiles(importFolder, "*.obj"))
		{
			if (!Path.GetFileNameWithoutExtension(path).EndsWith(kLodSuffix, StringComparison.OrdinalIgnoreCase))
			{
				paths.Add(path);
			}
		}
		paths.Sort(StringComparer.OrdinalIgnoreCase);
		m_Paths = paths.ToArray();
		if (m_Files != null)
		{
			string[] names = new string[m_Paths.Length];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = Path.GetFileNameWithoutExtension(m_Paths[i]);
			}
			m_Files.items = names;
			m_Files.selectedIndex = -1;
		}
	}

	private void OnContinue(UIComponent comp, UIMouseEventParameter p)
	{
		int index = (m_Files != null) ? m_Files.selectedIndex : -1;
		if (m_Callback == null || index < 0 || index >= m_Paths.Length)
		{
			return;
		}
		ModelImportedHandler callback = m_Callback;
		Shader shader = m_Shader;
		m_Callback = null;
		component.Hide();
		string path = m_Paths[index];
		string basePath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
		Mesh mesh = ReadMesh(path);
		string lodPath = basePath + kLodSuffix + ".obj";
		Mesh lodMesh = File.Exists(lodPath) ? ReadMesh(lodPath) : AssetEditorRoadUtils.CopyMesh(mesh);
		Material material = CreateMaterial(shader, basePath, basePath);
		Material lodMaterial = CreateMaterial(shader, basePath + kLodSuffix, basePath);
		callback(mesh, material, lodMesh, lodMaterial);
	}

	private void OnBack(UIComponent comp, UIMouseEventParameter p)
	{
		if (m_Callback != null)
		{
			m_Callback = null;
			component.Hide();
		}
		else if (owner != null)
		{
			owner.GoBack();
		}
	}

	private static Material CreateMaterial(Shader shader, string basePath, string fallbackPath)
	{
		Material material = new Material(shader);
		material.name = Path.GetFileName(basePath);
		for (int i = 0; i < kTextureSuffixes.Length; i++)
		{
			string file = basePath + kTextureSuffixes[i] + ".png";
			if (!File.Exists(file))
			{
				file = fallbackPath + kTextureSuffixes[i] + ".png";
			}
			if (File.Exists(file))
			{
				Texture2D texture = new Texture2D(1, 1);
				if (texture.LoadImage(File.ReadAllBytes(file)))
				{
					texture.name = Path.GetFileNameWithoutExtension(file);
					material.SetTexture(kTextureSamplers[i], texture);
				}
			}
		}
		return material;
	}

	/// <summary>
	/// Reads positions, texture coordinates, normals and polygon faces; a polygon becomes a fan of
	/// triangles from its first corner, and each distinct corner (position/uv/normal) one vertex.
	/// </summary>
	public static Mesh ReadMesh(string path)
	{
		List<Vector3> positions = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> vertexUvs = new List<Vector2>();
		List<Vector3> vertexNormals = new List<Vector3>();
		List<int> triangles = new List<int>();
		Dictionary<string, int> corners = new Dictionary<string, int>();
		foreach (string rawLine in File.ReadAllLines(path))
		{
			string[] parts = rawLine.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
			{
				continue;
			}
			switch (parts[0])
			{
			case "v":
				positions.Add(new Vector3(ParseFloat(parts, 1), ParseFloat(parts, 2), ParseFloat(parts, 3)));
				break;
			case "vt":
				uvs.Add(new Vector2(ParseFloat(parts, 1), ParseFloat(parts, 2)));
				break;
			case "vn":
				normals.Add(new Vector3(ParseFloat(parts, 1), ParseFloat(parts, 2), ParseFloat(parts, 3)));
				break;
			case "f":
				int[] face = new int[parts.Length - 1];
				for (int i = 1; i < parts.Length; i++)
				{
					string[] refs = parts[i].Split('/');
					int position = Resolve(refs, 0, positions.Count);
					int uv = (refs.Length > 1 && refs[1].Length > 0) ? Resolve(refs, 1, uvs.Count) : -1;
					int normal = (refs.Length > 2 && refs[2].Length > 0) ? Resolve(refs, 2, normals.Count) : -1;
					string key = position + "/" + uv + "/" + normal;
					int index;
					if (!corners.TryGetValue(key, out index))
					{
						index = vertices.Count;
						vertices.Add(positions[position]);
						vertexUvs.Add(uv >= 0 ? uvs[uv] : Vector2.zero);
						vertexNormals.Add(normal >= 0 ? normals[normal] : Vector3.zero);
						corners[key] = index;
					}
					face[i - 1] = index;
				}
				for (int i = 2; i < face.Length; i++)
				{
					triangles.Add(face[0]);
					triangles.Add(face[i - 1]);
					triangles.Add(face[i]);
				}
				break;
			}
		}
		Mesh mesh = new Mesh();
		mesh.name = Path.GetFileNameWithoutExtension(path);
		mesh.vertices = vertices.ToArray();
		mesh.uv = vertexUvs.ToArray();
		if (normals.Count != 0)
		{
			mesh.normals = vertexNormals.ToArray();
		}
		mesh.triangles = triangles.ToArray();
		return mesh;
	}

	private static float ParseFloat(string[] parts, int index)
	{
		return (index < parts.Length) ? float.Parse(parts[index], NumberStyles.Float, CultureInfo.InvariantCulture) : 0f;
	}

	// Indices count from 1; negative ones count back from the last element read so far.
	private static int Resolve(string[] refs, int slot, int count)
	{
		int value = int.Parse(refs[slot], CultureInfo.InvariantCulture);
		return (value < 0) ? count + value : value - 1;
	}
}
