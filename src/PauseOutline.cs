/*
 * Each frame, shows its component only while bindings report time paused.
 */
using ColossalFramework.UI;
using UnityEngine;

public class PauseOutline : UICustomControl
{
	[SerializeField]
	private Bindings m_Bindings = null;

	private void Update() 
	{
		component.isVisible = m_Bindings.isTimePaused;
	}
}
