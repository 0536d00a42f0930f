/*
 * Fills a scrolling main-menu panel with workshop item ads and keeps a mods button showing the
 * enabled and total mod counts. Awake starts a workshop query unless dontInitialize is set; in
 * that case it shows a disabled label and turns the behaviour off. Each completed query result
 * adds one ad built from a template, with a truncated title and tags, a preview image, a rating
 * bar and a click handler. Update spins the loading sprite and, while auto-scroll is on, scrolls
 * the list down by one ad height per interval.
 */
using System.Collections;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.IO;
using ColossalFramework.PlatformServices;
using ColossalFramework.UI;
using UnityEngine;
using ColossalFramework.Plugins;
using ColossalFramework.Globalization;

public class WorkshopAdPanel : UICustomControl {

	private UIButton m_workshopButton;

	private UILabel m_workshopName;
	private UISprite m_workshopLogo;
	
	private static readonly string kWorkshopAdTemplate = "WorkshopAdTemplate";

	/// <summary>
	/// Set before Awake to leave the panel disabled and skip the workshop query.
	/// </summary>
	internal static bool dontInitialize;

	/// <summary>
	/// Realtime of the query or of the last auto-scroll. The next scroll fires once more than
	/// m_AutoScrollInterval seconds have passed since this time.
	/// </summary>
	float m_LastTime;

	public bool m_AutoScroll = true;
	public int m_AutoScrollInterval = 20;
	public EasingType m_EasingType = EasingType.QuadraticEaseIn;

	UIScrollablePanel m_ScrollContainer;

	public UIButton m_ModsButton;
	UILabel m_DisabledLabel;
	UITextureSprite m_RefreshingSprite;

	private void Awake()
	{
		component.Hide();

		m_workshopButton = Find<UIButton>("WorkshopButton");
		m_workshopName = Find<UILabel>("WorkshopName");
		m_workshopLogo = Find<UISprite>("WorkshopLogo");
		m_RefreshingSprite = Find<UITextureSprite>("LoadingWorkshopItems");
		m_RefreshingSprite.Show();

		m_DisabledLabel = Find<UILabel>("DisabledLabel");

		SetModsString();

		if (dontInitialize)
		{
			m_RefreshingSprite.isVisible = false;
			m_DisabledLabel.isVisible = true;

			component.isEnabled = false;
			// Disabling the behaviour stops Update from running, so there is no spinner or
			// auto-scroll. Returning here also skips finding the scroll container.
			this.enabled = false;
			return;
		}
		else
		{
			m_DisabledLabel.isVisible = false;

			PlatformService.workshop.QueryItems();
			// Starts the auto-scroll clock, so the first scroll comes m_AutoScrollInterval seconds
			// (20 by default) after the query.
			m_LastTime = Time.realtimeSinceStartup;
		}

		m_ScrollContainer = Find<UIScrollablePanel>("Container");

		m_workshopButton.isVisible = false;
		m_workshopLogo.isVisible = false;
		m_workshopName.localeID = "MAINMENU_WORKSHOP";
	}

	void SetModsString()
	{
		m_ModsButton.text = LocaleFormatter.FormatGeneric("MOD_ENABLED_STATUS", new object[]
	    {
	        PluginManager.instance.enabledModCount,
	        PluginManager.instance.modCount
	    });
	}

	void OnPluginsChanged()
	{
		SetModsString();
	}

	void OnLocaleChanged()
	{
		SetModsString();
	}

	void OnEnable()
	{
		PlatformService.workshop.eventUGCQueryCompleted += OnQueryCompleted;

		PluginManager.instance.eventPluginsChanged += OnPluginsChanged;
		PluginManager.instance.eventPluginsStateChanged += OnPluginsChanged;
		LocaleManager.eventLocaleChanged += OnLocaleChanged;
	}

	void OnDisable()
	{
		PlatformService.workshop.eventUGCQueryCompleted -= OnQueryCompleted;

		PluginManager.instance.eventPluginsChanged -= OnPluginsChanged;
		PluginManager.instance.eventPluginsStateChanged -= OnPluginsChanged;
		LocaleManager.eventLocaleChanged -= OnLocaleChanged;
	}

	/// <summary>
	/// Coroutine used for ads without a preview texture. It polls the request each frame while
	/// spinning the loading sprite at 245 degrees per second, then loads the image into the sprite
	/// and hides the spinner.
	/// </summary>
	static IEnumerator FetchPreviewFromURL(string url, UITextureSprite sprite, UITextureSprite loading)
    {
        WWW www = new WWW(url);
		while (!www.isDone)
        {
			loading.transform.Rotate(Vector3.back, 245f * Time.deltaTime);
            yield return 0;
        }
        
        Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
        www.LoadImageIntoTexture(texture);

        sprite.texture = texture;
		loading.Hide();
	}

