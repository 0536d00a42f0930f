/*
 * Fills a build-menu strip with one button per placeable prefab, keeps one selected item, and
 * manages option panels and a row of asset filter buttons. Subclasses supply a service and call
 * PopulateAssets, which collects loaded prefabs that pass service, category and placement checks,
 * sorts them, and creates or reuses buttons in order. Awake builds the filter buttons. The first
 * show runs InitializeUIAssetFilters to pick the useful ones, and each button press fades items
 * out and back in. Update re-focuses the selected button and refreshes cost overlays each frame,
 * while visibility and bulldozer events save and restore the selection.
 */
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using ICities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

using Object = UnityEngine.Object;


public abstract class GeneratedScrollPanel : GeneratedPanel
{
  /// <summary>
  /// Panel component names in which the SmallBuildings and BigBuildings filters never apply.
  /// UIFilterType.FilterApplies compares these against this.component.name, which GetFilterMask
  /// passes in.
  /// </summary>
  private string[] kBlockSmallAndLargeBuildingFiltersHere = new string[] { "IndustryOilPanel", "IndustryForestryPanel", "IndustryOrePanel", "IndustryFarmingPanel", "PublicTransportAirportAreaPanel", "BeautificationPedestrianZoneEssentialsPanel" };
  /// <summary>
  /// Panel component names in which the NetPrefabs filter never applies. They are checked the same
  /// way as the building list above.
  /// </summary>
  private string[] kBlockNetFiltersHere = new string[] { "PublicTransportAirportAreaPanel", "BeautificationPedestrianZoneEssentialsPanel" };

  /// <summary>
  /// Template name passed to UITemplateManager whenever CreateButton has no existing child to
  /// reuse.
  /// </summary>
  private static readonly string kPlaceableItemTemplate = "PlaceableItemTemplate";

  /// <summary>
  /// Service that IsServiceValid compares each prefab's service against, so it decides which assets
  /// CollectAssets keeps. CreateOptionPanel also prefixes cloned tutorial tags with its name.
  /// </summary>
  public abstract ItemClass.Service service { get; }

  /// <summary>
  /// Category that IsCategoryValid requires of a prefab. Null or empty accepts every category.
  /// </summary>
  public string category
  {
    get { return m_Category; }
    set { m_Category = value; }
  }

  /// <summary>
  /// Live children of the scroll panel. Positions in this list are the indices used by
  /// selectedIndex, SelectByIndex, ShowSelectedIndex and OnVisibilityChanged.
  /// </summary>
  public IList<UIComponent> childComponents
  {
    get
    {
      return m_ScrollablePanel.components;
    }
  }

  /// <summary>
  /// Vertical alignment that CreateButton applies last to every item button. Subclasses override it
  /// to change the layout.
  /// </summary>
  public virtual UIVerticalAlignment buttonsAlignment
  {
    get
    {
      return UIVerticalAlignment.Middle;
    }
  }

  /// <summary>
  /// Returns an option panel owned by this panel type. It first looks for a copy named after the
  /// template plus the runtime type name. If none exists, it clones the template, attaches the
  /// clone to the options bar under that suffixed name at the template's position, and points its
  /// tutorial parent at this panel. Because the lookup is by name, instances of the same runtime
  /// type find and share one copy. Returns null when there is no options bar or no template.
  /// </summary>
  private OptionPanelBase CreateOptionPanel(string templateName)
  {
    if (m_OptionsBar != null)
    {
      // GetType().ToString() gives the runtime type's name, so each subclass gets its own suffix
      // and its own copy.
      string assemblyQualifiedName = GetType().ToString();

      UIComponent optionPanelTemplate = m_OptionsBar.Find(templateName + "(" + assemblyQualifiedName + ")");
      if (optionPanelTemplate == null)
      {
        UIComponent defaultOptionPanel = m_OptionsBar.Find(templateName);
        if (defaultOptionPanel != null)
        {
          // Name and position are read from the template before cloning, so the copy takes the
          // same position and a name derived from it.
          var name = defaultOptionPanel.name;
          var position = defaultOptionPanel.relativePosition;

          var go = Instantiate(defaultOptionPanel);
          optionPanelTemplate = m_OptionsBar.AttachUIComponent(go.gameObject);
          optionPanelTemplate.cachedName = name + "(" + assemblyQualifiedName + ")";
          optionPanelTemplate.relativePosition = position;

          optionPanelTemplate.GetComponent<TutorialUITag>().m_ParentOverride = this.component;

          // Each tag in the clone gets the service name in front. A tag "X" on a panel becomes
          // service.Name() + "X", so copies made for different services carry distinct tutorial
          // tags.
          TutorialUITag[] uITags = go.GetComponentsInChildren<TutorialUITag>();
          for (int i = 0; i < uITags.Length; i++)
          {
            uITags[i].tutorialTag = service.Name() + uITags[i].m_Tag;
          }
        }
      }

      if (optionPanelTemplate != null)
      {
        return optionPanelTemplate.GetComponent<OptionPanelBase>();
      }
    }
    return null;
  }

  /// <summary>
  /// Looks up a shared option panel by its plain name, with no copy, so every scroll panel that
  /// calls this gets the same instance. Each call re-points that panel's tutorial parent to the
  /// caller. Used for the zoning, district, landscaping, disasters, curved props, power lines and
  /// airport area panels.
  /// </summary>
  private OptionPanelBase GetOptionPanel(string templateName)
  {
    if (m_OptionsBar != null)
    {
      UIComponent temp = m_OptionsBar.Find(templateName);
      temp.GetComponent<TutorialUITag>().m_ParentOverride = this.component;
      OptionPanelBase optionPanel = temp.GetComponent<OptionPanelBase>();
      return optionPanel;
    }
    return null;
  }

