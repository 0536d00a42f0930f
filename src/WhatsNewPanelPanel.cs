/*
 * Runs a modal "what's new" dialog that pages through a tab container of panels and keeps a
 * carousel of logos in step with the selected tab. It also records in saved settings which version
 * the player dismissed. Paging changes the tab container's index first, then mirrors it into
 * selectedLogoIndex and refetches the current panel, so the tab index, logo index and
 * m_currentWhatsNewPanel stay aligned. Show stores a callback that Hide fires once the fade-out
 * ends. Any of these sets m_hasBeenTouched, which stops automatic paging: a mouse press on the
 * dialog, an arrow or A/D key, or the wheel over the panels.
 */
using UnityEngine;
using ICities;
using ColossalFramework;
using ColossalFramework.UI;

public class WhatsNewPanelPanel: UICustomControl {

	/// <summary>
	/// Compared with the saved last-seen version. Raising it shows the dialog again to players who
	/// dismissed an earlier one.
	/// </summary>
	public int m_versionNumber = 5;

	public float m_timePerPage = 5.5f;

	public float m_interpSpeed = 0.18f;

	/// <summary>
	/// Unselected logos sit at m_minSize and the selected one grows to m_maxSize; CalculatePosition
	/// depends on this layout.
	/// </summary>
	public Vector2 m_minSize = new Vector2(96, 21);
	public Vector2 m_maxSize = new Vector2(287, 64);

	UICheckBox m_dontShowAgain;

	bool m_hasBeenTouched = false;

	float m_accumulatedMouseWheelDelta = 0f;

	WhatsNewPanel m_currentWhatsNewPanel;
	UITabContainer m_tabContainer;
	int wnpCount;

	UIScrollablePanel m_logoContainer;

	int m_selectedIndex;

	UIButton m_prevPanel;
	UIButton m_nextPanel;

	float m_accumulatedLogoScrollMouseWheelDelta = 0f;

	UIView.ModalPoppedReturnCallback m_callback;


	#region LogoButton

	/// <summary>
	/// A new index shrinks the old logo, grows the new one and scrolls the carousel to centre it.
	/// An out-of-range index leaves m_selectedIndex unchanged but still re-centres on the current
	/// logo.
	/// </summary>
	public int selectedLogoIndex {
		get {
			return m_selectedIndex;
		}
		set {
			if (m_selectedIndex != value) {

				UIComponent previousSelected = (m_selectedIndex >= 0 && m_selectedIndex < m_logoContainer.childCount)
                    ? m_logoContainer.components[m_selectedIndex]
                    : null;

				if (previousSelected != null) {
					ValueAnimator.Animate("WNPLogo" + m_selectedIndex, (float val) => {
						if (previousSelected != null) {
							previousSelected.size = Vector2.Lerp(m_minSize, m_maxSize, val);
						}
					}, new AnimatedFloat(1, 0, m_interpSpeed));
				}

				UIComponent newSelected = (value >= 0 && value < m_logoContainer.childCount)
                    ? m_logoContainer.components[value]
                    : null;

				if (newSelected != null) {
					m_selectedIndex = value;
					m_prevPanel.isEnabled = (m_selectedIndex > 0);
					m_nextPanel.isEnabled = (m_selectedIndex < (m_logoContainer.childCount - 1));

					ValueAnimator.Animate("WNPLogo" + m_selectedIndex, (float val) => {
						if (newSelected != null) {
							newSelected.size = Vector2.Lerp(m_minSize, m_maxSize, val);
						}
					}, new AnimatedFloat(0, 1, m_interpSpeed));
				}

				ValueAnimator.Animate("Select", (float val) => {
					m_logoContainer.scrollPosition = new Vector2(val, 0);
				}, new AnimatedFloat(m_logoContainer.scrollPosition.x, CalculatePosition(m_selectedIndex) - m_logoContainer.size.x * 0.5f, m_interpSpeed));
			}
		}
	}

	float CalculatePosition(int index) {
		// Finds the centre offset of a logo: every earlier logo is at minimum width and the
		// selected one is at maximum width. With padding 0, index 2 gives 2*96 + 287*0.5 = 335.5.
		return (m_minSize.x + m_logoContainer.autoLayoutPadding.horizontal) * index + (m_maxSize.x + m_logoContainer.autoLayoutPadding.horizontal) * 0.5f;
	}

