/*
 * Builds an editor panel from a target object by reflection: each public instance field tagged
 * with CustomizablePropertyAttribute (and, for a NetInfo, each tagged field of its AI) becomes a
 * UI row made from a named template. Scalar fields become property-set rows, placed directly in
 * the container or in a collapsible group. Array fields become a collapsible group with an add
 * button and one row or toggle per element. Clicking a toggle opens a second RoadEditorPanel as a
 * side panel for that element, and only one side panel is held at a time. Every edit, add or
 * delete runs through OnObjectModified, which refreshes the rows and raises EventObjectModified,
 * so a side panel's changes reach its parent through that event.
 */
using System;
using System.Reflection;
using UnityEngine;

using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Globalization;
using ColossalFramework.UI;

public class RoadEditorPanel : UICustomControl {
	public delegate void ObjectModifiedHandler();
	public delegate void PanelClosedHandler(RoadEditorPanel panel);
	
	/// <summary>
	/// Raised by OnObjectModified after each change; a parent panel subscribes to its side panel's
	/// event so nested edits propagate upward.
	/// </summary>
	public event ObjectModifiedHandler	EventObjectModified;
	/// <summary>
	/// Raised by Close after the content is cleared and the component hidden; the parent uses it to
	/// destroy its reference to this side panel.
	/// </summary>
	public event PanelClosedHandler		EventPanelClosed;
	
	/// <summary>
	/// Template names passed to UITemplateManager.Get to instantiate the UI pieces this panel
	/// assembles.
	/// </summary>
	public static readonly string kCollapsiblePanel			= "RoadEditorCollapsiblePanel";
	public static readonly string kToggle					= "RoadEditorDynamicPropertyToggle";
	public static readonly string kAddButton				= "REAddButton";

	// Property panels
	public static readonly string kBoolSet					= "REBoolSet";
	public static readonly string kFloatSet					= "REFloatSet";
	public static readonly string kEnumBitmaskSet			= "REEnumBitmaskSet";
	public static readonly string kEnumSet					= "REEnumSet";
	public static readonly string kModelImport				= "REModelImport";
	public static readonly string kRefSet					= "RERefSet";
	public static readonly string kIntSet					= "REIntSet";
	public static readonly string kVectorSet				= "REVectorSet";
	public static readonly string kStringSet				= "REStringSet";

	public static readonly string kModelCrossImportSet		= "REModelCrossImportSet";

	// Array panels
	public static readonly string kIntArrayItemSet			= "REArrayItemIntSet";
	public static readonly string kFloatArrayItemSet		= "REArrayItemFloatSet";
	public static readonly string kStringArrayItemSet		= "REArrayItemStringSet";
	public static readonly string kBoolArrayItemSet			= "REArrayItemBoolSet";
	public static readonly string kVectorArrayItemSet		= "REArrayItemVectorSet";
	public static readonly string kEnumArrayItemSet			= "REArrayItemEnumSet";
	public static readonly string kEnumBitmaskArrayItemSet	= "REArrayItemEnumBitmaskSet";

	/// <summary>
	/// Template instantiated in OnToggle to create the nested side panel, which is itself a
	/// RoadEditorPanel.
	/// </summary>
	public static readonly string kSidePanel				= "RoadEditorSidePanel";

	public UIScrollablePanel		m_Container;
	public UILabel m_Caption;
	
	/// <summary>
	/// The single nested panel showing an array element, or null when none is open; its m_Target is
	/// compared with a toggle's element to decide whether to close or reuse it.
	/// </summary>
	private RoadEditorPanel			m_SidePanel;
	/// <summary>
	/// Object whose fields are shown; null after Clear, and read by a parent panel to learn which
	/// element this side panel edits.
	/// </summary>
	private object					m_Target;
	
	/// <summary>
	/// When set, DockToThis positions side panels against the owner's component instead of this
	/// panel's own component.
	/// </summary>
	private RoadEditorMainPanel		m_Owner;
	public RoadEditorMainPanel owner {
		get { return m_Owner; }
		set { m_Owner = value; }
	}
	
	/// <summary>
	/// Clears toggle highlights, and when the panel becomes hidden destroys any open side panel so
	/// it does not stay on screen without its parent.
	/// </summary>
	private void OnVisibilityChanged(UIComponent comp, bool visible) {
		ResetToggleColors();
		if (!visible && m_SidePanel != null) {
			DestroySidePanel();
		}
	}
	
