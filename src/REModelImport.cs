/*
 * Manages the model of a segment or node target: importing or clearing its meshes and materials,
 * choosing one of five shader presets, and editing the material's _Color through a color picker or
 * three 0–255 text boxes. Initialize stores the target and calls Refresh, which rebuilds the
 * shader menu from the target's current shader and updates the button text and color fields.
 * Imports go through the ModelImportPanel's AssetImporterAssetImport, which calls back
 * OnModelImported. That callback, the shader handler and the color handlers each raise
 * EventModelChanged. Target fields are read and written by reflection, using names taken from
 * AssetEditorRoadUtils.
 */
using System;
using System.Reflection;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.UI;
using UnityEngine;

public class REModelImport : UICustomControl
{
	public delegate void ModelChangedHandler();

	/// <summary>
	/// The color controls edit this material property. If the target's material lacks it, color
	/// edits raise the change event but write nothing.
	/// </summary>
	public static readonly string kColorProperty = "_Color";

	private static readonly string RoadShader = "Custom/Net/Road";

	private static readonly string RoadBridgeShader = "Custom/Net/RoadBridge";

	private static readonly string TrainShader = "Custom/Net/Train";

	private static readonly string TrainBridgeShader = "Custom/Net/TrainBridge";

	private static readonly string ElectricityShader = "Custom/Net/Electricity";

	private static readonly string FenceShader = "Custom/Net/Fence";

	public UILabel m_ImportLabel;

	public UIButton m_ImportButton;

	public UILabel m_ShaderLabel;

	public UIButton m_DeleteButton;

	public UIDropDown m_ShaderDropDown;

	public UIColorField m_Color;

	public UITextField m_Red;

	public UITextField m_Green;

	public UITextField m_Blue;

	public object m_Target;

	public event ModelChangedHandler EventModelChanged;

	private void OnEnable()
	{
		if (m_ImportButton != null)
		{
			m_ImportButton.eventClick += ImportModel;
		}
		if (m_DeleteButton != null)
		{
			m_DeleteButton.eventClick += OnDeleteModel;
		}
		EnableEvents();
	}

	private void OnDisable()
	{
		if (m_ImportButton != null)
		{
			m_ImportButton.eventClick -= ImportModel;
		}
		if (m_DeleteButton != null)
		{
			m_DeleteButton.eventClick -= OnDeleteModel;
		}
		DisableEvents();
	}

	private void EnableEvents()
	{
		// Unhooking first means repeated calls never stack the same handler more than once.
		DisableEvents();
		if (m_Color != null)
		{
			m_Color.eventSelectedColorReleased += OnColor;
		}
		if (m_Red != null)
		{
			m_Red.eventTextSubmitted += OnRed;
		}
		if (m_Green != null)
		{
			m_Green.eventTextSubmitted += OnGreen;
		}
		if (m_Blue != null)
		{
			m_Blue.eventTextSubmitted += OnBlue;
		}
	}

	private void DisableEvents()
	{
		if (m_Color != null)
		{
			m_Color.eventSelectedColorReleased -= OnColor;
		}
		if (m_Red != null)
		{
			m_Red.eventTextSubmitted -= OnRed;
		}
		if (m_Green != null)
		{
			m_Green.eventTextSubmitted -= OnGreen;
		}
		if (m_Blue != null)
		{
			m_Blue.eventTextSubmitted -= OnBlue;
		}
	}

	private void OnDeleteModel(UIComponent comp, UIMouseEventParameter param)
	{
		// Deleting counts as an import of empty meshes and fresh materials on the selected shader.
		// It therefore releases the old model and refreshes the UI the same way a real import
		// does.
		OnModelImported(new Mesh(), new Material(GetShader()), new Mesh(), new Material(GetShader()));
	}

	private void OnColor(UIComponent component, Color value)
	{
		SetColor(value);
	}

	private void OnRed(UIComponent comp, string text)
	{
		if (float.TryParse(text, out var result))
		{
			// Example: "300" is clamped to 255 and stored as 1.0, and "128" gives about 0.502. The
			// other channels and alpha come from the picker's current color.
			result = Mathf.Clamp(result, 0f, 255f);
			Color selectedColor = m_Color.selectedColor;
			SetColor(new Color(result / 255f, selectedColor.g, selectedColor.b, selectedColor.a));
		}
	}

