/*
 * Builds the main-menu list of downloadable content from the serialized m_DLCs entries. Each item
 * shows the entry's name, a clipped description, its icon, a type badge and an owned or buy state,
 * and items react to hover and click. Start moves unowned entries to the front, creates one
 * template item per entry, then fills the items. RefreshList runs again when the locale changes
 * and whenever Update sees the owned bit masks differ from the cached ones. Hovering an item
 * expands it and halts the timed auto-scroll, which Update otherwise starts after each idle
 * interval.
 */
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using ColossalFramework;

public class DLCPanelNew : UICustomControl
{
	/// <summary>
	/// Template name whose peeked instance height sets the auto-scroll distance in Update; InitList
	/// creates its items from the same name written as a literal.
	/// </summary>
	private static readonly string kMainMenuDLCItem = "MainMenuDLCItem";

	private UIScrollablePanel m_scrollablePanel;

	private UIPanel m_titleBar;

	public UITextureAtlas m_atlas;

	/// <summary>
	/// Real-time stamp of the last auto-scroll start; Update keeps it at the current time while the
	/// pointer is over an item, so scrolling resumes only a full m_autoScrollInterval seconds after
	/// the pointer leaves.
	/// </summary>
	private float m_lastScrollStartTime;

	public int m_autoScrollInterval = 20;

	public int m_scrollThisManyItems = 1;

	public float m_scrollTime = 2f;

	public EasingType m_easingType = EasingType.CubicEaseInOut;

	/// <summary>
	/// Set by the item enter and leave handlers; Update only auto-scrolls while this is false.
	/// </summary>
	private bool m_mouseOver;

	/// <summary>
	/// Owned masks as of the last refresh; Update compares fresh masks against these every frame to
	/// notice ownership changes.
	/// </summary>
	private SteamHelper.ExpansionBitMask m_CachedExpansionMask;

	private SteamHelper.ModderPackBitMask m_CachedModderPackMask;

	private SteamHelper.RadioBitMask m_CachedRadioMask;

	[HideInInspector]
	public List<DLC> m_DLCs;

	/// <summary>
	/// Collapsed item height; both hover animations interpolate between this and an expanded
	/// height.
	/// </summary>
	private readonly int kItemDefaultHeight = 57;

	private UIScrollablePanel m_scrollContainer;

	private UITemplateList<UIPanel> m_itemList;

	[Serializable]
	public class DLC
	{
		public string m_name;

		public string m_icon;

		public string m_dlcEnumName;

		public DLCType m_dlcType;

		/// <summary>
		/// Stores the enum by name so it serializes as text; an empty name is first replaced with
		/// None, and a name that is not a member of SteamHelper.DLC makes Enum.Parse throw.
		/// </summary>
		public SteamHelper.DLC dlc
		{
			get
			{
				if (string.IsNullOrEmpty(this.m_dlcEnumName))
				{
					this.m_dlcEnumName = SteamHelper.DLC.None.ToString();
				}
				return (SteamHelper.DLC)Enum.Parse(typeof(SteamHelper.DLC), this.m_dlcEnumName);
			}
			set
			{
		      this.m_dlcEnumName = value.ToString();
			}
    	}

		public override string ToString()
		{
			return string.Format("{0}: {1} ({2})", new object[]
			{
				this.m_dlcType,
				this.m_name,
				this.m_dlcEnumName
			});
		}
	}

	public enum DLCType
	{
		None,
		Expansion,
		ModderPack,
		RadioStation
	}

	private void Start()
	{
		// Order matters here: sorting must come before InitList, because each item's click handler
		// and its objectUserData index are bound to list positions when the items are created.
		this.m_scrollablePanel = base.Find<UIScrollablePanel>("ScrollablePanel");
		this.m_titleBar = base.Find<UIPanel>("TitleBar");
		this.m_lastScrollStartTime = Time.realtimeSinceStartup;
		SortNonOwnedDLCFirst();
		InitList();
		RefreshList();
		// The masks are cached after the first refresh, so Update refreshes again only on a later
		// change.
		m_CachedExpansionMask = SteamHelper.GetOwnedExpansionMask();
		m_CachedModderPackMask = SteamHelper.GetOwnedModderPackMask();
		m_CachedRadioMask = SteamHelper.GetOwnedRadioMask();
	}

