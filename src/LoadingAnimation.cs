using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The loading screen's state: whether its scene is in, how far loading has come, whether the
/// player skipped the logo. Enabled while something loads; Complete
/// ends it.
/// </summary>
public class LoadingAnimation : MonoBehaviour
{
	private const string kSceneName = "LoadingAnimation";

	private volatile float m_LoadingProgress;

	private bool m_AnimationLoaded;

	private bool m_AnimationSkipped;

	public bool AnimationLoaded => m_AnimationLoaded;

	public bool AnimationSkipped => m_AnimationSkipped;

	// Set from the main and the simulation thread, under the loading manager's lock.
	public float LoadingProgress
	{
		get { return m_LoadingProgress; }
		set { m_LoadingProgress = Mathf.Clamp01(value); }
	}

	private void Awake()
	{
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	private void OnEnable()
	{
		m_AnimationSkipped = false;
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name == kSceneName)
		{
			m_AnimationLoaded = true;
		}
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))
		{
			m_AnimationSkipped = true;
		}
	}

	// Ends the shown logo (nothing draws here, so only the skip is taken); the next logo can be
	// skipped again.
	public void FadeImage()
	{
		m_AnimationSkipped = false;
	}

	public void Complete()
	{
		m_LoadingProgress = 1f;
		enabled = false;
	}
}
