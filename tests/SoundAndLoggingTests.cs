/*
 * Checks AudioManager's music and effects sources against the menu's and the fight's clips and
 * against the sound options. It also checks the lines that event-logging calls write to the Unity
 * log, where the Android bridge's reports are captured. Each test boots first and builds only the
 * audio components it needs, with fresh clips.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Sound (AudioManager with the menu's and the fight's clips) and event logging (Analytics, IDSEventLog, the Android bridge).</summary>
public class SoundAndLoggingTests : EngineTest
{
    [Fact]
    public void TheMenuMusicFadesInAndOutAndATapPlaysItsEffect()
    {
        Boot();
        AudioManager audio = Build<AudioManager>();
        AudioMenu menu = Build<AudioMenu>();
        menu.music.clip = new AudioClip();
        menu.buttonTap.clip = new AudioClip();
        EngineLoop.Run(2);
        Assert.True(audio.musicSource.isPlaying);
        Assert.Same(menu.music.clip, audio.musicSource.clip);
        // Two steps in, the music is still fading in, somewhere between 0.01 and 0.5. Half a
        // second later it is at full volume.
        Assert.InRange(audio.musicSource.volume, 0.01f, 0.5f);
        EngineLoop.RunFor(0.5f);
        Assert.Equal(1f, audio.musicSource.volume);

        menu.PlayDefaultClick();
        Assert.Same(menu.buttonTap.clip, audio.effectsSource.clip);

        audio.StopMusic();
        // StopMusic fades rather than cuts: within 0.4 seconds the volume reaches zero.
        EngineLoop.RunFor(0.4f);
        Assert.Equal(0f, audio.musicSource.volume);
    }

    [Fact]
    public void TheOptionsSilenceEffectsAndMusicAndAPauseSparesTheMusic()
    {
        Boot();
        AudioManager audio = Build<AudioManager>();
        AudioGame fight = Build<AudioGame>();
        fight.music.clip = new AudioClip();
        fight.buttonTap.clip = new AudioClip();
        fight.coinLoop.clip = new AudioClip();
        SL_Options options = Singleton<GameSettings>.Instance.saveData.options;
        options.music = options.sound = false;
        EngineLoop.Run(2);
        audio.PlayEffect(fight.buttonTap);
        // With both options off, the music doesn't play and no clip is put on the effects source.
        Assert.False(audio.musicSource.isPlaying);
        Assert.Null(audio.effectsSource.clip);

        options.music = options.sound = true;
        audio.PlayMusic(fight.music);
        audio.PlayEffect(fight.coinLoop, true);
        // Pause stops only the effects source. Resume restarts the looping coin effect while the
        // music plays on.
        audio.Pause();
        Assert.False(audio.effectsSource.isPlaying);
        Assert.True(audio.musicSource.isPlaying);
        audio.Resume();
        Assert.True(audio.effectsSource.isPlaying);
    }

    [Fact]
    public void GameEventsReachTheAndroidBridge()
    {
        Boot();
        List<string> log = new List<string>();
        Application.LogCallback capture = (condition, stackTrace, type) => log.Add(condition);
        Application.logMessageReceived += capture;
        GameSettings settings = Singleton<GameSettings>.Instance;
        settings.selectedArea = 1;
        settings.selectedTournament = 0;
        // Current coins and gems, which the reports embed as two comma-separated numbers.
        string money = settings.playerData.coins + "," + settings.playerData.gems;
        IDSEventLog.AdEvent("Ad_firsttime", 2, 10, 2);
        IDSEventLog.GameFinish("loss", 1);
        IDSEventLog.OutGame("Shop_Page");
        Analytics.Instance.logTutorialEvent("walkStep", 1);
        Application.logMessageReceived -= capture;

        // AdEvent("Ad_firsttime", 2, 10, 2) appears as the ad name, the count 2, the current coins
        // and gems, then coin-10 and gem-2.
        Assert.Contains(log, line => line.EndsWith(".ReportCustomEvent(Ad_open, Ad_firsttime, 2, " + money + ",coin-10,gem-2)"));
        // The selected area 1 and tournament 0 appear as 1-0, with the selected unit at the end.
        Assert.Contains(log, line => line.EndsWith(".ReportCustomEvent(lvf, 1-0, 1, " + money + "," + settings.selectedUnitUniqueID + ")"));
        Assert.Contains(log, line => line.EndsWith(".ReportCustomEvent(newGuide, Island_1_First_Pass_Result, 0, )"));
        Assert.Contains(log, line => line.EndsWith(".ReportCustomEvent(Out_game, Shop_Page, " + settings.getCurrentUnlockArea() + ", )"));
        Assert.Contains("logGA TutorialEvent / walkStep / ", log);
    }
}
