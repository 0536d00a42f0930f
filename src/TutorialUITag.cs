/*
 * Finds the UI component a tutorial should point at for the component this tag is attached to, and
 * reports that component's world position. If the attached component is hidden or scrolled out of
 * view, the `target` getter walks up the parent chain. On the way it swaps in a scrollbar button
 * that would bring the item into view, or the tab that shows a hidden page. A tag on any component
 * along the chain can redirect that walk through `m_ParentOverride`. `position` caches the last
 * position it found so that a value is still available when no target can be resolved.
 */
using ColossalFramework.UI;
using UnityEngine;

public class TutorialUITag : MonoTutorialTag
{
	/// <summary>
	/// Two floats count as equal when they are exactly equal or differ by less than 0.001.
	/// </summary>
	private bool IsEqual(float a, float b)
	{
		return a == b || Mathf.Abs(a - b) < 0.001f;
	}

	private bool IsNotEqual(float a, float b)
	{
		return a != b && !(Mathf.Abs(a - b) < 0.001f);
	}

	/// <summary>
	/// A strict comparison that ignores differences under 0.001. For example, a = -0.0005 against b
	/// = 0 is not "lesser", so a child overhanging its panel by that little is not treated as
	/// clipped.
	/// </summary>
	private bool LesserThan(float a, float b)
	{
		return this.IsNotEqual(a, b) && a < b;
	}

	private bool GreaterThan(float a, float b)
	{
		return this.IsNotEqual(a, b) && a > b;
	}

	/// <summary>
	/// Reports clipping only for a visible `UIScrollablePanel` parent with `clipChildren` set.
	/// `dir` collects one flag for each edge that the child's rectangle, in the parent's local
	/// coordinates, crosses. For example, a child at x = -20 with width 50 inside a parent 200 wide
	/// gets only `Left`.
	/// </summary>
	private bool IsClipped(UIComponent next, UIComponent parent, out TutorialUITag.ClipDirection dir)
	{
		dir = 0;
		if (parent == null || parent == next)
		{
			return false;
		}
		UIScrollablePanel uiscrollablePanel = parent as UIScrollablePanel;
		if (uiscrollablePanel != null && uiscrollablePanel.clipChildren && uiscrollablePanel.isVisible)
		{
			if (this.LesserThan(next.relativePosition.x, 0f))
			{
				dir |= TutorialUITag.ClipDirection.Left;
			}
			if (this.GreaterThan(next.relativePosition.x + next.size.x, parent.size.x))
			{
				dir |= TutorialUITag.ClipDirection.Right;
			}
			if (this.LesserThan(next.relativePosition.y, 0f))
			{
				dir |= TutorialUITag.ClipDirection.Top;
			}
			if (this.GreaterThan(next.relativePosition.y + next.size.y, parent.size.y))
			{
				dir |= TutorialUITag.ClipDirection.Bottom;
			}
			return dir != 0;
		}
		return false;
	}

	public UIComponent finalTarget
	{
		get
		{
			return this.m_Target;
		}
	}

	public override bool isDynamic
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Returns null when the walk runs past the root without finding a visible, unclipped
	/// component.
	/// </summary>
	public UIComponent target
	{
		get
		{
			UIComponent uicomponent = this.m_Target;
			while (uicomponent != null)
			{
				TutorialUITag.ClipDirection clipDirection;
				TutorialUITag component = uicomponent.GetComponent<TutorialUITag>();
				// A tag on the current component can replace its real parent for both the clipping
				// test and the next step of the walk.
				UIComponent parent = ((component != null && component.m_ParentOverride != null) ? component.m_ParentOverride : uicomponent.parent);
				bool clipped = this.IsClipped(uicomponent, parent, out clipDirection);
				if (uicomponent.isVisible && !clipped)
				{
					return uicomponent;
				}
				UITabContainer uitabContainer = parent as UITabContainer;
				if (uicomponent.isVisible && clipped)
				{
					// `clipped` can only be true when `IsClipped` saw a `UIScrollablePanel`, so
					// this cast succeeds here.
					UIScrollablePanel uiscrollablePanel = parent as UIScrollablePanel;
					bool hasHorizontalScrollbar = uiscrollablePanel.horizontalScrollbar != null;
					bool hasVerticalScrollbar = uiscrollablePanel.verticalScrollbar != null;
					// Only the first flagged direction whose scrollbar exists is used, checked in
					// the order Left, Right, Top, Bottom. The scrollbar's arrow button is
					// preferred over the scrollbar itself.
					if ((clipDirection & TutorialUITag.ClipDirection.Left) != 0 && hasHorizontalScrollbar)
					{
						uicomponent = ((uiscrollablePanel.horizontalScrollbar.decrementButton != null) ? uiscrollablePanel.horizontalScrollbar.decrementButton : uiscrollablePanel.horizontalScrollbar);
					}
					else if ((clipDirection & TutorialUITag.ClipDirection.Right) != 0 && hasHorizontalScrollbar)
					{
						uicomponent = ((uiscrollablePanel.horizontalScrollbar.incrementButton != null) ? uiscrollablePanel.horizontalScrollbar.incrementButton : uiscrollablePanel.horizontalScrollbar);
					}
					else if ((clipDirection & TutorialUITag.ClipDirection.Top) != 0 && hasVerticalScrollbar)
					{
						uicomponent = ((uiscrollablePanel.verticalScrollbar.decrementButton != null) ? uiscrollablePanel.verticalScrollbar.decrementButton : uiscrollablePanel.verticalScrollbar);
					}
					else if ((clipDirection & TutorialUITag.ClipDirection.Bottom) != 0 && hasVerticalScrollbar)
					{
						uicomponent = ((uiscrollablePanel.verticalScrollbar.incrementButton != null) ? uiscrollablePanel.verticalScrollbar.incrementButton : uiscrollablePanel.verticalScrollbar);
					}
					else
					{
						uicomponent = parent;
					}
				}
				else if (uitabContainer != null)
				{
					// A hidden page inside a tab container is replaced by the tabstrip button at
					// the page's `zOrder`, used as the tab index.
					UITabstrip owner = uitabContainer.owner;
					uicomponent = owner.tabs[uicomponent.zOrder];
				}
				else
				{
					uicomponent = parent;
				}
			}
			return null;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		this.m_Target = base.GetComponent<UIComponent>();
	}

	public override Vector3 position
	{
		get
		{
			UIComponent target = this.target;
			if (target == null)
			{
				return this.m_LastKnownPosition;
			}
			// Stores the position on every successful lookup. Until the first one succeeds, the
			// cached value is the default `Vector3`.
			return this.m_LastKnownPosition = target.transform.position;
		}
	}

	public UIComponent m_ParentOverride;

	private UIComponent m_Target;

	private Vector3 m_LastKnownPosition;

	private const float kEpsilon = 0.001f;

	/// <summary>
	/// Single-bit values so that several clipped edges can be combined into one value with bitwise
	/// OR.
	/// </summary>
	private enum ClipDirection
	{
		Top = 1,
		Bottom,
		Right = 4,
		Left = 8
	}
}
