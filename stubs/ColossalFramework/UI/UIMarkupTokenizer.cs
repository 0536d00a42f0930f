// Stand-in for the UI toolkit's markup tokenizer settings: where key-binding markup reads its key names and colour.
using System;
using UnityEngine;

namespace ColossalFramework.UI
{
	public static class UIMarkupTokenizer
	{
		public static string settingsLocaleID;

		public static string settingsFile;

		public static Type settingsClass;

		public static Color32 settingsColor;
	}
}
