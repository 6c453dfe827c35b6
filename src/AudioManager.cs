/*
 * Plays music and sound effects through three AudioSources, each only when the matching option in
 * the saved settings is on. Music plays on its own looping source, short effects share one source,
 * and another source plays effects that must not be layered. One fade coroutine at a time per
 * source type changes volume over several frames. Pause and Resume act on every AudioSource in the
 * scene except the music one. A scene-load hook clears the effect loop flag so looping sounds do
 * not carry across scenes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class AudioManager : Singleton<AudioManager>
{
    public enum SourceType
    {
        music,
        effects
    }

    public AudioMixer mixer;
    public AudioSource musicSource;
    public AudioSource effectsSource;
    public AudioSource effectsSeparateSource;

    private Coroutine musicCoroutine;
    private Coroutine effectsCoroutine;
	

    /// <summary>
    /// Starting music silent means the first fade in PlayMusic reads zero as its starting volume.
    /// </summary>
    void Awake()
    {
        musicSource.volume = 0f;
    }



    #region Music
    public void PlayMusic(AudioItem audio)
    {
		if(!Singleton<GameSettings>.Instance.saveData.options.music)
        {
			return;
        }

		//Change source volume first so we can see the fade when changing between two different clips
		FadeSource(SourceType.music, 1f, 0.5f);

		// FadeSource already ran its coroutine up to the first yield, so the fade has captured the
		// old volume before the new clip and volume are set here.
		musicSource.loop = true;
		musicSource.clip = audio.clip;
		musicSource.volume = audio.volumeScale;
		musicSource.Play();


        // Restarts the band animation only when the clip being played is the menu music clip, and
        // only if both singletons exist.
        if(BandController.Instance != null && AudioMenu.Instance != null)
        {
		    if(audio.clip == AudioMenu.Instance.music.clip)
            {
                BandController.Instance.RestartAnimation();
		    }
        }
    }

    public void StopMusic(bool instant = false)
    {
        if(instant)
        {
            musicSource.Stop();
        }
        else
        {
            FadeSource(SourceType.music, 0f, 0.3f);
        }
    }
    #endregion




    #region Specific Audio Source manipulation
    /// <summary>
    /// A new fade stops the previous fade for the same source type, so two coroutines never write
    /// the same volume at once.
    /// </summary>
    public void FadeSource(SourceType type, float targetVolume, float fadeDuration)
    {
        if(type == SourceType.music)
        {
            if (musicCoroutine != null)
            {
                StopCoroutine(musicCoroutine);
            }
            musicCoroutine = StartCoroutine(IE_FadeSource(type, targetVolume, fadeDuration));
        }
        else
        {
            if (effectsCoroutine != null)
            {
                StopCoroutine(effectsCoroutine);
            }
            effectsCoroutine = StartCoroutine(IE_FadeSource(type, targetVolume, fadeDuration));
        }
    }
    #endregion

    private IEnumerator IE_FadeSource(SourceType type, float targetVolume, float fadeDuration)
    {
        AudioSource source = null;
        if (type == SourceType.music)
        {
            source = musicSource;
        }
        else if (type == SourceType.effects)
        {
            source = effectsSource;
        }
        else
        {
            yield break;
        }

        float origVolume = source.volume;
        float t = 0f;
        fadeDuration = Mathf.Clamp(fadeDuration, 0.01f, fadeDuration);
        while (t < 1f)
        {
            // t is a 0 to 1 fraction of the fade; with a 0.5 second fade at 60 frames per second
            // it gains about 0.033 per frame, finishing in about 30 frames. Lerp clamps t, so the
            // last step lands exactly on the target.
            t += Time.deltaTime / fadeDuration;
            source.volume = Mathf.Lerp(origVolume, targetVolume, t);
            yield return null;
        }
    }

    public void PlayEffect(AudioItem audio, bool loop = false, float pitch = 1)
    {
        if (!Singleton<GameSettings>.Instance.saveData.options.sound || audio.clip == null)
        {
            return;
        }
        effectsSource.pitch = pitch;

        // An idle source, or a looping request, takes the source over with this clip. Otherwise
        // PlayOneShot layers the clip on top of the sound already playing. The pitch above applies
        // to the source as a whole, including that sound.
        if (!effectsSource.isPlaying || loop)
        {
            effectsSource.loop = loop;
            effectsSource.clip = audio.clip;
            effectsSource.volume = audio.volumeScale;
            effectsSource.Play();
        }
        else
        {
            effectsSource.PlayOneShot(audio.clip, audio.volumeScale);
        }
    }


    /// <summary>
    /// Always restarts the separate source, cutting off whatever it was playing.
    /// </summary>
    public void PlayEffectSeparate(AudioItem audio, bool loop = false, float pitch = 1)
    {
        if (!Singleton<GameSettings>.Instance.saveData.options.sound || audio.clip == null)
        {
            return;
        }
        effectsSeparateSource.pitch = pitch;
        effectsSeparateSource.loop = loop;
        effectsSeparateSource.clip = audio.clip;
        effectsSeparateSource.volume = audio.volumeScale;
        effectsSeparateSource.Play();
    }

    public void PlayEffectDelayed(AudioItem audio, float delay)
    {
        StartCoroutine(IE_PlayDelayed(audio, delay));
    }

    private IEnumerator IE_PlayDelayed(AudioItem audio, float delay)
    {
        yield return new WaitForSeconds(delay, true);
        PlayEffect(audio);
    }

    public void StopEffect()
    {
        effectsSource.Stop();
        effectsSource.loop = false;
    }

    public void StopEffectSeparate()
    {
        effectsSeparateSource.Stop();
        effectsSeparateSource.loop = false;
    }


    public bool IsPlayingEffect()
    {
        return effectsSource.isPlaying;
    }


    #region Pausing and resuming for game
    public void Pause()
    {
        // FindObjectsOfType returns only active objects, so sources on inactive objects are
        // neither paused nor resumed.
        AudioSource[] aSources = FindObjectsOfType<AudioSource>();
        for(int i = 0; i < aSources.Length; i++)
        {
            if(aSources[i] != musicSource)
            {
                aSources[i].Pause();
            }
        }
    }

    public void Resume()
    {
        AudioSource[] aSources = FindObjectsOfType<AudioSource>();
        for (int i = 0; i < aSources.Length; i++)
        {
            if (aSources[i] != musicSource)
            {
                aSources[i].UnPause();
            }
        }
    }
    #endregion



    #region In-Building Music Mixer Switch
    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }


    /// <summary>
    /// Clearing loop lets a looping effect finish its current pass and then stop, rather than
    /// cutting it off.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if(effectsSource.loop)
        {
            effectsSource.loop = false;
        }
    }
    #endregion

}
