// Stand-in for the UI toolkit's text field: editable text with a selection; submitting fires eventTextSubmitted.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UITextField : UITextComponent
	{
		private int m_SelectionStart;
		private int m_SelectionEnd;
		private int m_CursorIndex;

		public event PropertyChangedEventHandler<string> eventTextSubmitted;

		public void SelectAll()
		{
			m_SelectionStart = 0;
			m_SelectionEnd = m_Text.Length;
			m_CursorIndex = m_Text.Length;
		}

		public void MoveToEnd()
		{
			m_SelectionStart = m_SelectionEnd = m_CursorIndex = m_Text.Length;
		}

		// Losing the focus submits the text, as pressing return does.
		protected override void OnLostFocus(UIFocusEventParameter p)
		{
			base.OnLostFocus(p);
			eventTextSubmitted?.Invoke(this, m_Text);
		}

		protected override void OnTextChanged()
		{
			m_SelectionStart = Mathf.Min(m_SelectionStart, m_Text.Length);
			m_SelectionEnd = Mathf.Min(m_SelectionEnd, m_Text.Length);
			m_CursorIndex = Mathf.Min(m_CursorIndex, m_Text.Length);
			base.OnTextChanged();
		}
	}
}