	private void InitList()
	{
		this.m_scrollContainer = base.Find<UIScrollablePanel>("ScrollablePanel");
		this.m_itemList = new UITemplateList<UIPanel>(m_scrollContainer, "MainMenuDLCItem");
		// One template item is created per entry, and item i is bound to m_DLCs[i].
		this.m_itemList.SetItemCount(m_DLCs.Count);
		int i = 0;
		foreach (DLC dlc in m_DLCs)
		{
			UIButton button = (UIButton)this.m_itemList.items[i].Find<UIButton>("ClickableArea");
			// The handler captures this iteration's entry, so each button buys its own DLC.
			button.eventClick += delegate (UIComponent c, UIMouseEventParameter p) {
				this.OnDLCBuyButtonClicked(dlc.dlc);
			};
			// The stored position is how the hover handlers find the entry again.
			m_itemList.items[i].objectUserData = i;
			this.m_itemList.items[i].eventMouseEnter += OnMouseEnter;
			this.m_itemList.items[i].eventMouseLeave += OnMouseLeave;
			i++;
		}
	}

	private void OnMouseEnter(UIComponent c, UIMouseEventParameter param)
	{
		if (c.objectUserData != null)
		{
			int index = (int)c.objectUserData;
			string name = this.m_DLCs[index].m_name;
			string animationName = "Animation" + name;

			var clickableArea = c.Find<UIButton>("ClickableArea");
			var descrLong = c.Find<UILabel>("DLCDescriptionLong");
			var descrShort = c.Find<UILabel>("DLCDescription");
			

			// Expanded height is the long description's height plus 40 units; e.g. a 120-unit
			// label grows the item from 57 to 160.
			var maxHeight = (float)descrLong.height + 40f;

			// Bottom edge of the visible scroll area, taken once before the animation starts.
			float scrollablePBottom = m_scrollablePanel.absolutePosition.y + m_scrollablePanel.height;

			ValueAnimator.Animate(animationName, delegate (float val)
			{
				c.height = Mathf.Lerp( kItemDefaultHeight, maxHeight, val);
				clickableArea.height = Mathf.Lerp(kItemDefaultHeight, maxHeight, val);
				descrLong.opacity = val;
				descrShort.opacity = 1 - val;
				// On each frame where the growing item's bottom passes the visible bottom, the
				// panel scrolls down by the overshoot, keeping the expanded item in view.
				float diffY = (clickableArea.absolutePosition.y + clickableArea.height) - scrollablePBottom;

				if(diffY > 0)
				{
					m_scrollablePanel.scrollPosition += new Vector2(0, diffY);
				}
			}, new AnimatedFloat(0f, 1f, 1f, EasingType.CubicEaseOut), delegate ()
			{
		
			});

			var button2 = clickableArea.Find<UIButton>("ClickableAreaBorder");
			StartHoverEffect(button2);
		}

		m_mouseOver = true;

		// Stops any auto-scroll in progress so the list doesn't move under the pointer.
		if (ValueAnimator.IsAnimating("DLCPanelScroll"))
			ValueAnimator.Cancel("DLCPanelScroll");
	}

	/// <summary>
	/// Pulses the border's opacity between 0.4 and 0.9, taking 0.65 s each way, using two named
	/// animations. A new call cancels a running up phase first. The down phase starts the next up
	/// phase only when no "DLCHoverEffect" is already running.
	/// </summary>
	void StartHoverEffect(UIButton button)
	{
		float maxOpacity = 0.9f;
		float minOpacity = 0.4f;
		float time = 0.65f;

		if (ValueAnimator.IsAnimating("DLCHoverEffect"))
			ValueAnimator.Cancel("DLCHoverEffect");

		ValueAnimator.Animate("DLCHoverEffect", delegate (float val)
		{
			button.opacity = val;
		}, new AnimatedFloat(minOpacity, maxOpacity, time, EasingType.CubicEaseInOut), delegate ()
		{
			ValueAnimator.Animate("DLCHoverEffect2", delegate (float val)
			{
				button.opacity = val;
			}, new AnimatedFloat(maxOpacity, minOpacity, time, EasingType.CubicEaseInOut), delegate ()
			{
				if (!ValueAnimator.IsAnimating("DLCHoverEffect"))
				{
					this.StartHoverEffect(button);
				}
			});
		});
	}