	/// <summary>
	/// The parameters are optional so the method can serve as a click handler for a close control
	/// and also be called directly with no arguments.
	/// </summary>
	public void Close(UIComponent c = null, UIMouseEventParameter e = null) {
		Clear();
		component.Hide();
		if (EventPanelClosed != null) {
			EventPanelClosed(this);
		}
	}
	
	/// <summary>
	/// Resets the panel to empty: the target is dropped, every child row is destroyed and any side
	/// panel is torn down.
	/// </summary>
	public void Clear() {
		m_Target = null;
		var components = m_Container.components;
		
		// Remove all component from the container
		while (m_Container.childCount > 0) {
			// Children are always taken from index 0 because each removal shrinks the collection;
			// the loop ends when childCount reaches zero.
			UIComponent child = m_Container.components[0];
			m_Container.RemoveUIComponent(child);
			GameObject.Destroy(child.gameObject);
		}
		
		// Destroy the side panel if it exists
		DestroySidePanel();
	}
	
	/// <summary>
	/// Only toggles inside collapsible groups and REModelImport rows attached directly to the
	/// container are refreshed; other rows are left as they are.
	/// </summary>
	public void Refresh() {
		// Refresh the toggles to reflect the current target reference
		foreach (UIComponent group in m_Container.components) {
			var collapsible = group.GetComponent<RoadEditorCollapsiblePanel>();
			if (collapsible != null) {
				foreach (UIComponent item in collapsible.Container.components) {
					var toggle = item.GetComponent<RoadEditorDynamicPropertyToggle>();
					if (toggle != null) {
						toggle.Refresh();
					}
				}
			}
			else {
				var refSet = group.GetComponent<REModelImport>();
				if (refSet != null) {
					refSet.Refresh();
				}
			}
		}
	}

	// Create the UI component for an object and its fields
	public void Initialize(object obj) {
		// Clearing first makes a repeated Initialize replace the previous content instead of
		// appending to it.
		Clear();
		
		// A null object leaves the panel empty and the caption unchanged.
		if (obj != null) {
			m_Target = obj;
			
			// Refresh title
			RefreshCaption();

			// Show field info
			FieldInfo[] fieldInfos = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
			
			// Only fields tagged with CustomizablePropertyAttribute, including inherited
			// attributes, get a row; all other public fields are ignored.
			foreach (FieldInfo field in fieldInfos) {
				var attrs = field.GetCustomAttributes(typeof(CustomizablePropertyAttribute), true);
				if (attrs.Length > 0) {
					CreateField(field, m_Target);
				}
			}


			// For the net prefab,
			// Show the PrefabAI field info of the net prefab
			if (m_Target is NetInfo) {
				// AI fields get the AI as their target, so edits write into the AI object; because
				// groups are looked up by label in the same container, an AI field whose group
				// name matches a NetInfo group lands in that group.
				var ai = ((NetInfo)m_Target).GetAI();
				if (ai != null) {
					FieldInfo[] aiFieldInfos = ai.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
					foreach (FieldInfo field in aiFieldInfos) {
						var attrs = field.GetCustomAttributes(typeof(CustomizablePropertyAttribute), true);
						if (attrs.Length > 0) {
							CreateField(field, ai);
						}
					}
				}
			}

			// For some custom types
			AddCustomFields();
		}
	}

	/// <summary>
	/// Only the five types listed set a caption; for any other target the previous caption text
	/// stays.
	/// </summary>
	private void RefreshCaption() {
		if (m_Caption != null) {
			if (m_Target is NetInfo) {
				m_Caption.text = "Road Properties";
			}
			else if (m_Target is NetInfo.Lane) {
				m_Caption.text = "Lane Properties";
			}
			else if (m_Target is NetInfo.Segment) {
				m_Caption.text = "Segment Properties";
			}
			else if (m_Target is NetInfo.Node) {
				m_Caption.text = "Node Properties";
			}
			else if (m_Target is NetLaneProps.Prop) {
				m_Caption.text = "Lane Prop Properties";
			}
		}
	}

