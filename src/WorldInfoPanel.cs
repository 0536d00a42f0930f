using ColossalFramework.UI;

/// <summary>
/// Base of the panels that show one selected thing of the city (InstanceID). While visible the
/// panel refreshes its bindings every frame.
/// </summary>
public class WorldInfoPanel : UICustomControl
{
	protected InstanceID m_InstanceID;

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
		if (base.component.isVisible)
		{
			UpdateBindings();
		}
	}

	public void SetTarget(InstanceID id)
	{
		m_InstanceID = id;
		OnSetTarget();
		UpdateBindings();
	}

	/// <summary>
	/// Called when the target changes, for what does not change while it is shown.
	/// </summary>
	protected virtual void OnSetTarget()
	{
	}

	/// <summary>
	/// Refreshes what changes while the target is shown.
	/// </summary>
	protected virtual void UpdateBindings()
	{
	}
}