	private void OnMouseLeave(UIComponent c, UIMouseEventParameter param)
	{
		if (c.objectUserData != null)
		{
			int index = (int)c.objectUserData;
			string name = this.m_DLCs[index].m_name;
			string animationName = "Animation" + name;

			var clickableArea = c.Find<UIButton>("ClickableArea");
			var descrLong = c.Find<UILabel>("DLCDescriptionLong");
			var descrShort = c.Find<UILabel>("DLCDescription");
			
			// Collapses from the item's present height, so leaving mid-expansion shrinks from the
			// partial height; the value runs from 1 to 0, mapping that height down to 57.
			var maxHeight = (float)c.height;

			ValueAnimator.Animate(animationName, delegate (float val)
			{
				c.height = Mathf.Lerp(kItemDefaultHeight, maxHeight, val);
				clickableArea.height = Mathf.Lerp(kItemDefaultHeight, maxHeight, val);
				descrLong.opacity = val;
				descrShort.opacity = 1 - val;
			}, new AnimatedFloat(1f, 0f, 1f, EasingType.CubicEaseOut), delegate ()
			{
	
			});
		}

		m_mouseOver = false;
	}

	/// <summary>
	/// Fills every item from its entry in list order, and then sets the title tooltip from the
	/// owned count.
	/// </summary>
	private void RefreshList()
	{
		int i = 0;
		int ownedCounter = 0;

		foreach (DLC dlc in this.m_DLCs)
		{
			this.m_itemList.items[i].Find<UILabel>("DLCName").text = Locale.Get("DLC_NAME", dlc.m_name);

			var descriptionLabel = this.m_itemList.items[i].Find<UILabel>("DLCDescription");
			string originalDescription = Locale.Get("DLC_DESCRIPTION", dlc.m_name);
			// Keeps the unclipped text for the long description, since originalDescription is
			// clipped below.
			string description = originalDescription;
			using (var m_renderedText = descriptionLabel.ObtainRenderer())
			{
				// Character widths come in pixels; dividing by this factor turns them into UI
				// units that can be compared with the label width.
				var num = descriptionLabel.GetUIView().PixelsToUnits();
				float[] characters = m_renderedText.GetCharacterWidths(originalDescription);
				var endPixelPosOfDots = 0f;
				for (int j = 0; j < characters.Length; j++)
				{
					endPixelPosOfDots += characters[j] / num;
					// When the running width first exceeds the label width at character j, the
					// first j−3 characters are kept and "..." is appended; e.g. an overflow at j =
					// 40 keeps 37 characters plus the dots. Text that fits is left whole.
					if (endPixelPosOfDots > descriptionLabel.width)
					{
						// An overflow within the first three characters leaves only the "...".
						originalDescription = originalDescription.Substring(0, Mathf.Max(0, j - 3)) + "...";
						break;
					}
				}
			}
			descriptionLabel.text = originalDescription;

			this.m_itemList.items[i].Find<UISprite>("IconSprite").spriteName = dlc.m_icon;

			// Owned entries are counted for the title tooltip.
			var isOwned = SteamHelper.IsDLCOwned(dlc.dlc);
			if(isOwned)
			{
				ownedCounter++;
			}

			// Free status picks the button sprite and the status text key.
			var isFree = IsFreeDLC(dlc.dlc);

			this.m_itemList.items[i].Find<UISprite>("OwnedCheck").isVisible = isOwned;
			this.m_itemList.items[i].Find<UIPanel>("OwnedBackground").isVisible = isOwned;

			var buyButton = this.m_itemList.items[i].Find<UISprite>("BuyButton");
			buyButton.isVisible = !isOwned;
			buyButton.spriteName = isFree ? "DLCBuyButtonFree" : "DLCBuyButton";

			var typeSprite = this.m_itemList.items[i].Find<UISprite>("TypeSprite");
			typeSprite.spriteName = DLCTypeToSpriteName(dlc.m_dlcType);
			// DLCTypeToSpriteName returns a non-empty name for each type, so the badge shows for
			// every entry.
			typeSprite.isVisible = !String.IsNullOrEmpty(typeSprite.spriteName);

			// Owned takes precedence, then free, then the plain not-owned text.
			string additionalDescription = isOwned ? "DLCTEXT_OWNED" : (isFree ? "DLCTEXT_NOTOWNED_FREE" : "DLCTEXT_NOTOWNED");

			// The status line follows two blank lines, with the localized type name as its format
			// argument.
			description += Environment.NewLine + Environment.NewLine + Environment.NewLine + LocaleFormatter.FormatGeneric(additionalDescription, new object[] { LocalizeDLCType(dlc.m_dlcType) });

			var descriptionLabelLong = this.m_itemList.items[i].Find<UILabel>("DLCDescriptionLong");
			descriptionLabelLong.text = description;
			// Starts hidden; the hover animation fades it in while fading the short description
			// out.
			descriptionLabelLong.opacity = 0f;

			i++;
		}

		// Passes the owned and total counts, e.g. 5 and 12.
		this.m_titleBar.tooltip = LocaleFormatter.FormatGeneric("DLCOWNED_TITLETOOLTIP", new object[] { ownedCounter, m_DLCs.Count });
	}

