/*
 * Array item that adds only a checkbox drop-down field to its base class.
 */
using ColossalFramework.Globalization;
using ColossalFramework.UI;

public class REArrayItemEnumBitmask : REArrayItemSet
{
    public UICheckboxDropDown m_DropDown;
}
