/*
 * Pulses a sprite by animating it between its base width and that width times m_targetScale while
 * the component is visible. Each half's completion callback starts the other half. When the
 * component is hidden, the chain ends at the next half and clears m_isAnimating, and OnVisChanged
 * restarts it on showing.
 */
using UnityEngine;
using ColossalFramework;
using ColossalFramework.UI;

public class NotificationAnimator : UICustomControl{

	public UISprite m_sprite;

	public float m_animationTime = 1f;

	public float m_targetScale = 0.7f;

	/// <summary>
	/// Width taken in Awake; both sides are animated from it, e.g. 40 shrinks to 28 at a scale of
	/// 0.7.
	/// </summary>
	private float m_baseSize;

	private bool m_isAnimating;

	private void Awake(){
		this.m_baseSize = this.m_sprite.size.x;
		this.component.eventVisibilityChanged += new PropertyChangedEventHandler<bool>(this.OnVisChanged);
		this.m_isAnimating = true;
		this.StartAnim();
	}

	private void OnVisChanged(UIComponent component, bool visible){
		// The flag check keeps a second animation chain from starting while one is already
		// running.
		if (visible && !this.m_isAnimating){
			this.m_isAnimating = true;
			this.StartAnim();
		}
	}

	private void StartAnim(){
		if (this.component.isVisible){
			ValueAnimator.Animate(delegate(float val)
			{
				if (m_sprite != null)
				{
					m_sprite.size = new Vector2(val, val);
				}
			}, new AnimatedFloat(this.m_baseSize, this.m_baseSize * this.m_targetScale, this.m_animationTime), new System.Action(this.StartAnim2));
		}
		else{
			this.m_isAnimating = false;
		}
	}

	private void StartAnim2(){
		if (this.component.isVisible){
			ValueAnimator.Animate(delegate(float val)
			{
				if (m_sprite != null)
				{
					m_sprite.size = new Vector2(val, val);
				}
			}, new AnimatedFloat(this.m_baseSize * this.m_targetScale, this.m_baseSize, this.m_animationTime), new System.Action(this.StartAnim));
		}
		else{
			this.m_isAnimating = false;
		}
	}
}
