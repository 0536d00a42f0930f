/*
 * Keeps the district and park map overlays drawn and up to date. EndRenderingImpl rebuilds the two
 * area textures and the label meshes only when their dirty rectangles or flags say so.
 * UpdateDistrictTexture and UpdateParkTexture hold m_modifyLock just long enough to copy and reset
 * a dirty rectangle, then fill the textures outside the lock through UpdateTexture. UpdateNames
 * turns every live district and park into text, a background quad and policy icons, written into
 * two meshes. BeginOverlayImpl draws the area material with whichever texture pair is in front,
 * and EndOverlayImpl then draws the name mesh and the icon mesh. The highlight and alpha helpers
 * size a label's box from its stored m_nameSize and its distance to the camera.
 */
using ColossalFramework;
using System;
using System.Threading;
using UnityEngine;
using ColossalFramework.UI;
using ColossalFramework.Math;
using ColossalFramework.Globalization;

public partial class DistrictManager : SimulationManagerBase<DistrictManager, DistrictProperties>, ISimulationManager, IRenderableManager
{
	/// <summary>
	/// Rebuilds m_nameMesh and m_iconMesh from scratch. Vertex positions are offsets local to each
	/// label, and every vertex of a label gets that label's world m_nameLocation in its normal, so
	/// the world anchor travels in the normal channel instead of being added to the positions.
	/// </summary>
	private void UpdateNames()
	{
		UIFontManager.Invalidate(m_properties.m_areaNameFont);
		// EndRenderingImpl checks this flag, together with m_fontDirty, to decide whether to call
		// this method.
		m_namesModified = false;
		// Both buffers come from a pool and are released in the finally block, so they go back to
		// the pool even if rendering throws.
		UIRenderData uirenderData = UIRenderData.Obtain();
		UIRenderData uirenderData2 = UIRenderData.Obtain();
		try
		{
			uirenderData.Clear();
			uirenderData2.Clear();
			// The lists without a suffix belong to uirenderData2, which collects sprites and
			// becomes the icon mesh. The lists ending in 2 belong to uirenderData, which collects
			// the text and background quads and becomes the name mesh.
			PoolList<Vector3> vertices = uirenderData2.vertices;
			PoolList<Vector3> normals = uirenderData2.normals;
			PoolList<Color32> colors = uirenderData2.colors;
			PoolList<Vector2> uvs = uirenderData2.uvs;
			PoolList<int> triangles = uirenderData2.triangles;
			PoolList<Vector3> vertices2 = uirenderData.vertices;
			PoolList<Vector3> normals2 = uirenderData.normals;
			PoolList<Color32> colors2 = uirenderData.colors;
			PoolList<Vector2> uvs2 = uirenderData.uvs;
			PoolList<int> triangles2 = uirenderData.triangles;
			// Icons are added in this fixed order, so a district's policy icons appear in the same
			// sequence on every rebuild.
			PositionData<DistrictPolicies.Policies>[] orderedEnumData = Utils.GetOrderedEnumData<DistrictPolicies.Policies>();
			// Index 0 is skipped because 0 means "no district" (RenderHighlight returns early for
			// it), and slots whose flags are None are unused.
			for (int i = 1; i < MAX_DISTRICT_COUNT; i++)
			{
				if (m_districts.m_buffer[i].m_flags != District.Flags.None)
				{
					string text = GetDistrictName(i);
					// The newline puts the policy icons on the line below the name.
					text += "\n";
					for (int j = 0; j < orderedEnumData.Length; j++)
					{
						DistrictPolicies.Policies enumValue = orderedEnumData[j].enumValue;
						if (IsDistrictPolicySet(enumValue, (byte)i))
						{
							string text2 = "IconPolicy" + orderedEnumData[j].enumName;
							// Because processMarkup is on, each tag is drawn as a sprite from
							// m_areaIconAtlas into spriteBuffer (the icon buffer) instead of being
							// drawn as text.
							text = text + "<sprite " + text2 + "> ";
						}
					}

                    if (text != null)
                    {
                        // These counts are taken before anything is added for this label, so the
                        // loops after rendering give this label's anchor only to the vertices it
                        // added.
                        int count = normals2.Count;
                        int count2 = normals.Count;
                        using (UIFontRenderer uifontRenderer = m_properties.m_areaNameFont.ObtainRenderer())
                        {
                            UIDynamicFont.DynamicFontRenderer dynamicFontRenderer = uifontRenderer as UIDynamicFont.DynamicFontRenderer;
                            if (dynamicFontRenderer != null)
                            {
                                dynamicFontRenderer.spriteAtlas = m_properties.m_areaIconAtlas;
                                dynamicFontRenderer.spriteBuffer = uirenderData2;
                            }
                            float maxCellSize = 450f;
                            // The vertex color works as a channel mask matching the
                            // ID_ColorR/G/B/RG colors that EndOverlayImpl sets on the name
                            // material. Districts use pure blue (0,0,255), which lines up with the
                            // district name color.
                            uifontRenderer.defaultColor = new Color32(0, 0, 255, 255);
                            uifontRenderer.textScale = 2f;
                            uifontRenderer.pixelRatio = 1f;
                            uifontRenderer.processMarkup = true;
                            uifontRenderer.multiLine = true;
                            uifontRenderer.wordWrap = true;
                            uifontRenderer.textAlign = UIHorizontalAlignment.Center;
                            uifontRenderer.maxSize = new Vector2(maxCellSize, 900f);
                            uifontRenderer.shadow = false;
                            uifontRenderer.shadowColor = new Color32(255, 0, 0, 255);
                            uifontRenderer.shadowOffset = Vector2.one;
                            // With word wrap and a width of 450, only text that cannot wrap
                            // measures wider. For example, a measured width of 600 gives a
                            // half-width of 450 + (600 - 450) * 0.5 = 525, widens the layout to
                            // 600 and measures again. Text 300 wide keeps num = 300.
                            Vector2 vector = uifontRenderer.MeasureString(text);
                            float num = vector.x;
                            if (vector.x > maxCellSize)
                            {
                                num = maxCellSize + (vector.x - maxCellSize) * 0.5f;
                                maxCellSize = vector.x;
                                uifontRenderer.maxSize = new Vector2(maxCellSize, 900f);
                                vector = uifontRenderer.MeasureString(text);
                            }
                            // The stored size is read later by RenderHighlight and
                            // CheckOverlayAlpha.
                            m_districts.m_buffer[i].m_nameSize = vector;
                            // The background quad spans -num..num by -height..height around the
                            // label origin. Its UVs run from -1 to 1 at the corners, and it is
                            // opaque black.
                            vertices2.Add(new Vector3(-num, -vector.y, 1f));
                            vertices2.Add(new Vector3(-num, vector.y, 1f));
                            vertices2.Add(new Vector3(num, vector.y, 1f));
                            vertices2.Add(new Vector3(num, -vector.y, 1f));
                            colors2.Add(new Color32(0, 0, 0, 255));
                            colors2.Add(new Color32(0, 0, 0, 255));
                            colors2.Add(new Color32(0, 0, 0, 255));
                            colors2.Add(new Color32(0, 0, 0, 255));
                            uvs2.Add(new Vector2(-1f, -1f));
                            uvs2.Add(new Vector2(-1f, 1f));
                            uvs2.Add(new Vector2(1f, 1f));
                            uvs2.Add(new Vector2(1f, -1f));
                            // Two triangles, (0,1,3) and (3,1,2), are built relative to the four
                            // vertices just added.
                            triangles2.Add(vertices2.Count - 4);
                            triangles2.Add(vertices2.Count - 3);
                            triangles2.Add(vertices2.Count - 1);
                            triangles2.Add(vertices2.Count - 1);
                            triangles2.Add(vertices2.Count - 3);
                            triangles2.Add(vertices2.Count - 2);
                            // Shifts the glyphs left by half the layout width and up by half the
                            // height, so the text is centered on the quad's origin.
                            uifontRenderer.vectorOffset = new Vector3(maxCellSize * -0.5f, vector.y * 0.5f, 0f);
                            uifontRenderer.Render(text, uirenderData);
                        }
                        // The four quad vertices were added without normals, so the normal list
                        // can trail the vertex list. Normal slots added since the snapshot are
                        // overwritten with the anchor, and the rest are appended until both lists
                        // are the same length.
                        int count3 = vertices2.Count;
                        int count4 = normals2.Count;
                        Vector3 nameLocation = m_districts.m_buffer[i].m_nameLocation;
                        for (int k = count; k < count4; k++)
                        {
                            normals2[k] = nameLocation;
                        }
                        for (int l = count4; l < count3; l++)
                        {
                            normals2.Add(nameLocation);
                        }
                        // The same alignment is applied to the icon buffer, which gained vertices
                        // only if sprites were rendered.
                        count3 = vertices.Count;
                        count4 = normals.Count;
                        for (int m = count2; m < count4; m++)
                        {
                            normals[m] = nameLocation;
                        }
                        for (int n = count4; n < count3; n++)
                        {
                            normals.Add(nameLocation);
                        }
                    }
                }
            }
			// Parks use the same layout as districts, but with optional level stars, a smaller
			// text scale and a color picked by park type.
			for (int j = 1; j < MAX_DISTRICT_COUNT; j++)
			{
				if (m_parks.m_buffer[j].m_flags != DistrictPark.Flags.None)
				{
					string text = string.Empty;
					// Stars appear only for parks that have a main gate and are not pedestrian
					// zones, one sprite per level. For example, level 3 gives three stars and then
					// a line break above the name.
					if (m_parks.m_buffer[j].m_mainGate != 0 && !m_parks.m_buffer[j].IsPedestrianZone)
					{
						for (int k = 1; k <= (int)m_parks.m_buffer[j].m_parkLevel; k++)
						{
							text += "<sprite ParkLevelStar>";
						}
						text += "\n";
					}
					text += GetParkName(j);
					text += "\n";
					for (int l = 0; l < orderedEnumData.Length; l++)
					{
						DistrictPolicies.Policies enumValue2 = orderedEnumData[l].enumValue;
						if (IsParkPolicySet(enumValue2, (byte)j))
						{
							string text2 = "IconPolicy" + orderedEnumData[l].enumName;
							text = text + "<sprite " + text2 + "> ";
						}
					}
					if (text != null)
					{
						int count = normals2.Count;
						int count2 = normals.Count;
						using (UIFontRenderer uifontRenderer = m_properties.m_areaNameFont.ObtainRenderer())
						{
							UIDynamicFont.DynamicFontRenderer dynamicFontRenderer = uifontRenderer as UIDynamicFont.DynamicFontRenderer;
							if (dynamicFontRenderer != null)
							{
								dynamicFontRenderer.spriteAtlas = m_properties.m_areaIconAtlas;
								dynamicFontRenderer.spriteBuffer = uirenderData2;
							}
							float maxCellSize = 450f;
							// Industry gives (255,0,0), park gives (0,255,0), and campus, airport
							// or pedestrian zone give (255,255,0). These masks select the R, G or
							// RG name colors in EndOverlayImpl.
							uifontRenderer.defaultColor = new Color32((byte)((m_parks.m_buffer[j].IsIndustry || m_parks.m_buffer[j].IsCampus || m_parks.m_buffer[j].IsAirport || m_parks.m_buffer[j].IsPedestrianZone) ? 255 : 0), (byte)((m_parks.m_buffer[j].IsPark || m_parks.m_buffer[j].IsCampus || m_parks.m_buffer[j].IsAirport || m_parks.m_buffer[j].IsPedestrianZone) ? 255 : 0), 0, 255);
							uifontRenderer.textScale = 1.6f;
							uifontRenderer.pixelRatio = 1f;
							uifontRenderer.processMarkup = true;
							uifontRenderer.multiLine = true;
							uifontRenderer.wordWrap = true;
							uifontRenderer.textAlign = UIHorizontalAlignment.Center;
							uifontRenderer.maxSize = new Vector2(maxCellSize, 900f);
							uifontRenderer.shadow = false;
							uifontRenderer.shadowColor = new Color32(255, 0, 0, 255);
							uifontRenderer.shadowOffset = Vector2.one;
							Vector2 vector = uifontRenderer.MeasureString(text);
							float num = vector.x;
							if (vector.x > maxCellSize)
							{
								num = maxCellSize + (vector.x - maxCellSize) * 0.5f;
								maxCellSize = vector.x;
								uifontRenderer.maxSize = new Vector2(maxCellSize, 900f);
								vector = uifontRenderer.MeasureString(text);
							}
							m_parks.m_buffer[j].m_nameSize = vector;
							vertices2.Add(new Vector3(-num, -vector.y, 1f));
							vertices2.Add(new Vector3(-num, vector.y, 1f));
							vertices2.Add(new Vector3(num, vector.y, 1f));
							vertices2.Add(new Vector3(num, -vector.y, 1f));
							colors2.Add(new Color32(0, 0, 0, 255));
							colors2.Add(new Color32(0, 0, 0, 255));
							colors2.Add(new Color32(0, 0, 0, 255));
							colors2.Add(new Color32(0, 0, 0, 255));
							uvs2.Add(new Vector2(-1f, -1f));
							uvs2.Add(new Vector2(-1f, 1f));
							uvs2.Add(new Vector2(1f, 1f));
							uvs2.Add(new Vector2(1f, -1f));
							triangles2.Add(vertices2.Count - 4);
							triangles2.Add(vertices2.Count - 3);
							triangles2.Add(vertices2.Count - 1);
							triangles2.Add(vertices2.Count - 1);
							triangles2.Add(vertices2.Count - 3);
							triangles2.Add(vertices2.Count - 2);
							uifontRenderer.vectorOffset = new Vector3(maxCellSize * -0.5f, vector.y * 0.5f, 0f);
							uifontRenderer.Render(text, uirenderData);
						}
						int count3 = vertices2.Count;
						int count4 = normals2.Count;
						Vector3 nameLocation = m_parks.m_buffer[j].m_nameLocation;
						for (int m = count; m < count4; m++)
						{
							normals2[m] = nameLocation;
						}
						for (int n = count4; n < count3; n++)
						{
							normals2.Add(nameLocation);
						}
						count3 = vertices.Count;
						count4 = normals.Count;
						for (int num2 = count2; num2 < count4; num2++)
						{
							normals[num2] = nameLocation;
						}
						for (int num3 = count4; num3 < count3; num3++)
						{
							normals.Add(nameLocation);
						}
					}
				}
			}
			// Each mesh is created once and reused, and Clear empties it before the new arrays are
			// assigned.
			if (m_nameMesh == null)
			{
				m_nameMesh = new Mesh();
			}
			m_nameMesh.Clear();
			m_nameMesh.vertices = vertices2.ToArray();
			m_nameMesh.normals = normals2.ToArray();
			m_nameMesh.colors32 = colors2.ToArray();
			m_nameMesh.uv = uvs2.ToArray();
			m_nameMesh.triangles = triangles2.ToArray();
			// Because positions are local offsets near the origin, the bounds are set explicitly,
			// after the triangles, to a fixed box covering the map area instead of being taken
			// from the vertices.
			m_nameMesh.bounds = new Bounds(Vector3.zero, new Vector3(9830.4f, 1024f, 9830.4f));
			if (m_iconMesh == null)
			{
				m_iconMesh = new Mesh();
			}
			m_iconMesh.Clear();
			m_iconMesh.vertices = vertices.ToArray();
			m_iconMesh.normals = normals.ToArray();
			m_iconMesh.colors32 = colors.ToArray();
			m_iconMesh.uv = uvs.ToArray();
			m_iconMesh.triangles = triangles.ToArray();
			m_iconMesh.bounds = new Bounds(Vector3.zero, new Vector3(9830.4f, 1024f, 9830.4f));
		}
		finally
		{
			uirenderData.Release();
			uirenderData2.Release();
		}
	}

