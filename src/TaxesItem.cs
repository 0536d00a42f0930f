using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;
using ICities;
using ColossalFramework.Math;

public class TaxesItem : UICustomControl
{
    [SerializeField]
    private UISlider m_Slider;
    [SerializeField]
    private UILabel m_Percentage;
    [SerializeField]
    private EconomyPanel m_Owner;
    private ItemClass.Service m_Service;
    private ItemClass.SubService m_SubService;

    public void Init(ItemClass.Service service, ItemClass.SubService subService)
    {
        m_Service = service;
        m_SubService = subService;
        // The handler is detached while the slider is set from the stored rate so that initial
        // value is not written back as a change; the -= also stops a second Init from attaching it
        // twice.
        m_Slider.eventValueChanged -= OnTaxSliderChange;
        m_Slider.value = (float)m_Owner.GetTaxRate(m_Service, m_SubService, ItemClass.Level.None);
        m_Percentage.text = m_Slider.value.ToString();
        m_Slider.eventValueChanged += OnTaxSliderChange;
    }

    private void OnTaxSliderChange(UIComponent comp, float value)
    {
        m_Owner.SetTaxRate(m_Service, m_SubService, ItemClass.Level.None, value);
        m_Percentage.text = value.ToString();
    }
}