  /// <summary>
  /// Each Hide method below hides its cached panel when it has been shown once.
  /// </summary>
  protected void HideAllOptionPanels()
  {
    // Hides all fifteen option panels. The visibility handler added in Start calls this when the
    // panel goes from visible to hidden.
    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  /// <summary>
  /// Per-type copy, filled on the first ShowPathsOptionPanel call and null until then.
  /// </summary>
  OptionPanelBase m_PathsOptionPanel;
  /// <summary>
  /// Resolves the panel lazily, shows it, then hides every other option panel so only this one
  /// stays up. If the template is missing, the field stays null, an error is logged, and the next
  /// call tries again.
  /// </summary>
  protected void ShowPathsOptionPanel()
  {
    if (m_PathsOptionPanel == null)
    {
      m_PathsOptionPanel = CreateOptionPanel("PathsOptionPanel");
    }
    if (m_PathsOptionPanel != null)
    {
      m_PathsOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Path option panel was not found!");
    }

    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HidePathsOptionPanel()
  {
    if (m_PathsOptionPanel != null)
      m_PathsOptionPanel.Hide();
  }

  OptionPanelBase m_RoadsOptionPanel;
  /// <summary>
  /// Same lazy lookup as ShowPathsOptionPanel, for the roads copy. The panel is shown before the
  /// others are hidden, and a missing template only logs.
  /// </summary>
  protected void ShowRoadsOptionPanel()
  {
    if (m_RoadsOptionPanel == null)
    {
      m_RoadsOptionPanel = CreateOptionPanel("RoadsOptionPanel");
    }
    if (m_RoadsOptionPanel != null)
    {
      m_RoadsOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Roads option panel was not found!");
    }

    HidePathsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HideRoadsOptionPanel()
  {
    if (m_RoadsOptionPanel != null)
      m_RoadsOptionPanel.Hide();
  }

  OptionPanelBase m_TracksOptionPanel;
  /// <summary>
  /// Tracks copy, resolved and cached on first use like the paths and roads panels.
  /// </summary>
  protected void ShowTracksOptionPanel()
  {
    if (m_TracksOptionPanel == null)
    {
      m_TracksOptionPanel = CreateOptionPanel("TracksOptionPanel");
    }
    if (m_TracksOptionPanel != null)
    {
      m_TracksOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Tracks option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HideTracksOptionPanel()
  {
    if (m_TracksOptionPanel != null)
      m_TracksOptionPanel.Hide();
  }

  OptionPanelBase m_TunnelsOptionPanel;
  /// <summary>
  /// Tunnels copy. A failed lookup leaves the field null, so every later call retries
  /// CreateOptionPanel and logs again.
  /// </summary>
  protected void ShowTunnelsOptionPanel()
  {
    if (m_TunnelsOptionPanel == null)
    {
      m_TunnelsOptionPanel = CreateOptionPanel("TunnelsOptionPanel");
    }
    if (m_TunnelsOptionPanel != null)
    {
      m_TunnelsOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Tunnels option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }
  protected void HideTunnelsOptionPanel()
  {
    if (m_TunnelsOptionPanel != null)
      m_TunnelsOptionPanel.Hide();
  }

  OptionPanelBase m_CanalsOptionPanel;
  /// <summary>
  /// Canals copy, shown before the other fourteen panels are hidden.
  /// </summary>
  protected void ShowCanalsOptionPanel()
  {
    if (m_CanalsOptionPanel == null)
    {
      m_CanalsOptionPanel = CreateOptionPanel("CanalsOptionPanel");
    }
    if (m_CanalsOptionPanel != null)
    {
      m_CanalsOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Canals option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HideCanalsOptionPanel()
  {
    if (m_CanalsOptionPanel != null)
      m_CanalsOptionPanel.Hide();
  }

  /// <summary>
  /// Floodwalls copy, looked up under the template name FloodWallsOptionPanel.
  /// </summary>
  OptionPanelBase m_FloodWallsOptionPanel;
  protected void ShowFloodwallsOptionPanel()
  {
    if (m_FloodWallsOptionPanel == null)
    {
      m_FloodWallsOptionPanel = CreateOptionPanel("FloodWallsOptionPanel");
    }
    if (m_FloodWallsOptionPanel != null)
    {
      m_FloodWallsOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Floodwalls option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HideFloodwallsOptionPanel()
  {
    if (m_FloodWallsOptionPanel != null)
      m_FloodWallsOptionPanel.Hide();
  }

  OptionPanelBase m_QuaysOptionPanel;
  /// <summary>
  /// Quays copy, using the same create-on-first-show pattern.
  /// </summary>
  protected void ShowQuaysOptionPanel()
  {
    if (m_QuaysOptionPanel == null)
    {
      m_QuaysOptionPanel = CreateOptionPanel("QuaysOptionPanel");
    }
    if (m_QuaysOptionPanel != null)
    {
      m_QuaysOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Quays option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HidePipesOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HideQuaysOptionPanel()
  {
    if (m_QuaysOptionPanel != null)
      m_QuaysOptionPanel.Hide();
  }

  OptionPanelBase m_PipesOptionPanel;
  /// <summary>
  /// Pipes copy, the last Show method here that goes through CreateOptionPanel.
  /// </summary>
  protected void ShowPipesOptionPanel()
  {
    if (m_PipesOptionPanel == null)
    {
      m_PipesOptionPanel = CreateOptionPanel("PipesOptionPanel");
    }
    if (m_PipesOptionPanel != null)
    {
      m_PipesOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Pipes option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HidePipesOptionPanel()
  {
    if (m_PipesOptionPanel != null)
      m_PipesOptionPanel.Hide();
  }

  OptionPanelBase m_ZoningOptionPanel;
  /// <summary>
  /// Zoning uses the shared panel from GetOptionPanel rather than a per-type copy. The cached
  /// reference is therefore the same object that other scroll panels show and hide.
  /// </summary>
  protected void ShowZoningOptionPanel()
  {
    if (m_ZoningOptionPanel == null)
    {
      m_ZoningOptionPanel = GetOptionPanel("ZoningOptionPanel");
    }
    if (m_ZoningOptionPanel != null)
    {
      m_ZoningOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Zoning option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HideZoningOptionPanel()
  {
    if (m_ZoningOptionPanel != null)
      m_ZoningOptionPanel.Hide();
  }

  OptionPanelBase m_DistrictOptionPanel;
  /// <summary>
  /// District panel, shared through GetOptionPanel like the zoning panel.
  /// </summary>
  protected void ShowDistrictOptionPanel()
  {
    if (m_DistrictOptionPanel == null)
    {
      m_DistrictOptionPanel = GetOptionPanel("DistrictOptionPanel");
    }
    if (m_DistrictOptionPanel != null)
    {
      m_DistrictOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("District option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideZoningOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HideDistrictOptionPanel()
  {
    if (m_DistrictOptionPanel != null)
      m_DistrictOptionPanel.Hide();
  }

  OptionPanelBase m_LandscapingOptionPanel;
  /// <summary>
  /// Landscaping panel, shared through GetOptionPanel.
  /// </summary>
  protected void ShowLandscapingOptionPanel()
  {
    if (m_LandscapingOptionPanel == null)
    {
      m_LandscapingOptionPanel = GetOptionPanel("LandscapingOptionPanel");
    }
    if (m_LandscapingOptionPanel != null)
    {
      m_LandscapingOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Landscaping option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideDisastersOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HideLandscapingOptionPanel()
  {
    if (m_LandscapingOptionPanel != null)
      m_LandscapingOptionPanel.Hide();
  }

  OptionPanelBase m_DisastersOptionPanel;
  /// <summary>
  /// Disasters panel, shared. Showing it hides the other fourteen.
  /// </summary>
  protected void ShowDisastersOptionPanel()
  {
    if (m_DisastersOptionPanel == null)
    {
      m_DisastersOptionPanel = GetOptionPanel("DisastersOptionPanel");
    }
    if (m_DisastersOptionPanel != null)
    {
      m_DisastersOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Disasters option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideLandscapingOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HideDisastersOptionPanel()
  {
    if (m_DisastersOptionPanel != null)
      m_DisastersOptionPanel.Hide();
  }

  OptionPanelBase m_CurvedPropsOptionPanel;
  /// <summary>
  /// Curved props panel, shared through GetOptionPanel.
  /// </summary>
  protected void ShowCurvedPropsOptionPanel()
  {
    if (m_CurvedPropsOptionPanel == null)
    {
      m_CurvedPropsOptionPanel = GetOptionPanel("CurvedPropsOptionPanel");
    }
    if (m_CurvedPropsOptionPanel != null)
    {
      m_CurvedPropsOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Curved Props option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HidePowerLinesOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HideCurvedPropsOptionPanel()
  {
    if (m_CurvedPropsOptionPanel != null)
      m_CurvedPropsOptionPanel.Hide();
  }

  OptionPanelBase m_PowerLinesOptionPanel;
  /// <summary>
  /// Power lines panel, shared through GetOptionPanel.
  /// </summary>
  protected void ShowPowerLinesOptionPanel()
  {
    if (m_PowerLinesOptionPanel == null)
    {
      m_PowerLinesOptionPanel = GetOptionPanel("PowerLinesOptionPanel");
    }
    if (m_PowerLinesOptionPanel != null)
    {
      m_PowerLinesOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Power Lines option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideCurvedPropsOptionPanel();
    HideAirportAreaOptionPanel();
  }

  protected void HidePowerLinesOptionPanel()
  {
    if (m_PowerLinesOptionPanel != null)
      m_PowerLinesOptionPanel.Hide();
  }

  OptionPanelBase m_AirportAreaOptionPanel;
  /// <summary>
  /// Airport area panel, shared. Like the others, it hides every remaining panel after showing its
  /// own.
  /// </summary>
  protected void ShowAirportAreaOptionPanel()
  {
    if (m_AirportAreaOptionPanel == null)
    {
      m_AirportAreaOptionPanel = GetOptionPanel("AirportAreaOptionPanel");
    }
    if (m_AirportAreaOptionPanel != null)
    {
      m_AirportAreaOptionPanel.ShowPanel();
    }
    else
    {
      Debug.LogError("Airport Area option panel was not found!");
    }

    HidePathsOptionPanel();
    HideRoadsOptionPanel();
    HideTracksOptionPanel();
    HideTunnelsOptionPanel();
    HideCanalsOptionPanel();
    HideFloodwallsOptionPanel();
    HideQuaysOptionPanel();
    HidePipesOptionPanel();
    HideLandscapingOptionPanel();
    HideDisastersOptionPanel();
    HideZoningOptionPanel();
    HideDistrictOptionPanel();
    HideLandscapingOptionPanel();
    HideCurvedPropsOptionPanel();
    HidePowerLinesOptionPanel();
  }

  protected void HideAirportAreaOptionPanel()
  {
    if (m_AirportAreaOptionPanel != null)
      m_AirportAreaOptionPanel.Hide();
  }

  /// <summary>
  /// Setting a different value goes through SelectByIndex, which clamps it and updates button
  /// states. Setting the current value does nothing.
  /// </summary>
  public int selectedIndex
  {
    get
    {
      return m_SelectedIndex;
    }
    set
    {
      if (value != m_SelectedIndex)
        SelectByIndex(value);
    }
  }

  /// <summary>
  /// After the base CleanPanel, m_ObjectIndex goes back to 0, so the following CreateButton calls
  /// reuse existing children starting from the first one.
  /// </summary>
  public override void RefreshPanel()
  {
    CleanPanel();
    m_ObjectIndex = 0;
  }

  /// <summary>
  /// Bit flags choosing which prefab collections CollectAssets scans. Values combine, e.g. Net |
  /// Building = 3.
  /// </summary>
  [Flags]
  public enum AssetFilter
  {
    Net = 1 << 0,
    Building = 1 << 1,
    Transport = 1 << 2,
    Tree = 1 << 3,
    Wonder = 1 << 4,
    Prop = 1 << 5,
    Disaster = 1 << 6,
    
    /// <summary>
    /// All has every one of the seven bits set, which is 127.
    /// </summary>
    All = Net | Building | Transport | Tree | Wonder | Prop | Disaster,
  }

  /// <summary>
  /// Rule for one filter button. It holds a name used for the tooltip key and sprite names, and a
  /// group whose buttons act as alternatives. It also holds a predicate over an item's
  /// objectUserData and the panel names where the filter never applies.
  /// </summary>
  private class UIFilterType
  {
    public enum FilterGroup
    {
      None = 0,
      Building = 1,
      AirportStyle = 2,
      Tree = 3,
      Workshop = 4,
      Other = 5,
    }

    /// <summary>
    /// Predicate run on an item's objectUserData. FilterApplies only passes it non-null values.
    /// </summary>
    public delegate bool FilterTypeMethod(object obj);

    private FilterTypeMethod m_FilterTypeMethod;

    public string m_Name;

    public FilterGroup m_filterGroup;

    private string[] m_blockedPanels;

    public UIFilterType(string name, FilterTypeMethod filterTypeMethod, FilterGroup filterGroup, string[] blockedPanels = null)
    {
      m_filterGroup = filterGroup;
      m_Name = name;
      m_FilterTypeMethod = filterTypeMethod;
      this.m_blockedPanels = blockedPanels;
    }

    /// <summary>
    /// Returns false when panelName is in the blocked list or obj is null. Otherwise it returns the
    /// predicate's result.
    /// </summary>
    public bool FilterApplies(object obj, string panelName)
    {
      if (this.m_blockedPanels != null)
      {
        if (Array.IndexOf(this.m_blockedPanels, panelName) >= 0)
          return false;
      }

      if (obj != null)
      {
        return this.m_FilterTypeMethod.Invoke(obj);
      }
      return false;
    }
  }

  /// <summary>
  /// Filter definitions in button order. m_UIFilterButtons and the per-filter arrays in
  /// InitializeUIAssetFilters are indexed in step with this list. The Other filter must stay last,
  /// because InitializeUIAssetFilters writes Other's visibility into the final slot.
  /// </summary>
  private List<UIFilterType> m_UIFilterTypes;

  /// <summary>
  /// Items matched by no visible filter. InitializeUIAssetFilters rebuilds this list, and the Other
  /// filter's predicate reads it.
  /// </summary>
  private List<object> m_AssetsWithoutFilter;

  /// <summary>
  /// Filter buttons in the same order as m_UIFilterTypes. The list stays empty when there is no
  /// FilterPanel child.
  /// </summary>
  private List<UIMultiStateButton> m_UIFilterButtons;

  /// <summary>
  /// Child named FilterPanel. When it is null, Awake creates no filter buttons and
  /// OnVisibilityChanged skips the filter setup.
  /// </summary>
  private UIPanel m_UIFilterPanel;

  /// <summary>
  /// Parent in which CreateOptionPanel and GetOptionPanel look up option panels. When it is null,
  /// both return null.
  /// </summary>
  public UIComponent m_OptionsBar;

  /// <summary>
  /// Atlas that OnTooltipEnter falls back to when a prefab has no tooltip atlas of its own.
  /// </summary>
  public UITextureAtlas m_DefaultInfoTooltipAtlas;

  private string m_Category;

  private UIScrollablePanel m_ScrollablePanel;

  /// <summary>
  /// Index of the focused item, or -1 for none. SelectByIndex keeps it within
  /// -1..childComponents.Count-1.
  /// </summary>
  protected int m_SelectedIndex;

  /// <summary>
  /// Selection saved on each click and while the bulldozer is active. The bulldozer handler and
  /// OnVisibilityChanged restore it.
  /// </summary>
  private int m_LastSelectedIndex;

  /// <summary>
  /// Next scroll panel child that CreateButton will reuse or create. RefreshPanel resets it to 0.
  /// </summary>
  private int m_ObjectIndex;

  /// <summary>
  /// Last visibility seen by the handler added in Start. The handler uses it to react only to a
  /// change from visible to hidden.
  /// </summary>
  private bool m_CachedIsVisible;

  /// <summary>
  /// Set on the first visible change, so InitializeUIAssetFilters runs at most once per panel.
  /// </summary>
  private bool m_UIFilterInitialized = false;

  /// <summary>
  /// The panel starts hidden, and its visibility handler is hooked before anything else. One wheel
  /// notch and one scrollbar increment both move 109 units, with scrollbar steps of 1.
  /// </summary>
  protected override void Awake()
      {
          base.Awake();
          base.component.Hide();
          base.component.eventVisibilityChanged += this.OnVisibilityChanged;
          this.m_ScrollablePanel = base.GetComponentInChildren<UIScrollablePanel>();
          this.m_ScrollablePanel.scrollWheelAmount = 109;
          if (this.m_ScrollablePanel.horizontalScrollbar != null)
          {
              this.m_ScrollablePanel.horizontalScrollbar.stepSize = 1f;
              this.m_ScrollablePanel.horizontalScrollbar.incrementAmount = 109f;
          }
          // When the bulldozer button enters state 1, the current selection is saved and cleared.
          // When it returns to state 0, the saved selection is put back and the saved value reset
          // to -1. If nothing was saved, restoring -1 simply leaves no selection.
          ToolsModifierControl.bulldozerButton.eventActiveStateIndexChanged +=
              ((c, idx) =>
              {
                  if (idx == 1)
                  {
                      this.m_LastSelectedIndex = this.selectedIndex;
                      this.selectedIndex = -1;
                  }
                  else if (idx == 0)
                  {
                      this.selectedIndex = this.m_LastSelectedIndex;
                      this.m_LastSelectedIndex = -1;
                  }

              });

          // The lists are created even without a filter panel, so the handlers that read them see
          // empty lists rather than null.
          m_UIFilterPanel = base.Find<UIPanel>("FilterPanel");
          m_UIFilterButtons = new List<UIMultiStateButton>();
          m_AssetsWithoutFilter = new List<object>();
          m_UIFilterTypes = new List<UIFilterType>();

    // Small and big buildings split on footprint cells: 4 x 4 = 16 counts as small and 4 x 5 = 20
    // as big. Both filters are disabled in the panels listed in
    // kBlockSmallAndLargeBuildingFiltersHere.
    m_UIFilterTypes.Add(new UIFilterType(
                "SmallBuildings",
                obj =>
                    {
                      var b = obj as BuildingInfo;
                      if (b == null) return false;

                      var size = b.m_cellWidth * b.m_cellLength;
                      return size <= 16;
                    },
                UIFilterType.FilterGroup.Building,
                kBlockSmallAndLargeBuildingFiltersHere
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "BigBuildings",
                obj =>
                    {
                      var b = obj as BuildingInfo;
                      if (b == null) return false;

                      var size = b.m_cellWidth * b.m_cellLength;
                      return size > 16;
                    },
                UIFilterType.FilterGroup.Building,
                kBlockSmallAndLargeBuildingFiltersHere
            ));
    // Matches any building whose required-expansion mask includes the Parks bit.
    m_UIFilterTypes.Add(new UIFilterType(
                "PezBuildings",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    return (((b.m_requiredExpansion & SteamHelper.ExpansionBitMask.Parks) != 0));
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Matches buildings whose AI is a MainIndustryBuildingAI or an AuxiliaryBuildingAI.
    m_UIFilterTypes.Add(new UIFilterType(
                "IndustryMainAndAuxiliary",
                obj =>
                {
                var b = obj as BuildingInfo;
                if (b == null) return false;

                var extractor = b.m_buildingAI as MainIndustryBuildingAI;
                if (extractor != null) return true;

                var auxiliary = b.m_buildingAI as AuxiliaryBuildingAI;
                if (auxiliary != null) return true;

                return false;
                },
                UIFilterType.FilterGroup.Building,
                null
                ));
    // Matches buildings whose AI is an ExtractingFacilityAI.
    m_UIFilterTypes.Add(new UIFilterType(
                "ExtractorBuildings",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    var extractor = b.m_buildingAI as ExtractingFacilityAI;

                    return extractor != null;
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Matches processing-facility buildings, except in the panel whose component is named
    // IndustryFishingPanel.
    m_UIFilterTypes.Add(new UIFilterType(
                "ProcessingBuildings",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    var processor = b.m_buildingAI as ProcessingFacilityAI;

                    return processor != null;
                },
                UIFilterType.FilterGroup.Building,
                new[] { "IndustryFishingPanel" }
            ));
    // Matches buildings whose AI is a WarehouseAI.
    m_UIFilterTypes.Add(new UIFilterType(
                "StorageBuildings",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    var storage = b.m_buildingAI as WarehouseAI;

                    return storage != null;
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // The three CCP7 filters need the Pack7 modder-pack bit and split on the name prefix H_, M_ or
    // T_. A Pack7 building with any other prefix matches none of them.
    m_UIFilterTypes.Add(new UIFilterType(
                "CCP7Hubs",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    return (b.m_requiredModderPack & SteamHelper.ModderPackBitMask.Pack7) != 0 && b.name.StartsWith("H_");
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "CCP7MetroStations",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    return (b.m_requiredModderPack & SteamHelper.ModderPackBitMask.Pack7) != 0 && b.name.StartsWith("M_");
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "CCP7TrainStations",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    return (b.m_requiredModderPack & SteamHelper.ModderPackBitMask.Pack7) != 0 && b.name.StartsWith("T_");
                },
                UIFilterType.FilterGroup.Building,
                null
            ));

    // Uses an exact type comparison, so an object whose runtime type is a subclass of NetInfo does
    // not match. Blocked in the panels in kBlockNetFiltersHere.
    m_UIFilterTypes.Add(new UIFilterType(
                "NetPrefabs",
                obj =>
                {
                    return obj.GetType() == typeof(NetInfo);
                },
                UIFilterType.FilterGroup.Building,
                kBlockNetFiltersHere
            ));
    // Matches the exact PropInfo type only, the same way NetPrefabs matches NetInfo.
    m_UIFilterTypes.Add(new UIFilterType(
                "Props",
                obj =>
                {
                    return obj.GetType() == typeof(PropInfo);
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Campus buildings split on student count. 201 or more goes here and 200 or fewer goes to
    // OtherUniBuildings, so each CampusBuildingAI building falls in exactly one of the two.
    m_UIFilterTypes.Add(new UIFilterType(
                "EducationBuildings",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    var campusAI = b.m_buildingAI as CampusBuildingAI;
                    return campusAI != null && campusAI.m_studentCount > 200;
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "OtherUniBuildings",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    var campusAI = b.m_buildingAI as CampusBuildingAI;
                    return campusAI != null && campusAI.m_studentCount <= 200;
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Matches buildings whose AI is a UniqueFacultyAI.
    m_UIFilterTypes.Add(new UIFilterType(
                "Faculties",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    var campusAI = b.m_buildingAI as UniqueFacultyAI;
                    return campusAI != null;
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Matches buildings whose AI is a FishingHarborAI or a FishFarmAI.
    m_UIFilterTypes.Add(new UIFilterType(
                "FishingExtractorBuildings",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    return (b.m_buildingAI is FishingHarborAI) || (b.m_buildingAI is FishFarmAI);
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Matches any PrefabInfo with the Airport expansion bit whose name ends in "Style A". The B
    // and C filters differ only in the suffix.
    m_UIFilterTypes.Add(new UIFilterType(
                "AirportStyleA",
                obj =>
                {
                    var info = obj as PrefabInfo;
                    if (info == null) return false;
                    
                    return (
                        ((info.m_requiredExpansion & SteamHelper.ExpansionBitMask.Airport) != 0) &&
                        (info.name.EndsWith("Style A"))
                    ); 
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "AirportStyleB",
                obj =>
                {
                    var info = obj as PrefabInfo;
                    if (info == null) return false;
                    
                    return (
                        ((info.m_requiredExpansion & SteamHelper.ExpansionBitMask.Airport) != 0) &&
                        (info.name.EndsWith("Style B"))
                    ); 
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "AirportStyleC",
                obj =>
                {
                    var info = obj as PrefabInfo;
                    if (info == null) return false;
                    
                    return (
                        ((info.m_requiredExpansion & SteamHelper.ExpansionBitMask.Airport) != 0) &&
                        (info.name.EndsWith("Style C"))
                    ); 
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Buildings need the Airport bit and a gate or cargo gate AI in the PublicTransportPlane
    // sub-service. Nets need the Airport bit and a runway or taxiway AI. Everything else returns
    // false, including an Airport building with another AI.
    m_UIFilterTypes.Add(new UIFilterType(
                "AircraftStands",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    var n = obj as NetInfo;

                    if (b != null)
                        if ((b.m_requiredExpansion & SteamHelper.ExpansionBitMask.Airport) == 0)
                            return false;

                    if (b != null)
                    {
                        var airportAircraftStandAI = b.m_buildingAI as AirportGateAI;
                        if (airportAircraftStandAI != null && b.m_class.m_subService == ItemClass.SubService.PublicTransportPlane) return true;
                        var airportAirCargoStandAI = b.m_buildingAI as AirportCargoGateAI;
                        if (airportAirCargoStandAI != null && b.m_class.m_subService == ItemClass.SubService.PublicTransportPlane) return true;
                    }
                    
                    else if (n != null)
                    {
                        if ((n.m_requiredExpansion & SteamHelper.ExpansionBitMask.Airport) == 0)
                            return false;

                        var runwayAI = n.m_netAI as RunwayAI;
                        if (runwayAI != null) return true;

                        var taxiwayAI = n.m_netAI as TaxiwayAI;
                        if (taxiwayAI != null) return true;
                    }
                    
                    return false;
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Matches airport auxiliary buildings, except those whose names end in Style A, B or C, which
    // the airport style filters match.
    m_UIFilterTypes.Add(new UIFilterType(
                "DecorationBuildings",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    if (b.name.EndsWith("Style A") || b.name.EndsWith("Style B") || b.name.EndsWith("Style C"))
                        return false;

                    var airportAuxBuildingAI = b.m_buildingAI as AirportAuxBuildingAI;
                    return airportAuxBuildingAI != null;
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Matches Airport gate buildings whose sub-service is not PublicTransportPlane. Plane gates
    // fall under AircraftStands.
    m_UIFilterTypes.Add(new UIFilterType(
                "PublicTransport",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    if ((b.m_requiredExpansion & SteamHelper.ExpansionBitMask.Airport) == 0)
                        return false;

                    var airportAircraftStandAI = b.m_buildingAI as AirportGateAI;
                    if (airportAircraftStandAI == null) return false;
                    return !(b.m_class.m_subService == ItemClass.SubService.PublicTransportPlane);
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // A building without the Airport bit returns false at once. Airport buildings match only by
    // one of three exact names, and Airport nets match when their service is Road.
    m_UIFilterTypes.Add(new UIFilterType(
                "AirCargo",
                obj =>
                {
					var b = obj as BuildingInfo;

					if (b != null && (b.m_requiredExpansion & SteamHelper.ExpansionBitMask.Airport) == 0)
						return false;

					if (b != null)
					{
						if (b.name == "Cargo Airport Terminal") return true;
                        if (b.name == "cargo_stand_01_anim") return true;
                        if (b.name == "cargo_airport_trainstation_01_anim") return true;
					}

					var n = obj as NetInfo;
					if (n != null)
					{
						if ((n.m_requiredExpansion & SteamHelper.ExpansionBitMask.Airport) == 0)
							return false;


					    return n.m_class.m_service == ItemClass.Service.Road;
					}

					return false;
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Matches buildings whose GetAI() is a ServicePointAI.
    m_UIFilterTypes.Add(new UIFilterType(
                "ServicePoints",
                obj =>
                {
                    var b = obj as BuildingInfo;
                    if (b == null) return false;

                    return b.GetAI() is ServicePointAI;
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // The three street filters need the PlazasAndPromenades bit and differ only in the name
    // fragment "Pedestrian Street 01", "02" or "03".
    m_UIFilterTypes.Add(new UIFilterType(
                "Sandstone",
                obj =>
                {
                    var ni = obj as NetInfo;
                    if (ni == null) return false;
                        
                    if (((ni.m_requiredExpansion & SteamHelper.ExpansionBitMask.PlazasAndPromenades) == 0))
                        return false;

                    return ni.name.Contains("Pedestrian Street 01");
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "Bluestone",
                obj =>
                {
                    var ni = obj as NetInfo;
                    if (ni == null) return false;
                        
                    if (((ni.m_requiredExpansion & SteamHelper.ExpansionBitMask.PlazasAndPromenades) == 0))
                        return false;

                    return ni.name.Contains("Pedestrian Street 02");
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "Cobblestone",
                obj =>
                {
                    var ni = obj as NetInfo;
                    if (ni == null) return false;
                        
                    if (((ni.m_requiredExpansion & SteamHelper.ExpansionBitMask.PlazasAndPromenades) == 0))
                        return false;

                    return ni.name.Contains("Pedestrian Street 03");
                },
                UIFilterType.FilterGroup.Building,
                null
            ));
    // Height is the generated mesh height times (minScale + maxScale), which is twice the height
    // at the mean scale. For example, 10 x (0.8 + 1.2) = 20 lands in TreesMedium. The bands are up
    // to 16, above 16 up to 30, and above 30.
    m_UIFilterTypes.Add(new UIFilterType(
                "TreesSmall",
                obj =>
                {
                    var ti = obj as TreeInfo;
                    if (ti == null) return false;

                    var height = ti.m_generatedInfo.m_size.y * (ti.m_minScale + ti.m_maxScale);
                    return height <= 16f;
                },
                UIFilterType.FilterGroup.Tree,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "TreesMedium",
                obj =>
                {
                    var ti = obj as TreeInfo;
                    if (ti == null) return false;

                    var height = ti.m_generatedInfo.m_size.y * (ti.m_minScale + ti.m_maxScale);
                    return height > 16f && height <= 30f;
                },
                UIFilterType.FilterGroup.Tree,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "TreesLarge",
                obj =>
                {
                    var ti = obj as TreeInfo;
                    if (ti == null) return false;

                    var height = ti.m_generatedInfo.m_size.y * (ti.m_minScale + ti.m_maxScale);
                    return height > 30f;
                },
                UIFilterType.FilterGroup.Tree,
                null
            ));
    // Built-in and workshop items split on m_isCustomContent, so every PrefabInfo matches exactly
    // one of the two.
    m_UIFilterTypes.Add(new UIFilterType(
                "BuiltinItems",
                obj =>
                {
                    var pi = obj as PrefabInfo;
                    if (pi == null) return false;

                    return !pi.m_isCustomContent;
                },
                UIFilterType.FilterGroup.Workshop,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "WorkshopItems",
                obj =>
                {
                    var pi = obj as PrefabInfo;
                    if (pi == null) return false;

                    return pi.m_isCustomContent;
                },
                UIFilterType.FilterGroup.Workshop,
                null
            ));
    m_UIFilterTypes.Add(new UIFilterType(
                "Other",
                obj =>
                {
                    // Uses the list that InitializeUIAssetFilters fills. Before that runs, the list
                    // is empty, so nothing matches.
                    return m_AssetsWithoutFilter.Contains(obj);
                },
                UIFilterType.FilterGroup.Other,
                null
            ));

    // Creates one button per filter type, in list order, so button i belongs to
    // m_UIFilterTypes[i].
    if (m_UIFilterPanel != null)
          {
              for (int i = 0; i < m_UIFilterTypes.Count; i++)
              {
                  // Each button carries its UIFilterType in objectUserData, which
                  // OnUIFilterButtonStateChanged reads to find its group. State 0 is off and state
                  // 1 is on, and every button starts off.
                  var uiFilterButton = m_UIFilterPanel.AttachUIComponent(UITemplateManager.GetAsGameObject("FilterButtonTemplate")) as UIMultiStateButton;
                  m_UIFilterButtons.Add(uiFilterButton);

                  uiFilterButton.objectUserData = this.m_UIFilterTypes[i];

                  uiFilterButton.activeStateIndex = 0;

                  uiFilterButton.eventActiveStateIndexChanged += OnUIFilterButtonStateChanged;

                  // The tooltip is looked up under the UIFILTER key with the filter name.
                  // OnLocaleChanged repeats this when the language changes.
                  uiFilterButton.tooltip = Locale.Get("UIFILTER", this.m_UIFilterTypes[i].m_Name);

                  // Sprite names come from the filter name. SmallBuildings uses
                  // UIFilterSmallBuildings, ...Hovered and ...Pressed for state 0, and the Focused
                  // variants for state 1.
                  var uiFilterButtonName = "UIFilter" + this.m_UIFilterTypes[i].m_Name;
                  uiFilterButton.foregroundSprites[0].normal = uiFilterButtonName;
                  uiFilterButton.foregroundSprites[0].hovered = uiFilterButtonName + "Hovered";
                  uiFilterButton.foregroundSprites[0].pressed = uiFilterButtonName + "Pressed";

                  uiFilterButton.foregroundSprites[1].normal = uiFilterButtonName + "Focused";
                  uiFilterButton.foregroundSprites[1].hovered = uiFilterButtonName + "FocusedHovered";
                  uiFilterButton.foregroundSprites[1].pressed = uiFilterButtonName + "FocusedPressed";

                  // The button name holds the group name. InitializeUIAssetFilters uses it to
                  // decide which separators to show.
                  uiFilterButton.name = this.m_UIFilterTypes[i].m_filterGroup.ToString();

                  // A separator follows button i when the next filter is in another group, or when
                  // button i is in group None. For example, one goes between Cobblestone and
                  // TreesSmall. No separator follows the last button.
                  if (i + 1 < m_UIFilterTypes.Count)
                  {
                      if (m_UIFilterTypes[i].m_filterGroup == UIFilterType.FilterGroup.None
                        || m_UIFilterTypes[i].m_filterGroup != m_UIFilterTypes[i + 1].m_filterGroup)
                      {
                          m_UIFilterPanel.AttachUIComponent(UITemplateManager.GetAsGameObject("FilterButtonSeparatorTemplate"));
                      }
                  }
              }

              m_UIFilterPanel.FitChildrenHorizontally();
          }
      }


  /// <summary>
  /// Listens for locale changes only while enabled. OnDisable removes the handler.
  /// </summary>
  protected override void OnEnable()
  {
      base.OnEnable();
      LocaleManager.eventLocaleChanged += OnLocaleChanged;
  }

  protected override void OnDisable()
  {
      base.OnDisable();
      LocaleManager.eventLocaleChanged -= OnLocaleChanged;
  }

  /// <summary>
  /// Walks the filter panel's children, skipping separators, and pairs the n-th button with the
  /// n-th filter type. This relies on Awake attaching buttons in the same order as m_UIFilterTypes.
  /// </summary>
  private void OnLocaleChanged()
  {
      if (this.m_UIFilterPanel != null)
      {
          int index = 0, localizationIndex = 0;

          for (; index < this.m_UIFilterPanel.components.Count; ++index)
          {
              var filterButton = this.m_UIFilterPanel.components[index] as UIMultiStateButton;
              if (filterButton != null)
              {
                  filterButton.tooltip = Locale.Get("UIFILTER", this.m_UIFilterTypes[localizationIndex].m_Name);
                  ++localizationIndex;
              }
          }
      }
  }

  /// <summary>
  /// Returns one flag per filter type for obj, using this panel's component name for the
  /// blocked-panel checks. The Other entry reflects m_AssetsWithoutFilter at the time of the call.
  /// </summary>
  private bool[] GetFilterMask(object obj)
  {
      var result = new bool[m_UIFilterTypes.Count];
      for (int i = 0; i < m_UIFilterTypes.Count; i++)
      {
          result[i] = m_UIFilterTypes[i].FilterApplies(obj, this.component.name);
      }
      return result;
  }

  /// <summary>
  /// Enforces the exclusion rules between buttons, then reapplies the filter. Every state change
  /// made here unhooks this handler first and rehooks it after, so switching another button off
  /// does not re-enter this method.
  /// </summary>
  private void OnUIFilterButtonStateChanged(UIComponent component, int value)
  {
      var thisButton = component as UIMultiStateButton;
      var thisButtonFilterType = component.objectUserData as UIFilterType;
      for (int i = 0; i < m_UIFilterButtons.Count; i++)
      {
          if (m_UIFilterTypes[i].m_filterGroup == thisButtonFilterType.m_filterGroup
              && m_UIFilterButtons[i] != thisButton)
          {
              // Turn off all buttons from the same set if a new button has been pressed.
              if (m_UIFilterButtons[i].activeStateIndex == 1)
              {
                  m_UIFilterButtons[i].eventActiveStateIndexChanged -= OnUIFilterButtonStateChanged;
                  m_UIFilterButtons[i].activeStateIndex = 0;
                  m_UIFilterButtons[i].eventActiveStateIndexChanged += OnUIFilterButtonStateChanged;
              }
          }
      }
      // Turn off every other button if "Others" is pressed
      if (thisButtonFilterType.m_filterGroup == UIFilterType.FilterGroup.Other)
      {
          for (int i = 0; i < m_UIFilterButtons.Count; i++)
          {
              if (m_UIFilterTypes[i].m_filterGroup != UIFilterType.FilterGroup.Other
                  && m_UIFilterButtons[i].activeStateIndex == 1)
              {
                  m_UIFilterButtons[i].eventActiveStateIndexChanged -= OnUIFilterButtonStateChanged;
                  m_UIFilterButtons[i].activeStateIndex = 0;
                  m_UIFilterButtons[i].eventActiveStateIndexChanged += OnUIFilterButtonStateChanged;
              }
          }
      }
      // Otherwise, turn off "Others"
      else
      {
          for (int i = 0; i < m_UIFilterButtons.Count; i++)
          {
              if (m_UIFilterTypes[i].m_filterGroup == UIFilterType.FilterGroup.Other
                  && m_UIFilterButtons[i].activeStateIndex == 1)
              {
                  m_UIFilterButtons[i].eventActiveStateIndexChanged -= OnUIFilterButtonStateChanged;
                  m_UIFilterButtons[i].activeStateIndex = 0;
                  m_UIFilterButtons[i].eventActiveStateIndexChanged += OnUIFilterButtonStateChanged;
              }
          }
      }

      // Runs after any button change, including a press that turns a button off.
      ApplyUIAssetFilter();
  }

  /// <summary>
  /// Decides which filter buttons are worth showing for the items present now, rebuilds the Other
  /// list, toggles separators and applies the active filters. OnVisibilityChanged calls it only on
  /// the first show, guarded by m_UIFilterInitialized.
  /// </summary>
  private void InitializeUIAssetFilters()
  {
      // Cleared first, so the Other predicate matches nothing during the count and Other's count
      // comes out 0. Other's visibility is set separately below.
      this.m_AssetsWithoutFilter.Clear();
      // Count, for each UIFilterType, the assets it applies to
      // Each index matches with a UIFilterType
      var availableFilterTypeCount = new int[m_UIFilterTypes.Count];
      foreach (UIComponent assetComponent in m_ScrollablePanel.components)
      {
          var assetButton = assetComponent as UIButton;
          if (assetButton != null && assetButton.objectUserData != null)
          {
              var assetFilterMask = GetFilterMask(assetButton.objectUserData);
              for (int i = 0; i < availableFilterTypeCount.Length; i++)
              {
                  if (assetFilterMask[i])
                      availableFilterTypeCount[i]++;
              }
          }
      }

      // Show filter button if it is usefull.
      // Condition is that at least two buttons in the same group would be shown.
      // "Other" buttons (group) should be available only if there are any assets not in other groups.
      int filterButtonsToBeShownCount = 0;
      var filterButtonsShouldBeVisible = new bool[m_UIFilterTypes.Count];
      for (int i = 0; i < availableFilterTypeCount.Length; i++)
      {
          // A filter is kept when it matches at least one item but fewer than the scroll panel's
          // child count minus one. With 10 children, a filter matching 8 is shown, while one
          // matching 0, 9 or 10 is hidden.
          if (availableFilterTypeCount[i] > 0
              && availableFilterTypeCount[i] < m_ScrollablePanel.components.Count - 1)
          {
              filterButtonsShouldBeVisible[i] = true;
              filterButtonsToBeShownCount++;
          }
          else
          {
              filterButtonsShouldBeVisible[i] = false;
          }
      }

      // Second pass: the flag turns true as soon as a kept filter applies to the item. Only items
      // left with false are added to m_AssetsWithoutFilter.
      foreach (UIComponent assetComponent in m_ScrollablePanel.components)
      {
          var assetButton = assetComponent as UIButton;
          if (assetButton != null && assetButton.objectUserData != null)
          {
              var shouldAddToAssetsWithoutFilter = false;
              for (int i = 0; i < availableFilterTypeCount.Length; i++)
              {
                  if (filterButtonsShouldBeVisible[i] && m_UIFilterTypes[i].FilterApplies(assetButton.objectUserData, this.component.name))
                  {
                      shouldAddToAssetsWithoutFilter = true;
                      break;
                  }
              }
              if (!shouldAddToAssetsWithoutFilter)
              {
                  m_AssetsWithoutFilter.Add(assetButton.objectUserData);
              }
          }
      }

      // The last slot belongs to Other. It is shown only when some item fell outside every kept
      // filter.
      filterButtonsShouldBeVisible[filterButtonsShouldBeVisible.Length - 1] = (m_AssetsWithoutFilter.Count > 0);
      if (m_AssetsWithoutFilter.Count > 0)
          filterButtonsToBeShownCount++;


      // With fewer than two buttons to show in total, for example only Other, the whole row is
      // hidden.
      if (filterButtonsToBeShownCount < 2)
      {
          for (int i = 0; i < availableFilterTypeCount.Length; i++)
              filterButtonsShouldBeVisible[i] = false;
      }

      // filterButtonIndex counts only buttons, mapping each one to its slot in the visibility
      // array. buttonAttachedIndex walks buttons and separators alike.
      int filterButtonIndex = 0;
      int buttonAttachedIndex = 0, separatorIndex = 0;
      for (; buttonAttachedIndex < m_UIFilterPanel.components.Count; ++buttonAttachedIndex)
      {
          var filterButton = m_UIFilterPanel.components[buttonAttachedIndex] as UIMultiStateButton;
          if (filterButton != null)
          {
              filterButton.isVisible = filterButtonsShouldBeVisible[filterButtonIndex];
              if (buttonAttachedIndex < m_UIFilterPanel.components.Count - 1)
              {
                  // A separator right after a button is shown when that button, or an earlier
                  // button of the same group, is visible. The backward walk skips separators and
                  // stops at the first button of another group. A separator after TreesLarge shows
                  // if any of TreesLarge, TreesMedium or TreesSmall is visible.
                  var separatorButton = m_UIFilterPanel.components[buttonAttachedIndex + 1] as UIPanel;
                  if (separatorButton != null)
                  {
                      bool shouldSeparatorBeShown = false;
                      var groupName = filterButton.name;
                      for (separatorIndex = buttonAttachedIndex; separatorIndex >= 0; separatorIndex--)
                      {
                          var otherButton = m_UIFilterPanel.components[separatorIndex] as UIMultiStateButton;
                          if (otherButton != null)
                          {
                              if (otherButton.name != groupName)
                                  break;
                              if (otherButton.name == groupName && otherButton.isVisible)
                              {
                                  shouldSeparatorBeShown = true;
                                  break;
                              }
                          }
                      }

                      separatorButton.isVisible = shouldSeparatorBeShown;
                  }
              }
              filterButtonIndex++;
          }
      }

      // Applies the active buttons to the items now that button visibility is settled.
      ApplyUIAssetFilter();
  }

  /// <summary>
  /// Fades out failing items first. If any fade started, ShowAssetsThatShouldBeShown is scheduled
  /// 0.2 s later, the fade length; otherwise it is scheduled with no delay. Invoke finds the method
  /// by its string name, so renaming that method breaks this call.
  /// </summary>
  private void ApplyUIAssetFilter()
  {
      bool callShowAssetsThatShouldBeShownLater = HideAssetsThatShouldBeHidden();
      this.Invoke("ShowAssetsThatShouldBeShown", callShowAssetsThatShouldBeShownLater ? 0.2f : 0f);
  }

  /// <summary>
  /// Starts a 0.2 s opacity fade from 1 to 0 on each visible item that no longer passes, setting
  /// isVisible to false when the fade ends. Returns whether any fade started. Items that are
  /// already hidden are left alone.
  /// </summary>
  private bool HideAssetsThatShouldBeHidden()
  {
      bool property = false;
      foreach (UIComponent assetComponent in m_ScrollablePanel.components)
      {
          var assetButton = assetComponent as UIButton;
          if (assetButton != null && assetButton.objectUserData != null)
          {
              bool shouldBeVisible = ShouldAssetBeVisible(assetButton.objectUserData);

              if (!shouldBeVisible && assetButton.isVisible)
              {
                  property = true;
                  ValueAnimator.Animate((Action<float>)(val =>
                  {
                      // A destroyed UnityEngine.Object compares equal to null, so this skips a
                      // button removed before the fade ends.
                      if (assetButton != null)
                          assetButton.opacity = val;
                  }), new AnimatedFloat(shouldBeVisible ? 0f : 1f, shouldBeVisible ? 1f : 0f, 0.2f), (Action)(() => assetButton.isVisible = shouldBeVisible));
              }
          }
      }

      return property;
  }

  /// <summary>
  /// Makes each hidden item that now passes visible at the start of a 0.2 s fade from 0 to 1.
  /// isVisible is set before the fade starts so the fade can be seen.
  /// </summary>
  private void ShowAssetsThatShouldBeShown()
  {
      foreach (UIComponent assetComponent in m_ScrollablePanel.components)
      {
          var assetButton = assetComponent as UIButton;
          if (assetButton != null && assetButton.objectUserData != null)
          {
              bool shouldBeVisible = ShouldAssetBeVisible(assetButton.objectUserData);
              
              if (shouldBeVisible && !assetButton.isVisible)
              {
                  assetButton.isVisible = true;
                  ValueAnimator.Animate((Action<float>)(val =>
                  {
                      if (assetButton != null)
                          assetButton.opacity = val;
                  }), new AnimatedFloat(shouldBeVisible ? 0f : 1f, shouldBeVisible ? 1f : 0f, 0.2f), (Action)(() => assetButton.isVisible = shouldBeVisible));
              }
          }
      }
  }

  /// <summary>
  /// An item passes unless some visible button is in state 1 and its filter does not match the
  /// item. Buttons in different groups therefore combine as AND: with TreesSmall and WorkshopItems
  /// both on, only small workshop trees stay. With no button on, every item passes.
  /// </summary>
  private bool ShouldAssetBeVisible(object obj)
  {
      var assetFilterMask = GetFilterMask(obj);
      for (int i = 0; i < m_UIFilterTypes.Count; i++)
      {
          if (m_UIFilterButtons[i].isVisible
              && m_UIFilterButtons[i].activeStateIndex == 1
              && !assetFilterMask[i])
          {
              return false;
          }
      }
      return true;
  }

  /// <summary>
  /// Clears the prefab on the building tool and the net tool, each only if that tool exists.
  /// </summary>
  private void ResetTools()
  {
    BuildingTool tool1 = ToolsModifierControl.GetTool<BuildingTool>();
    if (tool1 != null)
      tool1.m_prefab = null;
    NetTool tool2 = ToolsModifierControl.GetTool<NetTool>();
    if (!(tool2 != null))
      return;
    tool2.Prefab = null;
  }

  private void SelectByIndex(int value)
  {
    // Clamps to -1..Count-1: with 5 children, 9 becomes 4 and -7 becomes -1. If the clamped value
    // equals the current one, nothing changes.
    value = Mathf.Max(Mathf.Min(value, this.childComponents.Count - 1), -1);
    if (value == this.m_SelectedIndex)
      return;
    this.m_SelectedIndex = value;
    // Only UIButton children get a state. The chosen one becomes Focused and all others go back to
    // Normal.
    for (int index = 0; index < this.childComponents.Count; ++index)
    {
      UIButton uiButton = this.childComponents[index] as UIButton;
      if (!(uiButton == null))
      {
        if (index == value)
          uiButton.state = UIButton.ButtonState.Focused;
        else
          uiButton.state = UIButton.ButtonState.Normal;
      }
    }
  }

  /// <summary>
  /// Built-in items sort before custom ones, since false compares below true. Next comes ascending
  /// m_UIPriority. Equal priorities are ordered by localized title only when both items are custom;
  /// otherwise they compare equal.
  /// </summary>
  protected int ItemsGenericSort(PrefabInfo a, PrefabInfo b)
  {
    int num = a.m_isCustomContent.CompareTo(b.m_isCustomContent);
    if (num == 0)
    {
      num = a.m_UIPriority.CompareTo(b.m_UIPriority);
      if (num == 0 && a.m_isCustomContent && b.m_isCustomContent)
        num = a.GetLocalizedTitle().CompareTo(b.GetLocalizedTitle());
    }
    return num;
  }

  /// <summary>
  /// Like ItemsGenericSort, but within the same custom flag nets come first, then transports, then
  /// buildings. Pairs involving any other type fall through to the priority comparison.
  /// </summary>
  protected int ItemsTypeSort(PrefabInfo a, PrefabInfo b)
  {
    int num = a.m_isCustomContent.CompareTo(b.m_isCustomContent);
    if (num == 0)
    {
      if (a is BuildingInfo && b is NetInfo)
        return 1;
      if (a is BuildingInfo && b is TransportInfo)
        return 1;
      if (a is TransportInfo && b is BuildingInfo)
        return -1;
      if (a is TransportInfo && b is NetInfo)
        return 1;
      if (a is NetInfo && b is TransportInfo)
        return -1;
      if (a is NetInfo && b is BuildingInfo)
        return -1;
      num = a.m_UIPriority.CompareTo(b.m_UIPriority);
      if (num == 0 && a.m_isCustomContent && b.m_isCustomContent)
        num = a.GetLocalizedTitle().CompareTo(b.GetLocalizedTitle());
    }
    return num;
  }

  /// <summary>
  /// Within the same custom flag, buildings come first, then nets, then transports. Other pairs use
  /// priority and then title.
  /// </summary>
  protected int ItemsTypeReverseSort(PrefabInfo a, PrefabInfo b)
  {
    int num = a.m_isCustomContent.CompareTo(b.m_isCustomContent);
    if (num == 0)
    {
      if (a is BuildingInfo && b is NetInfo)
        return -1;
      if (a is BuildingInfo && b is TransportInfo)
        return -1;
      if (a is TransportInfo && b is BuildingInfo)
        return 1;
      if (a is TransportInfo && b is NetInfo)
        return 1;
      if (a is NetInfo && b is TransportInfo)
        return -1;
      if (a is NetInfo && b is BuildingInfo)
        return 1;
      num = a.m_UIPriority.CompareTo(b.m_UIPriority);
      if (num == 0 && a.m_isCustomContent && b.m_isCustomContent)
        num = a.GetLocalizedTitle().CompareTo(b.GetLocalizedTitle());
    }
    return num;
  }

  /// <summary>
  /// Compares exactly as ItemsGenericSort does.
  /// </summary>
  protected int ItemsAirportAreaSort(PrefabInfo a, PrefabInfo b)
  {
    int num = a.m_isCustomContent.CompareTo(b.m_isCustomContent);
    if (num == 0)
    {
      num = a.m_UIPriority.CompareTo(b.m_UIPriority);
      if (num == 0 && a.m_isCustomContent && b.m_isCustomContent)
        num = a.GetLocalizedTitle().CompareTo(b.GetLocalizedTitle());
    }
    return num;
  }

  /// <summary>
  /// Does nothing unless the component's own visible flag is set. The isVisible argument then tells
  /// showing apart from hiding.
  /// </summary>
  protected void OnVisibilityChanged(UIComponent comp, bool isVisible)
  {
      if (this.component.isVisibleSelf)
      {
          if (isVisible)
          {

              // The filter row is set up once, on the first show, counting the items present at
              // that moment.
              if (!m_UIFilterInitialized)
              {

                  if (this.m_UIFilterPanel != null)
                  {
                      this.InitializeUIAssetFilters();
                  }
                  m_UIFilterInitialized = true;
              }

              this.OnShow();
              // While the bulldozer tool is current and no refresh is running, the selection saved
              // by the bulldozer handler is restored.
              if (!GeneratedPanel.m_IsRefreshing && (UnityEngine.Object)ToolsModifierControl.toolController != (UnityEngine.Object)null && (UnityEngine.Object)ToolsModifierControl.toolController.CurrentTool == (UnityEngine.Object)ToolsModifierControl.GetTool<BulldozeTool>())
                  this.selectedIndex = this.m_LastSelectedIndex;
              // If the list shrank, the selection moves to the last item. With no items, that is
              // -1.
              if (this.selectedIndex >= this.childComponents.Count)
                  this.selectedIndex = this.childComponents.Count - 1;
              // A selected but disabled item is dropped and the tools are cleared. An enabled one
              // gets a simulated click, so the same click handling runs again.
              if (this.selectedIndex >= 0 && this.childComponents.Count > 0)
              {
                  if (!this.childComponents[this.selectedIndex].isEnabled)
                  {
                      this.selectedIndex = -1;
                      this.ResetTools();
                  }
                  else
                      this.childComponents[this.selectedIndex].SimulateClick();
              }
          }
          else
          {
              // Hiding switches to the default tool unless the bulldozer is current or a refresh
              // is running.
              this.OnHide();
              if (!GeneratedPanel.m_IsRefreshing && (UnityEngine.Object)ToolsModifierControl.toolController != (UnityEngine.Object)null && (UnityEngine.Object)ToolsModifierControl.toolController.CurrentTool != (UnityEngine.Object)ToolsModifierControl.GetTool<BulldozeTool>())
                  ToolsModifierControl.SetTool<DefaultTool>();
          }
      }
  }

  /// <summary>
  /// Unfocuses a clicked item after mouse-up. The selected item's Focused look comes back each
  /// frame from ShowSelectedIndex.
  /// </summary>
  protected void OnMouseUp(UIComponent comp, UIMouseEventParameter p)
  {
    if (!this.childComponents.Contains(p.source))
      return;
    p.source.Unfocus();
  }

  /// <summary>
  /// Hook run on every show, after the filter setup and before the selection is restored.
  /// </summary>
  protected virtual void OnShow()
  {
  }

  /// <summary>
  /// Hook run first on hide, before the tool switch.
  /// </summary>
  protected virtual void OnHide()
  {
  }

  /// <summary>
  /// Hook run from OnClick before the selection moves, so selectedIndex still holds the previous
  /// item here.
  /// </summary>
  protected virtual void OnButtonClicked(UIComponent comp)
  {
  }

  /// <summary>
  /// Handles clicks only from buttons whose parent is the scroll panel. The button's zOrder serves
  /// as its index and is saved as the last selection before the hook and the selection change.
  /// </summary>
  protected virtual void OnClick(UIComponent comp, UIMouseEventParameter p)
  {
    UIButton uiButton = p.source as UIButton;
    if (!((UnityEngine.Object) uiButton != (UnityEngine.Object) null) || !((UnityEngine.Object) uiButton.parent == (UnityEngine.Object) this.m_ScrollablePanel))
      return;
    int zOrder = uiButton.zOrder;
    this.m_LastSelectedIndex = zOrder;
    this.OnButtonClicked(uiButton);
    this.SelectByIndex(zOrder);
  }

  /// <summary>
  /// Runs every frame from Update and restores the Focused state on the selected button.
  /// Out-of-range indices and non-button children are ignored.
  /// </summary>
  private void ShowSelectedIndex()
  {
    if (this.selectedIndex < 0 || this.selectedIndex > this.childComponents.Count - 1)
      return;
    UIButton uiButton = this.childComponents[this.selectedIndex] as UIButton;
    if (!((UnityEngine.Object) uiButton != (UnityEngine.Object) null))
      return;
    uiButton.state = UIButton.ButtonState.Focused;
  }

  /// <summary>
  /// Falls back to the scroll panel's atlas, and to ThumbnailBuildingDefault when the thumbnail is
  /// empty or missing from the atlas. Index -1 leaves the button's position in the list unchanged.
  /// </summary>
  protected virtual UIButton SpawnEntry(string name, string tooltip, string thumbnail, UITextureAtlas atlas, UIComponent tooltipBox, bool enabled, UITextureAtlas badgeAtlas = null, string badgeSpriteName = "")
  {
    if (atlas == null)
      atlas = this.m_ScrollablePanel.atlas;
    if (string.IsNullOrEmpty(thumbnail) || atlas[thumbnail] == (UITextureAtlas.SpriteInfo) null)
      thumbnail = "ThumbnailBuildingDefault";
    return this.CreateButton(name, tooltip, thumbnail, -1, atlas, tooltipBox, enabled, badgeAtlas, badgeSpriteName);
  }

  /// <summary>
  /// Passes a null atlas, so the button keeps its current atlas. It also passes no tooltip box and
  /// an enabled state.
  /// </summary>
  protected UIButton CreateButton(string name, string tooltip, string baseIconName, int index, UITextureAtlas badgeAtlas = null, string badgeSpriteName = "")
  {
    return this.CreateButton(name, tooltip, baseIconName, index, (UITextureAtlas) null, (UIComponent) null, true, badgeAtlas, badgeSpriteName);
  }

  /// <summary>
  /// Same as the overload above, but with a tooltip box.
  /// </summary>
  protected UIButton CreateButton(string name, string tooltip, string baseIconName, int index, UIComponent tooltipBox, UITextureAtlas badgeAtlas = null, string badgeSpriteName = "")
  {
    return this.CreateButton(name, tooltip, baseIconName, index, (UITextureAtlas) null, tooltipBox, true, badgeAtlas, badgeSpriteName);
  }

  /// <summary>
  /// Reuses the child at m_ObjectIndex if one exists; otherwise it attaches a new one from the
  /// template and hooks OnClick. Reused buttons already carry that handler, so each button gets it
  /// once. Every call advances m_ObjectIndex by one.
  /// </summary>
  protected UIButton CreateButton(string name, string tooltip, string baseIconName, int index, UITextureAtlas atlas, UIComponent tooltipBox, bool enabled, UITextureAtlas badgeAtlas = null, string badgeSpriteName = "")
    {
        UIButton uiButton;
        if (this.m_ScrollablePanel.childCount > this.m_ObjectIndex)
        {
            uiButton = this.m_ScrollablePanel.components[this.m_ObjectIndex] as UIButton;
        }
        else
        {
            GameObject buttonObject = UITemplateManager.GetAsGameObject(kPlaceableItemTemplate);
            uiButton = this.m_ScrollablePanel.AttachUIComponent(buttonObject) as UIButton;
            uiButton.eventClick += this.OnClick;
        }

        uiButton.gameObject.GetComponent<TutorialUITag>().tutorialTag = name;
        uiButton.text = string.Empty;
        uiButton.name = name;
        uiButton.tooltipAnchor = UITooltipAnchor.Anchored;
        uiButton.tabStrip = true;
        uiButton.horizontalAlignment = UIHorizontalAlignment.Center;
        uiButton.verticalAlignment = UIVerticalAlignment.Middle;
        uiButton.pivot = UIPivotPoint.TopCenter;
        // A null atlas keeps whatever atlas the button already has.
        if ((UnityEngine.Object)atlas != (UnityEngine.Object)null)
            uiButton.atlas = atlas;
        if (index != -1)
            uiButton.zOrder = index;
        // buttonsAlignment decides the final vertical alignment, replacing the Middle value set
        // above.
        uiButton.verticalAlignment = this.buttonsAlignment;
        uiButton.foregroundSpriteMode = UIForegroundSpriteMode.Stretch;
        // Sprite names are derived from the base name: a base X gives XFocused, XHovered, XPressed
        // and XDisabled.
        uiButton.normalFgSprite = baseIconName;
        uiButton.focusedFgSprite = baseIconName + "Focused";
        uiButton.hoveredFgSprite = baseIconName + "Hovered";
        uiButton.pressedFgSprite = baseIconName + "Pressed";
        uiButton.disabledFgSprite = baseIconName + "Disabled";
        // The first child, if any, is the overlay sprite that
        // UpdateNoMoneyOrAlreadyPlacedNotification drives. It starts hidden on both new and reused
        // buttons.
        UIComponent uiComponent1 = uiButton.childCount <= 0 ? (UIComponent)null : uiButton.components[0];
        if ((UnityEngine.Object)uiComponent1 != (UnityEngine.Object)null)
            uiComponent1.isVisible = false;
        uiButton.isEnabled = enabled;
        uiButton.tooltip = tooltip;
        uiButton.tooltipBox = tooltipBox;
        UISprite uiSprite = uiButton.Find<UISprite>("BadgeSprite");
        if ((UnityEngine.Object)uiSprite != (UnityEngine.Object)null)
        {
            // Removing the handler before possibly adding it keeps a reused button from collecting
            // duplicate handlers.
            uiButton.eventButtonStateChanged -= OnPlaceableItemButtonStateChanged;
            if ((UnityEngine.Object)badgeAtlas != (UnityEngine.Object)null && !string.IsNullOrEmpty(badgeSpriteName))
            {
                uiSprite.atlas = badgeAtlas;
                // Disabled items show the badge with a Disabled suffix.
                uiSprite.spriteName = enabled ? badgeSpriteName : badgeSpriteName + "Disabled";
                uiButton.eventButtonStateChanged += OnPlaceableItemButtonStateChanged;
            }
            else
                uiSprite.spriteName = string.Empty;
        }
        uiButton.group = (UIComponent)this.component;
        ++this.m_ObjectIndex;
        return uiButton;
    }

    /// <summary>
    /// Swaps the badge sprite to follow the button state: m_Badge for Normal, otherwise m_Badge
    /// plus the state name, e.g. m_Badge + "Hovered". It does nothing unless the button has a
    /// PrefabInfo and a BadgeSprite child.
    /// </summary>
    private void OnPlaceableItemButtonStateChanged(
      UIComponent component,
      UIButton.ButtonState value)
  {
    UISprite uiSprite = component.Find<UISprite>("BadgeSprite");
    PrefabInfo objectUserData = component.objectUserData as PrefabInfo;
    if (!((UnityEngine.Object) objectUserData != (UnityEngine.Object) null) || !((UnityEngine.Object) uiSprite != (UnityEngine.Object) null))
      return;
    string str = objectUserData.m_Badge;
    if (value != UIButton.ButtonState.Normal)
      str += value.ToString();
    uiSprite.spriteName = str;
  }

  /// <summary>
  /// Unity calls this each frame.
  /// </summary>
  private void Update()
  {
    this.ShowSelectedIndex();
    this.UpdateNoMoneyOrAlreadyPlacedNotification();
  }

  /// <summary>
  /// Keeps each item's first-child sprite in step with the economy. For an enabled prefab item, a
  /// false CanBeBuilt shows ThumbnailBuildingAlreadyBuilt. Otherwise ThumbnailBuildingNoMoney is
  /// shown when PeekResource for the construction cost does not return that cost. Disabled items
  /// hide the sprite, and nothing runs without an EconomyManager or while the scroll panel is
  /// hidden.
  /// </summary>
  private void UpdateNoMoneyOrAlreadyPlacedNotification()
  {
    if (!Singleton<EconomyManager>.exists || !this.m_ScrollablePanel.isVisible)
      return;
    for (int index = 0; index < this.m_ScrollablePanel.childCount; ++index)
    {
      UIComponent component = this.m_ScrollablePanel.components[index];
      if ((UnityEngine.Object) (component.objectUserData as PrefabInfo) != (UnityEngine.Object) null && component.childCount > 0)
      {
        UISprite uiSprite = component.components[0] as UISprite;
        if ((UnityEngine.Object) uiSprite != (UnityEngine.Object) null)
        {
          if (component.isEnabled)
          {
            bool flag = (component.objectUserData as PrefabInfo).CanBeBuilt();

            if (!flag)
            {
              uiSprite.spriteName = "ThumbnailBuildingAlreadyBuilt";
              ((UIComponent) uiSprite).isVisible = true;
            }
            else
            {
              uiSprite.spriteName = "ThumbnailBuildingNoMoney";
              int constructionCost = (component.objectUserData as PrefabInfo).GetConstructionCost();
              
              ((UIComponent) uiSprite).isVisible = Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.Construction, constructionCost) != constructionCost;
            }
          }
          else
            uiSprite.isVisible = false;
        }
      }
      // Landscaping items get the same no-money check against m_DirtPrice and the Landscaping
      // resource. They have no already-built case.
      var landscapingInfo = component.objectUserData as LandscapingPanel.LandscapingInfo;
      if ((object) landscapingInfo != null && component.childCount > 0)
      {
        var uiSprite = component.components[0] as UISprite;
        if ((UnityEngine.Object) uiSprite != (UnityEngine.Object) null)
        {
          if (component.isEnabled)
          {
            uiSprite.spriteName = "ThumbnailBuildingNoMoney";
            int landscapingPrice =  landscapingInfo.m_DirtPrice;

            uiSprite.isVisible = Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.Landscaping, landscapingPrice) != landscapingPrice;
          }
          else
            uiSprite.isVisible = false;
        }
      }
    }
  }

  /// <summary>
  /// Records the current visibility so the handler in Start can detect a change from visible to
  /// hidden.
  /// </summary>
  protected void CacheVisibility()
  {
    this.m_CachedIsVisible = this.component.isVisible;
  }

  protected virtual void OnHideOptionBars()
  {
  }

  /// <summary>
  /// The handler calls OnHideOptionBars and then HideAllOptionPanels only on a change from visible
  /// to hidden, then stores the new state. A hide while already hidden does nothing.
  /// </summary>
  protected virtual void Start()
  {
      CacheVisibility();
      component.eventVisibilityChanged += (sender, visible) =>
      {
          if (m_CachedIsVisible && !visible)
          {
              OnHideOptionBars();
              HideAllOptionPanels();
          }

          m_CachedIsVisible = visible;
      };
  }

  /// <summary>
  /// Keeps a net when its m_availableIn shares a bit with the tool manager's current mode and it is
  /// placed manually. Without a ToolManager, only the placement style is checked.
  /// </summary>
  protected virtual bool IsPlacementRelevant(NetInfo info)
  {
    bool flag = true;
    if (Singleton<ToolManager>.exists)
      flag &= ((int) info.m_availableIn & (int) Singleton<ToolManager>.instance.m_properties.m_mode) != 0;
    return flag & (info.m_placementStyle == ItemClass.Placement.Manual);
  }

  /// <summary>
  /// Same mode and manual-placement test as for nets.
  /// </summary>
  protected virtual bool IsPlacementRelevant(BuildingInfo info)
  {
    bool flag = true;
    if (Singleton<ToolManager>.exists)
      flag &= ((int) info.m_availableIn & (int) Singleton<ToolManager>.instance.m_properties.m_mode) != 0;
    return flag & (info.m_placementStyle == ItemClass.Placement.Manual);
  }

  /// <summary>
  /// Transports test m_pathVisibility against the mode instead of m_availableIn.
  /// </summary>
  protected virtual bool IsPlacementRelevant(TransportInfo info)
  {
    bool flag = true;
    if (Singleton<ToolManager>.exists)
      flag &= ((int) info.m_pathVisibility & (int) Singleton<ToolManager>.instance.m_properties.m_mode) != 0;
    return flag & (info.m_placementStyle == ItemClass.Placement.Manual);
  }

  /// <summary>
  /// Same mode and manual-placement test as for nets.
  /// </summary>
  protected virtual bool IsPlacementRelevant(TreeInfo info)
  {
    bool flag = true;
    if (Singleton<ToolManager>.exists)
      flag &= ((int) info.m_availableIn & (int) Singleton<ToolManager>.instance.m_properties.m_mode) != 0;
    return flag & (info.m_placementStyle == ItemClass.Placement.Manual);
  }

  /// <summary>
  /// Same mode and manual-placement test as for nets.
  /// </summary>
  protected virtual bool IsPlacementRelevant(PropInfo info)
  {
    bool flag = true;
    if (Singleton<ToolManager>.exists)
      flag &= ((int) info.m_availableIn & (int) Singleton<ToolManager>.instance.m_properties.m_mode) != 0;
    return flag & (info.m_placementStyle == ItemClass.Placement.Manual);
  }

  /// <summary>
  /// Disasters skip the mode test. They need an AI that can self-trigger, plus manual placement.
  /// </summary>
  protected virtual bool IsPlacementRelevant(DisasterInfo info)
  {
    bool flag = info.m_disasterAI.CanSelfTrigger();
    return flag & (info.m_placementStyle == ItemClass.Placement.Manual);
  }

  /// <summary>
  /// Passes when ignore is true, when no category is set, or when the prefab's category equals it
  /// exactly. The typed overloads below all forward here.
  /// </summary>
  protected virtual bool IsCategoryValid(PrefabInfo info, bool ignore)
  {
    return ignore || string.IsNullOrEmpty(this.m_Category) || this.m_Category == info.category;
  }

  protected virtual bool IsCategoryValid(BuildingInfo info, bool ignore)
  {
    return this.IsCategoryValid((PrefabInfo) info, ignore);
  }

  protected virtual bool IsCategoryValid(NetInfo info, bool ignore)
  {
    return this.IsCategoryValid((PrefabInfo) info, ignore);
  }

  protected virtual bool IsCategoryValid(PropInfo info, bool ignore)
  {
    return this.IsCategoryValid((PrefabInfo) info, ignore);
  }

  protected virtual bool IsCategoryValid(TreeInfo info, bool ignore)
  {
    return this.IsCategoryValid((PrefabInfo) info, ignore);
  }

  protected virtual bool IsCategoryValid(TransportInfo info, bool ignore)
  {
    return this.IsCategoryValid((PrefabInfo) info, ignore);
  }

  protected virtual bool IsCategoryValid(DisasterInfo info, bool ignore)
  {
    return this.IsCategoryValid((PrefabInfo) info, ignore);
  }

  /// <summary>
  /// Passes when the prefab's service equals this panel's service. The typed overloads forward
  /// here, except the building one, which adds a case.
  /// </summary>
  protected virtual bool IsServiceValid(PrefabInfo info)
  {
    return info.GetService() == this.service;
  }

  /// <summary>
  /// Buildings also pass when their AI is a wonder and their service is not None, so wonders can be
  /// listed in a panel of another service.
  /// </summary>
  protected virtual bool IsServiceValid(BuildingInfo info)
  {
    ItemClass.Service service = info.GetService();
    return this.IsServiceValid((PrefabInfo) info) || info.m_buildingAI.IsWonder() && service != ItemClass.Service.None;
  }

  protected virtual bool IsServiceValid(NetInfo info)
  {
    return this.IsServiceValid((PrefabInfo) info);
  }

  protected virtual bool IsServiceValid(PropInfo info)
  {
    return this.IsServiceValid((PrefabInfo) info);
  }

  protected virtual bool IsServiceValid(TreeInfo info)
  {
    return this.IsServiceValid((PrefabInfo) info);
  }

  protected virtual bool IsServiceValid(TransportInfo info)
  {
    return this.IsServiceValid((PrefabInfo) info);
  }

  protected virtual bool IsServiceValid(DisasterInfo info)
  {
    return this.IsServiceValid((PrefabInfo) info);
  }

  /// <summary>
  /// When the filter passes the combined Building | Wonder check, every building is kept. Otherwise
  /// a Wonder filter keeps only wonders and a Building filter keeps only non-wonders.
  /// </summary>
  private bool FilterWonders(GeneratedScrollPanel.AssetFilter filter, BuildingInfo info)
  {
    if (filter.IsFlagSet(GeneratedScrollPanel.AssetFilter.Building | GeneratedScrollPanel.AssetFilter.Wonder))
      return true;
    if (filter.IsFlagSet(GeneratedScrollPanel.AssetFilter.Wonder))
      return info.m_buildingAI.IsWonder();
    return filter.IsFlagSet(GeneratedScrollPanel.AssetFilter.Building) && !info.m_buildingAI.IsWonder();
  }

  /// <summary>
  /// Scans each loaded prefab collection the filter selects, in the order nets, buildings,
  /// transports, trees, props, disasters. It keeps non-null entries that pass the service, category
  /// and placement checks, then sorts with comparison. The list comes from a pool, and the caller
  /// disposes it, as PopulateAssets does with using.
  /// </summary>
  private PoolList<PrefabInfo> CollectAssets(GeneratedScrollPanel.AssetFilter filter, Comparison<PrefabInfo> comparison, bool ignoreCategories)
  {
    PoolList<PrefabInfo> assetList = PoolList<PrefabInfo>.Obtain();
    if (filter.IsFlagSet(GeneratedScrollPanel.AssetFilter.Net))
    {
      uint index1 = 0;
      while ((long) index1 < (long) PrefabCollection<NetInfo>.LoadedCount())
      {
        NetInfo loaded = PrefabCollection<NetInfo>.GetLoaded(index1);
        if ((UnityEngine.Object) loaded != (UnityEngine.Object) null && this.IsServiceValid(loaded) && (this.IsCategoryValid(loaded, ignoreCategories) && this.IsPlacementRelevant(loaded)))
          assetList.Add(loaded);
        ++index1;
      }
    }
    // Buildings are scanned when either Building or Wonder is set. FilterWonders then narrows
    // them.
    if (filter.IsFlagSet(GeneratedScrollPanel.AssetFilter.Building) || filter.IsFlagSet(GeneratedScrollPanel.AssetFilter.Wonder))
    {
      uint index1 = 0;
      while ((long) index1 < (long) PrefabCollection<BuildingInfo>.LoadedCount())
      {
        BuildingInfo loaded = PrefabCollection<BuildingInfo>.GetLoaded(index1);
        if ((UnityEngine.Object) loaded != (UnityEngine.Object) null && this.FilterWonders(filter, loaded) && (this.IsServiceValid(loaded) && this.IsCategoryValid(loaded, ignoreCategories)) && this.IsPlacementRelevant(loaded))
          assetList.Add(loaded);
        ++index1;
      }
    }
    if (filter.IsFlagSet(GeneratedScrollPanel.AssetFilter.Transport))
    {
      uint index1 = 0;
      while ((long) index1 < (long) PrefabCollection<TransportInfo>.LoadedCount())
      {
        TransportInfo loaded = PrefabCollection<TransportInfo>.GetLoaded(index1);
        if ((UnityEngine.Object) loaded != (UnityEngine.Object) null && this.IsServiceValid(loaded) && this.IsCategoryValid(loaded, ignoreCategories) && this.IsPlacementRelevant(loaded))
          assetList.Add(loaded);
        ++index1;
      }
    }
    if (filter.IsFlagSet(GeneratedScrollPanel.AssetFilter.Tree))
    {
      uint index1 = 0;
      while ((long) index1 < (long) PrefabCollection<TreeInfo>.LoadedCount())
      {
        TreeInfo loaded = PrefabCollection<TreeInfo>.GetLoaded(index1);
        if ((UnityEngine.Object) loaded != (UnityEngine.Object) null && this.IsServiceValid(loaded) && (this.IsCategoryValid(loaded, ignoreCategories) && this.IsPlacementRelevant(loaded)))
          assetList.Add(loaded);
        ++index1;
      }
    }
    if (filter.IsFlagSet(GeneratedScrollPanel.AssetFilter.Prop))
    {
      uint index1 = 0;
      while ((long) index1 < (long) PrefabCollection<PropInfo>.LoadedCount())
      {
        PropInfo loaded = PrefabCollection<PropInfo>.GetLoaded(index1);
        if ((UnityEngine.Object) loaded != (UnityEngine.Object) null && this.IsServiceValid(loaded) && (this.IsCategoryValid(loaded, ignoreCategories) && this.IsPlacementRelevant(loaded)))
          assetList.Add(loaded);
        ++index1;
      }
    }
    if (filter.IsFlagSet(GeneratedScrollPanel.AssetFilter.Disaster))
    {
      uint index1 = 0;
      while ((long) index1 < (long) PrefabCollection<DisasterInfo>.LoadedCount())
      {
        DisasterInfo loaded = PrefabCollection<DisasterInfo>.GetLoaded(index1);
        if ((UnityEngine.Object) loaded != (UnityEngine.Object) null && this.IsServiceValid(loaded) && (this.IsCategoryValid(loaded, ignoreCategories) && this.IsPlacementRelevant(loaded)))
          assetList.Add(loaded);
        ++index1;
      }
    }
    assetList.Sort(comparison);
    return assetList;
  }

  /// <summary>
  /// Creates or reuses one button per prefab. The tooltip box is chosen by the tooltip's hash, and
  /// the button is enabled only when ToolsModifierControl reports the prefab's unlock milestone as
  /// unlocked. The prefab goes into objectUserData, which the filters, overlays, tooltips and
  /// badges read.
  /// </summary>
  private void CreateAssetItem(PrefabInfo info)
  {
    string localizedTooltip = info.GetLocalizedTooltip();
    UIButton uiButton = this.SpawnEntry(info.name, localizedTooltip, info.m_Thumbnail, info.m_Atlas, (UIComponent) GeneratedPanel.GetTooltipBox(TooltipHelper.GetHashCode(localizedTooltip)), ToolsModifierControl.IsUnlocked(info.GetUnlockMilestone()), info.m_BadgeAtlas, info.m_Badge);
    ((UIComponent) uiButton).objectUserData = (object) info;
  }

  /// <summary>
  /// Defaults to all asset kinds, ItemsTypeSort, and categories respected.
  /// </summary>
  public void PopulateAssets()
  {
    this.PopulateAssets(GeneratedScrollPanel.AssetFilter.All, new Comparison<PrefabInfo>(this.ItemsTypeSort));
  }

  /// <summary>
  /// Uses ItemsGenericSort with categories respected.
  /// </summary>
  public void PopulateAssets(GeneratedScrollPanel.AssetFilter filter)
  {
    this.PopulateAssets(filter, new Comparison<PrefabInfo>(this.ItemsGenericSort), false);
  }

  public void PopulateAssets(GeneratedScrollPanel.AssetFilter filter, Comparison<PrefabInfo> comparison)
  {
    this.PopulateAssets(filter, comparison, false);
  }

  /// <summary>
  /// Buttons are created in sorted order starting at m_ObjectIndex, so after RefreshPanel the
  /// earliest children are reused. Disposing the list returns it to the pool.
  /// </summary>
  public void PopulateAssets(GeneratedScrollPanel.AssetFilter filter, Comparison<PrefabInfo> comparison, bool ignoreCategories)
  {
    using (PoolList<PrefabInfo> assets = this.CollectAssets(filter, comparison, ignoreCategories))
    {
      for (int index = 0; index < assets.Count; ++index)
        this.CreateAssetItem(assets[index]);
    }
  }

  /// <summary>
  /// Points the tooltip box's Sprite child at the prefab's info atlas, or at
  /// m_DefaultInfoTooltipAtlas when the prefab has none. The sprite is m_InfoTooltipThumbnail when
  /// that exists in the chosen atlas, else ThumbnailBuildingDefault. Buttons without a PrefabInfo
  /// only get the default atlas.
  /// </summary>
  public virtual void OnTooltipEnter(UIComponent comp, UIMouseEventParameter p)
  {
        UIButton uiButton = p.source as UIButton;
        if ((UnityEngine.Object)uiButton != (UnityEngine.Object)null)
        {
            PrefabInfo uiButtonInfoLabel = uiButton.objectUserData as PrefabInfo;

            if ((UnityEngine.Object)uiButtonInfoLabel != (UnityEngine.Object)null)
            {
                UISprite uiButtonInfoSprite = uiButton.tooltipBox.Find<UISprite>("Sprite");
                if ((UnityEngine.Object)uiButtonInfoLabel.m_InfoTooltipAtlas != (UnityEngine.Object)null)
                    uiButtonInfoSprite.atlas = uiButtonInfoLabel.m_InfoTooltipAtlas;
                else
                    uiButtonInfoSprite.atlas = this.m_DefaultInfoTooltipAtlas;
                if (!string.IsNullOrEmpty(uiButtonInfoLabel.m_InfoTooltipThumbnail) && uiButtonInfoSprite.atlas[uiButtonInfoLabel.m_InfoTooltipThumbnail] != (UITextureAtlas.SpriteInfo)null)
                    uiButtonInfoSprite.spriteName = uiButtonInfoLabel.m_InfoTooltipThumbnail;
                else
                    uiButtonInfoSprite.spriteName = "ThumbnailBuildingDefault";
            }
            else
            {
                UISprite uiButtonInfoSprite = uiButton.tooltipBox.Find<UISprite>("Sprite");
                if ((UnityEngine.Object)uiButtonInfoSprite != (UnityEngine.Object)null)
                    uiButtonInfoSprite.atlas = this.m_DefaultInfoTooltipAtlas;
            }
        }
    }

  /// <summary>
  /// Fills the tooltip's unlock placeholders from the prefab's milestone. It runs only for buttons
  /// with a PrefabInfo while the tooltip box is visible.
  /// </summary>
  public virtual void OnTooltipHover(UIComponent comp, UIMouseEventParameter p)
  {
    UIButton uiButton = p.source as UIButton;
    if (!((UnityEngine.Object) uiButton != (UnityEngine.Object) null))
      return;
    PrefabInfo objectUserData = uiButton.objectUserData as PrefabInfo;
    if (!((UnityEngine.Object) objectUserData != (UnityEngine.Object) null) || !uiButton.tooltipBox.isVisible)
      return;
    string requirement;
    string current;
    string progress;
    string description;
    string text;
    ToolsModifierControl.GetUnlockingInfo(objectUserData.GetUnlockMilestone(), out description, out current, out requirement, out progress, out text);
    // Twelve entries forming six key/value pairs for TooltipHelper.Replace. The Locked and
    // LockedInfo keys both take the same text value.
    string[] args = new string[12]{ LocaleFormatter.Locked, text, LocaleFormatter.LockedInfo, text, LocaleFormatter.UnlockPopulationProgressText, progress, LocaleFormatter.UnlockPopulationCurrent, current, LocaleFormatter.UnlockPopulationTarget, requirement, LocaleFormatter.UnlockDesc, description };
    // The replaced text is stored back into the tooltip before RefreshTooltip redraws it.
    uiButton.tooltip = TooltipHelper.Replace(uiButton.tooltip, args);
    uiButton.RefreshTooltip();
  }

  /// <summary>
  /// Shows the first DLC icon on each prefab item's DLCBadge panel. Items with no icons are left as
  /// they are.
  /// </summary>
  protected void RefreshDLCBadges()
  {
    foreach (UIComponent childComponent in this.childComponents)
    {
      PrefabInfo info;
      if (this.GetInfo(childComponent, out info))
      {
        UIPanel uiPanel = childComponent.Find<UIPanel>("DLCBadge");
        List<string> icons = DLCIconUtils.GetIcons(info.m_requiredExpansion, info.m_requiredModderPack);
        if (icons.Count > 0)
        {
          uiPanel.backgroundSprite = icons[0];
          uiPanel.Show();
        }
      }
    }
  }

  /// <summary>
  /// Returns true with the component's PrefabInfo, or false with info set to null when
  /// objectUserData holds none.
  /// </summary>
  protected bool GetInfo(UIComponent comp, out PrefabInfo info)
  {
    PrefabInfo objectUserData = comp.objectUserData as PrefabInfo;
    if ((UnityEngine.Object) objectUserData != (UnityEngine.Object) null)
    {
      info = objectUserData;
      return true;
    }
    info = null;
    return false;
  }
}