	// Add some custom fields
	private void AddCustomFields() {
		// Types are compared exactly, so a subclass of these types gets no custom fields.
		var type = m_Target.GetType();
		
		if (type == typeof(NetInfo.Segment)) {
			AddCrossImportField();
			AddModelImportField();
		}
		else if (type == typeof(NetInfo.Node)) {
			AddCrossImportField();
			// Nodes get the same model row as segments but with the color field hidden.
			AddModelImportField(false);
		}
		else if (type == typeof(NetInfo.Lane)) {
			AddLanePropFields();
		}
		else if (type == typeof(NetLaneProps.Prop)) {
			AddLanePropSelectField();
		}
		else if (type == typeof(NetInfo)) {
			// Custom fields for PrefabAI type start here
			var ai = ((NetInfo)m_Target).GetAI();
			if (ai != null) {
				var aiType = ai.GetType();
				if (aiType == typeof(PedestrianBridgeAI)) {
					// If the pillar array has no elements, the single m_bridgePillarInfo reference
					// is shown; otherwise one numbered row is shown per array slot.
					if (((Array)(typeof(PedestrianBridgeAI).GetField("m_bridgePillarInfos").GetValue(ai))).Length == 0) {
						AddBuildingField(ai, "Pillar", "m_bridgePillarInfo");
					}
					else {
						AddBuildingFieldArray(ai, "Pillar", "m_bridgePillarInfos");
					}
				}
				else if (aiType == typeof(RoadBridgeAI) || aiType == typeof(TrainTrackBridgeAI) || aiType == typeof(MetroTrackBridgeAI)) {
					AddBuildingField(ai, "Pillar", "m_bridgePillarInfo");
					AddBuildingField(ai, "Middle pillar", "m_middlePillarInfo");
				}
				else if (aiType == typeof(MonorailTrackAI)) {
					AddBuildingField(ai, "Default pillar", "m_bridgePillarInfo");
					AddBuildingField(ai, "Corner pillar", "m_bridgePillarInfo2");
					AddBuildingField(ai, "Intersection pillar", "m_bridgePillarInfo3");
					AddBuildingField(ai, "Middle pillar", "m_middlePillarInfo");
				}
				else if (aiType == typeof(DamAI)) {
					// Instead of the default Pillars filter, these rows pass the Buildings filter
					// and an AI type to the reference row.
					AddBuildingField(ai, "Power House", "m_powerHouse", AssetImporterAssetTemplate.Filter.Buildings, pAIType : typeof(DamPowerHouseAI));
					AddBuildingField(ai, "Node Building", "m_nodeBuilding", AssetImporterAssetTemplate.Filter.Buildings, pAIType : typeof(PowerPoleAI));
				}
				else if (aiType == typeof(PowerLineAI)) {
					AddBuildingField(ai, "Power Pole", "m_powerPoleInfo", AssetImporterAssetTemplate.Filter.Buildings, pAIType : typeof(PowerPoleAI));
				}
				else if (aiType == typeof(CableCarPathAI)) {
					// The pylons are shown through the array path, so an empty m_pylonInfo array
					// produces no rows.
					AddBuildingFieldArray(ai, "Pylon", "m_pylonInfo");
				}
				else if (aiType == typeof(PedestrianZoneRoadAI) || aiType == typeof(PedestrianZoneBridgeAI)) {
					// All four bollard references go into the shared "Properties" group.
					AddPropSelectField(ai, "Static Bollard", "m_staticBollard", "Properties");
					AddPropSelectField(ai, "Enter Bollard", "m_enterBollard", "Properties");
					AddPropSelectField(ai, "Exit Bollard", "m_exitBollard", "Properties");
					AddPropSelectField(ai, "Enter&Exit Bollard", "m_enterAndExitBollard", "Properties");
				}
			}
		}
	}

	/// <summary>
	/// The cross-import row is attached directly to the container rather than to a group, and its
	/// change event triggers the common modification path.
	/// </summary>
	private void AddCrossImportField() {
		var importField = UITemplateManager.Get<REModelCrossImportSet>(kModelCrossImportSet);
		m_Container.AttachUIComponent(importField.gameObject);
		FitToContainer(importField.component);
		importField.SetTarget(m_Target, null);
		importField.EventPropertyChanged += OnObjectModified;
	}
	
	/// <summary>
	/// Adds one reference row for a single-valued field of the AI into the "Properties" group;
	/// index 0 is passed because the field is not an array.
	/// </summary>
	private void AddBuildingField(PrefabAI ai, string label, string field, AssetImporterAssetTemplate.Filter filter = AssetImporterAssetTemplate.Filter.Pillars, Type pAIType = null) {
		var panel = UITemplateManager.Get<RERefSet>(kRefSet);
		var group = GetGroupPanel("Properties");
		group.Container.AttachUIComponent(panel.gameObject);
		FitToContainer(panel.component);
		panel.Initialize(label, ai, ai.GetType().GetField(field), filter, pAIType, 0);
		panel.EventReferenceSelected += OnObjectModified;
	}

