/*
 * Pages a horizontal strip of items one step at a time, where the step count is the number of
 * starting positions that fit the visible window. Steps change through the arrow buttons, the
 * mouse wheel and a repeating timer that wraps back to the first step. Each change animates
 * scrollPosition.x under one named animation. Arrow enabled states follow the actual scroll
 * position, and timer steps are skipped while the pointer is over the blocking panel or the
 * component is disabled.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.PlatformServices;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;

public class DLCScrollPanel : UICustomControl
{

	public UIScrollablePanel m_scrollPanel;

	public UIPanel m_autoScrollBlockingPanel;

	public UIButton m_next;

	public UIButton m_previous;

	/// <summary>
	/// Number of items that fit in the view at once; Start derives the step count from it.
	/// </summary>
	public int m_visibleItems;

	public float m_autoScrollInterval = 5f;

	public string m_animationName = "ScrollStep";

	private int m_scrollSteps;

	private float m_scrollStepDistance;

	private bool m_arrowsAvailable;

	private bool m_canAutoScroll;

	/// <summary>
	/// Seconds of animation per step moved: 0.4 while auto-scrolling is allowed, 0.1 while the
	/// pointer is over the blocking panel.
	/// </summary>
	private readonly float m_autoScrollInterpSpeed = 0.4f;

	private readonly float m_manualScrollInterpSpeed = 0.1f;

	/// <summary>
	/// Wheel movement left over after whole steps are taken, so small deltas add up.
	/// </summary>
	private float m_accumulatedMouseWheelDelta;

	/// <summary>
	/// The requested step, which can be ahead of the actual position while an animation runs.
	/// </summary>
	private int m_targetStep;

	/// <summary>
	/// The getter returns the target, so repeated clicks add up. The setter clamps the value to
	/// 0..m_scrollSteps−1 and animates from the present offset to step × m_scrollStepDistance.
	/// Duration scales with the distance from the actual step: e.g. actual 1, new 4, auto mode
	/// gives 3 × 0.4 = 1.2 s.
	/// </summary>
	private int currentScrollStep
	{
		get
		{
			return m_targetStep;
		}
		set
		{
			
			m_targetStep = Mathf.Clamp(value, 0, m_scrollSteps - 1);

			int stepDelta = Mathf.Abs(currentActualScrollStep - value);

			int newStepInt = Mathf.Clamp(value, 0, m_scrollSteps - 1);

			float origin = m_scrollPanel.scrollPosition.x;
			float target = newStepInt * m_scrollStepDistance;
			float timeInterpolation = m_canAutoScroll ? m_autoScrollInterpSpeed * stepDelta : m_manualScrollInterpSpeed * stepDelta;

			if (ValueAnimator.IsAnimating(m_animationName))
			{
				ValueAnimator.Cancel(m_animationName);
			}

			ValueAnimator.Animate(m_animationName, delegate (float val)
			{
				m_scrollPanel.scrollPosition = new Vector2(val, 0f);
				RefreshArrows();

			}, new AnimatedFloat(origin, target, timeInterpolation));
		}
	}

	/// <summary>
	/// Rounds the current offset divided by the step distance to the nearest step, clamped to the
	/// valid range.
	/// </summary>
	private int currentActualScrollStep
	{
		get
		{
			float pos = m_scrollPanel.scrollPosition.x;
			pos = pos / m_scrollStepDistance;

			var step = Mathf.Clamp(Mathf.RoundToInt(pos), 0, m_scrollSteps - 1);
			return step;
		}
	}

	private void RefreshArrows()
	{
		var step = currentActualScrollStep;

		m_previous.isEnabled = step > 0;
		m_next.isEnabled = step < m_scrollSteps - 1;
	}

	private void Awake()
	{
		this.m_next.eventClick += new MouseEventHandler(this.OnNext);
		this.m_previous.eventClick += new MouseEventHandler(this.OnPrev);

		m_scrollPanel.eventScrollPositionChanged += OnScrolled;
		m_scrollPanel.eventMouseWheel += new MouseEventHandler(this.OnMouseWheeled);

		m_autoScrollBlockingPanel.eventMouseEnter += OnMouseEntered;
		m_autoScrollBlockingPanel.eventMouseLeave += OnMouseLeft;
	}

	private void OnScrolled(UIComponent comp, Vector2 v)
	{
		RefreshArrows();
	}

	private void Start()
	{
		RefreshArrowAvailability();

		int items = 0;

		foreach (var component in m_scrollPanel.components)
		{
			if (component.isVisible)
			{
				items++;
			}
		}

		// E.g. 7 visible children with m_visibleItems 3 give 5 steps, and the step distance is
		// then (content width − panel width) / 4. One step or fewer leaves nothing to scroll.
		m_scrollSteps = (items - m_visibleItems) + 1;
		
		if (m_scrollSteps > 1)
		{
			var contentSize = m_scrollPanel.CalculateViewSize();
			m_scrollStepDistance = (contentSize.x - m_scrollPanel.width) / (m_scrollSteps - 1);
		}
		else
		{
			m_scrollStepDistance = 0;
		}
		
		RefreshArrows();

		// Fires every interval, but AutoScroll acts only when arrows are available and
		// auto-scrolling is allowed.
		InvokeRepeating("AutoScroll", m_autoScrollInterval, m_autoScrollInterval);
	}

	private void RefreshArrowAvailability()
	{
		
		// Arrows are shown only when the content is more than 6 units wider than the panel.
		m_arrowsAvailable = m_scrollPanel.CalculateViewSize().x > (float)(m_scrollPanel.width + 6);
		m_next.isVisible = m_arrowsAvailable;
		m_previous.isVisible = m_arrowsAvailable;
	}

	private void OnNext(UIComponent comp, UIMouseEventParameter p)
	{
		currentScrollStep++;
	}

	private void OnPrev(UIComponent comp, UIMouseEventParameter p)
	{
		currentScrollStep--;
	}

	private void OnEnable()
	{
  		EnableAutoscrolling();
  	}

  	private void OnDisable()
  	{
  		DisableAutoscrolling();
  	}

	private void OnMouseEntered(UIComponent comp, UIMouseEventParameter p)
	{
		DisableAutoscrolling();
	}

	private void OnMouseLeft(UIComponent comp, UIMouseEventParameter p)
	{
  		EnableAutoscrolling();
  	}

	private void EnableAutoscrolling()
	{
		m_canAutoScroll = true;
	}

	private void DisableAutoscrolling()
	{
		m_canAutoScroll = false;
	}
	
	public void OnMouseWheeled(UIComponent c, UIMouseEventParameter p)
	{
		m_accumulatedMouseWheelDelta += p.wheelDelta;

		// Negative deltas advance and positive ones go back, one step per whole unit; e.g. −2.5
		// takes two steps forward and keeps −0.5.
		while (m_accumulatedMouseWheelDelta <= -1f)
		{
			currentScrollStep = currentScrollStep + 1;
			m_accumulatedMouseWheelDelta++;
		}
		while (m_accumulatedMouseWheelDelta >= 1f)
		{
			currentScrollStep = currentScrollStep - 1;
			m_accumulatedMouseWheelDelta--;
		}
	}

	private void AutoScroll()
	{
		if (m_arrowsAvailable && m_canAutoScroll)
		{
			// From the last step it wraps to the first.
			if (currentScrollStep >= m_scrollSteps - 1)
			{
				currentScrollStep = 0;
			}
			else
			{
				currentScrollStep = currentScrollStep + 1;
			}
		}
	}
}
