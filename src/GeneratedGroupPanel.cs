/*
 * Builds the row of category tabs for a build menu. RefreshPanel resets the tab cursor, then a
 * subclass hook, a scan of loaded prefabs or a single default tab decides which tabs appear. The
 * prefab scan walks each prefab collection the group filter selects and keeps prefabs that match
 * the panel's service and placement rules. It merges them into one GroupInfo per category, sorts
 * the groups and spawns one button per group. SpawnButtonEntry reuses tabs already on the strip by
 * position through m_ObjectIndex, so RefreshPanel must reset that cursor before any tabs are
 * spawned.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using System;
using UnityEngine;

public abstract class GeneratedGroupPanel : ToolsModifierControl
{
	/// <summary>
	/// Position of the next tab SpawnButtonEntry writes. Tabs already on the strip at this index
	/// are reused instead of added. RefreshPanel sets it back to 0 so a refresh rewrites the strip
	/// from the first tab.
	/// </summary>
	private int m_ObjectIndex;
	/// <summary>
	/// Copied into each tab's scroll panel by SpawnButtonEntry.
	/// </summary>
	public UIComponent m_OptionsBar;
	public UITextureAtlas m_DefaultInfoTooltipAtlas;
	private static readonly string kSubbarButtonTemplate = "SubbarButtonTemplate";
	private static readonly string kSubbarPanelTemplate = "SubbarPanelTemplate";
	protected UITabstrip m_Strip;

	/// <summary>
	/// One tab's worth of grouped prefabs, keyed by category name. Subclasses can override the
	/// virtual members to supply a service name, unlock text and lock state. With the two-argument
	/// constructor, subPanelType stays null and CreateGroupItem falls back to the panel's service
	/// name.
	/// </summary>
	public class GroupInfo
	{
		
		public GroupInfo(string name, int order, string subPanelType)
		{
			this.m_Name = name;
			this.m_Order = order;
			this.m_SubPanelType = subPanelType;
		}

		public GroupInfo(string name, int order)
		{
			this.m_Name = name;
			this.m_Order = order;
			this.m_SubPanelType = null;
		}

		public string subPanelType
		{
			get { return m_SubPanelType; }
		}

		public string name
		{
			get
			{
				return m_Name;
			}
		}

		public virtual string serviceName
		{
			get { return ItemClass.Service.None.Name(); }
		}

		public virtual string unlockText
		{
			get
			{
				return null;
			}
		}

		public virtual bool isUnlocked
		{
			get
			{
				return true;
			}
		}

		public int order
		{
			get
			{
				return this.m_Order;
			}
		}

		public override string ToString()
		{
			return this.name;
		}

		private string m_Name;

		private int m_Order;

		private string m_SubPanelType;
	}

	/// <summary>
	/// Bit mask that selects which prefab collections CollectAssets scans. Values can be combined,
	/// and All sets all seven bits.
	/// </summary>
	[Flags]
	public enum GroupFilter
	{
		None = 0,
		Net = 1,
		Building = 2,
		Transport = 4,
		Tree = 8,
		Wonder = 16,
		Prop = 32,
		Disaster = 64,
		All = Net | Building | Transport | Tree | Wonder | Prop | Disaster
	}

	public virtual ItemClass.Service service
	{
		get { return ItemClass.Service.None; }
	}

	public virtual string serviceName
	{
		get {
			return null;
		}
	}

	/// <summary>
	/// Maps older category strings to current ones, and leaves any other string unchanged.
	/// "Default" is mapped only for five services. For example, (FireDepartment, "Default") gives
	/// "FireDepartmentFire", while (Water, "Default") returns "Default".
	/// </summary>
	public static string ResolveLegacyCategoryName(ItemClass.Service service, string category) {
		if(category == "BeautificationParksnPlazas") {
			return "BeautificationParks";
		} else if(category == "BeautificationPaths") {
			return "LandscapingPaths";
		} else if(category == "Default") {
			if(service == ItemClass.Service.FireDepartment) {
				return "FireDepartmentFire";
			} else if(service == ItemClass.Service.Electricity) {
				return "ElectricityDefault";
			} else if(service == ItemClass.Service.HealthCare) {
				return "HealthcareDefault";
			} else if(service == ItemClass.Service.PoliceDepartment) {
				return "PoliceDefault";
			} else if(service == ItemClass.Service.Education) {
				return "EducationDefault";
			}
		}

		return category;
	}

	/// <summary>
	/// None by default, which makes RefreshPanel skip the prefab scan and spawn a single default
	/// tab.
	/// </summary>
	public virtual GroupFilter groupFilter
	{
		get { return GroupFilter.None; }
	}

	public virtual Comparison<GroupInfo> sortingMethod
	{
		get { return this.SortByOrder; }
	}

	/// <summary>
	/// Prefabs from another service are left out of this panel's groups.
	/// </summary>
	protected virtual bool IsServiceValid(PrefabInfo info)
	{
		return info.GetService() == this.service;
	}

	/// <summary>
	/// When no ToolManager exists, the availability check is skipped and only manual placement is
	/// required.
	/// </summary>
	private bool IsPlacementRelevant(NetInfo info)
	{
		var relevant = true;
		if (ToolManager.exists)
		{
			relevant &= info.m_availableIn.IsFlagSet(ToolManager.instance.m_properties.m_mode);
		}
		relevant &= info.m_placementStyle == ItemClass.Placement.Manual;
		return relevant;
	}

	private bool IsPlacementRelevant(BuildingInfo info)
	{
		var relevant = true;
		if (ToolManager.exists)
		{
			relevant &= info.m_availableIn.IsFlagSet(ToolManager.instance.m_properties.m_mode);
		}
		relevant &= info.m_placementStyle == ItemClass.Placement.Manual;
		return relevant;
	}

	/// <summary>
	/// Transport prefabs are matched on path visibility against the tool mode, rather than on
	/// availability.
	/// </summary>
	private bool IsPlacementRelevant(TransportInfo info)
	{
		var relevant = true;
		if (ToolManager.exists)
		{
			relevant &= info.m_pathVisibility.IsFlagSet(ToolManager.instance.m_properties.m_mode);
		}
		relevant &= info.m_placementStyle == ItemClass.Placement.Manual;
		return relevant;
	}

	private bool IsPlacementRelevant(TreeInfo info)
	{
		var relevant = true;
		if (ToolManager.exists)
		{
			relevant &= info.m_availableIn.IsFlagSet(ToolManager.instance.m_properties.m_mode);
		}
		relevant &= info.m_placementStyle == ItemClass.Placement.Manual;
		return relevant;
	}

	private bool IsPlacementRelevant(PropInfo info)
	{
		var relevant = true;
		if (ToolManager.exists)
		{
			relevant &= info.m_availableIn.IsFlagSet(ToolManager.instance.m_properties.m_mode);
		}
		relevant &= info.m_placementStyle == ItemClass.Placement.Manual;
		return relevant;
	}

	/// <summary>
	/// Disasters are not checked against the tool mode. They must be able to trigger themselves and
	/// be manually placed.
	/// </summary>
	private bool IsPlacementRelevant(DisasterInfo info)
	{
		var relevant = info.m_disasterAI.CanSelfTrigger();
		relevant &= info.m_placementStyle == ItemClass.Placement.Manual;
		return relevant;
	}

	/// <summary>
	/// When the combined Building|Wonder check passes, every building is kept. Otherwise the Wonder
	/// flag keeps only wonders and the Building flag keeps only the other buildings.
	/// </summary>
	private bool FilterWonders(GroupFilter filter, BuildingInfo info)
	{
		if (filter.IsFlagSet(GroupFilter.Building | GroupFilter.Wonder)) return true;
		if (filter.IsFlagSet(GroupFilter.Wonder)) return info.m_buildingAI.IsWonder();
		if (filter.IsFlagSet(GroupFilter.Building)) return !info.m_buildingAI.IsWonder();
		return false;
	}

	protected int SortByOrder(GroupInfo a, GroupInfo b)
	{
		return a.order.CompareTo(b.order);
	}


	/// <summary>
	/// The first prefab found for a category creates its group, with the order taken from
	/// GetCategoryOrder. With the default order of 0, all groups tie when sorted.
	/// </summary>
	protected virtual GroupInfo CreateGroupInfo(string name, PrefabInfo info)
	{
		return new GroupInfo(name, GetCategoryOrder(name));
	}

	/// <summary>
	/// Called for each later prefab that falls into an existing group.
	/// </summary>
	protected virtual void UpdateGroupInfo(GroupInfo group, PrefabInfo info)
	{

	}

	protected virtual int GetCategoryOrder(string name)
	{
		return 0;
	}

	protected virtual bool IsCategoryRelevant(string category)
	{
		return true;
	}

	/// <summary>
	/// Looks for an existing group by name with a linear search, so duplicate categories collapse
	/// into one group. Groups added by AddCustomGroups take part in this search, so a prefab whose
	/// category matches a custom group's name updates that group.
	/// </summary>
	private void AddGroup(PoolList<GroupInfo> groupItems, PrefabInfo info)
	{
		var category = info.category;
		if (this.IsCategoryRelevant(category))
		{
			GroupInfo groupInfo = null;

			for (int i = 0; i < groupItems.Count; i++)
			{
				if (groupItems[i].name == category)
				{
					groupInfo = groupItems[i];
					break;
				}
			}

			if (groupInfo == null)
			{
				groupItems.Add(this.CreateGroupInfo(category, info));
			}
			else
			{
				this.UpdateGroupInfo(groupInfo, info);
			}
		}
	}

	protected virtual void AddCustomGroups(PoolList<GroupInfo> groupItems)
	{

	}

	/// <summary>
	/// The returned list comes from a pool, and the caller must dispose it to return it.
	/// PopulateGroups does this with a using block. Custom groups are added before the scan and are
	/// sorted along with the scanned groups.
	/// </summary>
	private PoolList<GroupInfo> CollectAssets(GroupFilter filter, Comparison<GroupInfo> comparison)
	{
		PoolList<GroupInfo> groupItems = PoolList<GroupInfo>.Obtain();

		this.AddCustomGroups(groupItems);

		if (filter.IsFlagSet(GroupFilter.Net))
		{
			// The uint index is widened to long so it can be compared with the loaded count
			// without a signed/unsigned mismatch.
			for (uint i = 0u; (long)((ulong)i) < (long)((ulong)PrefabCollection<NetInfo>.LoadedCount()); i += 1u)
			{
				NetInfo info = PrefabCollection<NetInfo>.GetLoaded(i);
				if (info != null && this.IsServiceValid(info) && this.IsPlacementRelevant(info))
				{
					this.AddGroup(groupItems, info);
				}
			}
		}

		// Either flag enables the building scan, and FilterWonders then narrows it.
		if (filter.IsFlagSet(GroupFilter.Building) || filter.IsFlagSet(GroupFilter.Wonder))
		{
			for (uint i = 0u; (long)((ulong)i) < (long)((ulong)PrefabCollection<BuildingInfo>.LoadedCount()); i += 1u)
			{
				BuildingInfo info = PrefabCollection<BuildingInfo>.GetLoaded(i);
				if (info != null && this.FilterWonders(filter, info) && this.IsServiceValid(info) && this.IsPlacementRelevant(info))
				{
					this.AddGroup(groupItems, info);
				}
			}
		}

		if (filter.IsFlagSet(GroupFilter.Transport))
		{
			for (uint i = 0u; (long)((ulong)i) < (long)((ulong)PrefabCollection<TransportInfo>.LoadedCount()); i += 1u)
			{
				TransportInfo info = PrefabCollection<TransportInfo>.GetLoaded(i);
				if (info != null && this.IsServiceValid(info) && this.IsPlacementRelevant(info))
				{
					this.AddGroup(groupItems, info);
				}
			}
		}

		if (filter.IsFlagSet(GroupFilter.Tree))
		{
			for (uint i = 0u; (long)((ulong)i) < (long)((ulong)PrefabCollection<TreeInfo>.LoadedCount()); i += 1u)
			{
				TreeInfo info = PrefabCollection<TreeInfo>.GetLoaded(i);
				if (info != null && this.IsServiceValid(info) && this.IsPlacementRelevant(info))
				{
					this.AddGroup(groupItems, info);
				}
			}
		}

		if (filter.IsFlagSet(GroupFilter.Prop))
		{
			for (uint i = 0u; (long)((ulong)i) < (long)((ulong)PrefabCollection<PropInfo>.LoadedCount()); i += 1u)
			{
				PropInfo info = PrefabCollection<PropInfo>.GetLoaded(i);
				if (info != null && this.IsServiceValid(info) && this.IsPlacementRelevant(info))
				{
					this.AddGroup(groupItems, info);
				}
			}
		}

		if (filter.IsFlagSet(GroupFilter.Disaster))
		{
			for (uint i = 0u; (long)((ulong)i) < (long)((ulong)PrefabCollection<DisasterInfo>.LoadedCount()); i += 1u)
			{
				DisasterInfo info = PrefabCollection<DisasterInfo>.GetLoaded(i);
				// Disasters skip IsServiceValid, so they are grouped whatever the panel's service
				// is.
				if (info != null && this.IsPlacementRelevant(info))
				{
					this.AddGroup(groupItems, info);
				}
			}
		}

		groupItems.Sort(comparison);

		return groupItems;
	}

	public void PopulateGroups()
	{
		this.PopulateGroups(GroupFilter.All, this.SortByOrder);
	}

	public void PopulateGroups(GroupFilter filter)
	{
		this.PopulateGroups(filter, this.SortByOrder);
	}

	public void PopulateGroups(GroupFilter filter, Comparison<GroupInfo> comparison)
	{
		using (PoolList<GroupInfo> assets = this.CollectAssets(filter, comparison))
		{
			for (int i = 0; i < assets.Count; i++)
			{
				// Every scanned group gets the same locale key, with the group name as the key's
				// variant.
				this.CreateGroupItem(assets[i], "MAIN_CATEGORY");
			}
		}
	}

	/// <summary>
	/// The subpanel type, or the service name when it is blank, picks the scroll panel class, as
	/// "&lt;name&gt;Panel". The group name becomes the tab's category and sprite suffix.
	/// </summary>
	protected void CreateGroupItem(GroupInfo info, string localeID)
	{
		this.SpawnButtonEntry(this.m_Strip, !info.subPanelType.IsNullOrWhiteSpace() ? info.subPanelType : service.Name(), info.name, false, localeID, info.unlockText, "SubBar", info.isUnlocked);
	}

	/// <summary>
	/// Wires the tab strip events and the panel visibility. The strip must exist before
	/// RefreshPanel or OnVisibilityChanged use m_Strip.
	/// </summary>
	private void Awake()
	{
		this.m_Strip = this.Find<UITabstrip>("GroupToolstrip");
		this.m_Strip.eventSelectedIndexChanged += new PropertyChangedEventHandler<int>(this.OnTabIndexChanged);
		this.component.eventVisibilityChanged += this.OnVisibilityChanged;
	}

	private void OnTabIndexChanged(UIComponent component, int value)
	{
		this.OnTabIndexChangedImpl(component, value);
	}

	protected virtual void OnTabIndexChangedImpl(UIComponent component, int value)
	{
		if (GameMainToolbar.instance != null)
		{
			GameMainToolbar.instance.SetAdvisorSubFocus(component, value);
		}
	}

	/// <summary>
	/// A single tab whose category is name + "Default". Because isDefaultCategory is true, its
	/// scroll panel gets an empty category. With no locale ID, no tooltip is set.
	/// </summary>
	protected void DefaultGroup(string name)
	{
		this.SpawnButtonEntry(this.m_Strip, name, name + "Default", true, null, "SubBar", true);
	}

	/// <summary>
	/// Looks up the milestone by casting the enum to an array index. It returns the milestone's
	/// progress text wrapped in a color tag while the milestone is locked. It returns null when the
	/// milestone is unlocked or there is no UnlockManager.
	/// </summary>
	protected static string GetUnlockText(ItemClass.SubService service)
	{
		if (UnlockManager.exists)
		{
			var milestone = UnlockManager.instance.m_properties.m_SubServiceMilestones[(int)service];
			if (!IsUnlocked(milestone))
			{
				return "<color #f4a755>" + milestone.GetLocalizedProgress().m_description + "</color>";
			}
		}
		return null;
	}

	protected static string GetUnlockText(ItemClass.Service service)
	{
		if (UnlockManager.exists)
		{
			var milestone = UnlockManager.instance.m_properties.m_ServiceMilestones[(int)service];
			if (!IsUnlocked(milestone))
			{
				return "<color #f4a755>" + milestone.GetLocalizedProgress().m_description + "</color>";
			}
		}
		return null;
	}

	protected static string GetUnlockText(UnlockManager.Feature feature)
	{
		if (UnlockManager.exists)
		{
			var milestone = UnlockManager.instance.m_properties.m_FeatureMilestones[(int)feature];
			if (!IsUnlocked(milestone))
			{
				return "<color #f4a755>" + milestone.GetLocalizedProgress().m_description + "</color>";
			}
		}
		return null;
	}

	protected UIButton SpawnButtonEntry(UITabstrip strip, string name, string category, bool isDefaultCategory, string localeID, string spriteBase, bool enabled, bool forceFillContainer = false)
	{
		return this.SpawnButtonEntry(strip, name, category, isDefaultCategory, localeID, null, spriteBase, enabled, forceFillContainer);
	}

	protected UIButton SpawnButtonEntry(UITabstrip strip, string name, string category, bool isDefaultCategory, string localeID, string unlockText, string spriteBase, bool enabled, bool forceFillContainer = false)
	{
		// A panel class is used only if the type found is a GeneratedScrollPanel subclass. For
		// example, "Electricity" looks up "ElectricityPanel". Otherwise the type is null.
		Type type = Type.GetType(name + "Panel");
		if ((type != null) && (!type.IsSubclassOf(typeof(GeneratedScrollPanel))))
		{
			type = null;
		}
		UIButton component;
		// Reuses the tab at the cursor when the strip already has one there, and creates a new tab
		// and panel from the templates only past the end.
		if (strip.childCount > m_ObjectIndex)
		{
			component = strip.components[m_ObjectIndex] as UIButton;
		}
		else
		{
			var gameObject = UITemplateManager.GetAsGameObject(kSubbarButtonTemplate);
			var gameObject2 = UITemplateManager.GetAsGameObject(kSubbarPanelTemplate);
			component = strip.AddTab(category, gameObject, gameObject2, new Type[] { type }) as UIButton;
		}

		component.isEnabled = enabled;

		component.gameObject.GetComponent<TutorialUITag>().tutorialTag = category + "Group";
		// The scroll panel is given this panel's options bar and tooltip atlas. It is filled only
		// when the tab is enabled or filling is forced, so disabled tabs keep an unfilled panel.
		var container = strip.GetComponentInContainer(component, type) as GeneratedScrollPanel;
		if (container != null)
		{
			container.component.isInteractive = true;
			container.m_OptionsBar = m_OptionsBar;
			container.m_DefaultInfoTooltipAtlas = m_DefaultInfoTooltipAtlas;
			if (forceFillContainer || enabled)
			{
				container.category = (isDefaultCategory ? string.Empty : category);
				container.RefreshPanel();
			}
		}
		var vanillaCategory = category;
		// If either of two DLCs is owned, "PublicTransportPlane" takes its tooltip label from the
		// "PublicTransportAirTransport" locale entry. Its sprites still use the original category.
		if (category == "PublicTransportPlane")
		{
			var planesDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC);
			var urbanDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
			if (planesDLC || urbanDLC)
				vanillaCategory = "PublicTransportAirTransport";
		}
		// For example, spriteBase "SubBar" and category "Electricity" give "SubBarElectricity",
		// and the Focused, Hovered, Pressed and Disabled variants add their suffix to that name.
		var spriteBaseName = spriteBase + category;
		component.normalFgSprite = spriteBaseName;
		component.focusedFgSprite = spriteBaseName + "Focused";
		component.hoveredFgSprite = spriteBaseName + "Hovered";
		component.pressedFgSprite = spriteBaseName + "Pressed";
		component.disabledFgSprite = spriteBaseName + "Disabled";
		var labelName = category;
		if (category == "PublicTransportPlane")
		{
			if (vanillaCategory != category)
				labelName = vanillaCategory;
		}

		// The tooltip is "label - unlock text" when both are given, and just the label when only
		// the locale ID is given. Without a locale ID, the tooltip is left unchanged.
		if (!string.IsNullOrEmpty(localeID) && !string.IsNullOrEmpty(unlockText))
		{
			component.tooltip = Locale.Get(localeID, labelName) + " - " + unlockText;
		}
		else if (!string.IsNullOrEmpty(localeID))
		{
			component.tooltip = Locale.Get(localeID, labelName);
		}
		m_ObjectIndex++;
		return component;
	}

	public void RefreshPanel()
	{
		m_ObjectIndex = 0;
		// A subclass that handles the refresh itself returns true, and the default population is
		// skipped. Otherwise a group filter wins over serviceName, which wins over the service
		// enum's name.
		if (!CustomRefreshPanel())
		{
			if (groupFilter != 0)
			{
				PopulateGroups(groupFilter, sortingMethod);
			}
			else if (!string.IsNullOrEmpty(serviceName))
			{
				DefaultGroup(serviceName);
			}
			else
			{
				DefaultGroup(service.Name());
			}
		}
		RefreshTabSize();
	}
	/// <summary>
	/// Past 13 tabs the strip's right padding is dropped. Past 14 tabs every tab is resized evenly.
	/// For example, 20 tabs give 838 / 20 - 2 = 39.9 each.
	/// </summary>
	private void RefreshTabSize()
	{
		if (m_Strip.childCount > 13)
		{
			m_Strip.padding.right = 0;
		}
		if (m_Strip.childCount > 14)
		{
			float size = 838f / m_Strip.childCount - 2f;

			foreach (var tab in m_Strip.tabs)
			{
				tab.width = size;
			}
		}
	}
	protected virtual bool CustomRefreshPanel()
	{
		return false;
	}

	/// <summary>
	/// The strip is shown only when there is more than one tab. With no selection, or a selected
	/// tab that is disabled, the first tab is selected. The result is then reported to the toolbar.
	/// </summary>
	protected void OnVisibilityChanged(UIComponent comp, bool isVisible)
	{
		if (isVisible)
		{
			m_Strip.isVisible = m_Strip.childCount > 1;
			if (m_Strip.selectedIndex == -1)
			{
				m_Strip.selectedIndex = 0;
			}
			if (m_Strip.selectedIndex != 0 && m_Strip.childCount > m_Strip.selectedIndex && !m_Strip.components[m_Strip.selectedIndex].isEnabled)
			{
				// If the selected index could not be restored, reset it to 0.
				m_Strip.selectedIndex = 0;
			}
			OnTabIndexChangedImpl(m_Strip, m_Strip.selectedIndex);
		}
	}
}