	/// <summary>
	/// One row per current array element, labelled from 1 while indexed from 0: three elements give
	/// "Pillar 1" to "Pillar 3" bound to indices 0 to 2. The row count is fixed when this runs.
	/// </summary>
	private void AddBuildingFieldArray(PrefabAI ai, string label, string field, AssetImporterAssetTemplate.Filter filter = AssetImporterAssetTemplate.Filter.Pillars, Type pAIType = null) {
		var fieldInfo = ai.GetType().GetField(field);
		var array = fieldInfo.GetValue(ai) as Array;
		for (int i = 0; i < array.Length; ++i) {
			var panel = UITemplateManager.Get<RERefSet>(kRefSet);
			var group = GetGroupPanel("Properties");
			group.Container.AttachUIComponent(panel.gameObject);
			FitToContainer(panel.component);
			panel.Initialize(label + " " + (i + 1), ai, ai.GetType().GetField(field), filter, pAIType, i);
			panel.EventReferenceSelected += OnObjectModified;
		}
	}

	private void AddModelImportField(bool showColorField = true) {
		var modelField = UITemplateManager.Get<REModelImport>(kModelImport);
		m_Container.AttachUIComponent(modelField.gameObject);
		FitToContainer(modelField.component);
		modelField.Initialize("Model", m_Target, showColorField);
		modelField.EventModelChanged += OnObjectModified;
	}
	
	private void AddLanePropFields() {
		// The lane's prop list is the m_props field of NetLaneProps, so the label comes from that
		// field's attribute and the target is the lane's m_laneProps object, not the lane.
		var field = typeof(NetLaneProps).GetField("m_props");
		string label = GetCustomizablePropertyAttribute(field).name;
		CreateArrayField(label, field, ((NetInfo.Lane)m_Target).m_laneProps);
	}

	private void AddLanePropSelectField() {
		var panel = UITemplateManager.Get<RERefSet>(kRefSet);
		m_Container.AttachUIComponent(panel.gameObject);
		FitToContainer(panel.component);
		// No FieldInfo is passed, so the reference row works on the lane prop object itself.
		panel.Initialize("Prop", m_Target, null, AssetImporterAssetTemplate.Filter.LaneProps, null, 0);
		panel.EventReferenceSelected += OnObjectModified;
	}

	/// <summary>
	/// An empty group name attaches the row directly to the container instead of a collapsible
	/// group.
	/// </summary>
	private void AddPropSelectField(PrefabAI ai, string label, string field, string groupName) {
		var panel = UITemplateManager.Get<RERefSet>(kRefSet);
		UIComponent parent = m_Container;
		if (!String.IsNullOrEmpty(groupName)) {
			parent = GetGroupPanel(groupName).Container;
		}
		parent.AttachUIComponent(panel.gameObject);
		FitToContainer(panel.component);
		panel.Initialize(label, ai, ai.GetType().GetField(field), AssetImporterAssetTemplate.Filter.Props, null, 0);
		panel.EventReferenceSelected += OnObjectModified;
	}

	// Create a UI component from a reflected field
	private void CreateField(FieldInfo field, object target) {
		// Arrays are grouped under the attribute's name, scalars under its group; a scalar with an
		// empty group is attached directly to the container.
		var attr = GetCustomizablePropertyAttribute(field);
		if (attr != null) {
			Type type = field.FieldType;
			
			if (type.IsArray) {
				CreateArrayField(attr.name, field, target);
			}
			else {
				CreateGenericField(attr.group, field, target);
			}
		}
	}