	/// <summary>
	/// A dirty rectangle counts as non-empty only when X2 &gt;= X1 and Z2 &gt;= Z1. The reset
	/// values 10000 and -10000 mark it as empty. While no area layer is visible, changes keep
	/// building up and are uploaded once a layer is shown.
	/// </summary>
	protected override void EndRenderingImpl(RenderManager.CameraInfo cameraInfo)
	{
		if (m_districtsVisible || m_districtsInfoVisible || m_parksVisible || m_parksInfoVisible)
		{
			if (m_districtsModifiedX2 >= m_districtsModifiedX1 && m_districtsModifiedZ2 >= m_districtsModifiedZ1)
			{
				UpdateDistrictTexture();
			}
			if (m_parksModifiedX2 >= m_parksModifiedX1 && m_parksModifiedZ2 >= m_parksModifiedZ1)
			{
				UpdateParkTexture();
			}
		}
		if (m_namesVisible)
		{
			// Names are rebuilt only while they are visible. m_fontDirty is cleared here, after
			// the rebuild, and UpdateNames clears m_namesModified itself.
			if (m_namesModified || m_fontDirty)
			{
				UpdateNames();
				m_fontDirty = false;
			}
		}
	}

	/// <summary>
	/// District 0 means none, so nothing is drawn for it.
	/// </summary>
	public void RenderHighlight(RenderManager.CameraInfo cameraInfo, byte district, Color color)
	{
		if (district == 0)
		{
			return;
		}
		Vector3 nameLocation = m_districts.m_buffer[(int)district].m_nameLocation;
		Vector2 nameSize = m_districts.m_buffer[(int)district].m_nameSize;

		RenderHighlight(cameraInfo, color, nameLocation, nameSize);
	}

