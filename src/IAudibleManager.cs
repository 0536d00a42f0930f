/// <summary>
/// A manager that plays sounds for the listener each audio frame.
/// </summary>
public interface IAudibleManager
{
	void PlayAudio(AudioManager.ListenerInfo listenerInfo);
}