	// Create a variable length array
	private void CreateArrayField(string name, FieldInfo field, object target) {
		// A null target falls back to the panel's own target.
		if (target == null) target = m_Target;
		var panel = GetGroupPanel(name);
		
		// Add array element button
		var button = UITemplateManager.Get<RoadEditorAddButton>(kAddButton);
		// The button carries target and field so OnAddArrayElement can find the group again
		// through the field's attribute name.
		button.target = target;
		button.field = field;
		panel.AddComponent(button.component, true);
		button.EventObjectAdded += OnAddArrayElement;
		
		var customAttr = GetCustomizablePropertyAttribute(field);
		
		// Add current array elements
		var array = field.GetValue(target) as Array;
		// A null array is replaced with an empty array of the element type and written back, so
		// later add and remove operations have a real array to work on.
		if (array == null) {
			array = Array.CreateInstance(field.FieldType.GetElementType(), 0);
			field.SetValue(target, array);
		}
		string parentName = customAttr.group;
		for (int i = 0; i < array.Length; i++) {
			var element = array.GetValue(i);
			// Null elements and those rejected by CheckValid get no row, but the loop index is
			// still passed, so every row's index matches its array slot.
			if (element != null && CheckValid(element)) {
				AddToArrayField(panel, element, i, field, target);
			}
		}
	}
	
	/// <summary>
	/// Rejects segments and nodes whose material uses the "Custom/Net/Metro" shader; every other
	/// object is accepted.
	/// </summary>
	private bool CheckValid(object obj) {
		if (obj is NetInfo.Segment) {
			var segment = (NetInfo.Segment)obj;
			if (segment.m_material != null && segment.m_material.shader.name == "Custom/Net/Metro") {
				return false;
			}
		}
		if (obj is NetInfo.Node) {
			var node = (NetInfo.Node)obj;
			if (node.m_material != null && node.m_material.shader != null && node.m_material.shader.name == "Custom/Net/Metro") {
				return false;
			}
		}
		return true;
	}
	
	// Add toggle or item found in array to panel
	private void AddToArrayField(RoadEditorCollapsiblePanel panel, object element, int index, FieldInfo field, object targetObject) {
		// The element type decides the row: bool, string, float, int, Vector3 and enums get an
		// inline row bound by index, and any other type gets a toggle that opens the element in
		// the side panel.
		Type type = field.FieldType.GetElementType();
		
		// Bool array
		if (type == typeof(bool)) {
			AddArrayItem(panel, index, field, targetObject, kBoolArrayItemSet);
		}
		// String array
		else if (type == typeof(string)) {
			AddArrayItem(panel, index, field, targetObject, kStringArrayItemSet);
		}
		// Float array
		else if (type == typeof(float)) {
			AddArrayItem(panel, index, field, targetObject, kFloatArrayItemSet);
		}
		// Int array
		else if (type == typeof(int)) {
			AddArrayItem(panel, index, field, targetObject, kIntArrayItemSet);
		}
		// Vector3 array
		else if (type == typeof(Vector3)) {
			AddArrayItem(panel, index, field, targetObject, kVectorArrayItemSet);
		}
		// Enum array
		else if (type.IsEnum) {
			// Bit mask flag
			if (field.GetCustomAttributes(typeof(BitMaskAttribute), true).Length > 0) {
				AddArrayItem(panel, index, field, targetObject, kEnumBitmaskArrayItemSet);
			}
			// Normal enum
			else {
				AddArrayItem(panel, index, field, targetObject, kEnumArrayItemSet);
			}
		}
		else {
			AddToggle(panel, element, field, targetObject);
		}
	}

	// Add a toggle to panel, toggle's job is to manage elements in array
	private void AddToggle(RoadEditorCollapsiblePanel panel, object element, FieldInfo field, object target) {
		var toggle = UITemplateManager.Get<RoadEditorDynamicPropertyToggle>(kToggle);
		panel.AddComponent(toggle.component, false);
		FitToContainer(toggle.component);
		toggle.targetElement = element;
		toggle.field = field;
		// A null target falls back to the panel's own target.
		toggle.targetObject = target != null ? target : m_Target;
		
		toggle.EventDelete += OnDeleteArrayElement;
		toggle.EventToggle += OnToggle;
	}

	// Add a array item to panel
	private void AddArrayItem(RoadEditorCollapsiblePanel panel, int index, FieldInfo field, object target, string templateName) {
		// When the template yields no item, nothing is added for this element.
		var item = UITemplateManager.Get<REArrayItemSet>(templateName);
		if (item != null) {
			panel.AddComponent(item.component, false);
			FitToContainer(item.component);
			// The row is bound to an index, not to the value, so rows have to be renumbered after
			// a deletion.
			item.SetTarget(target, index, field);
			item.EventDelete += OnDeleteArrayElement;
			item.EventPropertyChanged += OnObjectModified;
		}
	}

