/*
 * Builds the district panel's buttons and turns a click into DistrictTool settings. In the
 * painting category, RefreshPanel spawns one button per DistrictTool mode for plain districts,
 * then repeats that set for each owned DLC area type. In the four specialization categories it
 * spawns one button per loaded policy plus a "None" entry. Each button stores an
 * UnlockManager.Feature or a DistrictPolicies.Policies in objectUserData. OnButtonClicked and
 * OnTooltipHover cast that value according to the category, so the category and the stored type
 * must match. Tooltips are built at spawn with milestone details, and their progress fields are
 * refreshed on hover.
 */
using System;
using System.Linq;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.UI;

public sealed class DistrictPanel : GeneratedScrollPanel
{
	/// <summary>
	/// Modes in the order the paint buttons are spawned; OnButtonClicked maps a button back to a
	/// mode by indexing into this array.
	/// </summary>
	readonly PositionData<DistrictTool.Mode>[] kModes = Utils.GetOrderedEnumData<DistrictTool.Mode>();
	/// <summary>
	/// Policy lists for the four specialization categories, each obtained from GetOrderedEnumData
	/// with its group name; RefreshPanel spawns their buttons in this order.
	/// </summary>
	readonly PositionData<DistrictPolicies.Policies>[] kIndustryPolicies = Utils.GetOrderedEnumData<DistrictPolicies.Policies>("Industry");
	readonly PositionData<DistrictPolicies.Policies>[] kCommercialPolicies = Utils.GetOrderedEnumData<DistrictPolicies.Policies>("Commercial");
	readonly PositionData<DistrictPolicies.Policies>[] kResidentialPolicies = Utils.GetOrderedEnumData<DistrictPolicies.Policies>("Residential");
	readonly PositionData<DistrictPolicies.Policies>[] kOfficePolicies = Utils.GetOrderedEnumData<DistrictPolicies.Policies>("Office");