	public void InitCarousel() {
		foreach (UIComponent logo in m_logoContainer.components) {
			logo.size = m_minSize;
		}
		m_logoContainer.components[0].size = m_maxSize;

		int defaultIndex = 0;

		if (m_selectedIndex != defaultIndex) {
			UIComponent previousSelected = (m_selectedIndex >= 0 && m_selectedIndex < m_logoContainer.childCount)
                ? m_logoContainer.components[m_selectedIndex]
                : null;

			if (previousSelected != null) {
				previousSelected.size = m_minSize;
			}
		}

		UIComponent defaultSelected = (defaultIndex >= 0 && defaultIndex < m_logoContainer.childCount)
            ? m_logoContainer.components[defaultIndex]
            : null;

		if (defaultSelected != null) {
			m_selectedIndex = defaultIndex;
			m_prevPanel.isEnabled = (m_selectedIndex > 0);
			m_nextPanel.isEnabled = (m_selectedIndex < (m_logoContainer.childCount - 1));

			defaultSelected.size = m_maxSize;
			m_logoContainer.scrollPosition = new Vector2(CalculatePosition(m_selectedIndex) - m_logoContainer.size.x * 0.5f, 0);
		}
	}

	public void OnContainerMouseWheel(UIComponent c, UIMouseEventParameter p) {
		m_accumulatedLogoScrollMouseWheelDelta += p.wheelDelta;

		// Downward (negative) wheel moves to the next panel and upward to the previous one. For
		// example, deltas of -0.4 then -0.7 add up to -1.1 and page forward once before resetting
		// to 0.
		if (m_accumulatedLogoScrollMouseWheelDelta <= -1f)
		{
			OnNextPanel();
			m_accumulatedLogoScrollMouseWheelDelta = 0f;
		}
		else if (m_accumulatedLogoScrollMouseWheelDelta >= 1f)
		{
			OnPrevPanel();
			m_accumulatedLogoScrollMouseWheelDelta = 0f;
		}

	}



	#endregion

	private void Awake()
	{
		m_dontShowAgain = Find<UICheckBox>("StopBotheringMe");
		// Any click on the dialog counts as user interaction and ends automatic paging in
		// AutoSelectNext.
		component.eventMouseDown += delegate(UIComponent c, UIMouseEventParameter e) {
			m_hasBeenTouched = true;
		};

		m_tabContainer = Find<UITabContainer>("PanelsContainer");
		m_tabContainer.selectedIndex = 0;
		wnpCount = m_tabContainer.components.Count;

		// Must come after selectedIndex is set to 0, because the lookup returns the first visible
		// tab.
		m_currentWhatsNewPanel = GetCurrentWhatsNewPanel();

		m_tabContainer.eventMouseWheel += OnMouseWheeled;

		m_logoContainer = Find<UIScrollablePanel>("CarouselContainer");
		m_logoContainer.eventMouseWheel += OnContainerMouseWheel;

		m_prevPanel = Find<UIButton>("PrevPanel");
		m_nextPanel = Find<UIButton>("NextPanel");

		InitCarousel();
	}
		
	/// <summary>
	/// Returns the WhatsNewPanel of the first visible tab. It logs an error and returns null if
	/// that tab has none or no tab is visible.
	/// </summary>
	WhatsNewPanel GetCurrentWhatsNewPanel()
	{
		if (m_tabContainer.selectedIndex == -1) {
			m_tabContainer.selectedIndex = 0;
		}

		foreach(UIComponent tab in m_tabContainer.components)
		{
			if(tab.isVisible)
			{
				WhatsNewPanel panel = tab.GetComponent<WhatsNewPanel>();
				if(panel == null)
				{
					Debug.LogError("Something went wrong with finding the What's New Panel.");
				}
				return panel;
			}
		}
		Debug.LogError("Could not find current What's New Panel.");
		return null;
	}

	void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
	{
        if (!p.used)
        {
            if (p.keycode == KeyCode.Escape)
            {
                Hide();
                p.Use();
            }
			else if(p.keycode == KeyCode.Return)
            {
                OnGotItButton();
                p.Use();
            }
            else if (p.keycode == KeyCode.RightArrow || p.keycode == KeyCode.D)
            {
                m_currentWhatsNewPanel.SelectNextTab();
                p.Use();
                m_hasBeenTouched = true;
            }
            else if (p.keycode == KeyCode.LeftArrow || p.keycode == KeyCode.A)
            {
                m_currentWhatsNewPanel.SelectPreviousTab();
                p.Use();
                m_hasBeenTouched = true;
            }
        }
    }

