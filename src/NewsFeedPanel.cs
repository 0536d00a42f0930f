/*
 * Fetches a JSON news feed over HTTP and shows its entries as a carousel of images, one tab per
 * entry. Paging comes from the prev/next arrows, the mouse wheel, or a timer that advances on its
 * own and pauses while the pointer is over the panel. Awake wires the controls and starts the
 * first fetch. The GetRequest coroutine parses the response into NewsFeedContent, builds one
 * template panel per entry and calls SetPage. SetPage selects the image, retitles and enables the
 * clickable area, and fades the container in. m_CurrentFeedIndex is shared by paging, clicking and
 * OnTextureChanged, and the feed is fetched again on every locale change.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.PlatformServices;
using ColossalFramework.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


public class NewsFeedPanel : UICustomControl
{
	/// <summary>
	/// Holds one template panel per feed entry; its selectedIndex decides which image is visible.
	/// </summary>
	private UITabContainer m_imageContainer;

	private UIButton m_Prev;

	private UIButton m_Next;

    /// <summary>
    /// Button laid over the current image; it takes clicks and shows the entry title as its
    /// tooltip.
    /// </summary>
    private UIButton m_Link;

	public float m_switchInterval = 6f;

	/// <summary>
	/// Index of the entry on display; it survives refetches and is clamped to 0 when a new feed is
	/// shorter.
	/// </summary>
	private int m_CurrentFeedIndex;

	private NewsFeedContent m_NewsFeedContent;

	private UITemplateList<UIPanel> m_images;

	/// <summary>
	/// Countdown in seconds to the next automatic advance; it is reset on each switch and on every
	/// frame while hovered.
	/// </summary>
	private float m_timeToSwitch;

	private bool m_mouseOver;

    /// <summary>
    /// Wheel deltas are summed until they reach plus or minus 1, so small fractional steps still
    /// page once enough add up.
    /// </summary>
    private float m_AccumulatedMouseWheelDelta;

	/// <summary>
	/// RefreshFeed reads this on each call, so a value assigned later takes effect at the next
	/// locale change.
	/// </summary>
	public static string epicNewsFeedURL { get; set; }

	private void Awake()
	{
		m_imageContainer = Find<UITabContainer>("ImageContainer");
        m_Link = Find<UIButton>("ClickableArea");
		m_Prev = Find<UIButton>("Prev");
		m_Next = Find<UIButton>("Next");

		// Arrows stay hidden and the link disabled until a feed with entries has loaded.
		m_Prev.isVisible = false;
		m_Next.isVisible = false;
		m_Link.enabled = false;

		m_Link.eventClick += OnFeedClicked;
		m_Prev.eventClick += OnFeedPrev;
		m_Next.eventClick += OnFeedNext;
		m_Link.tooltip = Locale.Get("NEWSFEED_REFRESHING");

		// The coroutine runs synchronously only up to its first yield on the web request, so
		// m_images below is assigned before the response code uses it.
		RefreshFeed();

		LocaleManager.eventLocaleChanged += RefreshFeed;

		m_images = new UITemplateList<UIPanel>(m_imageContainer, "NewsFeedImagePanel");

		component.eventMouseEnter += OnMouseEnter;
		component.eventMouseLeave += OnMouseLeave;

		m_timeToSwitch = m_switchInterval;
        component.eventMouseWheel += OnContainerMouseWheel;
	}

	private void OnMouseLeave(UIComponent component, UIMouseEventParameter eventParam)
	{
		m_mouseOver = false;
	}

	private void OnMouseEnter(UIComponent component, UIMouseEventParameter eventParam)
	{
		m_mouseOver = true;
	}

    /// <summary>
    /// Example: deltas of 0.5 and then 0.5 reach 1 and page forward once; resetting to zero drops
    /// any excess beyond the threshold.
    /// </summary>
    public void OnContainerMouseWheel(UIComponent c, UIMouseEventParameter p)
    {
        m_AccumulatedMouseWheelDelta += p.wheelDelta;

        if (m_AccumulatedMouseWheelDelta <= -1)
        {
            OnFeedPrev(null, null);
            m_AccumulatedMouseWheelDelta = 0.0f;
        }
        else if (m_AccumulatedMouseWheelDelta >= 1)
        {
            OnFeedNext(null, null);
            m_AccumulatedMouseWheelDelta = 0.0f;
        }
    }

	/// <summary>
	/// The zero check comes before the decrement, so the switch happens on the frame after the
	/// countdown crosses zero.
	/// </summary>
	private void Update()
	{
		if (m_timeToSwitch <= 0f)
		{
			OnFeedNext(null, null);
			m_timeToSwitch = m_switchInterval;
		}

		if (m_mouseOver)
		{
			m_timeToSwitch = m_switchInterval;
		}
		else
		{
			m_timeToSwitch -= Time.deltaTime;
		}
	}

	/// <summary>
	/// Only the static locale event needs removing here.
	/// </summary>
	private void OnDestroy()
	{
		LocaleManager.eventLocaleChanged -= RefreshFeed;
	}

	private void OnFeedPrev(UIComponent comp, UIMouseEventParameter p)
	{
		if (m_NewsFeedContent != null && m_NewsFeedContent.Count > 0)
		{
            // C# % keeps the dividend's sign, so with 5 entries index 0 gives (0-1)%5 = -1, and
            // adding Count wraps it to 4.
            m_CurrentFeedIndex = (m_CurrentFeedIndex - 1) % m_NewsFeedContent.Count;
            if (m_CurrentFeedIndex < 0)
            {
                m_CurrentFeedIndex += m_NewsFeedContent.Count;
            }

			SetPage(m_CurrentFeedIndex);
		}
	}

	private void OnFeedNext(UIComponent comp, UIMouseEventParameter p)
	{
		if (m_NewsFeedContent != null && m_NewsFeedContent.Count > 0)
		{
            // Wraps the last entry back to the first, e.g. index 4 of 5 gives 0.
            m_CurrentFeedIndex = (m_CurrentFeedIndex + 1) % m_NewsFeedContent.Count;

			SetPage(m_CurrentFeedIndex);
		}
	}

	/// <summary>
	/// Opens the store overlay if the entry has a nonzero app ID, otherwise its url if one is set,
	/// after reporting the entry's title, target and 1-based position to PopsManager.
	/// </summary>
	private void OnFeedClicked(UIComponent comp, UIMouseEventParameter p)
	{
		if (m_NewsFeedContent[m_CurrentFeedIndex].steamAppID != 0)
		{
			Singleton<PopsManager>.instance.PromotionAction("main_menu_news_feed", m_NewsFeedContent[m_CurrentFeedIndex].title, m_NewsFeedContent[m_CurrentFeedIndex].steamAppID.ToString(), (m_CurrentFeedIndex + 1).ToString());
			PlatformService.ActivateGameOverlayToStore(m_NewsFeedContent[m_CurrentFeedIndex].steamAppID, OverlayToStoreFlag.AddToCartAndShow);
		}
		else if (!string.IsNullOrEmpty(m_NewsFeedContent[m_CurrentFeedIndex].url))
		{
			Singleton<PopsManager>.instance.PromotionAction("main_menu_news_feed", m_NewsFeedContent[m_CurrentFeedIndex].title, m_NewsFeedContent[m_CurrentFeedIndex].url, (m_CurrentFeedIndex + 1).ToString());
			FileSystemUtils.OpenURLInOverlayOrBrowser(m_NewsFeedContent[m_CurrentFeedIndex].url);
		}
	}

	private void SetPage(int index)
	{
        if (m_NewsFeedContent.Count >= 0 && index < m_NewsFeedContent.Count)
		{
            m_CurrentFeedIndex = index;

			m_Link.tooltip = m_NewsFeedContent[index].title;
			m_Link.tooltipBox.Hide();
			// Entries with neither an app ID nor a url leave the link disabled, so they cannot be
			// clicked.
			m_Link.isEnabled = (m_NewsFeedContent[index].steamAppID != 0 || !string.IsNullOrEmpty(m_NewsFeedContent[index].url));

			m_imageContainer.selectedIndex = index;

			// If the texture has not arrived yet, OnTextureChanged refits the area once it loads.
			FitClickableAreaToImage(index);

			// Each page change restarts the fade of the container's opacity from 0.1 up to 1.
			ValueAnimator.Animate("NewsFeedFading", delegate(float val)
			{
				m_imageContainer.opacity = val;
			}, new AnimatedFloat(0.1f, 1f, 0.6f));
		}
	}

	/// <summary>
	/// The image is scaled rather than filling its panel, so the button copies the image's absolute
	/// position and size to cover exactly it.
	/// </summary>
	private void FitClickableAreaToImage(int imageIndex)
	{
		UIUriSprite image = m_images.items[imageIndex].Find<UIUriSprite>("NewsFeedImage");

        m_Link.absolutePosition = image.absolutePosition;
        m_Link.width = image.width;
        m_Link.height = image.height;
	}

	private void RefreshFeed()
	{
		string uri = string.Empty;
		uri = epicNewsFeedURL;

        StartCoroutine(GetRequest(uri));
	}

    [System.Serializable]
    public class NewsFeedContent
    {
        [System.Serializable]
        public class Entry
        {
            public string title;
            public string url;
            public string img;
            public string timestamp;
            public string steamappid;

            public override string ToString()
            {
                return title + " " + url + " " + timestamp;
            }

            /// <summary>
            /// Parsed on every read; a missing, empty or non-numeric steamappid yields 0, which the
            /// panel treats as having no store page.
            /// </summary>
            public uint steamAppID
            {
                get
                {
                    uint appID = 0u;
                    UInt32.TryParse(steamappid, out appID);
                    return appID;
                }
            }
        }  

        public string result;
        public Entry[] entries;

        public static NewsFeedContent CreateFromJSON(string jsonString)
        {
            return JsonUtility.FromJson<NewsFeedContent>(jsonString);
        }

        /// <summary>
        /// Returns -1, not 0, when entries is absent.
        /// </summary>
        public int Count
        {
            get
            {
                if (entries != null)
                    return entries.Length;
                return -1;
            }
        }

        public Entry this[int id]
        {
            get
            {
                // There is no bounds check, so an out-of-range id throws from the array access.
                return entries[id];
            }
        }
    }

    IEnumerator GetRequest(string uri)
    {
        using (var webRequest = UnityWebRequest.Get(uri))
        {
            // On error only a log line is written, and the previous content, images and page
            // remain.
            yield return webRequest.Send();

            if (webRequest.isError)
            {
                Debug.LogError("Error loading news feed: " + webRequest.error);
            }
            else
            {
                m_NewsFeedContent = NewsFeedContent.CreateFromJSON(webRequest.downloadHandler.text);

                if(m_NewsFeedContent != null)
                {
                    m_images.SetItemCount(m_NewsFeedContent.Count);

                    for (int i = 0; i < m_NewsFeedContent.Count; i++)
                    {
                        // zOrder records the entry index, which OnTextureChanged compares with
                        // m_CurrentFeedIndex to detect the visible image.
                        m_images.items[i].zOrder = i;

                        UIUriSprite image = m_images.items[i].Find<UIUriSprite>("NewsFeedImage");

                        // Removing the handler before adding it keeps exactly one subscription on
                        // panels reused from an earlier fetch.
                        image.eventTextureChanged -= OnTextureChanged;
                        image.eventTextureChanged += OnTextureChanged;

                        if (!string.IsNullOrEmpty(m_NewsFeedContent.entries[i].img))
                        {
                            image.url = m_NewsFeedContent.entries[i].img;
                        }
                        else
                        {
                            image.url = string.Empty;
                        }
                    }

                    m_imageContainer.selectedIndex = -1;
                    m_Link.enabled = m_NewsFeedContent.Count > 0;

                    // A single entry has nothing to page to, so the arrows stay hidden.
                    if (m_NewsFeedContent.Count > 1)
                    {
                        ActivateArrows();
                    }

                    // m_CurrentFeedIndex is kept across refetches and goes back to the first entry
                    // if the new feed is shorter.
                    if (m_CurrentFeedIndex >= m_NewsFeedContent.Count)
                    {
                        m_CurrentFeedIndex = 0;
                    }
                    SetPage(m_CurrentFeedIndex);
                }
            }
        }
    }

	/// <summary>
	/// Fits the image inside its parent while keeping its aspect ratio. Example: a 400x200 parent
	/// and an 800x200 texture give scales 0.5 and 1, so the minimum 0.5 yields 400x100. A zero
	/// texture side leaves its scale at 0, which collapses the image.
	/// </summary>
	private void OnTextureChanged(UIComponent component, Texture texture)
	{
		UIComponent parent = component.parent;

		float widthScale = 0;
		float heightScale = 0;
		if (texture.width != 0)
			widthScale = parent.width / texture.width;
		if (texture.height != 0)
			heightScale = parent.height / texture.height;

		float scale = Mathf.Min(widthScale, heightScale);

		component.width = texture.width * scale;
		component.height = texture.height * scale;

		// Only the clickable area of the visible entry is refitted.
		if (parent.zOrder == m_CurrentFeedIndex)
		{
			FitClickableAreaToImage(m_CurrentFeedIndex);
		}
	}

	private void ActivateArrows()
	{
		m_Prev.isVisible = true;
		m_Next.isVisible = true;
	}
}
