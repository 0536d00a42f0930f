/*
 * Shows the chosen variation of one building and a popup list for picking another. The building is
 * given by buildingId, which must be set before Refresh or a click. When the selector button is
 * clicked, the PlayerBuildingAI of that building lists its variations. Each variation becomes a
 * button whose objectUserData holds its Building.Flags2 value. Picking one queues ReplaceVariation
 * on the simulation and updates the thumbnail. The popup closes after a pick, when m_Root is
 * hidden, or on a left click outside it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using UnityEngine;
 
public class VariationSelector : UICustomControl
{
	/// <summary>
	/// Must be assigned before Awake. Awake subscribes to its visibility, and OpenPopup reorders
	/// its children. OnVariationSelectorClicked moves the popup under it when it is non-null.
	/// </summary>
	public UIComponent m_Root;

	private UIButton m_VariationSprite;

	private UIButton m_VariationSelector;

	private UITemplateList<UIButton> m_VariationsList;

	private UIPanel m_VariationSelectorPanel;

	private UIScrollablePanel m_VariationSelectorScrollablePanel;

	private static FastList<Item> m_FastList;

	/// <summary>
	/// Index into BuildingManager's m_buildings buffer. Every lookup in this class reads that slot.
	/// </summary>
	private ushort m_buildingId;

	public static FastList<Item> fastList
	{
		get
		{
			return VariationSelector.m_FastList;
		}
	}

	public ushort buildingId
	{
		get
		{
			return this.m_buildingId;
		}
		set
		{
			this.m_buildingId = value;
		}
	}

	/// <summary>
	/// Returns Building.Flags2.None when the slot has no BuildingInfo or its AI is not a
	/// PlayerBuildingAI.
	/// </summary>
	protected Building.Flags2 GetVariation()
	{
		BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)this.buildingId].Info;
		if (info == null)
		{
			return Building.Flags2.None;
		}
		PlayerBuildingAI playerBuildingAI = info.m_buildingAI as PlayerBuildingAI;
		if (playerBuildingAI == null)
		{
			return Building.Flags2.None;
		}
		return playerBuildingAI.GetSelectedVariation(buildingId);
	}

	protected FastList<Item> GetCompatibleVariations()
	{
		PlayerBuildingAI playerBuildingAI = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)this.buildingId].Info.m_buildingAI as PlayerBuildingAI;
		if (playerBuildingAI == null)
		{
			return null;
		}
		return playerBuildingAI.GetVariationsList();
	}

	protected void ReplaceVariations(Building.Flags2 variation)
	{
		PlayerBuildingAI pbi = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)this.buildingId].Info.m_buildingAI as PlayerBuildingAI;
		if (pbi == null)
		{
			return;
		}
		// The replacement runs as a queued SimulationManager action, so the building changes
		// later, not inside this call.
		Singleton<SimulationManager>.instance.AddAction(delegate()
		{
			pbi.ReplaceVariation(buildingId, variation);
		});
	}

	private void Awake()
	{
		this.m_VariationSprite = base.Find<UIButton>("VariationSprite");
		this.m_VariationSelector = base.Find<UIButton>("VariationSelector");
		this.m_VariationSelector.eventClicked += this.OnVariationSelectorClicked;
		this.m_Root.eventVisibilityChanged += this.OnVisibilityChanged;
		this.m_VariationSelectorPanel = base.Find<UIPanel>("VariationSelectorPanel");
		this.m_VariationSelectorScrollablePanel = this.m_VariationSelectorPanel.Find<UIScrollablePanel>("VariationSelectorScrollablePanel");
		this.m_VariationsList = new UITemplateList<UIButton>(this.m_VariationSelectorScrollablePanel, "VehicleTemplate");
		VariationSelector.m_FastList = new FastList<Item>();
		this.UpdateVariationButton();
	}

	private void OnVisibilityChanged(UIComponent uiComponent, bool value)
	{
		if (!value)
		{
			this.ClosePopup();
		}
	}

	public void Refresh()
	{
		this.UpdateVariationButton();
	}

	private void UpdateVariationButton()
	{
		// Always called with enabled true, so the main thumbnail is never dimmed.
		this.UpdateSprite(this.m_VariationSprite, this.GetVariation(), true);
	}

	/// <summary>
	/// Picks the sprite in three steps. First it tries "&lt;thumbnail&gt; Variation N" for
	/// SubmeshVariation1 to 5. If that sprite is missing from the atlas, it uses the plain
	/// thumbnail. If that is missing too, or no info exists, it uses the panel's atlas with
	/// "IconVariant". Any other variation value leaves the button's current sprite in place before
	/// the checks. For example, SubmeshVariation2 on thumbnail "X" tries "X Variation 2".
	/// </summary>
	private void UpdateSprite(UIButton button, Building.Flags2 variation, bool enabled)
	{
		if (button == null)
		{
			return;
		}
		BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)this.buildingId].Info;
		if (info != null)
		{
			button.atlas = info.m_Atlas;
			switch (variation)
			{
			case Building.Flags2.SubmeshVariation1:
				button.normalFgSprite = info.m_Thumbnail + " Variation 1";
				break;
			case Building.Flags2.SubmeshVariation2:
				button.normalFgSprite = info.m_Thumbnail + " Variation 2";
				break;
			case Building.Flags2.SubmeshVariation3:
				button.normalFgSprite = info.m_Thumbnail + " Variation 3";
				break;
			case Building.Flags2.SubmeshVariation4:
				button.normalFgSprite = info.m_Thumbnail + " Variation 4";
				break;
			case Building.Flags2.SubmeshVariation5:
				button.normalFgSprite = info.m_Thumbnail + " Variation 5";
				break;
			}
			if (HelperUtils.IsSpriteInvalid(button.atlas, button.normalFgSprite))
			{
				button.normalFgSprite = info.m_Thumbnail;
			}
		}
		if (HelperUtils.IsSpriteInvalid(button.atlas, button.normalFgSprite))
		{
			button.atlas = this.m_VariationSelectorPanel.atlas;
			button.normalFgSprite = "IconVariant";
		}
		// Disabled entries are drawn at 25% opacity. Opacity is never reset here, because enabled
		// entries are new template items.
		if (!enabled)
		{
			button.opacity = 0.25f;
		}
	}

	private void OnVariationSelectorClicked(UIComponent component, UIMouseEventParameter eventParam)
	{
		FastList<Item> compatibleVariations = this.GetCompatibleVariations();
		// The list is rebuilt on every click, so selectability and the highlight reflect the
		// building's current state.
		this.m_VariationsList.Clear();
		for (int i = 0; i < compatibleVariations.m_size; i++)
		{
			this.PopulateVariationTemplate(i, compatibleVariations[i].m_variation, compatibleVariations[i].m_selectable);
		}
		// The height is 50 per item up to six items, capped at 300, plus 36. For example, 4 items
		// give 200 + 36 = 236, and 8 items give 300 + 36 = 336.
		this.m_VariationSelectorPanel.height = ((this.m_VariationsList.items.Count > 6) ? 300f : (50f * (float)this.m_VariationsList.items.Count));
		UIPanel variationSelectorPanel = this.m_VariationSelectorPanel;
		variationSelectorPanel.height = variationSelectorPanel.height + 36f;
		// With six or fewer items, the scroll panel and every item get a fixed width of 346.
		if (this.m_VariationsList.items.Count <= 6)
		{
			this.m_VariationSelectorScrollablePanel.width = 346f;
			for (int i = 0; i < this.m_VariationsList.items.Count; i++)
			{
				this.m_VariationsList.items[i].width = 346f;
			}
		}
		// The popup opens 64 units to the right of this control's absolute position.
		this.m_VariationSelectorPanel.absolutePosition = base.component.absolutePosition + new Vector3(64f, 0f);
		if (this.m_Root != null)
		{
			this.m_VariationSelectorPanel.transform.parent = this.m_Root.transform;
		}
		this.OpenPopup();
	}

	private void PopulateVariationTemplate(int index, Building.Flags2 variation, bool enabled)
	{
		UIButton button = this.m_VariationsList.AddItem();
		UIButton spriteButton = button.Find<UIButton>("SpriteButton");
		UILabel nameLabel = button.Find<UILabel>("NameLabel");
		this.UpdateSprite(spriteButton, variation, enabled);
		spriteButton.foregroundSpriteMode = UIForegroundSpriteMode.Fill;
		// The label number is 1-based, so the first variation reads as 1.
		nameLabel.text = StringUtils.SafeFormat(Locale.Get("CITYSERVICEPANEL_BUILDINGVARIATION"), index + 1);
		// OnVariationSelected casts this back to Building.Flags2, so it must hold that type.
		button.objectUserData = variation;
		button.eventClicked += this.OnVariationSelected;
		if (!enabled)
		{
			button.Disable();
		}
		Building.Flags2 selectedVariation = this.GetVariation();
		// The entry matching the building's current variation gets the highlight sprites, for both
		// its enabled and disabled looks.
		if (selectedVariation == variation)
		{
			button.normalFgSprite = "VehicleSelectorListItemHighlight";
			button.disabledFgSprite = "VehicleSelectorListItemHighlightDisabled";
		}
	}

	private void OnVariationSelected(UIComponent component, UIMouseEventParameter eventParam)
	{
		UIButton button = component as UIButton;
		Building.Flags2 variation = (Building.Flags2)button.objectUserData;
		this.ReplaceVariations(variation);
		this.UpdateVariationButton();
		this.ClosePopup();
	}

	private void OpenPopup()
	{
		// The selector button shows its focused look and stops taking input while the popup is
		// open. ClosePopup undoes both.
		this.m_VariationSelector.normalBgSprite = "ButtonMenuFocused";
		this.m_VariationSelector.isInteractive = false;
		this.m_VariationSelectorPanel.BringToFront();
		// Calls UIComponent's non-public SetComponentIndex through reflection on m_Root, passing
		// the popup and int.MaxValue, after BringToFront.
		typeof(UIComponent).GetMethod("SetComponentIndex", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.m_Root, new object[]
		{
			this.m_VariationSelectorPanel,
			int.MaxValue
		});
		this.m_VariationSelectorPanel.Show();
	}

	private void ClosePopup()
	{
		this.m_VariationSelector.normalBgSprite = "ButtonMenu";
		this.m_VariationSelector.isInteractive = true;
		this.m_VariationSelectorPanel.Hide();
	}

	/// <summary>
	/// Closes the popup on a left mouse press whose ray from the UI camera misses the popup panel.
	/// A press inside the panel is left to the item buttons.
	/// </summary>
	private void OnGUI()
	{
		if (!this.m_VariationSelectorPanel.isVisible || !Input.GetMouseButtonDown(0))
		{
			return;
		}
		UIView view = UIView.GetAView();
		if (view == null)
		{
			return;
		}
		Camera camera = view.uiCamera;
		Ray ray = camera.ScreenPointToRay(Input.mousePosition);
		if (this.m_VariationSelectorPanel.Raycast(ray))
		{
			return;
		}
		this.ClosePopup();
	}

	/// <summary>
	/// One entry of the list that GetVariationsList returns: a variation flag and whether it can be
	/// chosen. An unselectable entry is shown disabled and dimmed.
	/// </summary>
	public struct Item
	{
		public Building.Flags2 m_variation;

		public bool m_selectable;
	}
}
