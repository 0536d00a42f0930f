/*
 * Binds seven volume sliders to values persisted in the game settings file, each shown with a
 * percentage label. Awake applies the saved master volume to the audio listener and seeds every
 * slider and label from its stored value. It then routes each slider's change event to the
 * matching property setter, which plays a feedback sound, stores the value and relabels.
 * m_EnableAudio, toggled by level load and unload events while the panel is enabled, controls
 * whether that feedback sound plays. It also fills in a radio streaming notice and refills it on
 * locale change.
 */
using System;
using UnityEngine;

using ColossalFramework.UI;
using ColossalFramework;
using ColossalFramework.Globalization;

public class OptionsAudioPanel : UICustomControl
{
	/// <summary>
	/// Feedback clip played by the volume setters; when unassigned they stay silent.
	/// </summary>
	public AudioClip m_VolumeChangedSound;

	/// <summary>
	/// Silences the feedback sound from a level preload or pre-unload until the next level-loaded
	/// event.
	/// </summary>
	private bool m_EnableAudio;

	[SerializeField]
	private UISlider m_MainSlider;

	[SerializeField]
	private UILabel m_MainPercentage;

	[SerializeField]
	private UISlider m_MusicSlider;

	[SerializeField]
	private UILabel m_MusicPercentage;

	[SerializeField]
	private UISlider m_AmbientSlider;

	[SerializeField]
	private UILabel m_AmbientPercentage;

	[SerializeField]
	private UISlider m_BroadcastSlider;

	[SerializeField]
	private UILabel m_BroadcastPercentage;

	[SerializeField]
	private UISlider m_EffectSlider;

	[SerializeField]
	private UILabel m_EffectPercentage;

	[SerializeField]
	private UISlider m_UISlider;

	[SerializeField]
	private UILabel m_UIPercentage;
	
	[SerializeField]
	private UISlider m_ChirperSlider;

	[SerializeField]
	private UILabel m_ChirperPercentage;

	/// <summary>
	/// Each SavedFloat ties a settings key in the game settings file to its default; the getters
	/// read it through an implicit conversion to float.
	/// </summary>
	private SavedFloat m_MainAudioVolume = new SavedFloat(Settings.mainAudioVolume, Settings.gameSettingsFile, DefaultSettings.mainAudioVolume, true);

	private SavedFloat m_MusicAudioVolume = new SavedFloat(Settings.musicAudioVolume, Settings.gameSettingsFile, DefaultSettings.musicAudioVolume, true);

	private SavedFloat m_AmbientAudioVolume = new SavedFloat(Settings.ambientAudioVolume, Settings.gameSettingsFile, DefaultSettings.ambientAudioVolume, true);

	private SavedFloat m_BroadcastAudioVolume = new SavedFloat(Settings.broadcastAudioVolume, Settings.gameSettingsFile, DefaultSettings.broadcastAudioVolume, true);

	private SavedFloat m_EffectAudioVolume = new SavedFloat(Settings.effectAudioVolume, Settings.gameSettingsFile, DefaultSettings.effectAudioVolume, true);

	private SavedFloat m_UiAudioVolume = new SavedFloat(Settings.uiAudioVolume, Settings.gameSettingsFile, DefaultSettings.uiAudioVolume, true);
	
	private SavedFloat m_ChirperAudioVolume = new SavedFloat(Settings.chirperAudioVolume, Settings.gameSettingsFile, DefaultSettings.chirperAudioVolume, true);

	private void Awake()
	{
		// Only the master volume is applied to AudioListener; the other channels are only stored
		// and labelled here.
		AudioListener.volume = m_MainAudioVolume;

        m_EnableAudio = true;

        // The Broadcast row is visible only when the checked DLC is owned, though its slider is
        // still seeded and wired below.
        bool dlcOwned = SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC);
        Find("Broadcast").isVisible = dlcOwned;

		// The value is set before the handler is attached, so seeding does not run the setter or
		// play the feedback sound.
		m_MainSlider.value = mainAudioVolume;
		m_MainPercentage.text = RebuildAudioLabel(mainAudioVolume);
		m_MainSlider.eventValueChanged += delegate(UIComponent c, float i)
		{
			mainAudioVolume = i;
		};