	private void OnGreen(UIComponent comp, string text)
	{
		if (float.TryParse(text, out var result))
		{
			result = Mathf.Clamp(result, 0f, 255f);
			Color selectedColor = m_Color.selectedColor;
			SetColor(new Color(selectedColor.r, result / 255f, selectedColor.b, selectedColor.a));
		}
	}

	private void OnBlue(UIComponent comp, string text)
	{
		if (float.TryParse(text, out var result))
		{
			result = Mathf.Clamp(result, 0f, 255f);
			Color selectedColor = m_Color.selectedColor;
			SetColor(new Color(selectedColor.r, selectedColor.g, result / 255f, selectedColor.a));
		}
	}

	private void SetColor(Color value)
	{
		Material material = AssetEditorRoadUtils.GetMaterial(m_Target);
		if (material != null && material.HasProperty(kColorProperty))
		{
			material.SetColor(kColorProperty, value);
		}
		if (this.EventModelChanged != null)
		{
			this.EventModelChanged();
		}
		// Rewrites the text boxes from the material, so typed values are replaced by their rounded
		// 0–255 form.
		RefreshColorFields();
	}

	public void Initialize(string label, object target, bool showColorField)
	{
		if (m_ImportLabel != null)
		{
			m_ImportLabel.text = label;
		}
		m_Target = target;
		if (!showColorField)
		{
			UIPanel uIPanel = Find<UIPanel>("ColorPanel");
			if (uIPanel != null)
			{
				uIPanel.Hide();
			}
		}
		Refresh();
	}

	public void Refresh()
	{
		InitShaderMenu();
		RefreshButtonText();
		RefreshColorFields();
	}

	private void RefreshColorFields()
	{
		Material material = AssetEditorRoadUtils.GetMaterial(m_Target);
		if (material != null && material.HasProperty(kColorProperty))
		{
			// Handlers are unhooked while writing, so setting the picker and text boxes here does
			// not call SetColor again.
			DisableEvents();
			Color color = material.GetColor(kColorProperty);
			m_Color.selectedColor = color;
			if (m_Red != null && m_Green != null && m_Blue != null)
			{
				m_Red.text = Mathf.RoundToInt(color.r * 255f).ToString();
				m_Green.text = Mathf.RoundToInt(color.g * 255f).ToString();
				m_Blue.text = Mathf.RoundToInt(color.b * 255f).ToString();
			}
			EnableEvents();
		}
	}

	/// <summary>
	/// "Rail" maps to the bridge train shader, and any unknown label falls back to the basic road
	/// shader.
	/// </summary>
	private static string UserToInternalShader(string shader)
	{
		return shader switch
		{
			"Basic" => RoadShader, 
			"Bridge" => RoadBridgeShader, 
			"Rail" => TrainBridgeShader, 
			"Wire" => ElectricityShader, 
			"Fence" => FenceShader, 
			_ => RoadShader, 
		};
	}

	private static string InternalToUserShader(string shader)
	{
		if (shader == RoadShader)
		{
			return "Basic";
		}
		if (shader == RoadBridgeShader)
		{
			return "Bridge";
		}
		// Both train shaders display as "Rail". A shader name outside these five displays as
		// "Basic".
		if (shader == TrainShader || shader == TrainBridgeShader)
		{
			return "Rail";
		}
		if (shader == ElectricityShader)
		{
			return "Wire";
		}
		if (shader == FenceShader)
		{
			return "Fence";
		}
		return "Basic";
	}

	private void InitShaderMenu()
	{
		// The handler is detached while the items and the selection are set, so rebuilding the
		// menu does not run RefreshShader or raise EventModelChanged.
		m_ShaderDropDown.eventSelectedIndexChanged -= OnShaderSelectionChanged;
		m_ShaderDropDown.items = new string[5] { "Basic", "Bridge", "Rail", "Wire", "Fence" };
		string text = InternalToUserShader(AssetEditorRoadUtils.GetShaderName(m_Target));
		m_ShaderDropDown.triggerButton.text = text;
		m_ShaderDropDown.selectedValue = text;
		m_ShaderDropDown.eventSelectedIndexChanged += OnShaderSelectionChanged;
	}

	private void OnShaderSelectionChanged(UIComponent comp, int value)
	{
		string text = m_ShaderDropDown.items[value];
		((UIDropDown)comp).triggerButton.text = text;
		RefreshShader();
		if (this.EventModelChanged != null)
		{
			this.EventModelChanged();
		}
	}

