using UnityEngine;

/// <summary>
/// A spot a tutorial hint points at.
/// </summary>
public interface IUITag
{
	/// <summary>
	/// World point projected through the camera (true) or a UI position (false).
	/// </summary>
	bool isRelative { get; }

	/// <summary>
	/// The spot has no position; the hint shows in its default place.
	/// </summary>
	bool locationLess { get; }

	/// <summary>
	/// The spot may move, so the hint follows it every frame.
	/// </summary>
	bool isDynamic { get; }

	bool isValid { get; }

	Vector3 position { get; }
}
