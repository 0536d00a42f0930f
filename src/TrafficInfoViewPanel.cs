/*
 * Shows the city's average traffic flow on a slider and a localized label, refreshed on each
 * UpdatePanel call. Start looks up both controls by name. The first UpdatePanel call that finds
 * loading complete sets the colours of the "Gradient" sprite once. Later calls only copy
 * VehicleManager.m_lastTrafficFlow into the slider and label.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;
 
public class TrafficInfoViewPanel : InfoViewPanel
{
	[NonSerialized]
	private bool m_initialized;

	[NonSerialized]
	private UISlider m_avgTrafficFlow;

	[NonSerialized]
	private UILabel m_avgTrafficFlowLabel;

	protected override void Start()
	{
		base.Start();
		this.m_avgTrafficFlow = base.Find<UISlider>("TrafficFlowMeter");
		this.m_avgTrafficFlowLabel = base.Find<UILabel>("TrafficFlow");
	}

	protected override void UpdatePanel()
	{
		// Setup waits until LoadingManager reports loading complete, so the gradient colours are
		// read only after InfoManager's properties exist. If no LoadingManager exists, the flag is
		// still set and the gradient keeps its default colours.
		if (!this.m_initialized)
		{
			if (Singleton<LoadingManager>.exists)
			{
				if (!Singleton<LoadingManager>.instance.m_loadingComplete)
				{
					return;
				}
				UITextureSprite gradient = base.Find<UITextureSprite>("Gradient");
				if (Singleton<InfoManager>.exists)
				{
					gradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_modeProperties[14].m_targetColor);
					gradient.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[14].m_negativeColor);
				}
			}
			this.m_initialized = true;
		}
		if (Singleton<VehicleManager>.exists)
		{
			VehicleManager instance = Singleton<VehicleManager>.instance;
			// The label is formatted from the slider's value, not the raw flow, so the two always
			// agree. For example, a flow of 73 gives a label built from the integer 73.
			this.m_avgTrafficFlow.value = (float)instance.m_lastTrafficFlow;
			this.m_avgTrafficFlowLabel.text = LocaleFormatter.FormatGeneric("INFO_TRAFFIC_AVGTRAFFICFLOW", new object[]
			{
				Mathf.RoundToInt(this.m_avgTrafficFlow.value)
			});
		}
	}
}
