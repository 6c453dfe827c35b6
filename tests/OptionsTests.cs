/*
 * Tests of the options popup: the sound, music, battery, aim line and face settings, and the
 * language choice. A language change reloads the game through the boot scene, and the settings
 * must survive that reload. The save data is stored in PlayerPrefs under an encrypted key.
 * Options() builds the popup on top of Sound() with five language images.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class OptionsTests : MenuTest
{
    public override void Dispose()
    {
        // The first test switches to German, and LocalizationManager.CurrentLanguage is static.
        // Resetting it keeps later tests in English.
        LocalizationManager.CurrentLanguage = "English";
        base.Dispose();
    }

    static OptionsPopup Options()
    {
        PopupManager popups = Sound();
        Build<AudioGame>();
        popups.optionsPopup = Popup<OptionsPopup>();
        popups.optionsPopup.faceButtonCharacter.AddComponent<Button>();
        // The languages field gets five images. SetLanguage takes an index from
        // LocalizationManager.GetAllLanguages().
        popups.optionsPopup.languages = new[] { Make<Image>(), Make<Image>(), Make<Image>(), Make<Image>(), Make<Image>() };
        return popups.optionsPopup;
    }

    [Fact]
    public void OptionsAndLanguageAreSavedAndComeBackInAFreshGame()
    {
        Boot();
        OptionsPopup options = Options();
        // Opening the popup through the currency bar's options button shows the player id as "#"
        // plus the pid.
        Build<CurrencyBar>().options.onClick.Invoke();
        EngineLoop.Run(2);
        Assert.Equal("#" + Server.Player.Pid, options.playerID.text);

        // Each call toggles its setting from the default. Sound and music end up off and the
        // battery saver on.
        options.OnButtonSound();
        options.OnButtonMusic();
        options.OnButtonBattery();
        // The aim line is the fight's pause menu option.
        PauseManager pause = Build<PauseManager>();
        EngineLoop.Run(1);
        // The aim line is toggled from a built PauseManager, and the face button asks the server
        // for face theme 1.
        pause.OnButtonAim();
        options.OnButtonFace();
        EngineLoop.Run(2);
        Assert.Equal(1, Server.Player.FaceTheme);
        Assert.True(options.soundButtonOFF.activeSelf && options.musicButtonOFF.activeSelf && options.batteryButtonON.activeSelf);
        options.SetLanguage(LocalizationManager.GetAllLanguages().IndexOf("German"));
        // With German chosen, Continue reloads through the boot scene.
        options.ExecuteContinue();
        EngineLoop.Run(1);
        Assert.Equal(SceneManager.BootSceneName, SceneManager.GetActiveScene().name);
        // The save key is stored encrypted with AESKrypto, and the plain "savedata" key must not
        // exist.
        Assert.True(PlayerPrefs.HasKey(new AESKrypto().Encrypt("savedata")) && !PlayerPrefs.HasKey("savedata"));

        // The reloaded game boots again and reads the saved options back.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 3000));
        SL_Options saved = Singleton<GameSettings>.Instance.saveData.options;
        Assert.False(saved.sound || saved.music || saved.aimingLine);
        Assert.True(saved.batterySaver);
        Assert.Equal(1, saved.faceType);
        // The popup is rebuilt because the reload replaced the scene objects.
        options = Options();
        Singleton<PopupManager>.Instance.ShowOptionsPopup();
        EngineLoop.Run(2);
        Assert.True(options.soundButtonOFF.activeSelf && options.batteryButtonON.activeSelf);
        // The German facebookState text shows that the language came back as well.
        Assert.Equal("VERBINDEN", options.facebookState.text);
        Assert.Empty(errors);
    }

    [Fact]
    public void FaceStaysOnAFailedRequestAndOnlyANewLanguageReloads()
    {
        Boot();
        OptionsPopup options = Options();
        Singleton<PopupManager>.Instance.ShowOptionsPopup();
        EngineLoop.Run(2);
        WebSettings ws = WebSettings.instance();
        string addr = ws.requestHandlerAddr;
        // Closed gives an address whose requests fail. The finally block restores the real address
        // even if the face request throws.
        ws.requestHandlerAddr = Closed("requestHandler.php");
        try
        {
            options.OnButtonFace();
            EngineLoop.Run(2);
        }
        finally
        {
            ws.requestHandlerAddr = addr;
        }
        // After a failed request, both the saved face type and the server's FaceTheme stay 0.
        Assert.Equal(0, Singleton<GameSettings>.Instance.saveData.options.faceType);
        Assert.Equal(0, Server.Player.FaceTheme);

        options.SetLanguage(LocalizationManager.GetAllLanguages().IndexOf("German"));
        // Choosing German and then English before Continue ends on the current language. The Menu
        // scene then stays loaded without a reload.
        options.SetLanguage(LocalizationManager.GetAllLanguages().IndexOf("English"));
        options.ExecuteContinue();
        EngineLoop.Run(2);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }
}
