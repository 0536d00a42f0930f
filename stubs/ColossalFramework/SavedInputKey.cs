// Stand-in for the framework's saved key binding: a key code with control/shift/alt bits, kept as an int.
using System.Globalization;
using UnityEngine;

namespace ColossalFramework
{
	public class SavedInputKey : SavedValue
	{
		private const int kControl = 1 << 28;

		private const int kShift = 1 << 29;

		private const int kAlt = 1 << 30;

		private const int kKeyMask = 0x0FFFFFFF;

		private readonly int m_defaultValue;

		public SavedInputKey(string name, string fileName, int defaultKey, bool autoUpdate) : base(name, fileName, autoUpdate)
		{
			m_defaultValue = defaultKey;
		}

		// Packs a key and its modifiers into the stored form.
		public static int Encode(KeyCode keyCode, bool control, bool shift, bool alt)
		{
			return ((int)keyCode & kKeyMask) | (control ? kControl : 0) | (shift ? kShift : 0) | (alt ? kAlt : 0);
		}

		public int value
		{
			get
			{
				string text = ReadText();
				return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : m_defaultValue;
			}
			set
			{
				WriteText(value.ToString(CultureInfo.InvariantCulture));
			}
		}

		// True for a key-down event of this key with exactly the saved modifiers.
		public bool IsPressed(Event e)
		{
			int v = value;
			KeyCode key = (KeyCode)(v & kKeyMask);
			return key != KeyCode.None && e != null && e.type == EventType.KeyDown && e.keyCode == key && e.control == ((v & kControl) != 0) && e.shift == ((v & kShift) != 0) && e.alt == ((v & kAlt) != 0);
		}

		// True in the frame the key is released while the saved modifiers are held.
		public bool IsKeyUp()
		{
			int v = value;
			KeyCode key = (KeyCode)(v & kKeyMask);
			return key != KeyCode.None && Input.GetKeyUp(key) && ModifiersHeld(v);
		}

		private static bool ModifiersHeld(int v)
		{
			bool control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
			bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
			bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
			return control == ((v & kControl) != 0) && shift == ((v & kShift) != 0) && alt == ((v & kAlt) != 0);
		}

		public override string ToString()
		{
			int v = value;
			string text = ((KeyCode)(v & kKeyMask)).ToString();
			if ((v & kAlt) != 0)
			{
				text = "Alt + " + text;
			}
			if ((v & kShift) != 0)
			{
				text = "Shift + " + text;
			}
			if ((v & kControl) != 0)
			{
				text = "Control + " + text;
			}
			return text;
		}
	}
}