	// Create a property set UI component for an object's member
	private void CreateGenericField(string groupName, FieldInfo field, object target) {
		UIComponent panel = m_Container;
		if (!String.IsNullOrEmpty(groupName)) {
			panel = GetGroupPanel(groupName).Container;
		}
		// Types with no matching template return null, and such fields get no row.
		REPropertySet component = CreateFieldComponent(field);
		if (component != null) {
			panel.AttachUIComponent(component.gameObject);
			FitToContainer(component.component);
			component.SetTarget(target, field);
			component.EventPropertyChanged += OnObjectModified;
		}
	}
	
	// Create a property set UI component
	private REPropertySet CreateFieldComponent(FieldInfo field) {
		// short and byte reuse the int template; types not listed produce no template.
		var type = field.FieldType;
		string template = null;
		// Primitive types
		if (type == typeof(bool)) {
			template = kBoolSet;
		}
		else if (type == typeof(float)) {
			template = kFloatSet;
		}
		else if (type == typeof(int)) {
			template = kIntSet;
		}
		else if (type == typeof(short)) {
			template = kIntSet;
		}
		else if (type == typeof(byte)) {
			template = kIntSet;
		}
		else if (type.IsEnum) {
			// Bit mask flag
			if (field.GetCustomAttributes(typeof(BitMaskAttribute), true).Length > 0) {
				template = kEnumBitmaskSet;
			}
			// Normal enum
			else {
				template = kEnumSet;
			}
		}
		else if (type == typeof(string)) {
			template = kStringSet;
		}
		else if (type == typeof(Vector3)) {
			template = kVectorSet;
		}
		if (template != null) {
			var component = UITemplateManager.Get<REPropertySet>(template);
			return component;
		}
		return null;
	}

	// Get collapsible panel with name under container, create one if none found
	private RoadEditorCollapsiblePanel GetGroupPanel(string name) {
		// Groups are matched by label text and the first match is returned, so repeated names
		// share one group; a new group is appended at the end of the container.
		foreach (UIComponent group in m_Container.components) {
			var panel = group.GetComponent<RoadEditorCollapsiblePanel>();
			if (panel != null && panel.LabelButton.text == name) {
				return panel;
			}
		}
		// Not found, create one
		var newPanel = UITemplateManager.Get<RoadEditorCollapsiblePanel>(kCollapsiblePanel);
		m_Container.AttachUIComponent(newPanel.gameObject);
		FitToContainer(newPanel.component);
		newPanel.LabelButton.text = name;
		return newPanel;
	}

	// Get CustomizablePropertyAttribute from a FieldInfo
	private CustomizablePropertyAttribute GetCustomizablePropertyAttribute(FieldInfo field) {
		// Only the first attribute found is used.
		var attrs = field.GetCustomAttributes(typeof(CustomizablePropertyAttribute), true);
		if (attrs != null && attrs.Length > 0) {
			return (CustomizablePropertyAttribute)attrs[0];
		}
		return null;
	}

	private void OnAddArrayElement(RoadEditorAddButton button, object obj, int index) {
		var field = button.field;
		var attr = GetCustomizablePropertyAttribute(field);
		// The group is found by the same attribute name CreateArrayField used, so the new
		// element's row lands in its array's group.
		var panel = GetGroupPanel(attr.name);
		if (panel != null) {
			AddToArrayField(panel, obj, index, field, button.target);
		}
		
		OnObjectModified();
	}

	/// <summary>
	/// Removes the element from its owning array, then removes and destroys the toggle, and reports
	/// the change.
	/// </summary>
	private void OnDeleteArrayElement(RoadEditorDynamicPropertyToggle toggle) {
		// Close sidepanel to prevent NullReferenceException
		if (m_SidePanel != null && m_SidePanel.m_Target == toggle.targetElement) {
			DestroySidePanel();
		}
		// Remove element from array
		AssetEditorRoadUtils.RemoveArrayElement(toggle.targetElement, toggle.targetObject, toggle.field);
		// Destroy component
		toggle.component.parent.RemoveUIComponent(toggle.component);
		GameObject.Destroy(toggle.gameObject);
		OnObjectModified();
	}
	
	/// <summary>
	/// Removes the array slot and its row, then renumbers the remaining item rows.
	/// </summary>
	private void OnDeleteArrayElement(REArrayItemSet item) {
		object target = item.target;
		FieldInfo field = item.targetField;

		AssetEditorRoadUtils.RemoveArrayElementAt(target, field, item.index);
		var parent = item.component.parent;
		parent.RemoveUIComponent(item.component);
		GameObject.Destroy(item.gameObject);
		int index = 0;
		// Refresh item's index
		foreach (UIComponent child in parent.components) {
			REArrayItemSet array = child.GetComponent<REArrayItemSet>();
			if (array != null) {
				array.SetTarget(array.target, index, array.targetField);
				index++;
			}
		}
		OnObjectModified();
	}