	public void RenderParkHighlight(RenderManager.CameraInfo cameraInfo, byte park, Color color)
	{
		if (park == 0)
		{
			return;
		}
		Vector3 nameLocation = m_parks.m_buffer[(int)park].m_nameLocation;
		Vector2 nameSize = m_parks.m_buffer[(int)park].m_nameSize;

		RenderHighlight(cameraInfo, color, nameLocation, nameSize);
	}

	/// <summary>
	/// The scale factor grows with camera distance d as d*0.00045 + 0.1/(1 + d*0.001). For d = 1000
	/// that is 0.45 + 0.05 = 0.5. A 200x100 label, padded by 10, then gets half-extents of 52.5 and
	/// 27.5.
	/// </summary>
	private static void RenderHighlight(RenderManager.CameraInfo cameraInfo, Color color, Vector3 position, Vector2 size)
	{
		float num = Vector3.Distance(position, cameraInfo.m_position);
		float num2 = num * 0.00045f + 0.1f / (1f + num * 0.001f);
		// The quad lies flat in the XZ plane. It is aligned with the camera's right vector
		// flattened onto the ground, and its second axis is that vector turned 90 degrees.
		Vector3 vector = Vector3.Normalize(new Vector3(cameraInfo.m_right.x, 0f, cameraInfo.m_right.z));
		Vector3 vector2 = new Vector3(-vector.z, 0f, vector.x);
		vector *= (size.x + 10f) * 0.5f * num2;
		vector2 *= (size.y + 10f) * 0.5f * num2;
		Quad3 quad;
		quad.a = position - vector - vector2;
		quad.b = position + vector - vector2;
		quad.c = position + vector + vector2;
		quad.d = position - vector + vector2;
		ToolManager instance = Singleton<ToolManager>.instance;
		// The draw is counted on ToolManager's overlay call statistics.
		instance.m_drawCallData.m_overlayCalls += 1;
		Singleton<RenderManager>.instance.OverlayEffect.DrawQuad(cameraInfo, color, quad, position.y, position.y, true, true);
	}