	void OnQueryCompleted(UGCDetails result, bool ioError)
	{
		// The panel-wide spinner hides on the first completed result, whatever its outcome.
		m_RefreshingSprite.Hide();
		try
		{
			if (result.result == Result.OK)
			{
				UIComponent ad = m_ScrollContainer.AttachUIComponent(UITemplateManager.GetAsGameObject(kWorkshopAdTemplate));

				string title = result.title;
				string tags = result.tags;

				UILabel titleLabel = ad.Find<UILabel>("Title");

				using (UIFontRenderer renderer = titleLabel.ObtainRenderer())
				{
					float pixelRatio = titleLabel.GetUIView().PixelsToUnits();

					float[] widths = renderer.GetCharacterWidths(title);
					float lineSize = 0;
					// Truncates to fit the label width with "..." appended; an overflow within the
					// first three characters leaves only the "...".
					for (int i = 0; i < widths.Length; i++)
					{
						lineSize += widths[i] / pixelRatio;
						if (lineSize > titleLabel.width)
						{
							title = title.Substring(0, Mathf.Max(0, i - 3)) + "...";
							break;
						}
					}

					// Tags get the same cut, measured against the title label's width. For
					// example, an overflow at character 10 keeps the first 7 characters and
					// appends "...".
					widths = renderer.GetCharacterWidths(tags);
					lineSize = 0;
					for (int i = 0; i < widths.Length; i++)
					{
						lineSize += widths[i] / pixelRatio;
						if (lineSize > titleLabel.width)
						{
							tags = tags.Substring(0, Mathf.Max(0, i - 3)) + "...";
							break;
						}
					}
				}

				// Title and tags share one label, with the tags on a second line inside a colour
				// tag.
				titleLabel.text = title + System.Environment.NewLine + "<color #50869a>" + tags + "</color>";

				UITextureSprite image = ad.Find<UITextureSprite>("Image");

				UITextureSprite loading = ad.Find<UITextureSprite>("LoadingImage");

				// A texture delivered with the result is used at once; otherwise the preview
				// downloads asynchronously.
				if (result.image != null)
				{
					loading.Hide();
					result.image.wrapMode = TextureWrapMode.Clamp;
					image.texture = result.image;
				}
				else
				{
					loading.Show();
					StartCoroutine(FetchPreviewFromURL(result.imageURL, image, loading));
				}

				UIProgressBar rating = ad.Find<UIProgressBar>("Rating");
				// A negative score hides the rating bar.
				rating.isVisible = (result.score >= 0);
				rating.value = result.score;

				ad.Find<UIButton>("ClickableArea").eventClick += (component, param) =>
				{
					if (PlatformService.IsOverlayEnabled()) {

		                // Records the click with the ad's 1-based position, taken from its
		                // parent's zOrder, before opening the overlay.
		                PopsManager.instance.PromotionAction("main_menu_mods", result.title.ToString(), result.publishedFileId.ToString(), (component.parent.zOrder + 1).ToString());

						PlatformService.ActivateGameOverlayToWorkshopItem(result.publishedFileId);
		            }
				};
			}
			else
			{
				CODebugBase<LogChannel>.Warn(LogChannel.Core, "Workshop item: " + result.publishedFileId + " error: " + result.result);
			}
		}
		catch(System.Exception ex)
		{
			CODebugBase<LogChannel>.Error(LogChannel.Core, ex.ToString());
		}
	}

	public void OpenWorkshopInSteam()
	{
        if (PlatformService.IsOverlayEnabled())
        {
            PlatformService.ActivateGameOverlay(GameOverlayDialog.Mods);
        }
	}

	void Update()
	{
		if (m_RefreshingSprite.isVisible)
		{
			m_RefreshingSprite.transform.Rotate(Vector3.back, 245f * Time.deltaTime);
		}

		// Each scroll animates from the current y offset down one template height over 2 seconds.
		// If the previous scroll is still running, the timer is not reset and the scroll is
		// retried on the next frame.
		if(m_AutoScroll && Time.realtimeSinceStartup - m_LastTime > m_AutoScrollInterval)
		{
			var template = UITemplateManager.Peek(kWorkshopAdTemplate);
			if (!ValueAnimator.IsAnimating("WorkshopScroll"))
			{
				ValueAnimator.Animate("WorkshopScroll", delegate (float val){
					if (m_ScrollContainer != null)
					{
						m_ScrollContainer.scrollPosition = new Vector2(m_ScrollContainer.scrollPosition.x, val);
					}
				}, new AnimatedFloat(m_ScrollContainer.scrollPosition.y, m_ScrollContainer.scrollPosition.y + template.height, 2f, m_EasingType));
				m_LastTime = Time.realtimeSinceStartup;
			}
		}
	}
}