	/// <summary>
	/// Three cases: toggling the element already shown closes the side panel, another element
	/// reuses the open side panel, and with no side panel a new one is created.
	/// </summary>
	private void OnToggle(RoadEditorDynamicPropertyToggle toggle) {
		ResetToggleColors();
		if (m_SidePanel != null) {
			if (m_SidePanel.m_Target == toggle.targetElement) {
				DestroySidePanel();
			}
			else {
				m_SidePanel.Initialize(toggle.targetElement);
				toggle.ToggleColor(true);
			}
		}
		else {
			// The new panel is attached to the "FullScreenContainer" panel and subscribed to, so
			// closing it clears the reference and its edits raise this panel's modification path.
			m_SidePanel = UITemplateManager.Get<RoadEditorPanel>(kSidePanel);
			
			// Attach the side panel to the full screen container
			component.GetUIView().FindUIComponent<UIPanel>("FullScreenContainer").AttachUIComponent(m_SidePanel.gameObject);
	
			// Show panel by enabling its gameobject
			m_SidePanel.gameObject.SetActive(true);
			m_SidePanel.Initialize(toggle.targetElement);
	
			// Event handlers
			m_SidePanel.EventPanelClosed += OnSidePanelClosed;
			m_SidePanel.EventObjectModified += OnObjectModified;
			
			// Docking runs after Initialize so the side panel is sized and placed beside this
			// panel.
			DockToThis(m_SidePanel.component);
			toggle.ToggleColor(true);
		}
	}

	// Reset every sub toggle to default color
	private void ResetToggleColors() {
		foreach (UIComponent group in m_Container.components) {
			var collapsible = group.GetComponent<RoadEditorCollapsiblePanel>();
			if (collapsible != null) {
				foreach (UIComponent item in collapsible.Container.components) {
					var toggle = item.GetComponent<RoadEditorDynamicPropertyToggle>();
					if (toggle != null) {
						toggle.ToggleColor(false);
					}
				}
			}
		}
	}

	private void OnSidePanelClosed(RoadEditorPanel panel) {
		ResetToggleColors();
		// Only the side panel currently held is destroyed; a close event from any other panel just
		// resets the colors.
		if (m_SidePanel == panel) {
			DestroySidePanel();
		}
	}

	private void DestroySidePanel() {
		if (m_SidePanel != null) {
			// Clearing before destroying also tears down any side panel the side panel itself
			// holds.
			m_SidePanel.Clear();
			GameObject.Destroy(m_SidePanel.gameObject);
			m_SidePanel = null;
		}
	}

	// Dock comp to this component
	private void DockToThis(UIComponent comp) {
		// Dock to the main panel if this panel has one
		UIComponent thisComp = owner != null ? owner.component : component;
		
		// The docked panel takes the same size, and the offset is its width plus an 8 unit gap.
		comp.size = new Vector2(thisComp.size.x, thisComp.size.y);
		Vector3 offset = new Vector3(comp.size.x + 8.0f, 0f, 0f);
		
		// When there is room left of the panel, place it at the left side instead of the right
		if (thisComp.absolutePosition.x > offset.x) {
			offset = -offset;
		}
		comp.absolutePosition = thisComp.absolutePosition + offset;
	}

	// Set component's width to match container
	private void FitToContainer(UIComponent comp) {
		// Reads comp.parent, so it must run after the component is attached. Example: a parent 300
		// wide with 10 padding on each side gives a width of 280, and the height is kept.
		float parentPadding = 0f;
		if (comp.parent as UIPanel != null) {
			parentPadding = (comp.parent as UIPanel).padding.horizontal;
		}
		if (comp.parent as UIScrollablePanel != null) {
			parentPadding = (comp.parent as UIScrollablePanel).scrollPadding.horizontal;
		}
		comp.size = new Vector2(comp.parent.size.x - parentPadding, comp.size.y);
	}

	private void OnObjectModified() {
		// Rows are refreshed before listeners are told, so a parent reacting to the event sees
		// this panel already updated.
		Refresh();
		if (EventObjectModified != null) {
			EventObjectModified();
		}
	}
}