		m_MusicSlider.value = musicAudioVolume;
		m_MusicPercentage.text = RebuildAudioLabel(musicAudioVolume);
		m_MusicSlider.eventValueChanged += delegate(UIComponent c, float i)
		{
			musicAudioVolume = i;
		};

		m_AmbientSlider.value = ambientAudioVolume;
		m_AmbientPercentage.text = RebuildAudioLabel(ambientAudioVolume);
		m_AmbientSlider.eventValueChanged += delegate(UIComponent c, float i)
		{
			ambientAudioVolume = i;
		};

		m_BroadcastSlider.value = broadcastAudioVolume;
		m_BroadcastPercentage.text = RebuildAudioLabel(broadcastAudioVolume);
		m_BroadcastSlider.eventValueChanged += delegate(UIComponent c, float i)
		{
			broadcastAudioVolume = i;
		};

		m_EffectSlider.value = effectAudioVolume;
		m_EffectPercentage.text = RebuildAudioLabel(effectAudioVolume);
		m_EffectSlider.eventValueChanged += delegate(UIComponent c, float i)
		{
			effectAudioVolume = i;
		};

		m_UISlider.value = uiAudioVolume;
		m_UIPercentage.text = RebuildAudioLabel(uiAudioVolume);
		m_UISlider.eventValueChanged += delegate(UIComponent c, float i)
		{
			uiAudioVolume = i;
		};
		
		m_ChirperSlider.value = chirperAudioVolume;
		m_ChirperPercentage.text = RebuildAudioLabel(chirperAudioVolume);
		m_ChirperSlider.eventValueChanged += delegate(UIComponent c, float i)
		{
			chirperAudioVolume = i;
		};

