/*
 * Adds a button that imports a mesh and material set through the RoadEditorCrossImportPanel and
 * writes it onto the target. Validate accepts only targets whose exact type is NetInfo.Segment or
 * NetInfo.Node. When the import finishes, the target's four model fields are overwritten. If the
 * prefab being edited is a NetInfo, the import's expansion and modder-pack masks are ORed into it.
 * Listeners are then notified.
 */
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

public class REModelCrossImportSet : REPropertySet
{
	[SerializeField]
	private UIButton m_Button;

	private void OnEnable()
	{
		// Removing the handler before adding it keeps a repeated enable from registering it twice.
		m_Button.eventClick -= OnImportClick;
		m_Button.eventClick += OnImportClick;
	}

	private void OnDisable()
	{
		m_Button.eventClick -= OnImportClick;
	}

	private void OnImportClick(UIComponent c, UIMouseEventParameter e)
	{
		RoadEditorCrossImportPanel component = UIView.Find("RoadEditorCrossImportPanel").GetComponent<RoadEditorCrossImportPanel>();
		component.ImportModel(OnImportFinished);
	}

	private void OnImportFinished(Mesh mesh, Mesh lodMesh, Material material, Material lodMaterial, SteamHelper.ExpansionBitMask expansionMask, SteamHelper.ModderPackBitMask modderPackMask)
	{
		System.Type type = m_Target.GetType();
		if (type == typeof(NetInfo.Segment))
		{
			NetInfo.Segment obj = (NetInfo.Segment)m_Target;
			obj.m_mesh = mesh;
			obj.m_lodMesh = lodMesh;
			obj.m_material = material;
			obj.m_lodMaterial = lodMaterial;
		}
		else if (type == typeof(NetInfo.Node))
		{
			NetInfo.Node obj2 = (NetInfo.Node)m_Target;
			obj2.m_mesh = mesh;
			obj2.m_lodMesh = lodMesh;
			obj2.m_material = material;
			obj2.m_lodMaterial = lodMaterial;
		}
		if (Singleton<ToolManager>.exists && Singleton<ToolManager>.instance.m_properties != null)
		{
			PrefabInfo editPrefabInfo = Singleton<ToolManager>.instance.m_properties.m_editPrefabInfo;
			if (editPrefabInfo != null && editPrefabInfo is NetInfo)
			{
				// OR-ing only adds requirements, so flags set by earlier imports are kept.
				editPrefabInfo.m_requiredExpansion |= expansionMask;
				editPrefabInfo.m_requiredModderPack |= modderPackMask;
			}
		}
		OnPropertyChanged();
	}

	protected override bool Validate(object target, global::System.Reflection.FieldInfo targetField)
	{
		if (target != null && (target.GetType() == typeof(NetInfo.Segment) || target.GetType() == typeof(NetInfo.Node)))
		{
			return true;
		}
		return false;
	}
}
