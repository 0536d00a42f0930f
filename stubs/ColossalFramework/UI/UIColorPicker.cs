// Stand-in for the UI toolkit's colour picker: the popup a colour field opens.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIColorPicker : MonoBehaviour
	{
	}
}
