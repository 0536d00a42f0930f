/*
 * Holds one texture field for a logo; its Awake does nothing.
 */
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

public class MainMenuLogo : UICustomControl
{
    public UnityEngine.Texture m_LogoCH;

    void Awake()
    {
    }
}
