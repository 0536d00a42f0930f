/*
 * Prepares the level-of-detail rendering data for building prefabs, builds two highlight meshes,
 * plays building audio near the listener, and scores how much nearby building area belongs to each
 * service. The LOD step is a coroutine that gathers validated textures from prefabs, their
 * sub-meshes and the common sub infos into parallel lists. It packs those lists into three shared
 * atlases and then hands each prefab its packed rectangle. The audio and proximity methods share
 * one grid mapping, cell = (int)(world / 64 + 135) clamped to 0..269, and both walk each cell's
 * building chain through m_buildingGrid and m_nextGridBuilding.
 */
using ColossalFramework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ColossalFramework.Globalization;
using ColossalFramework.Importers;

public partial class BuildingManager : SimulationManagerBase<BuildingManager, BuildingProperties>, ISimulationManager, IRenderableManager, IAudibleManager, ITerrainManager
{
	/// <summary>
	/// Runs as a coroutine, so the caller must step it to the end for the atlases to be filled.
	/// Items without usable LOD textures get InitMeshData with the full unit rect and null atlases
	/// at once. Valid items are queued and initialised after packing. Every PrefabException is
	/// caught per item, logged and appended to m_brokenAssets, so one broken asset does not stop
	/// the others.
	/// </summary>
	private IEnumerator InitRenderDataImpl()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("BuildingManager.InitRenderData");
		// These four lists are kept parallel: entry i of infos owns entry i of each texture list
		// and, after packing, rect[i]. Adding to one list without the others would give prefabs
		// the wrong atlas region.
		FastList<BuildingInfoBase> infos = new FastList<BuildingInfoBase>();
		FastList<Texture2D> rgbTextures = new FastList<Texture2D>();
		FastList<Texture2D> xysTextures = new FastList<Texture2D>();
		FastList<Texture2D> aciTextures = new FastList<Texture2D>();
		int buildingCount = PrefabCollection<BuildingInfo>.LoadedCount();
		// Reserves room for twice the prefab count, because sub-meshes and common sub infos add
		// entries beyond one per prefab.
		infos.EnsureCapacity(buildingCount * 2);
		rgbTextures.EnsureCapacity(buildingCount * 2);
		xysTextures.EnsureCapacity(buildingCount * 2);
		aciTextures.EnsureCapacity(buildingCount * 2);
		int l;
		for (l = 0; l < buildingCount; l++)
		{
			BuildingInfo prefab = PrefabCollection<BuildingInfo>.GetLoaded((uint)l);
			if ((object)prefab == null)
			{
				continue;
			}
			// Collapsed info is looked up only once per prefab and only when common properties
			// exist; the call also fills m_collapsedRotations through its out parameter.
			if (this.m_common != null && prefab.m_collapsedInfo == null)
			{
				prefab.m_collapsedInfo = prefab.m_buildingAI.FindCollapsedInfo(out prefab.m_collapsedRotations);
			}
			if (!prefab.m_hasLodData)
			{
				try
				{
					// The flag is set before any check can throw, so a prefab that fails stays
					// marked and is skipped on later runs rather than retried.
					prefab.m_hasLodData = true;
					// Without a LOD mesh or material there is nothing to pack, so the prefab gets
					// the whole unit rect with no atlases and is not queued.
					if (prefab.m_lodMesh == null || prefab.m_lodMaterial == null)
					{
						prefab.InitMeshData(new Rect(0f, 0f, 1f, 1f), null, null, null);
					}
					else
					{
						Texture2D diffuseMap = null;
						// Each slot is read only if the material has that property; a missing
						// slot, or a texture that is not a Texture2D, leaves the map null.
						if (prefab.m_lodMaterial.HasProperty(this.ID_MainTex))
						{
							diffuseMap = (prefab.m_lodMaterial.GetTexture(this.ID_MainTex) as Texture2D);
						}
						Texture2D xysMap = null;
						if (prefab.m_lodMaterial.HasProperty(this.ID_XYSMap))
						{
							xysMap = (prefab.m_lodMaterial.GetTexture(this.ID_XYSMap) as Texture2D);
						}
						Texture2D aciMap = null;
						if (prefab.m_lodMaterial.HasProperty(this.ID_ACIMap))
						{
							aciMap = (prefab.m_lodMaterial.GetTexture(this.ID_ACIMap) as Texture2D);
						}
						// Only when all three LOD maps and the main material texture are absent is
						// the prefab treated as untextured. If any one exists, all three maps
						// become required.
						if (diffuseMap == null && xysMap == null && aciMap == null && prefab.m_material.mainTexture == null)
						{
							prefab.InitMeshData(new Rect(0f, 0f, 1f, 1f), null, null, null);
						}
						else
						{
							if (diffuseMap == null)
							{
								throw new PrefabException(prefab, "LOD diffuse null");
							}
							if (xysMap == null)
							{
								throw new PrefabException(prefab, "LOD xys null");
							}
							if (aciMap == null)
							{
								throw new PrefabException(prefab, "LOD aci null");
							}
							// The rect array from packing the RGB atlas is reused for the XYS and
							// ACI atlases. These size checks keep the three inputs for each entry
							// at matching dimensions.
							if (xysMap.width != diffuseMap.width || xysMap.height != diffuseMap.height)
							{
								throw new PrefabException(prefab, "LOD xys size doesnt match diffuse size");
							}
							if (aciMap.width != diffuseMap.width || aciMap.height != diffuseMap.height)
							{
								throw new PrefabException(prefab, "LOD aci size doesnt match diffuse size");
							}
							try
							{
								// Reading one pixel probes whether the texture's data is readable
								// on the CPU, which packing needs. The value is discarded; only
								// the exception matters.
								diffuseMap.GetPixel(0, 0);
							}
							catch (UnityException ex)
							{
								throw new PrefabException(prefab, "LOD diffuse not readable");
							}
							try
							{
								xysMap.GetPixel(0, 0);
							}
							catch (UnityException ex2)
							{
								throw new PrefabException(prefab, "LOD xys not readable");
							}
							try
							{
								aciMap.GetPixel(0, 0);
							}
							catch (UnityException ex3)
							{
								throw new PrefabException(prefab, "LOD aci not readable");
							}
							// Reached only after every check passes, so the four lists always grow
							// together.
							infos.Add(prefab);
							rgbTextures.Add(diffuseMap);
							xysTextures.Add(xysMap);
							aciTextures.Add(aciMap);
						}
					}
				}
				catch (PrefabException ex4)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, ex4.m_prefabInfo.gameObject.name + ": " + ex4.Message + "\n" + ex4.StackTrace, ex4.m_prefabInfo.gameObject);
					string brokenAssets = Singleton<LoadingManager>.instance.m_brokenAssets;
					Singleton<LoadingManager>.instance.m_brokenAssets = brokenAssets + "\n" + ex4.m_prefabInfo.gameObject.name + ": " + ex4.Message;
				}
			}
			// Sub-meshes go through the same checks as their parent. Two levels are visited: the
			// sub-meshes and their own sub-meshes.
			if (prefab.m_subMeshes != null)
			{
				for (int m = 0; m < prefab.m_subMeshes.Length; m++)
				{
					BuildingInfoSub info = prefab.m_subMeshes[m].m_subInfo as BuildingInfoSub;
					// The try wraps a single sub-mesh, so a failure there still lets its nested
					// sub-meshes and its siblings be processed.
					try
					{
						if (!info.m_hasLodData)
						{
							info.m_hasLodData = true;
							if (info.m_lodMesh == null || info.m_lodMaterial == null)
							{
								info.InitMeshData(new Rect(0f, 0f, 1f, 1f), null, null, null);
							}
							else
							{
								Texture2D diffuseMap2 = null;
								if (info.m_lodMaterial.HasProperty(this.ID_MainTex))
								{
									diffuseMap2 = (info.m_lodMaterial.GetTexture(this.ID_MainTex) as Texture2D);
								}
								Texture2D xysMap2 = null;
								if (info.m_lodMaterial.HasProperty(this.ID_XYSMap))
								{
									xysMap2 = (info.m_lodMaterial.GetTexture(this.ID_XYSMap) as Texture2D);
								}
								Texture2D aciMap2 = null;
								if (info.m_lodMaterial.HasProperty(this.ID_ACIMap))
								{
									aciMap2 = (info.m_lodMaterial.GetTexture(this.ID_ACIMap) as Texture2D);
								}
								if (diffuseMap2 == null && xysMap2 == null && aciMap2 == null && info.m_material.mainTexture == null)
								{
									info.InitMeshData(new Rect(0f, 0f, 1f, 1f), null, null, null);
								}
								else
								{
									if (diffuseMap2 == null)
									{
										throw new PrefabException(info, "LOD diffuse null");
									}
									if (xysMap2 == null)
									{
										throw new PrefabException(info, "LOD xys null");
									}
									if (aciMap2 == null)
									{
										throw new PrefabException(info, "LOD aci null");
									}
									if (xysMap2.width != diffuseMap2.width || xysMap2.height != diffuseMap2.height)
									{
										throw new PrefabException(info, "LOD xys size not match diffuse size");
									}
									if (aciMap2.width != diffuseMap2.width || aciMap2.height != diffuseMap2.height)
									{
										throw new PrefabException(info, "LOD aci size not match diffuse size");
									}
									try
									{
										diffuseMap2.GetPixel(0, 0);
									}
									catch (UnityException ex5)
									{
										throw new PrefabException(info, "LOD diffuse not readable");
									}
									try
									{
										xysMap2.GetPixel(0, 0);
									}
									catch (UnityException ex6)
									{
										throw new PrefabException(info, "LOD xys not readable");
									}
									try
									{
										aciMap2.GetPixel(0, 0);
									}
									catch (UnityException ex7)
									{
										throw new PrefabException(info, "LOD aci not readable");
									}
									infos.Add(info);
									rgbTextures.Add(diffuseMap2);
									xysTextures.Add(xysMap2);
									aciTextures.Add(aciMap2);
								}
							}
						}
					}
					catch (PrefabException ex8)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, ex8.m_prefabInfo.gameObject.name + ": " + ex8.Message + "\n" + ex8.StackTrace, ex8.m_prefabInfo.gameObject);
						string brokenAssets2 = Singleton<LoadingManager>.instance.m_brokenAssets;
						Singleton<LoadingManager>.instance.m_brokenAssets = brokenAssets2 + "\n" + ex8.m_prefabInfo.gameObject.name + ": " + ex8.Message;
					}
					// Second nesting level; the same validation applies, again with a try per
					// entry.
					if (info.m_subMeshes != null)
					{
						for (int n = 0; n < info.m_subMeshes.Length; n++)
						{
							BuildingInfoSub info2 = info.m_subMeshes[n].m_subInfo as BuildingInfoSub;
							try
							{
								if (!info2.m_hasLodData)
								{
									info2.m_hasLodData = true;
									if (info2.m_lodMesh == null || info2.m_lodMaterial == null)
									{
										info2.InitMeshData(new Rect(0f, 0f, 1f, 1f), null, null, null);
									}
									else
									{
										Texture2D diffuseMap3 = null;
										if (info2.m_lodMaterial.HasProperty(this.ID_MainTex))
										{
											diffuseMap3 = (info2.m_lodMaterial.GetTexture(this.ID_MainTex) as Texture2D);
										}
										Texture2D xysMap3 = null;
										if (info2.m_lodMaterial.HasProperty(this.ID_XYSMap))
										{
											xysMap3 = (info2.m_lodMaterial.GetTexture(this.ID_XYSMap) as Texture2D);
										}
										Texture2D aciMap3 = null;
										if (info2.m_lodMaterial.HasProperty(this.ID_ACIMap))
										{
											aciMap3 = (info2.m_lodMaterial.GetTexture(this.ID_ACIMap) as Texture2D);
										}
										if (diffuseMap3 == null && xysMap3 == null && aciMap3 == null && info2.m_material.mainTexture == null)
										{
											info2.InitMeshData(new Rect(0f, 0f, 1f, 1f), null, null, null);
										}
										else
										{
											if (diffuseMap3 == null)
											{
												throw new PrefabException(info2, "LOD diffuse null");
											}
											if (xysMap3 == null)
											{
												throw new PrefabException(info2, "LOD xys null");
											}
											if (aciMap3 == null)
											{
												throw new PrefabException(info2, "LOD aci null");
											}
											if (xysMap3.width != diffuseMap3.width || xysMap3.height != diffuseMap3.height)
											{
												throw new PrefabException(info2, "LOD xys size not match diffuse size");
											}
											if (aciMap3.width != diffuseMap3.width || aciMap3.height != diffuseMap3.height)
											{
												throw new PrefabException(info2, "LOD aci size not match diffuse size");
											}
											try
											{
												diffuseMap3.GetPixel(0, 0);
											}
											catch (UnityException ex9)
											{
												throw new PrefabException(info2, "LOD diffuse not readable");
											}
											try
											{
												xysMap3.GetPixel(0, 0);
											}
											catch (UnityException ex10)
											{
												throw new PrefabException(info2, "LOD xys not readable");
											}
											try
											{
												aciMap3.GetPixel(0, 0);
											}
											catch (UnityException ex11)
											{
												throw new PrefabException(info2, "LOD aci not readable");
											}
											infos.Add(info2);
											rgbTextures.Add(diffuseMap3);
											xysTextures.Add(xysMap3);
											aciTextures.Add(aciMap3);
										}
									}
								}
							}
							catch (PrefabException ex12)
							{
								CODebugBase<LogChannel>.Error(LogChannel.Core, ex12.m_prefabInfo.gameObject.name + ": " + ex12.Message + "\n" + ex12.StackTrace, ex12.m_prefabInfo.gameObject);
								string brokenAssets3 = Singleton<LoadingManager>.instance.m_brokenAssets;
								Singleton<LoadingManager>.instance.m_brokenAssets = brokenAssets3 + "\n" + ex12.m_prefabInfo.gameObject.name + ": " + ex12.Message;
							}
						}
					}
				}
			}
		}
		// Common sub infos differ from prefabs. The diffuse map comes from mainTexture with no
		// HasProperty checks, and the all-absent test ignores m_material.
		if (this.m_common != null && this.m_common.m_subInfos != null)
		{
			for (int i = 0; i < this.m_common.m_subInfos.m_size; i++)
			{
				try
				{
					BuildingInfoBase prefab2 = this.m_common.m_subInfos.m_buffer[i];
					if (!prefab2.m_hasLodData)
					{
						prefab2.m_hasLodData = true;
						if (prefab2.m_lodMesh == null || prefab2.m_lodMaterial == null)
						{
							prefab2.InitMeshData(new Rect(0f, 0f, 1f, 1f), null, null, null);
						}
						else
						{
							Texture2D diffuseMap4 = prefab2.m_lodMaterial.mainTexture as Texture2D;
							Texture2D xysMap4 = prefab2.m_lodMaterial.GetTexture(this.ID_XYSMap) as Texture2D;
							Texture2D aciMap4 = prefab2.m_lodMaterial.GetTexture(this.ID_ACIMap) as Texture2D;
							if (diffuseMap4 == null && xysMap4 == null && aciMap4 == null)
							{
								prefab2.InitMeshData(new Rect(0f, 0f, 1f, 1f), null, null, null);
							}
							else
							{
								if (diffuseMap4 == null)
								{
									throw new PrefabException(prefab2, "LOD diffuse null");
								}
								if (xysMap4 == null)
								{
									throw new PrefabException(prefab2, "LOD xys null");
								}
								if (aciMap4 == null)
								{
									throw new PrefabException(prefab2, "LOD aci null");
								}
								if (xysMap4.width != diffuseMap4.width || xysMap4.height != diffuseMap4.height)
								{
									throw new PrefabException(prefab2, "LOD xys size not match diffuse size");
								}
								if (aciMap4.width != diffuseMap4.width || aciMap4.height != diffuseMap4.height)
								{
									throw new PrefabException(prefab2, "LOD aci size not match diffuse size");
								}
								try
								{
									diffuseMap4.GetPixel(0, 0);
								}
								catch (UnityException ex13)
								{
									throw new PrefabException(prefab2, "LOD diffuse not readable");
								}
								try
								{
									xysMap4.GetPixel(0, 0);
								}
								catch (UnityException ex14)
								{
									throw new PrefabException(prefab2, "LOD xys not readable");
								}
								try
								{
									aciMap4.GetPixel(0, 0);
								}
								catch (UnityException ex15)
								{
									throw new PrefabException(prefab2, "LOD aci not readable");
								}
								infos.Add(prefab2);
								rgbTextures.Add(diffuseMap4);
								xysTextures.Add(xysMap4);
								aciTextures.Add(aciMap4);
							}
						}
					}
				}
				catch (PrefabException ex16)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, ex16.m_prefabInfo.gameObject.name + ": " + ex16.Message + "\n" + ex16.StackTrace, ex16.m_prefabInfo.gameObject);
					string brokenAssets4 = Singleton<LoadingManager>.instance.m_brokenAssets;
					Singleton<LoadingManager>.instance.m_brokenAssets = brokenAssets4 + "\n" + ex16.m_prefabInfo.gameObject.name + ": " + ex16.Message;
				}
			}
		}
		// The atlases are created only when null, so later runs reuse them. They start at
		// 1024×1024 in DXT1 with mipmaps, and packing resizes them.
		if (this.m_lodRgbAtlas == null)
		{
			this.m_lodRgbAtlas = new Texture2D(1024, 1024, TextureFormat.DXT1, true, false);
			this.m_lodRgbAtlas.filterMode = FilterMode.Trilinear;
			this.m_lodRgbAtlas.anisoLevel = 4;
		}
		if (this.m_lodXysAtlas == null)
		{
			// The last argument is true here and false for the RGB atlas, so XYS and ACI values
			// are stored as linear data rather than colour-corrected sRGB.
			this.m_lodXysAtlas = new Texture2D(1024, 1024, TextureFormat.DXT1, true, true);
			this.m_lodXysAtlas.filterMode = FilterMode.Trilinear;
			this.m_lodXysAtlas.anisoLevel = 4;
		}
		if (this.m_lodAciAtlas == null)
		{
			this.m_lodAciAtlas = new Texture2D(1024, 1024, TextureFormat.DXT1, true, true);
			this.m_lodAciAtlas.filterMode = FilterMode.Trilinear;
			this.m_lodAciAtlas.anisoLevel = 4;
		}
		// Each pause, yield and continue hands control back for one frame while the loading
		// profiler stops timing, splitting the heavy packing across frames.
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.PauseLoading();
		yield return 0;
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.ContinueLoading();
		// PackTextures uses no padding and a maximum size of 8192. It returns one UV rect in 0..1
		// per input, in input order, and only this RGB set is kept.
		Rect[] rect = this.m_lodRgbAtlas.PackTextures(rgbTextures.ToArray(), 0, 8192);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.PauseLoading();
		yield return 0;
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.ContinueLoading();
		this.m_lodXysAtlas.PackTextures(xysTextures.ToArray(), 0, 8192);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.PauseLoading();
		yield return 0;
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.ContinueLoading();
		this.m_lodAciAtlas.PackTextures(aciTextures.ToArray(), 0, 8192);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.PauseLoading();
		yield return 0;
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.ContinueLoading();
		// rect[index] matches infos.m_buffer[index] because of the parallel lists; when nothing
		// was queued, the loop does nothing.
		for (int index = 0; index < infos.m_size; index++)
		{
			try
			{
				infos.m_buffer[index].InitMeshData(rect[index], this.m_lodRgbAtlas, this.m_lodXysAtlas, this.m_lodAciAtlas);
			}
			catch (PrefabException ex17)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, ex17.m_prefabInfo.gameObject.name + ": " + ex17.Message + "\n" + ex17.StackTrace, ex17.m_prefabInfo.gameObject);
				string brokenAssets5 = Singleton<LoadingManager>.instance.m_brokenAssets;
				Singleton<LoadingManager>.instance.m_brokenAssets = brokenAssets5 + "\n" + ex17.m_prefabInfo.gameObject.name + ": " + ex17.Message;
			}
		}
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		yield return 0;
		yield break;
	}

	/// <summary>
	/// Builds an open box with a unit footprint from y 0 to 1. It has eight vertices and eight
	/// triangles forming the four side walls, with no top or bottom.
	/// </summary>
	private void CreateHighlightMesh()
	{
		Vector3[] vertices = new Vector3[8];
		int[] triangles = new int[24];
		int vertexIndex = 0;
		int triangleIndex = 0;
		vertices[vertexIndex++] = new Vector3(-0.5f, 0f, -0.5f);
		vertices[vertexIndex++] = new Vector3(-0.5f, 0f, 0.5f);
		vertices[vertexIndex++] = new Vector3(0.5f, 0f, 0.5f);
		vertices[vertexIndex++] = new Vector3(0.5f, 0f, -0.5f);
		vertices[vertexIndex++] = new Vector3(-0.5f, 1f, -0.5f);
		vertices[vertexIndex++] = new Vector3(-0.5f, 1f, 0.5f);
		vertices[vertexIndex++] = new Vector3(0.5f, 1f, 0.5f);
		vertices[vertexIndex++] = new Vector3(0.5f, 1f, -0.5f);
		// vertexIndex is 8 at this point, so vertexIndex - 8 is vertex 0, the bottom corner at
		// (-0.5, -0.5). Each group of six indices is one wall quad joining two bottom corners to
		// the top corners above them.
		triangles[triangleIndex++] = vertexIndex - 8;
		triangles[triangleIndex++] = vertexIndex - 4;
		triangles[triangleIndex++] = vertexIndex - 7;
		triangles[triangleIndex++] = vertexIndex - 7;
		triangles[triangleIndex++] = vertexIndex - 4;
		triangles[triangleIndex++] = vertexIndex - 3;
		triangles[triangleIndex++] = vertexIndex - 7;
		triangles[triangleIndex++] = vertexIndex - 3;
		triangles[triangleIndex++] = vertexIndex - 6;
		triangles[triangleIndex++] = vertexIndex - 6;
		triangles[triangleIndex++] = vertexIndex - 3;
		triangles[triangleIndex++] = vertexIndex - 2;
		triangles[triangleIndex++] = vertexIndex - 6;
		triangles[triangleIndex++] = vertexIndex - 2;
		triangles[triangleIndex++] = vertexIndex - 5;
		triangles[triangleIndex++] = vertexIndex - 5;
		triangles[triangleIndex++] = vertexIndex - 2;
		triangles[triangleIndex++] = vertexIndex - 1;
		triangles[triangleIndex++] = vertexIndex - 5;
		triangles[triangleIndex++] = vertexIndex - 1;
		triangles[triangleIndex++] = vertexIndex - 8;
		triangles[triangleIndex++] = vertexIndex - 8;
		triangles[triangleIndex++] = vertexIndex - 1;
		triangles[triangleIndex++] = vertexIndex - 4;
		this.m_highlightMesh = new Mesh();
		this.m_highlightMesh.vertices = vertices;
		this.m_highlightMesh.triangles = triangles;
		// Bounds are set explicitly rather than computed from the vertices, spanning x and z from
		// -64 to 64 and y from 0 to 512.
		this.m_highlightMesh.bounds = new Bounds(new Vector3(0f, 256f, 0f), new Vector3(128f, 512f, 128f));
	}

	/// <summary>
	/// Builds an open cylinder of radius 0.5 and height 1 from 32 wall quads. Even vertices lie on
	/// the bottom ring and odd vertices on the top ring directly above.
	/// </summary>
	private void CreateHighlightMeshCircular()
	{
		int segments = 32;
		// 6.28318548 is 2π as a float, so each segment spans 2π/32 radians.
		float angleStep = 6.28318548f / (float)segments;
		// With 64 vertices, a power of two, masking with 63 wraps index 64 back to 0 and 65 back
		// to 1, closing the ring.
		int vertexMask = segments * 2 - 1;
		Vector3[] vertices = new Vector3[segments * 2];
		int[] triangles = new int[segments * 6];
		int vertexIndex = 0;
		int triangleIndex = 0;
		for (int i = 0; i < segments; i++)
		{
			float angle = (float)i * angleStep;
			float x = Mathf.Cos(angle) * 0.5f;
			float z = Mathf.Sin(angle) * 0.5f;
			vertices[vertexIndex++] = new Vector3(x, 0f, z);
			vertices[vertexIndex++] = new Vector3(x, 1f, z);
			triangles[triangleIndex++] = vertexIndex - 2;
			triangles[triangleIndex++] = vertexIndex - 1;
			// Worked case for the last segment, i = 31: vertexIndex is 64 after the two adds. The
			// triangles are (62, 63, 0) and (0, 63, 1), stitching the final quad to the first.
			triangles[triangleIndex++] = (vertexIndex & vertexMask);
			triangles[triangleIndex++] = (vertexIndex & vertexMask);
			triangles[triangleIndex++] = vertexIndex - 1;
			triangles[triangleIndex++] = (vertexIndex + 1 & vertexMask);
		}
		this.m_highlightMesh2 = new Mesh();
		this.m_highlightMesh2.vertices = vertices;
		this.m_highlightMesh2.triangles = triangles;
		this.m_highlightMesh2.bounds = new Bounds(new Vector3(0f, 256f, 0f), new Vector3(128f, 512f, 128f));
	}

	/// <summary>
	/// Nothing runs without properties or inside the asset editor. While loading, no building
	/// sounds are started, but the player group is still updated.
	/// </summary>
	protected override void PlayAudioImpl(AudioManager.ListenerInfo listenerInfo)
	{
		if (this.m_properties != null && !Singleton<ToolManager>.instance.m_properties.m_mode.IsFlagSet(ItemClass.Availability.AssetEditor))
		{
			if (!Singleton<LoadingManager>.instance.m_currentlyLoading)
			{
				// Turns a 300-unit box around the listener into grid cells. Example: listener x =
				// 0 gives (int)(-300/64 + 135) = 130 and (int)(300/64 + 135) = 139, so cells
				// 130..139 are scanned.
				int minX = Mathf.Max((int)((listenerInfo.m_position.x - 300f) / 64f + 135f), 0);
				int minZ = Mathf.Max((int)((listenerInfo.m_position.z - 300f) / 64f + 135f), 0);
				int maxX = Mathf.Min((int)((listenerInfo.m_position.x + 300f) / 64f + 135f), 269);
				int maxZ = Mathf.Min((int)((listenerInfo.m_position.z + 300f) / 64f + 135f), 269);
				for (int i = minZ; i <= maxZ; i++)
				{
					for (int j = minX; j <= maxX; j++)
					{
						int cellIndex = i * BUILDINGGRID_RESOLUTION + j;
						ushort buildingID = this.m_buildingGrid[cellIndex];
						int count = 0;
						while (buildingID != 0)
						{
							this.m_buildings.m_buffer[(int)buildingID].PlayAudio(listenerInfo, buildingID);
							buildingID = this.m_buildings.m_buffer[(int)buildingID].m_nextGridBuilding;
							// Caps the walk at MAX_BUILDING_COUNT steps so a corrupted, cyclic
							// chain cannot loop forever; it logs and leaves that cell.
							if (++count >= MAX_BUILDING_COUNT)
							{
								CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
								break;
							}
						}
					}
				}
			}
			AudioManager instance = Singleton<AudioManager>.instance;
			// Volume is 0 when all audio is muted, otherwise the master volume.
			this.m_audioGroup.UpdatePlayers(listenerInfo, instance.MuteAll ? 0f : instance.MasterVolume);
		}
	}

	/// <summary>
	/// Fills both arrays, indexed by service and sub-service enum values, with 0..1 scores. Each
	/// score is building footprint near position, weighted by a linear falloff from cell centre
	/// distance. The arrays must be long enough for every service value a building can carry.
	/// </summary>
	public void CalculateServiceProximity(Vector3 position, float radius, float[] serviceProximity, float[] subServiceProximity)
	{
		int minX = Mathf.Max((int)((position.x - radius) / 64f + 135f), 0);
		int minZ = Mathf.Max((int)((position.z - radius) / 64f + 135f), 0);
		int maxX = Mathf.Min((int)((position.x + radius) / 64f + 135f), 269);
		int maxZ = Mathf.Min((int)((position.z + radius) / 64f + 135f), 269);
		// Squared once so cell distances can be compared without square roots. A radius of 0 lets
		// no cell pass, so both arrays stay all zero.
		radius *= radius;
		float totalWeight = 0f;
		for (int i = 0; i < serviceProximity.Length; i++)
		{
			serviceProximity[i] = 0f;
		}
		for (int j = 0; j < subServiceProximity.Length; j++)
		{
			subServiceProximity[j] = 0f;
		}
		for (int k = minZ; k <= maxZ; k++)
		{
			// Distance is measured to the cell centre. Example: cell 135 has centre (135 - 135 +
			// 0.5) × 64 = 32.
			float dz = ((float)k - 135f + 0.5f) * 64f - position.z;
			dz *= dz;
			for (int l = minX; l <= maxX; l++)
			{
				float dx = ((float)l - 135f + 0.5f) * 64f - position.x;
				dx *= dx;
				if (dz + dx < radius)
				{
					// Weight falls from 1 at the centre to 0 at the radius. Example: a squared
					// distance of a quarter of radius² gives weight 0.75.
					float weight = 1f - (dz + dx) / radius;
					int cellIndex = k * BUILDINGGRID_RESOLUTION + l;
					ushort buildingID = this.m_buildingGrid[cellIndex];
					int count = 0;
					while (buildingID != 0)
					{
						// Only active buildings count, but inactive ones are still stepped over to
						// reach the rest of the chain.
						if ((this.m_buildings.m_buffer[(int)buildingID].m_flags & Building.Flags.Active) != Building.Flags.None)
						{
							BuildingInfo info = this.m_buildings.m_buffer[(int)buildingID].Info;
							int width = this.m_buildings.m_buffer[(int)buildingID].Width;
							int length = this.m_buildings.m_buffer[(int)buildingID].Length;
							// Example: an active building 4 wide and 4 long in a cell of weight 1
							// adds 4 × 4 × 64 = 1024 to its service and its sub-service.
							float amount = (float)(width * length) * 64f * weight;
							serviceProximity[(int)info.m_class.m_service] += amount;
							subServiceProximity[(int)info.m_class.m_subService] += amount;
						}
						buildingID = this.m_buildings.m_buffer[(int)buildingID].m_nextGridBuilding;
						if (++count >= MAX_BUILDING_COUNT)
						{
							CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
							break;
						}
					}
					// Every cell inside the radius adds 4096 times its weight, whether or not it
					// holds buildings, so empty cells dilute the scores.
					totalWeight += 4096f * weight;
				}
			}
		}
		// Skipped when no cell centre fell inside the radius, which avoids dividing by zero.
		if (totalWeight != 0f)
		{
			for (int m = 0; m < serviceProximity.Length; m++)
			{
				// Doubled then clamped. In the example above, 1024 / 4096 × 2 gives 0.5, and any
				// share of half the weighted area or more gives 1.
				serviceProximity[m] = Mathf.Clamp01(serviceProximity[m] / totalWeight * 2f);
			}
			for (int n = 0; n < subServiceProximity.Length; n++)
			{
				subServiceProximity[n] = Mathf.Clamp01(subServiceProximity[n] / totalWeight * 2f);
			}
		}
	}
}