    public DistrictPanel()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.None;
        }
    }

    public override UIVerticalAlignment buttonsAlignment
    {
        get
        {
            return UIVerticalAlignment.Bottom;
        }
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();

		if (category == "DistrictSpecializationPaint")
		{
			// Each block below spawns exactly kModes.Length buttons in kModes order: plain
			// districts first, then each owned DLC area type. OnButtonClicked depends on this
			// layout.
			for (int mode = 0; mode < kModes.Length; mode++)
            {
				// The same feature drives both the enabled flag and the value stored on the button
				// for the click handler and tooltip.
				SpawnEntry(kModes[mode].enumName, ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Districts), UnlockManager.Feature.Districts);
			}

            if (SteamHelper.IsDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC))
            {
                for (int mode2 = 0; mode2 < this.kModes.Length; mode2++)
                {
                    // Each area type adds a suffix to the mode name, for example "Parks" below.
                    // The suffixed name is the locale key, and with a "District" prefix it is the
                    // sprite name in SpawnEntry.
                    this.SpawnEntry(this.kModes[mode2].enumName + "PedestrianZone", ToolsModifierControl.IsUnlocked(UnlockManager.Feature.PedestrianZones), UnlockManager.Feature.PedestrianZones);
                }
            }

			if (SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC))
			{
				for (int mode = 0; mode < kModes.Length; mode++)
                {
                    SpawnEntry(kModes[mode].enumName + "Parks", ToolsModifierControl.IsUnlocked(UnlockManager.Feature.ParkAreas), UnlockManager.Feature.ParkAreas);
                }
			}

            if(SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC))
			{
				for (int mode = 0; mode < kModes.Length; mode++)
                {
                    SpawnEntry(kModes[mode].enumName + "Industry", ToolsModifierControl.IsUnlocked(UnlockManager.Feature.IndustryAreas), UnlockManager.Feature.IndustryAreas);
                }
			}

			if (SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC))
			{
				for (int mode = 0; mode < kModes.Length; mode++)
                {
                    SpawnEntry(kModes[mode].enumName + "Campus", ToolsModifierControl.IsUnlocked(UnlockManager.Feature.CampusAreas), UnlockManager.Feature.CampusAreas);
                }
			}

			if (SteamHelper.IsDLCOwned(SteamHelper.DLC.AirportDLC))
			{
				for (int mode = 0; mode < kModes.Length; mode++)
				{
				    // Only the Paint mode of airport areas gets the tooltip that includes a
				    // terrain cost; the other airport modes use the normal tooltip.
				    if((DistrictTool.Mode)kModes[mode].enumValue == DistrictTool.Mode.Paint)
				        SpawnEntryWithLandscapingTooltip(kModes[mode].enumName + "Airport", ToolsModifierControl.IsUnlocked(UnlockManager.Feature.AirportAreas), UnlockManager.Feature.AirportAreas);
				    else
    				    SpawnEntry(kModes[mode].enumName + "Airport", ToolsModifierControl.IsUnlocked(UnlockManager.Feature.AirportAreas), UnlockManager.Feature.AirportAreas);
				}
			}
		}
		else if (category == "DistrictSpecializationIndustrial")
		{
			for (int i = 0; i < kIndustryPolicies.Length; i++)
			{
				// Policies that are not loaded get no button. A button is enabled only when
				// specialization in general and this particular policy are both unlocked.
				if (DistrictManager.instance.IsPolicyLoaded(kIndustryPolicies[i].enumValue))
                    SpawnEntry("Specialization" + kIndustryPolicies[i].enumName, ToolsModifierControl.IsUnlocked(DistrictPolicies.Types.Specialization) && ToolsModifierControl.IsUnlocked(kIndustryPolicies[i].enumValue), kIndustryPolicies[i].enumValue);
			}
            // The "None" entry stores Policies.None, which OnButtonClicked turns into Unspecialize
            // mode.
            SpawnEntry("SpecializationNone", ToolsModifierControl.IsUnlocked(DistrictPolicies.Types.Specialization), DistrictPolicies.Policies.None); // specialization none
        }
		else if (category == "DistrictSpecializationCommercial")
		{
			for (int i = 0; i < kCommercialPolicies.Length; i++)
			{
				if (DistrictManager.instance.IsPolicyLoaded(kCommercialPolicies[i].enumValue))
                    SpawnEntry("Specialization" + kCommercialPolicies[i].enumName, ToolsModifierControl.IsUnlocked(DistrictPolicies.Types.Specialization) && ToolsModifierControl.IsUnlocked(kCommercialPolicies[i].enumValue), kCommercialPolicies[i].enumValue);
			}
            SpawnEntry("SpecializationCommercialNone", ToolsModifierControl.IsUnlocked(DistrictPolicies.Types.Specialization), DistrictPolicies.Policies.None); // specialization none
        }
		else if (category == "DistrictSpecializationResidential")
		{
			for (int i = 0; i < kResidentialPolicies.Length; i++)
			{
				if (DistrictManager.instance.IsPolicyLoaded(kResidentialPolicies[i].enumValue))
                    SpawnEntry("Specialization" + kResidentialPolicies[i].enumName, ToolsModifierControl.IsUnlocked(DistrictPolicies.Types.Specialization) && ToolsModifierControl.IsUnlocked(kResidentialPolicies[i].enumValue), kResidentialPolicies[i].enumValue);
			}
            SpawnEntry("SpecializationResidentialNone", ToolsModifierControl.IsUnlocked(DistrictPolicies.Types.Specialization), DistrictPolicies.Policies.None); // specialization none
        }
		else if (category == "DistrictSpecializationOffice")
		{
			for (int i = 0; i < kOfficePolicies.Length; i++)
			{
				if (DistrictManager.instance.IsPolicyLoaded(kOfficePolicies[i].enumValue))
					SpawnEntry("Specialization" + kOfficePolicies[i].enumName, ToolsModifierControl.IsUnlocked(DistrictPolicies.Types.Specialization) && ToolsModifierControl.IsUnlocked(kOfficePolicies[i].enumValue), kOfficePolicies[i].enumValue);
			}
			SpawnEntry("SpecializationOfficeNone", ToolsModifierControl.IsUnlocked(DistrictPolicies.Types.Specialization), DistrictPolicies.Policies.None); // specialization none
        }
	}

    protected override void OnButtonClicked(UIComponent comp)
    {
		if (category == "DistrictSpecializationPaint")
		{
			var tool = ToolsModifierControl.SetTool<DistrictTool>();
			if (tool != null)
            {
                // Recovers the mode from the button's zOrder, relying on zOrder following spawn
                // order. With three modes, for example, the fifth paint button has zOrder 4, and 4
                // % 3 = 1 picks the second mode whichever area block it belongs to.
                tool.m_mode = kModes[comp.zOrder % kModes.Length].enumValue;

				// Paint buttons store a Feature, so this cast is valid only within this category.
				var feature = (UnlockManager.Feature)comp.objectUserData;
                // Each DLC area feature paints on the Parks layer with its own park type. The
                // plain Districts feature falls to the last branch, which sets only the layer.
                if (feature == UnlockManager.Feature.ParkAreas)
                {
                    tool.m_layer = DistrictTool.Layer.Parks;
                    tool.m_parkType = DistrictPark.ParkType.Generic;
                }
				else if (feature == UnlockManager.Feature.IndustryAreas)
                {
                    tool.m_layer = DistrictTool.Layer.Parks;
                    tool.m_parkType = DistrictPark.ParkType.Industry;
                }
				else if (feature == UnlockManager.Feature.CampusAreas)
                {
                    tool.m_layer = DistrictTool.Layer.Parks;
                    tool.m_parkType = DistrictPark.ParkType.GenericCampus;
                }
				else if (feature == UnlockManager.Feature.AirportAreas)
				{
					tool.m_layer = DistrictTool.Layer.Parks;
					tool.m_parkType = DistrictPark.ParkType.Airport;
				}
                else if (feature == UnlockManager.Feature.PedestrianZones)
                {
                    tool.m_layer = DistrictTool.Layer.Parks;
                    tool.m_parkType = DistrictPark.ParkType.PedestrianZone;
                }
				else
				{
					tool.m_layer = DistrictTool.Layer.Districts;
				}

				// Airport areas open their own option panel; all other paint buttons show the
				// district option panel.
				if (feature == UnlockManager.Feature.AirportAreas)
				{
					ShowAirportAreaOptionPanel();
				}
				else
				{
					ShowDistrictOptionPanel();
				}
            }
		}
		else if (category == "DistrictSpecializationIndustrial")
		{
			var policy = (DistrictPolicies.Policies)comp.objectUserData;
            var tool = ToolsModifierControl.SetTool<DistrictTool>();
            if (tool != null)
			{
                // Specialization painting hides the district option panel, works on both layers
                // and clears the park type.
                HideDistrictOptionPanel();
                tool.m_layer = DistrictTool.Layer.Both;
                tool.m_parkType = DistrictPark.ParkType.None;
			    // Policies.None marks the "None" button, so the mode becomes Unspecialize and
			    // m_specialization is set to Forest rather than None. The other three categories
			    // follow the same pattern with Leisure, Selfsufficient and Hightech.
			    if (policy != DistrictPolicies.Policies.None)
			    {
				    tool.m_mode = DistrictTool.Mode.Specialize;
				    tool.m_specialization = policy;
			    }
			    else
			    {
				    tool.m_mode = DistrictTool.Mode.Unspecialize;
				    tool.m_specialization = DistrictPolicies.Policies.Forest;
			    }
			}
		}
		else if (category == "DistrictSpecializationCommercial")
		{
			var policy = (DistrictPolicies.Policies)comp.objectUserData;
            var tool = ToolsModifierControl.SetTool<DistrictTool>();
            if (tool != null)
			{
                HideDistrictOptionPanel();
                tool.m_layer = DistrictTool.Layer.Both;
                tool.m_parkType = DistrictPark.ParkType.None;
			    if (policy != DistrictPolicies.Policies.None)
			    {
				    tool.m_mode = DistrictTool.Mode.Specialize;
				    tool.m_specialization = policy;
			    }
			    else
			    {
				    tool.m_mode = DistrictTool.Mode.Unspecialize;
				    tool.m_specialization = DistrictPolicies.Policies.Leisure;
			    }
			}
		}
		else if (category == "DistrictSpecializationResidential")
		{
			var policy = (DistrictPolicies.Policies)comp.objectUserData;
			var tool = ToolsModifierControl.SetTool<DistrictTool>();
			if (tool != null)
            {
                HideDistrictOptionPanel();
                tool.m_layer = DistrictTool.Layer.Both;
                tool.m_parkType = DistrictPark.ParkType.None;
				if (policy != DistrictPolicies.Policies.None)
				{
					tool.m_mode = DistrictTool.Mode.Specialize;
					tool.m_specialization = policy;
				}
				else
				{
					tool.m_mode = DistrictTool.Mode.Unspecialize;
					tool.m_specialization = DistrictPolicies.Policies.Selfsufficient;
				}
			}
		}
		else if (category == "DistrictSpecializationOffice")
		{
			var policy = (DistrictPolicies.Policies)comp.objectUserData;
			var tool = ToolsModifierControl.SetTool<DistrictTool>();
			if (tool != null)
            {
                HideDistrictOptionPanel();
                tool.m_layer = DistrictTool.Layer.Both;
                tool.m_parkType = DistrictPark.ParkType.None;
				if (policy != DistrictPolicies.Policies.None)
				{
					tool.m_mode = DistrictTool.Mode.Specialize;
					tool.m_specialization = policy;
				}
				else
				{
					tool.m_mode = DistrictTool.Mode.Unspecialize;
					tool.m_specialization = DistrictPolicies.Policies.Hightech;
				}
			}
		}
    }

	void SpawnEntryWithLandscapingTooltip(string name, bool enabled, UnlockManager.Feature feature)
    {
        // Scales dirtPrice by 65536 / 262144 * 512 / 100 = 1.28; a dirtPrice of 100 gives 128,
        // which FormatCubicCost then formats.
        float cost = TerrainManager.instance.m_properties.m_dirtPrice * 65536f / 262144f * 512f / 100f;
        var tooltip = TooltipHelper.Format(
            LocaleFormatter.Title, Locale.Get("DISTRICT_TITLE", name),
            LocaleFormatter.Sprite, name,
            LocaleFormatter.Text, Locale.Get("DISTRICT_DESC", name),
            LocaleFormatter.Locked, (!enabled).ToString(),
            LocaleFormatter.Cost, LocaleFormatter.FormatCubicCost(cost));
		// Unlock details are appended only when the UnlockManager singleton exists. Without it,
		// the tooltip holds only the title, sprite, description, lock state and cost.
		if (Singleton<UnlockManager>.exists)
		{
			MilestoneInfo milestone = null;
			if (feature != UnlockManager.Feature.None)
			{
				// Features index m_FeatureMilestones directly by their integer value. Feature.None
				// leaves the milestone null when it is passed to GetUnlockingInfo.
				milestone = Singleton<UnlockManager>.instance.m_properties.m_FeatureMilestones[(int)feature];
			}

			ToolsModifierControl.GetUnlockingInfo(milestone, out var unlockDesc, out var total, out var target, out var xpRequired, out var lockedInfo);
			var pops = TooltipHelper.Format(
				LocaleFormatter.LockedInfo, lockedInfo,
				LocaleFormatter.UnlockDesc, unlockDesc,
				LocaleFormatter.UnlockPopulationProgressText, xpRequired,
				LocaleFormatter.UnlockPopulationTarget, target,
				LocaleFormatter.UnlockPopulationCurrent, total);
			tooltip = TooltipHelper.Append(tooltip, pops);
		}


        // Differs from the SpawnEntry overload below only by the cost field and by using
        // landscapingTooltipBox. The feature stored here is read back by OnButtonClicked and
        // OnTooltipHover.
        var button = SpawnEntry(name, tooltip, "District" + name, null, landscapingTooltipBox, enabled);
        button.objectUserData = feature;
    }
    /// <summary>
    /// Spawns a paint button for an area feature. The title and description are localized by name,
    /// and the sprite is "District" plus the name.
    /// </summary>
    void SpawnEntry(string name, bool enabled, UnlockManager.Feature feature)
    {
        var tooltip = TooltipHelper.Format(
            LocaleFormatter.Title, Locale.Get("DISTRICT_TITLE", name),
            LocaleFormatter.Sprite, name,
            LocaleFormatter.Text, Locale.Get("DISTRICT_DESC", name),
            LocaleFormatter.Locked, (!enabled).ToString());
		if (Singleton<UnlockManager>.exists)
		{
			MilestoneInfo milestone = null;
			if (feature != UnlockManager.Feature.None)
            {
				milestone = Singleton<UnlockManager>.instance.m_properties.m_FeatureMilestones[(int)feature];
            }

			ToolsModifierControl.GetUnlockingInfo(milestone, out var unlockDesc, out var total, out var target, out var xpRequired, out var lockedInfo);
			var pops = TooltipHelper.Format(
                LocaleFormatter.LockedInfo, lockedInfo,
                LocaleFormatter.UnlockDesc, unlockDesc,
                LocaleFormatter.UnlockPopulationProgressText, xpRequired,
                LocaleFormatter.UnlockPopulationTarget, target,
                LocaleFormatter.UnlockPopulationCurrent, total);
            tooltip = TooltipHelper.Append(tooltip, pops);
		}

        var button = SpawnEntry(name, tooltip, "District" + name, null, tooltipBox, enabled);
        button.objectUserData = feature;
	}
    /// <summary>
    /// Spawns a specialization button with the same layout as the feature overload. Its milestone
    /// comes from the specialization table, and the button stores the policy.
    /// </summary>
    void SpawnEntry(string name, bool enabled, DistrictPolicies.Policies policy)
    {
        var tooltip = TooltipHelper.Format(
            LocaleFormatter.Title, Locale.Get("DISTRICT_TITLE", name),
            LocaleFormatter.Sprite, name,
            LocaleFormatter.Text, Locale.Get("DISTRICT_DESC", name),
            LocaleFormatter.Locked, (!enabled).ToString());
		if (Singleton<UnlockManager>.exists)
		{
			MilestoneInfo milestone = null;
			if (policy != DistrictPolicies.Policies.None)
			{
				// Masks the policy value to its low five bits, giving an index from 0 to 31; a
				// value of 37 gives 37 & 31 = 5.
				milestone = Singleton<UnlockManager>.instance.m_properties.m_SpecializationMilestones[(int)policy & 31];
			}

			ToolsModifierControl.GetUnlockingInfo(milestone, out var unlockDesc, out var total, out var target, out var xpRequired, out var lockedInfo);
			var pops = TooltipHelper.Format(
                LocaleFormatter.LockedInfo, lockedInfo,
                LocaleFormatter.UnlockDesc, unlockDesc,
                LocaleFormatter.UnlockPopulationProgressText, xpRequired,
                LocaleFormatter.UnlockPopulationTarget, target,
                LocaleFormatter.UnlockPopulationCurrent, total);
			tooltip = TooltipHelper.Append(tooltip, pops);
		}

        var button = SpawnEntry(name, tooltip, "District" + name, null, tooltipBox, enabled);
        button.objectUserData = policy;
    }

    public override void OnTooltipHover(UIComponent comp, UIMouseEventParameter p)
    {
		// Rebuilds the unlock fields of a visible tooltip on each hover, so the progress values
		// reflect the current state rather than those at spawn time.
		if (Singleton<UnlockManager>.exists)
		{
			var uIButton = p.source as UIButton;
			if (uIButton != null && uIButton.tooltipBox.isVisible)
			{
				MilestoneInfo milestone = null;
				// The category decides the cast, mirroring how RefreshPanel stored the value: a
				// Feature for paint buttons and a policy otherwise. The milestone lookups are the
				// same as at spawn.
				if (category == "DistrictSpecializationPaint")
				{
					var feature = (UnlockManager.Feature)uIButton.objectUserData;
					if (feature != UnlockManager.Feature.None)
					{
						milestone = Singleton<UnlockManager>.instance.m_properties.m_FeatureMilestones[(int)feature];
					}
				}
				else
				{
					var policy = (DistrictPolicies.Policies)uIButton.objectUserData;
					if (policy != DistrictPolicies.Policies.None)
					{
						milestone = Singleton<UnlockManager>.instance.m_properties.m_SpecializationMilestones[(int)policy & 31];
					}
				}

				ToolsModifierControl.GetUnlockingInfo(milestone, out var unlockDesc, out var total, out var target, out var xpRequired, out var lockedInfo);
				// Passes fresh values into the existing tooltip text through
				// TooltipHelper.Replace, then calls RefreshTooltip on the button.
				uIButton.tooltip = TooltipHelper.Replace(uIButton.tooltip,
					LocaleFormatter.UnlockDesc, unlockDesc,
					LocaleFormatter.Locked, lockedInfo,
					LocaleFormatter.LockedInfo, lockedInfo,
					LocaleFormatter.UnlockPopulationProgressText, xpRequired,
					LocaleFormatter.UnlockPopulationCurrent, total);
				uIButton.RefreshTooltip();
			}
		}
	}
}
