using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the fight's music and effect sounds as one shared instance, and the looping sources of
/// traps and barrels, so the sound option can silence or restart them.
/// </summary>
public class AudioGame : Singleton<AudioGame> {
    [Header("Music")]
    public AudioItem music;

    [Header("Effects")]
    public AudioItem buttonTap;

    public AudioItem countdown1, countdown2, countdown3, countdownFight;
    public AudioItem normalStart;
    public AudioItem bossStart;

    public AudioItem jumpStart;
    public AudioItem jumpEnd;
    public AudioItem weaponFling;
    public AudioItem[] weaponHits;

    public AudioItem comboReady;
    public AudioItem comboActivate;

    public AudioItem explosion;
    public AudioItem lightning;

    public AudioItem coinCollect;
    public AudioItem coinLoop;

    public AudioItem win;
    public AudioItem loose;
    public AudioItem bossDefeated;
    public AudioItem afterscreenSwoosh;

    private List<AudioSource> activeSources = new List<AudioSource>();

    void Start() {
        // Fight music starts once, when this object first becomes active.
        AudioManager.Instance.PlayMusic(music);
    }

    /// <summary>
    /// One of weaponHits at random; an item without a clip when there are none, which
    /// AudioManager skips.
    /// </summary>
    public AudioItem RandomWeaponHit {
        get {
            if (weaponHits == null || weaponHits.Length == 0) {
                return new AudioItem();
            }
            return weaponHits[Random.Range(0, weaponHits.Length)];
        }
    }

    /// <summary>
    /// Effects may play while the sound option is on.
    /// </summary>
    public bool IsSoundsPlayable() {
        return Singleton<GameSettings>.Instance.saveData.options.sound;
    }

    public void AddActiveSource(AudioSource source) {
        if (!activeSources.Contains(source)) {
            activeSources.Add(source);
        }
    }

    public void RemoveActiveSource(AudioSource source) {
        activeSources.Remove(source);
    }

    /// <summary>
    /// Applies the sound option to the registered sources: off stops them, on restarts the looping
    /// ones that are not playing. Destroyed sources are dropped.
    /// </summary>
    public void SceneFXUpdate(bool soundOn) {
        activeSources.RemoveAll(s => s == null);
        for (int i = 0; i < activeSources.Count; i++) {
            if (!soundOn) {
                activeSources[i].Stop();
            } else if (activeSources[i].loop && !activeSources[i].isPlaying) {
                activeSources[i].Play();
            }
        }
    }
}