        PopulateRadioStreamWarning();
    }

    private void PopulateRadioStreamWarning()
    {
        var radioLegalTitle = Find<UILabel>("RadioLegalTitle");
        radioLegalTitle.text = Locale.Get("STREAMINGWARNING", "Title");
        var radioLegalLabel = Find<UILabel>("RadioLegalMessage");
        // The radio channel title is placed in the message's placeholder on a new line after a
        // dash.
        string radioNameReplacementString = Environment.NewLine + "- " + Locale.Get("RADIO_CHANNEL_TITLE", "GoldFM");
        string radioLegalString = StringUtils.SafeFormat(Locale.Get("STREAMINGWARNING", "Message"), radioNameReplacementString);
        radioLegalLabel.text = radioLegalString;
    }

    private void OnLocaleChanged()
    {
        PopulateRadioStreamWarning();
    }

	/// <summary>
	/// Handlers are attached only if LoadingManager exists, and OnDisable removes them under the
	/// same check.
	/// </summary>
	void OnEnable()
	{
        if (Singleton<LoadingManager>.exists)
        {
            Singleton<LoadingManager>.instance.m_levelLoaded += this.OnLevelLoaded;
            // Both level preload and pre-unload mute the feedback sound.
            Singleton<LoadingManager>.instance.m_levelPreLoaded += this.OnLevelUnloaded;
            Singleton<LoadingManager>.instance.m_levelPreUnloaded += this.OnLevelUnloaded;
            LocaleManager.eventLocaleChanged += OnLocaleChanged;
        }
	}

	void OnDisable()
	{
        if (Singleton<LoadingManager>.exists)
        {
            Singleton<LoadingManager>.instance.m_levelLoaded -= this.OnLevelLoaded;
            Singleton<LoadingManager>.instance.m_levelPreLoaded -= this.OnLevelUnloaded;
            Singleton<LoadingManager>.instance.m_levelPreUnloaded -= this.OnLevelUnloaded;
            LocaleManager.eventLocaleChanged -= OnLocaleChanged;
        }
	}

	/// <summary>
	/// Example: 0.756 becomes Mathf.Round(75.6) = 76, which is formatted with the VALUE_PERCENTAGE
	/// locale string.
	/// </summary>
	private string RebuildAudioLabel(float value)
	{
		return StringUtils.SafeFormat(Locale.Get("VALUE_PERCENTAGE"), Mathf.Round(value * 100));
	}

	/// <summary>
	/// Unlike the other setters, this plays the feedback at volume 1.0. It then sets
	/// AudioListener.volume, which scales all audio output.
	/// </summary>
	public float mainAudioVolume
	{
		get
		{
			return m_MainAudioVolume;
		}
		set
		{
			if (m_EnableAudio && m_VolumeChangedSound != null && Singleton<AudioManager>.exists)
			{
				Singleton<AudioManager>.instance.PlaySound(m_VolumeChangedSound, 1.0f, true);
			}
			m_MainAudioVolume.value = value;
			
			AudioListener.volume = value;
			m_MainPercentage.text = RebuildAudioLabel(value);
		}
	}

	/// <summary>
	/// The feedback plays at the new value, so the user hears the chosen level; the remaining
	/// channel setters below follow the same pattern.
	/// </summary>
	public float effectAudioVolume
	{
		get
		{
			return m_EffectAudioVolume;
		}
		set
		{
			if (m_EnableAudio && m_VolumeChangedSound != null && Singleton<AudioManager>.exists)
			{
				Singleton<AudioManager>.instance.PlaySound(m_VolumeChangedSound, value, true);
			}
			m_EffectAudioVolume.value = value;
			m_EffectPercentage.text = RebuildAudioLabel(value);
		}
	}

	public float uiAudioVolume
	{
		get
		{
			return m_UiAudioVolume;
		}
		set
		{
			if (m_EnableAudio && m_VolumeChangedSound != null && Singleton<AudioManager>.exists)
			{
				Singleton<AudioManager>.instance.PlaySound(m_VolumeChangedSound, value, true);
			}
			m_UiAudioVolume.value = value;
			m_UIPercentage.text = RebuildAudioLabel(value);
		}
	}
	
	public float chirperAudioVolume
	{
		get
		{
			return m_ChirperAudioVolume;
		}
		set
		{
			if (m_EnableAudio && m_VolumeChangedSound != null && Singleton<AudioManager>.exists)
			{
				Singleton<AudioManager>.instance.PlaySound(m_VolumeChangedSound, value, true);
			}
			m_ChirperAudioVolume.value = value;
			m_ChirperPercentage.text = RebuildAudioLabel(value);
		}
	}
	
	public float ambientAudioVolume
	{
		get
		{
			return m_AmbientAudioVolume;
		}
		set
		{
			if (m_EnableAudio && m_VolumeChangedSound != null && Singleton<AudioManager>.exists)
			{
				Singleton<AudioManager>.instance.PlaySound(m_VolumeChangedSound, value, true);
			}
			m_AmbientAudioVolume.value = value;
			m_AmbientPercentage.text = RebuildAudioLabel(value);
		}
	}

	public float musicAudioVolume
	{
		get
		{
			return m_MusicAudioVolume;
		}
		set
		{
			if (m_EnableAudio && m_VolumeChangedSound != null && Singleton<AudioManager>.exists)
			{
				Singleton<AudioManager>.instance.PlaySound(m_VolumeChangedSound, value, true);
			}
			m_MusicAudioVolume.value = value;
			m_MusicPercentage.text = RebuildAudioLabel(value);
		}
	}

	public float broadcastAudioVolume
	{
		get
		{
			return m_BroadcastAudioVolume;
		}
		set
		{
			if (m_EnableAudio && m_VolumeChangedSound != null && Singleton<AudioManager>.exists)
			{
				Singleton<AudioManager>.instance.PlaySound(m_VolumeChangedSound, value, true);
			}
			m_BroadcastAudioVolume.value = value;
			m_BroadcastPercentage.text = RebuildAudioLabel(value);
		}
	}

	/// <summary>
	/// Re-enables the feedback sound once a level has finished loading.
	/// </summary>
	private void OnLevelLoaded(SimulationManager.UpdateMode mode)
	{
		m_EnableAudio = true;
	}

	private void OnLevelUnloaded()
	{
		m_EnableAudio = false;
	}
}
