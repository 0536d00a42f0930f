// Stand-in for the engine's GUI Event: no input device, so there is never a current event.
namespace UnityEngine
{
	public sealed class Event
	{
		public static Event current => null;

		public EventType type { get; set; } = EventType.None;
		public KeyCode keyCode { get; set; }
		// The mouse button of a mouse event: 0 left, 1 right, 2 middle.
		public int button { get; set; }
		public bool shift { get; set; }
		public bool control { get; set; }
		public bool alt { get; set; }
	}
}