	public void Show(UIView.ModalPoppedReturnCallback callback)
	{
		m_callback = callback;

		component.isVisible = true;
		// The "don't show again" box appears only when ShouldShow is true, and calling ShouldShow
		// may also write settings.
		m_dontShowAgain.isVisible = ShouldShow();

		ValueAnimator.Animate("WhatsNewPanelFadeIn", delegate (float val) {
			component.opacity = val;
		}, new AnimatedFloat(0, 1, 0.2f), delegate {
			component.Focus();
		});
	}

	public void Hide(float fadeTime = 0.2f)
	{
		ValueAnimator.Animate("WhatsNewPanelFadeOut", delegate (float val) {
			component.opacity = val;
		}, new AnimatedFloat(1, 0, fadeTime), delegate {
			component.isVisible = false;
			if(m_callback != null)
			{
				m_callback (component, 0);
			}
		});
	}

	public void OnGotItButton()
	{
		if(m_dontShowAgain.isChecked)
		{
			SavedInt latestSeenWhatsNewPanelVersion = new SavedInt(Settings.latestSeenWhatsNewPanelVersion, Settings.gameSettingsFile, 0);
			// Saving the current version keeps ShouldShow false until m_versionNumber rises or the
			// owned expansions change.
			latestSeenWhatsNewPanelVersion.value = m_versionNumber;
		}

		Hide();
	}

	public bool ShouldShow()
	{
		var seenVersion = new SavedInt(Settings.latestSeenWhatsNewPanelVersion, Settings.gameSettingsFile, 0);
		var seenDLCMask = new SavedInt(Settings.latestSeenWhatsNewPanelDLCBitmask, Settings.gameSettingsFile, 0);

		var cdlc = SteamHelper.GetOwnedExpansionMask();

		// A change in owned expansions resets the seen version to 0 and stores the new mask. The
		// dialog then reappears after, for example, a new expansion is bought.
		if ((int)cdlc != seenDLCMask.value)
		{
			seenVersion.value = 0;
			seenDLCMask.value = (int)cdlc;
		}

		return seenVersion.value < m_versionNumber;
	}

	void AutoSelectNext()
	{
		if (component.isVisible && !m_hasBeenTouched)
		{
			m_currentWhatsNewPanel.SelectNextTab();
		}
		else
		{
			// CancelInvoke stops every pending Invoke on this behaviour, so automatic paging ends
			// once the dialog is hidden or touched.
			CancelInvoke();
		}
	}

	public void OnMouseWheeled(UIComponent c, UIMouseEventParameter p)
	{
		m_accumulatedMouseWheelDelta += p.wheelDelta;

		if (m_accumulatedMouseWheelDelta <= -1f)
		{
			m_currentWhatsNewPanel.SelectNextTab();
			m_hasBeenTouched = true;
			m_accumulatedMouseWheelDelta = 0f;
		}
		else if (m_accumulatedMouseWheelDelta >= 1f)
		{
			m_currentWhatsNewPanel.SelectPreviousTab();
			m_hasBeenTouched = true;
			m_accumulatedMouseWheelDelta = 0f;
		}
	}

    public void OnNextPanel()
	{
		// Wraps around: with 3 panels, index 2 goes back to 0, and OnPrevPanel wraps 0 to 2.
		if (m_tabContainer.selectedIndex >= wnpCount - 1) {
			m_tabContainer.selectedIndex = 0;
		} else {
			m_tabContainer.selectedIndex ++;
		}
        selectedLogoIndex = m_tabContainer.selectedIndex;
        // Refetched after the tab changes so that key and wheel paging act on the newly shown
        // panel.
        m_currentWhatsNewPanel = GetCurrentWhatsNewPanel();
    }

    public void OnPrevPanel()
	{
		if (m_tabContainer.selectedIndex <= 0) {
			m_tabContainer.selectedIndex = wnpCount - 1;
		} else {
			m_tabContainer.selectedIndex --;
		}
        selectedLogoIndex = m_tabContainer.selectedIndex;
        m_currentWhatsNewPanel = GetCurrentWhatsNewPanel();
    }

}