	/// <summary>
	/// District 0 leaves alpha untouched.
	/// </summary>
	public void CheckOverlayAlpha(RenderManager.CameraInfo cameraInfo, byte district, ref float alpha)
	{
		if (district == 0)
		{
			return;
		}
		Vector3 nameLocation = m_districts.m_buffer[(int)district].m_nameLocation;
		Vector2 nameSize = m_districts.m_buffer[(int)district].m_nameSize;
		CheckOverlayAlpha(cameraInfo, ref alpha, nameLocation, nameSize);
	}

	public void CheckParkOverlayAlpha(RenderManager.CameraInfo cameraInfo, byte park, ref float alpha)
	{
		if (park == 0)
		{
			return;
		}
		Vector3 nameLocation = m_parks.m_buffer[(int)park].m_nameLocation;
		Vector2 nameSize = m_parks.m_buffer[(int)park].m_nameSize;
		CheckOverlayAlpha(cameraInfo, ref alpha, nameLocation, nameSize);
	}

	/// <summary>
	/// Alpha can only go down. It is capped at 2/sqrt(half the smaller padded side times the
	/// scale). For example, at d = 1000 a 200x100 label gives 110*0.5*0.5 = 27.5, sqrt about 5.24,
	/// and a cap of about 0.38. At 4 or less the cap is at least 1.
	/// </summary>
	private static void CheckOverlayAlpha(RenderManager.CameraInfo cameraInfo, ref float alpha, Vector3 position, Vector2 size)
	{
		float num = Vector3.Distance(position, cameraInfo.m_position);
		float num2 = num * 0.00045f + 0.1f / (1f + num * 0.001f);
		float num3 = Mathf.Min(size.x + 10f, size.y + 10f) * num2 * 0.5f;
		alpha = Mathf.Min(alpha, 2f / Mathf.Max(1f, Mathf.Sqrt(num3)));
	}