	private void RefreshButtonText()
	{
		if (m_ImportButton != null)
		{
			m_ImportButton.text = AssetEditorRoadUtils.GetMeshName(m_Target);
		}
	}

	public void ImportModel(UIComponent c = null, UIMouseEventParameter e = null)
	{
		UIComponent uIComponent = UIView.Find("ModelImportPanel");
		AssetImporterAssetImport assetImporterAssetImport = ((uIComponent != null) ? uIComponent.GetComponent<AssetImporterAssetImport>() : null);
		if (assetImporterAssetImport != null)
		{
			assetImporterAssetImport.ImportModel(GetShader(), OnModelImported);
		}
	}

	private void OnModelImported(Mesh mesh, Material material, Mesh lodMesh, Material lodMaterial)
	{
		// Only segment and node targets have their previous model released before the new fields
		// are written.
		if (m_Target is NetInfo.Segment)
		{
			AssetEditorRoadUtils.ReleaseModel(m_Target as NetInfo.Segment);
		}
		else if (m_Target is NetInfo.Node)
		{
			AssetEditorRoadUtils.ReleaseModel(m_Target as NetInfo.Node);
		}
		// SetField skips null values and fields whose type differs from the value's runtime type.
		// Such fields keep their previous contents.
		SetField(AssetEditorRoadUtils.kMeshField, mesh);
		SetField(AssetEditorRoadUtils.kMaterialField, material);
		SetField(AssetEditorRoadUtils.kLodMeshField, lodMesh);
		SetField(AssetEditorRoadUtils.kLodMaterialField, lodMaterial);
		RefreshButtonText();
		RefreshColorFields();
		if (this.EventModelChanged != null)
		{
			this.EventModelChanged();
		}
	}

	private void RefreshShader()
	{
		Shader shader = GetShader();
		// If Shader.Find returns nothing, both materials are left as they are.
		if (!shader)
		{
			return;
		}
		Type type = m_Target.GetType();
		FieldInfo field = type.GetField(AssetEditorRoadUtils.kMaterialField, BindingFlags.Instance | BindingFlags.Public);
		object value = field.GetValue(m_Target);
		Material material = ((value != null) ? ((Material)value) : null);
		// The main material is replaced only when its shader differs, while a present LOD material
		// is always replaced with a copy.
		if (material != null && material.shader != shader)
		{
			field.SetValue(m_Target, CopyMaterialWithShader(material, shader));
		}
		FieldInfo field2 = type.GetField(AssetEditorRoadUtils.kLodMaterialField, BindingFlags.Instance | BindingFlags.Public);
		object value2 = field2.GetValue(m_Target);
		Material material2 = ((value2 != null) ? ((Material)value2) : null);
		if (material2 != null)
		{
			field2.SetValue(m_Target, CopyMaterialWithShader(material2, shader));
		}
	}

	private Material CopyMaterialWithShader(Material original, Shader shader)
	{
		Material material = new Material(shader);
		NetManager instance = Singleton<NetManager>.instance;
		Shader shader2 = Shader.Find(ElectricityShader);
		// When either shader is the electricity shader, the new material is returned with no
		// textures copied.
		if (original.shader == shader2 || shader == shader2)
		{
			return material;
		}
		// Each texture is copied only if both the old and the new shader declare that property.
		if (original.HasProperty(instance.ID_MainTex) && material.HasProperty(instance.ID_MainTex))
		{
			material.SetTexture(instance.ID_MainTex, original.GetTexture(instance.ID_MainTex));
		}
		if (original.HasProperty(instance.ID_XYSMap) && material.HasProperty(instance.ID_XYSMap))
		{
			material.SetTexture(instance.ID_XYSMap, original.GetTexture(instance.ID_XYSMap));
		}
		if (original.HasProperty(instance.ID_APRMap) && material.HasProperty(instance.ID_APRMap))
		{
			material.SetTexture(instance.ID_APRMap, original.GetTexture(instance.ID_APRMap));
		}
		return material;
	}

	private void SetField(string fieldName, object value)
	{
		if (fieldName != null && value != null && m_Target != null)
		{
			Type type = m_Target.GetType();
			FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
			// The field's type must equal the value's exact runtime type, so a value of a derived
			// type is not written.
			if (field != null && field.FieldType == value.GetType())
			{
				field.SetValue(m_Target, value);
			}
		}
	}

	private Shader GetShader()
	{
		return Shader.Find(UserToInternalShader(m_ShaderDropDown.selectedValue));
	}
}