	private bool IsFreeDLC(SteamHelper.DLC dlc)
	{
		// Only these three entries get the free buy-button sprite and free status text.
		return (dlc == SteamHelper.DLC.Christmas || dlc == SteamHelper.DLC.OrientalBuildings || dlc == SteamHelper.DLC.Football);
	}

	/// <summary>
	/// Stable reorder: e.g. [owned A, unowned B, owned C, unowned D] becomes [B, A, C, D] at i = 1,
	/// then [B, D, A, C] at i = 3. Each group keeps its relative order. Index 0 needs no move.
	/// </summary>
	private void SortNonOwnedDLCFirst()
	{
		for (int i = 1; i < this.m_DLCs.Count; i++)
		{
			if (!SteamHelper.IsDLCOwned(this.m_DLCs[i].dlc))
			{
				this.MoveToTop(i);
			}
		}
	}

	/// <summary>
	/// Moves the entry at itemIndex up to the position of the first owned entry before it and
	/// shifts the entries in between down by one. If no earlier entry is owned, the entry stays
	/// where it is.
	/// </summary>
	private void MoveToTop(int itemIndex)
	{
		DLC DlcToMove = this.m_DLCs[itemIndex];
		int targetIndex = itemIndex;
		for (int i = 0; i < itemIndex; i++)
		{
			bool owned = SteamHelper.IsDLCOwned(this.m_DLCs[i].dlc);
			if (owned)
			{
				targetIndex = i;
				break;
			}
		}
		for (int j = itemIndex; j > targetIndex; j--)
		{
			this.m_DLCs[j] = this.m_DLCs[j - 1];
		}
		this.m_DLCs[targetIndex] = DlcToMove;
	}

	/// <summary>
	/// Both None and Expansion fall through to the chirper badge.
	/// </summary>
	public static string DLCTypeToSpriteName(DLCType dlcType)
	{
		if (dlcType == DLCType.ModderPack)
		{
			return "DLCTypeModderpack";
		}
		else if (dlcType == DLCType.RadioStation)
		{
			return "DLCTypeRadio";
		}

		return "DLCTypeChirper";
	}

	/// <summary>
	/// None is labelled as an expansion, like Expansion itself.
	/// </summary>
	public static string LocalizeDLCType(DLCType dlcType)
	{
		if (dlcType == DLCType.ModderPack)
		{
			return Locale.Get("DLCTYPE_MODDERPACK");
		}
		else if (dlcType == DLCType.RadioStation)
		{
			return Locale.Get("DLCTYPE_RADIOSTATION");
		}

		return Locale.Get("DLCTYPE_EXPANSION");
	}

	/// <summary>
	/// These lookups scan in list order and return the first match, or an empty string when no
	/// entry has that DLC.
	/// </summary>
	public string FindLocalizedDLCName(SteamHelper.DLC dlc)
	{
		for (int i = 0; i < m_DLCs.Count; i++)
		{
			if (this.m_DLCs[i].dlc == dlc)
			{
				return Locale.Get("DLC_NAME", this.m_DLCs[i].m_name);
			}
		}
		return string.Empty;
	}