	/// <summary>
	/// One material is used in up to two passes. In the district pass, districts fill slots A and
	/// parks fill slots B. The park pass swaps them, so the layer being shown is always in A.
	/// </summary>
	protected override void BeginOverlayImpl(RenderManager.CameraInfo cameraInfo)
	{
		if (m_districtsVisible || m_districtsInfoVisible)
		{
			if (m_areaMaterial != null)
			{
				m_areaMaterial.SetTexture(ID_DistrictsA1, m_districtTexture1);
				m_areaMaterial.SetTexture(ID_DistrictsA2, m_districtTexture2);
				m_areaMaterial.SetTexture(ID_DistrictsB1, m_parkTexture1);
				m_areaMaterial.SetTexture(ID_DistrictsB2, m_parkTexture2);
				// When an info view is active, the Info variants of the edge and area colors are
				// used.
				bool flag = Singleton<InfoManager>.instance.CurrentMode != InfoManager.InfoMode.None;
				m_areaMaterial.SetColor(ID_EdgeColorA, (!flag) ? m_properties.m_districtEdgeColor : m_properties.m_districtEdgeColorInfo);
				m_areaMaterial.SetColor(ID_AreaColorA, (!flag) ? m_properties.m_districtAreaColor : m_properties.m_districtAreaColorInfo);
				m_areaMaterial.SetColor(ID_EdgeColorB, (!flag) ? m_properties.m_parkEdgeColor : m_properties.m_parkEdgeColorInfo);
				m_areaMaterial.SetColor(ID_AreaColorB, (!flag) ? m_properties.m_parkAreaColor : m_properties.m_parkAreaColorInfo);
				Vector4 value;
				value.x = 0.5f;
				value.y = 0.5f;
				value.z = 0.00010172526f;
				// w is 1 only when a district is highlighted. An index of zero or below turns the
				// highlight off.
				value.w = ((m_highlightDistrict <= 0) ? 0f : 1f);
				m_areaMaterial.SetVector(ID_DistrictMapping, value);
				// The highlight colors are built like texture pixels: every channel starts at
				// MAX_DISTRICT_COUNT and the district is blended in with full alpha. Mathf.Max
				// turns a negative index into 0 before the byte cast, so it cannot wrap around.
				Color32 b = new Color32((byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT);
				Color32 b2 = new Color32((byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT);
				AddDistrictColor1((byte)Mathf.Max(0, m_highlightDistrict), 255, ref b);
				AddDistrictColor2((byte)Mathf.Max(0, m_highlightDistrict), DistrictPolicies.Policies.None, 255, true, ref b2);
				m_areaMaterial.SetColor(ID_Highlight1, b);
				m_areaMaterial.SetColor(ID_Highlight2, b2);
				// The policy keyword is set only in the district pass. The park pass below always
				// turns it off.
				if (m_highlightPolicy != DistrictPolicies.Policies.None)
				{
					m_areaMaterial.EnableKeyword("POLICYTOOL_ON");
				}
				else
				{
					m_areaMaterial.DisableKeyword("POLICYTOOL_ON");
				}
				Vector3 center = new Vector3(0f, 512f, 0f);
				Vector3 size = new Vector3(9830.4f, 1024f, 9830.4f);
				// The box is centered 512 up so that it covers heights 0 to 1024, with one extra
				// unit of margin.
				Bounds bounds = new Bounds(center, size + Vector3.one);
				DistrictManager instance = Singleton<DistrictManager>.instance;
				instance.m_drawCallData.m_overlayCalls += 1;
				Singleton<RenderManager>.instance.OverlayEffect.DrawEffect(cameraInfo, m_areaMaterial, 0, bounds);
			}
		}
		// If both layers are visible, this pass runs after the district pass and overwrites the
		// same material settings.
		if (m_parksVisible || m_parksInfoVisible)
		{
			if (m_areaMaterial != null)
			{
				m_areaMaterial.SetTexture(ID_DistrictsA1, m_parkTexture1);
				m_areaMaterial.SetTexture(ID_DistrictsA2, m_parkTexture2);
				m_areaMaterial.SetTexture(ID_DistrictsB1, m_districtTexture1);
				m_areaMaterial.SetTexture(ID_DistrictsB2, m_districtTexture2);
				bool flag = Singleton<InfoManager>.instance.CurrentMode != InfoManager.InfoMode.None;
				m_areaMaterial.SetColor(ID_EdgeColorA, (!flag) ? m_properties.m_parkEdgeColor : m_properties.m_parkEdgeColorInfo);
				m_areaMaterial.SetColor(ID_AreaColorA, (!flag) ? m_properties.m_parkAreaColor : m_properties.m_parkAreaColorInfo);
				m_areaMaterial.SetColor(ID_EdgeColorB, (!flag) ? m_properties.m_districtEdgeColor : m_properties.m_districtEdgeColorInfo);
				m_areaMaterial.SetColor(ID_AreaColorB, (!flag) ? m_properties.m_districtAreaColor : m_properties.m_districtAreaColorInfo);
				Vector4 value;
				value.x = 0.5f;
				value.y = 0.5f;
				value.z = 0.00010172526f;
				value.w = ((m_highlightPark <= 0) ? 0f : 1f);
				m_areaMaterial.SetVector(ID_DistrictMapping, value);
				Color32 b = new Color32((byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT);
				Color32 b2 = new Color32((byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT);
				AddDistrictColor1((byte)Mathf.Max(0, m_highlightPark), 255, ref b);
				AddDistrictColor2((byte)Mathf.Max(0, m_highlightPark), DistrictPolicies.Policies.None, 255, true, ref b2);
				m_areaMaterial.SetColor(ID_Highlight1, b);
				m_areaMaterial.SetColor(ID_Highlight2, b2);
				m_areaMaterial.DisableKeyword("POLICYTOOL_ON");
				Vector3 center = new Vector3(0f, 512f, 0f);
				Vector3 size = new Vector3(9830.4f, 1024f, 9830.4f);
				Bounds bounds = new Bounds(center, size + Vector3.one);
				DistrictManager instance = Singleton<DistrictManager>.instance;
				instance.m_drawCallData.m_overlayCalls += 1;
				Singleton<RenderManager>.instance.OverlayEffect.DrawEffect(cameraInfo, m_areaMaterial, 0, bounds);
			}
		}
	}

	/// <summary>
	/// Names are drawn before icons, so icons end up on top. The icon mesh is still drawn when the
	/// name mesh or name material is missing.
	/// </summary>
	protected override void EndOverlayImpl(RenderManager.CameraInfo cameraInfo)
	{
		if (m_namesVisible)
		{
			if (m_nameMesh != null && m_nameMaterial != null)
			{
				// When an info view is active, the Info palette is used. Each color slot matches
				// the vertex color mask written in UpdateNames.
				if (Singleton<InfoManager>.instance.CurrentMode != InfoManager.InfoMode.None)
				{
					m_nameMaterial.SetColor(ID_ColorR, m_properties.m_industryNameColorInfo);
					m_nameMaterial.SetColor(ID_ColorG, m_properties.m_parkNameColorInfo);
					m_nameMaterial.SetColor(ID_ColorB, m_properties.m_districtNameColorInfo);
					m_nameMaterial.SetColor(ID_ColorA, m_properties.m_nameShadowColorInfo);
					m_nameMaterial.SetColor(ID_ColorRG, m_properties.m_campusNameColorInfo);
				}
				else
				{
					m_nameMaterial.SetColor(ID_ColorR, m_properties.m_industryNameColor);
					m_nameMaterial.SetColor(ID_ColorG, m_properties.m_parkNameColor);
					m_nameMaterial.SetColor(ID_ColorB, m_properties.m_districtNameColor);
					m_nameMaterial.SetColor(ID_ColorA, m_properties.m_nameShadowColor);
					m_nameMaterial.SetColor(ID_ColorRG, m_properties.m_campusNameColor);
				}
				// The draw is skipped when SetPass reports that the shader pass cannot be used.
				if (m_nameMaterial.SetPass(0))
				{
					DistrictManager instance = Singleton<DistrictManager>.instance;
					instance.m_drawCallData.m_overlayCalls += 1;
					Graphics.DrawMeshNow(m_nameMesh, Matrix4x4.identity);
				}
			}
			if (m_iconMesh != null && m_iconMaterial != null && m_iconMaterial.SetPass(0))
			{
				DistrictManager instance2 = Singleton<DistrictManager>.instance;
				instance2.m_drawCallData.m_overlayCalls += 1;
				Graphics.DrawMeshNow(m_iconMesh, Matrix4x4.identity);
			}
		}
	}

	/// <summary>
	/// Retries TryEnter with a timeout until it gets the lock. Inside the lock it only copies the
	/// dirty rectangle and full-update flag, then resets them to empty. That way, changes marked
	/// while the textures are being filled go into a new rectangle for the next frame.
	/// </summary>
	private void UpdateDistrictTexture()
	{
		while (!Monitor.TryEnter(m_modifyLock, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		int minX;
		int minZ;
		int maxX;
		int maxZ;
		bool fullUpdate;
		try
		{
			minX = m_districtsModifiedX1;
			minZ = m_districtsModifiedZ1;
			maxX = m_districtsModifiedX2;
			maxZ = m_districtsModifiedZ2;
			fullUpdate = m_fullDistrictsUpdate;
			m_districtsModifiedX1 = 10000;
			m_districtsModifiedZ1 = 10000;
			m_districtsModifiedX2 = -10000;
			m_districtsModifiedZ2 = -10000;
			m_fullDistrictsUpdate = false;
		}
		finally
		{
			Monitor.Exit(m_modifyLock);
		}
		// The district pass gives the highlighted policy to AddDistrictColor2. The park version
		// passes None.
		UpdateTexture(minX, minZ, maxX, maxZ, fullUpdate, m_districtGrid, m_highlightPolicy, m_districtTexture1, m_districtTexture2);
	}

	private void UpdateParkTexture()
	{
		while (!Monitor.TryEnter(m_modifyLock, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		int minX;
		int minZ;
		int maxX;
		int maxZ;
		bool fullUpdate;
		try
		{
			minX = m_parksModifiedX1;
			minZ = m_parksModifiedZ1;
			maxX = m_parksModifiedX2;
			maxZ = m_parksModifiedZ2;
			fullUpdate = m_fullParksUpdate;
			m_parksModifiedX1 = 10000;
			m_parksModifiedZ1 = 10000;
			m_parksModifiedX2 = -10000;
			m_parksModifiedZ2 = -10000;
			m_fullParksUpdate = false;
		}
		finally
		{
			Monitor.Exit(m_modifyLock);
		}
		UpdateTexture(minX, minZ, maxX, maxZ, fullUpdate, m_parkGrid, DistrictPolicies.Policies.None, m_parkTexture1, m_parkTexture2);
	}

	/// <summary>
	/// Callers reach this only with a non-empty rectangle. An empty reset rectangle would give
	/// (-19999)^2, which is more than 65536, and would fall into the whole-texture branch. texture1
	/// is rewritten only on a full update. texture2 is always recomputed, because it also depends
	/// on the policy and on whether the cell's game area is unlocked.
	/// </summary>
	private void UpdateTexture(int minX, int minZ, int maxX, int maxZ, bool fullUpdate, DistrictManager.Cell[] cells, DistrictPolicies.Policies highlightPolicy, Texture2D texture1, Texture2D texture2)
	{
		int[] areaGrid = GameAreaManager.instance.m_areaGrid;
		// num is 100 and num2 is (500 >> 1) - 256 = -6. A cell's game-area tile is therefore
		// (index - 6)/100 in a 5x5 grid.
		int num = Mathf.RoundToInt(99.99999f);
		int num2 = (5 * num >> 1) - 256;
		// Rectangles larger than 65536 cells, such as 257x256, switch to filling every cell from 1
		// to 510 into m_colorBuffer and uploading it with one SetPixels32 call instead of calling
		// SetPixel per cell.
		if ((maxX - minX + 1) * (maxZ - minZ + 1) > 65536)
		{
			minX = 1;
			minZ = 1;
			maxX = 510;
			maxZ = 510;
			if (fullUpdate)
			{
				// m_colorBuffer is filled for texture1 and uploaded before it is refilled for
				// texture2, so this order must stay.
				for (int i = minZ; i <= maxZ; i++)
				{
					for (int j = minX; j <= maxX; j++)
					{
						int num3 = i * DISTRICTGRID_RESOLUTION + j;
						DistrictManager.Cell cell = cells[num3];
						// Each pixel starts at MAX_DISTRICT_COUNT in all four channels, and each
						// cell's up to four district/alpha pairs are blended in.
						Color32 white = new Color32((byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT);
						AddDistrictColor1(cell.m_district1, cell.m_alpha1, ref white);
						AddDistrictColor1(cell.m_district2, cell.m_alpha2, ref white);
						AddDistrictColor1(cell.m_district3, cell.m_alpha3, ref white);
						AddDistrictColor1(cell.m_district4, cell.m_alpha4, ref white);
						m_colorBuffer[num3] = white;
					}
				}
				texture1.SetPixels32(m_colorBuffer);
				texture1.Apply();
			}
			for (int i = minZ; i <= maxZ; i++)
			{
				for (int j = minX; j <= maxX; j++)
				{
					int num3 = i * DISTRICTGRID_RESOLUTION + j;
					DistrictManager.Cell cell = cells[num3];
					bool flag = false;
					// Integer division truncates toward zero. For example, index 1 gives -5/100 =
					// 0, index 256 gives 250/100 = 2 (the center tile), and index 510 gives
					// 504/100 = 5, which fails the range check and leaves the flag false.
					int num4 = (j + num2) / num;
					int num5 = (i + num2) / num;
					if (num4 >= 0 && num4 < 5 && num5 >= 0 && num5 < 5)
					{
						flag = (areaGrid[num5 * 5 + num4] != 0);
					}
					Color32 white = new Color32((byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT);
					AddDistrictColor2(cell.m_district1, highlightPolicy, cell.m_alpha1, flag, ref white);
					AddDistrictColor2(cell.m_district2, highlightPolicy, cell.m_alpha2, flag, ref white);
					AddDistrictColor2(cell.m_district3, highlightPolicy, cell.m_alpha3, flag, ref white);
					AddDistrictColor2(cell.m_district4, highlightPolicy, cell.m_alpha4, flag, ref white);
					m_colorBuffer[num3] = white;
				}
			}
			texture2.SetPixels32(m_colorBuffer);
			texture2.Apply();
		}
		else
		{
			// Smaller rectangles are clamped to cells 1..510, so the border rows and columns are
			// never written.
			minX = Mathf.Max(1, minX);
			minZ = Mathf.Max(1, minZ);
			maxX = Mathf.Min(510, maxX);
			maxZ = Mathf.Min(510, maxZ);
			for (int i = minZ; i <= maxZ; i++)
			{
				for (int j = minX; j <= maxX; j++)
				{
					int num3 = i * DISTRICTGRID_RESOLUTION + j;
					DistrictManager.Cell cell = cells[num3];
					if (fullUpdate)
					{
						Color32 white1 = new Color32((byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT);
						AddDistrictColor1(cell.m_district1, cell.m_alpha1, ref white1);
						AddDistrictColor1(cell.m_district2, cell.m_alpha2, ref white1);
						AddDistrictColor1(cell.m_district3, cell.m_alpha3, ref white1);
						AddDistrictColor1(cell.m_district4, cell.m_alpha4, ref white1);
						texture1.SetPixel(j, i, white1);
					}
					bool flag = false;
					int num4 = (j + num2) / num;
					int num5 = (i + num2) / num;
					if (num4 >= 0 && num4 < 5 && num5 >= 0 && num5 < 5)
					{
						flag = (areaGrid[num5 * 5 + num4] != 0);
					}
					Color32 white = new Color32((byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT, (byte)MAX_DISTRICT_COUNT);
					AddDistrictColor2(cell.m_district1, highlightPolicy, cell.m_alpha1, flag, ref white);
					AddDistrictColor2(cell.m_district2, highlightPolicy, cell.m_alpha2, flag, ref white);
					AddDistrictColor2(cell.m_district3, highlightPolicy, cell.m_alpha3, flag, ref white);
					AddDistrictColor2(cell.m_district4, highlightPolicy, cell.m_alpha4, flag, ref white);
					texture2.SetPixel(j, i, white);
				}
			}
			// The pixels written above are uploaded once, after the loop, rather than for each
			// cell.
			if (fullUpdate)
			{
				texture1.Apply();
			}
			texture2.Apply();
		}
	}
}
