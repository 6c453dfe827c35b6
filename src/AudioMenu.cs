/*
 * Holds the menu's sound items, which are set in the Inspector. On Start it hands the music item
 * to AudioManager, and the buttonTap item is played through PlayDefaultClick, which buttons can
 * call.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioMenu : Singleton<AudioMenu> {
    [Header("Music")]
    public AudioItem music;

    [Header("Effects")]
    public AudioItem buttonTap;
    public AudioItem claimCoins;
    public AudioItem popUp;
    public AudioItem buttonPlay;

    public AudioItem chestStep;
    public AudioItem chestUhm;
    public AudioItem chestDrop;
    public AudioItem chestKick;
    public AudioItem chestCard;
    public AudioItem chestCardRare;

    public AudioItem coinCollect;
    public AudioItem tourneyWin;
    public AudioItem upgrade;
    public AudioItem buy;
    public AudioItem noMoney;

    public AudioItem charLevelUp;

    public AudioItem cardSpawn1, cardSpawn2, cardSpawn3, cardSpawn4;

    public AudioItem collectChest;

    public AudioItem championshipWin;

    /// <summary>
    /// Unity calls this once, before the first frame. AudioManager.Instance must already exist
    /// here, or the music call fails.
    /// </summary>
    void Start() {
        AudioManager.Instance.PlayMusic(music);
    }

    public void PlayDefaultClick() {
        AudioManager.Instance.PlayEffect(buttonTap, false, 1f);
    }
}