	public string FindSpriteNameByDLC(SteamHelper.DLC dlc)
	{
		for (int i = 0; i < m_DLCs.Count; i++)
		{
			if (this.m_DLCs[i].dlc == dlc)
			{
				return this.m_DLCs[i].m_icon;
			}
		}
		return string.Empty;
	}

	public string FindDLCName(SteamHelper.DLC dlc)
	{
		for (int i = 0; i < m_DLCs.Count; i++)
		{
			if (this.m_DLCs[i].dlc == dlc)
			{
				return this.m_DLCs[i].m_name;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns the position in the current, sorted order, or −1 when the DLC isn't listed.
	/// </summary>
	public int FindDLCIndex(SteamHelper.DLC dlc)
	{
		int index = 0;
		foreach (DLC dlcItem in this.m_DLCs)
		{
			if(dlcItem.dlc == dlc)
			{
				return index;
			}
			index++;
		}
		return -1;
	}

	private void OnEnable()
	{
		// Subscribed only while enabled, so a disabled panel doesn't refresh on locale changes.
		LocaleManager.eventLocaleChanged += new LocaleManager.LocaleChangedHandler(this.OnLocaleChanged);
	}

	private void OnDisable()
	{
		LocaleManager.eventLocaleChanged -= new LocaleManager.LocaleChangedHandler(this.OnLocaleChanged);
	}

	private void OnLocaleChanged()
	{
		this.RefreshList();
	}

	private void OnDLCBuyButtonClicked(SteamHelper.DLC dlc)
	{

		// One-based display position for the promotion event; an entry not in the list reports 0.
		int index = this.FindDLCIndex(dlc) + 1;
		// The DLC's numeric enum value is sent as its id.
		string dlcId = ((int)dlc).ToString();

		Singleton<PopsManager>.instance.PromotionAction("main_menu_buy_dlc", PopsTelemetryEventFormatting.GetDlcName(dlc), dlcId, index.ToString());
		EpicSDK.instance.PurchaseDLC(dlc);
	}

	private void Update()
	{
		if (!m_mouseOver)
		{

			// Auto-scroll starts only after the list has been idle for m_autoScrollInterval
			// seconds of real time.
			if ((Time.realtimeSinceStartup - m_lastScrollStartTime) > m_autoScrollInterval)
			{
				var item = UITemplateManager.Peek(kMainMenuDLCItem);

				if (!ValueAnimator.IsAnimating("DLCPanelScroll"))
				{
					// Scrolls down from the current position by the template item height times
					// m_scrollThisManyItems, over m_scrollTime seconds; e.g. a 57-unit item and a
					// count of 1 move the list 57 units.
					ValueAnimator.Animate("DLCPanelScroll", delegate (float val)
					{
						if (m_scrollContainer != null)
						{
							m_scrollContainer.scrollPosition = new Vector2(m_scrollContainer.scrollPosition.x, val);
						}

					}, new AnimatedFloat(m_scrollContainer.scrollPosition.y, m_scrollContainer.scrollPosition.y + item.height * m_scrollThisManyItems, m_scrollTime, m_easingType));
					// The timer is reset only when a scroll actually starts, not while one is
					// already running.
					m_lastScrollStartTime = Time.realtimeSinceStartup;
				}
			}

		}
		else
		{
			// While the pointer is over an item, the idle timer keeps restarting.
			m_lastScrollStartTime = Time.realtimeSinceStartup;
		}

		// Polled every frame, so a purchase made while the menu is open refreshes the items
		// without any other trigger.
		var expansionMask = SteamHelper.GetOwnedExpansionMask();
		var modderpackMask = SteamHelper.GetOwnedModderPackMask();
		var radioMask = SteamHelper.GetOwnedRadioMask();

		if(expansionMask != m_CachedExpansionMask || modderpackMask != m_CachedModderPackMask || radioMask != m_CachedRadioMask)
		{
			m_CachedExpansionMask = expansionMask;
			m_CachedModderPackMask = modderpackMask;
			m_CachedRadioMask = radioMask;

			// DLCs changed
			RefreshList();
		}

	}

}
