/*
 * Shows an investment's description and keeps a price history graph up to date in a tooltip.
 * SetInvestment stores the investment index and draws at once; Update then redraws every frame
 * while the tooltip is visible.
 */
using ColossalFramework;
using ColossalFramework.UI;
using System.Linq;
using UnityEngine;

public class InvestmentTooltip : ToolsModifierControl
{
    private byte m_investmentID;

    private UIGraph m_graph;

    private float[] m_values;

    private UILabel m_labelInvestmentDescription;

    private static float size = 3f;

    private void Awake()
    {
        m_labelInvestmentDescription = Find<UILabel>("LabelInvestmentDescription");
        m_graph = Find<UIGraph>("Graph");
        m_values = new float[Mathf.Max(Investment.kPastValueCount, 100)];
    }

    public void SetInvestment(byte investmentID)
    {
        m_labelInvestmentDescription.text = EconomyManager.instance.m_investments.m_buffer[(int)investmentID].Info.m_investmentAI.GetLocalizedDescription();
        m_investmentID = investmentID;
        Update();
    }

    private void Update()
    {
        // An index of 0 is treated as no investment selected, so no graph is drawn.
        if (base.component.isVisible && m_investmentID != 0)
        {
            m_graph.Clear();
            EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID].FillGraphValues(m_values);
            m_graph.AddCurve("Price", "GRAPH_VALUE", m_values, size, Color.yellow);
        }
    }
}
