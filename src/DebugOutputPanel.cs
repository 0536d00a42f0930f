/*
 * Collects plugin messages into a scrollable on-screen log built from template entries. Static
 * AddMessage can run before the panel exists in the UI library; those messages are parked in a
 * static list, and Update flushes it once the panel is registered. Errors and warnings also force
 * the panel open, and a configurable key toggles it.
 */
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Plugins;
using ColossalFramework.UI;

using UnityEngine;

public class DebugOutputPanel : UICustomControl
{
	struct Message
	{
		public PluginManager.MessageType type;
		public string message;
	}

	/// <summary>
	/// Shared by all callers; filled only when no panel can be found to receive a message.
	/// </summary>
	static List<Message> sPendingMessages = new List<Message>();

	SavedInputKey m_DebugOutput = new SavedInputKey(Settings.debugOuput, Settings.inputSettingsFile, DefaultSettings.debugOuput, true);

	private static readonly string kDebugEntryTemplate = "DebugEntryTemplate";

	private UIScrollablePanel m_Container;

	/// <summary>
	/// Set on quit so that AddMessageInternal stops creating entries during teardown.
	/// </summary>
	bool isShuttingDown = false;

	void OnApplicationQuit()
	{
		isShuttingDown = true;
	}

	void Awake()
	{
		m_Container = Find<UIScrollablePanel>("Container");
	}

	void OnEnable()
	{
		base.component.eventSizeChanged += OnResizePanel;
	}

	void OnDisable()
	{
		base.component.eventSizeChanged -= OnResizePanel;
	}

	void OnResizePanel(UIComponent c, Vector2 s)
	{
		// After a resize, each entry is refit so its height follows its children.
		for(int i = 0; i < m_Container.components.Count; i++)
		{
			m_Container.components[i].FitChildrenVertically();
		}
	}

	void Update()
	{
		if (m_DebugOutput.IsKeyUp())
		{
			if (component.isVisible)
			{
				Hide();
			}
			else
			{
				Show();
			}
		}

		// Parked messages are flushed only once the panel is registered in the library.
		if (UIView.library != null && UIView.library.Get("DebugOutputPanel") != null)
		{
			if (sPendingMessages.Count > 0)
				SyncMessages();
			sPendingMessages.Clear();
		}
	}

	void SyncMessages()
	{
		for (var i = 0; i < sPendingMessages.Count; ++i)
		{
			// Passes syncing = true, so a message that still finds no panel is dropped rather than
			// added to the list being read.
			AddMessage(sPendingMessages[i].type, sPendingMessages[i].message, true);
		}
		sPendingMessages.Clear();
	}

	public static void Show()
	{
		if (UIView.library != null)
		{
			var panel = UIView.library.Show("DebugOutputPanel");
			// Under modal input, the panel is placed one below the modal effect's zOrder.
			if (panel != null && UIView.HasModalInput())
			{
				panel.zOrder = panel.GetUIView().panelsLibraryModalEffect.zOrder - 1;
			}
		}
	}

	public static void Hide()
	{
		UIView.library.Hide("DebugOutputPanel");
	}

	public static void AddMessage(PluginManager.MessageType type, string message)
	{
		AddMessage(type, message, false);
	}

	static void AddMessage(PluginManager.MessageType type, string message, bool syncing)
	{

		if (type == PluginManager.MessageType.Error ||
			type == PluginManager.MessageType.Warning)
		{
			// Errors and warnings show the panel first, so the lookup below can find it.
			Show();

			var debugOutputPanel = UIView.library != null ? UIView.library.Get<DebugOutputPanel>("DebugOutputPanel") : null;
			if (debugOutputPanel != null)
			{
				debugOutputPanel.AddMessageInternal(type, message);
			}
			else if (!syncing)
			{
				sPendingMessages.Add(new Message { type = type, message = message });
			}
		}
		else
		{
			var debugOutputPanel = UIView.library != null ? UIView.library.Get<DebugOutputPanel>("DebugOutputPanel") : null;
			if (debugOutputPanel != null)
			{
				debugOutputPanel.AddMessageInternal(type, message);
			}
			else if (!syncing)
			{
				sPendingMessages.Add(new Message { type = type, message = message });
			}
		}
	}
	void AddMessageInternal(PluginManager.MessageType type, string message)
	{
		if (isShuttingDown)
		{
			return;
		}

		var entry = m_Container.AttachUIComponent(UITemplateManager.GetAsGameObject(kDebugEntryTemplate));
		// Error and warning get their own icons; every other type uses the message icon.
		entry.Find<UISprite>("Image").spriteName = (type == PluginManager.MessageType.Error) ? "IconError" : ((type == PluginManager.MessageType.Warning) ? "IconWarning" : "IconMessage");
		entry.Find<UILabel>("Message").text = message;

		entry.FitChildrenVertically();

		// Keeps the newest entry in view.
		m_Container.ScrollToBottom();
	}

	public void OnClear()
	{
		UITemplateManager.ClearInstances(kDebugEntryTemplate);
	}

	public void OnClose()
	{
		Hide();
	}
}
