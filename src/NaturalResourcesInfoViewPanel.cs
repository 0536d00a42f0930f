/*
 * Lists unlocked and used amounts of oil, ore, forest and fertile land. Start caches an Amount and
 * a Used label from each Entry panel. The first UpdatePanel after loading completes colours the
 * legend swatches and entry sprites from the resource colour table. Every call then queries the
 * manager's totals, rescales forest and fertile land, caps used at the amount and writes localized
 * text.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class NaturalResourcesInfoViewPanel : InfoViewPanel
{
	private UILabel m_OilAmount;

	private UILabel m_OilUsed;

	private UILabel m_OreAmount;

	private UILabel m_OreUsed;

	private UILabel m_ForestAmount;

	private UILabel m_ForestUsed;

	private UILabel m_FertileLandAmount;

	private UILabel m_FertileLandUsed;

	private bool m_initialized;

	protected override void Start()
	{
		base.Start();
		UIPanel oilEntry = base.Find<UIPanel>("EntryOil");
		this.m_OilAmount = oilEntry.Find<UILabel>("Amount");
		this.m_OilUsed = oilEntry.Find<UILabel>("Used");
		UIPanel oreEntry = base.Find<UIPanel>("EntryOre");
		this.m_OreAmount = oreEntry.Find<UILabel>("Amount");
		this.m_OreUsed = oreEntry.Find<UILabel>("Used");
		UIPanel forestEntry = base.Find<UIPanel>("EntryForest");
		this.m_ForestAmount = forestEntry.Find<UILabel>("Amount");
		this.m_ForestUsed = forestEntry.Find<UILabel>("Used");
		UIPanel fertileLandEntry = base.Find<UIPanel>("EntryFertileLand");
		this.m_FertileLandAmount = fertileLandEntry.Find<UILabel>("Amount");
		this.m_FertileLandUsed = fertileLandEntry.Find<UILabel>("Used");
	}

	/// <summary>
	/// Replaces only the RGB: the sprite's current opacity becomes the alpha, so the entry keeps
	/// its transparency.
	/// </summary>
	private void SetSpriteColor(UIComponent entry, Color col)
	{
		UISlicedSprite sprite = entry.Find<UISlicedSprite>("Sprite");
		col.a = sprite.opacity;
		sprite.color = col;
	}

	protected override void UpdatePanel()
	{
		if (!this.m_initialized)
		{
			if (Singleton<LoadingManager>.exists && !Singleton<LoadingManager>.instance.m_loadingComplete)
			{
				return;
			}
			UIPanel oilEntry = base.Find<UIPanel>("EntryOil");
			UIPanel oreEntry = base.Find<UIPanel>("EntryOre");
			UIPanel forestEntry = base.Find<UIPanel>("EntryForest");
			UIPanel fertileLandEntry = base.Find<UIPanel>("EntryFertileLand");
			UISprite oilColor = base.Find<UISprite>("OilColor");
			UISprite oreColor = base.Find<UISprite>("OreColor");
			UISprite forestColor = base.Find<UISprite>("ForestColor");
			UISprite fertileLandColor = base.Find<UISprite>("FertileLandColor");
			if (Singleton<NaturalResourceManager>.exists)
			{
				// The SetSpriteColor calls below read these swatch colours back, so these
				// assignments must come first.
				oilColor.color = Singleton<NaturalResourceManager>.instance.m_properties.m_resourceColors[2];
				oreColor.color = Singleton<NaturalResourceManager>.instance.m_properties.m_resourceColors[0];
				forestColor.color = Singleton<NaturalResourceManager>.instance.m_properties.m_resourceColors[4];
				fertileLandColor.color = Singleton<NaturalResourceManager>.instance.m_properties.m_resourceColors[3];
				this.SetSpriteColor(oilEntry, oilColor.color);
				this.SetSpriteColor(oreEntry, oreColor.color);
				this.SetSpriteColor(forestEntry, forestColor.color);
				this.SetSpriteColor(fertileLandEntry, fertileLandColor.color);
			}
			// Set even when NaturalResourceManager is absent, so the colours are then never
			// applied.
			this.m_initialized = true;
		}
		uint oilAmount = 0u;
		uint oreAmount = 0u;
		uint forestAmount = 0u;
		uint fertileLandAmount = 0u;
		uint otherAmount = 0u;
		// The manager fills ore before oil, so the out-argument order here differs from the label
		// order and must stay as written.
		Singleton<NaturalResourceManager>.instance.CalculateUnlockedResources(out oreAmount, out oilAmount, out forestAmount, out fertileLandAmount, out otherAmount);
		uint oilUsed = 0u;
		uint oreUsed = 0u;
		uint forestUsed = 0u;
		uint fertileLandUsed = 0u;
		Singleton<NaturalResourceManager>.instance.CalculateUsedResources(out oreUsed, out oilUsed, out forestUsed, out fertileLandUsed);
		// Only forest and fertile land are rescaled; oil and ore are shown raw.
		float forestScale = 0.1116728f;
		float fertileLandScale = 0.00044669118f;
		float fertileLandUsedScale = 0.0039999997f;
		// CeilToInt rounds up, so any nonzero amount shows at least 1; e.g. 100 forest units give
		// 11.17, shown as 12.
		forestAmount = (uint)Mathf.CeilToInt((float)forestAmount * forestScale);
		// Forest used is not scaled, only capped at the scaled amount. Fertile used gets its own
		// factor first, e.g. 1000 becomes 4, and is then capped.
		forestUsed = Math.Min(forestAmount, forestUsed);
		fertileLandAmount = (uint)Mathf.CeilToInt((float)fertileLandAmount * fertileLandScale);
		fertileLandUsed = (uint)Mathf.CeilToInt((float)fertileLandUsed * fertileLandUsedScale);
		fertileLandUsed = Math.Min(fertileLandAmount, fertileLandUsed);
		// SafeFormat inserts each figure into its localized pattern.
		this.m_OilAmount.text = StringUtils.SafeFormat(Locale.Get("INFO_RES_OILAMOUNT"), oilAmount);
		this.m_OreAmount.text = StringUtils.SafeFormat(Locale.Get("INFO_RES_OREAMOUNT"), oreAmount);
		this.m_ForestAmount.text = StringUtils.SafeFormat(Locale.Get("INFO_RES_FORESTAMOUNT"), forestAmount);
		this.m_FertileLandAmount.text = StringUtils.SafeFormat(Locale.Get("INFO_RES_FERTILELANDAMOUNT"), fertileLandAmount);
		this.m_OilUsed.text = StringUtils.SafeFormat(Locale.Get("INFO_RES_OILUSED"), oilUsed);
		this.m_OreUsed.text = StringUtils.SafeFormat(Locale.Get("INFO_RES_OREUSED"), oreUsed);
		this.m_ForestUsed.text = StringUtils.SafeFormat(Locale.Get("INFO_RES_FORESTUSED"), forestUsed);
		this.m_FertileLandUsed.text = StringUtils.SafeFormat(Locale.Get("INFO_RES_FERTILELANDUSED"), fertileLandUsed);
	}
}
