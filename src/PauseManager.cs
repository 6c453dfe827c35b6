/*
 * Drives the in-game pause panel and its aim, sound and music toggles. Escape or the pause button
 * opens the panel unless the game is online or the tutorial state blocks it. Opening refreshes
 * each toggle's ON/OFF objects from the saved options, then pauses the game controller and the
 * audio and shows the background. Resume reverses those steps and reapplies the sound option
 * before audio resumes. Each toggle flips its saved option and redraws its buttons; the music
 * toggle also starts or stops music at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour
{
    public GameObject bg;
    public Button pauseButton;

    public GameObject aimButtonON;
    public GameObject aimButtonOFF;
    public GameObject aimTextON;
    public GameObject aimTextOFF;

    public GameObject soundButtonON;
    public GameObject soundButtonOFF;
    public GameObject soundTextON;
    public GameObject soundTextOFF;

    public GameObject musicButtonON;
    public GameObject musicButtonOFF;
    public GameObject musicTextON;
    public GameObject musicTextOFF;

    private GameSettings gs;

    public bool isPauseActive;

    void Start()
    {
        gs = GameSettings.Instance;
    }

    void Update()
    {
        // Escape chooses show or resume from isPauseActive, so that flag must stay in step with
        // whether bg is shown.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Online games, real or simulated, ignore Escape, so they cannot be paused from the
            // keyboard.
            if (GameSettings.Instance.isOnlineMultiplayerGame || GameSettings.Instance.isOnlineMultiplayerGameSimulate)
            {
                return;
            }
            if (isPauseActive)
                OnButtonResume();
            else
                OnButtonShow();
        }
    }

    public void OnButtonAim()
    {
        gs.saveData.options.aimingLine = !gs.saveData.options.aimingLine;
        // The option is copied into the static GameSettings.showGuide so the aiming guide follows
        // it right away.
        GameSettings.showGuide = gs.saveData.options.aimingLine;
        SetAimButtons(gs.saveData.options.aimingLine);

        AudioManager.Instance.PlayEffect(AudioGame.Instance.buttonTap, false, 1);
    }

    public void OnButtonSound()
    {
        gs.saveData.options.sound = !gs.saveData.options.sound;
        SetSoundButtons(gs.saveData.options.sound);

        AudioManager.Instance.PlayEffect(AudioGame.Instance.buttonTap, false, 1);
    }

    public void OnButtonMusic()
    {
        gs.saveData.options.music = !gs.saveData.options.music;
        SetMusicButtons(gs.saveData.options.music);

        AudioManager.Instance.PlayEffect(AudioGame.Instance.buttonTap, false, 1);
    }

    /// <summary>
    /// The text objects are set opposite to their buttons: true shows the ON button with the OFF
    /// text, and false shows the OFF button with the ON text.
    /// </summary>
    void SetAimButtons(bool state)
    {
        aimButtonON.SetActive(state);
        aimButtonOFF.SetActive(!state);
        aimTextOFF.SetActive(state);
        aimTextON.SetActive(!state);
    }
    void SetSoundButtons(bool state)
    {
        soundButtonON.SetActive(state);
        soundButtonOFF.SetActive(!state);
        soundTextOFF.SetActive(state);
        soundTextON.SetActive(!state);
    }
    void SetMusicButtons(bool state)
    {
        musicButtonON.SetActive(state);
        musicButtonOFF.SetActive(!state);
        musicTextOFF.SetActive(state);
        musicTextON.SetActive(!state);
        // OnButtonShow calls this too, so every opening of the panel calls PlayMusic or StopMusic
        // before the audio is paused.
        if (state)
        {
            AudioManager.Instance.PlayMusic(AudioGame.Instance.music);
        }
        else
        {
            AudioManager.Instance.StopMusic(true);
        }
    }

    public void OnButtonShow()
    {
        // Pause is blocked before the tutorial passes the first game unless the game is local only,
        // and also while the game is already paused, so a second call can't stack.
        if (NewTutorialManager.Instance.MainTutorialState <= NewTutorialState.FirstGame
            && !GameSettings.Instance.isLocalGameOnly 
            || GameStateManager.GamePaused.Value)
        {
            // && binds before ||, so the tutorial and local-only tests form one condition, and an
            // already paused game returns whatever the tutorial state.
            return;
        }

        // The toggles are redrawn from saved data on each opening, so the panel matches options
        // that changed elsewhere.
        SetAimButtons(gs.saveData.options.aimingLine);
        SetSoundButtons(gs.saveData.options.sound);
        SetMusicButtons(gs.saveData.options.music);

        GameController.Instance.PauseGame(true);
        isPauseActive = true;

        bg.SetActive(true);
        AudioManager.Instance.Pause();

        AudioManager.Instance.PlayEffect(AudioGame.Instance.buttonTap, false, 1);
    }

    public void OnButtonResume()
    {
        GameController.Instance.PauseGame(false);
        isPauseActive = false;

        bg.SetActive(false);
        // The sound option may have changed while paused, so scene effects are updated from it
        // before the audio resumes.
        AudioGame.Instance.SceneFXUpdate(gs.saveData.options.sound);
        AudioManager.Instance.Resume();

        AudioManager.Instance.PlayEffect(AudioGame.Instance.buttonTap, false, 1);
    }

    public void OnButtonExit()
    {
        // Unpauses before starting the end-game coroutine; the panel and isPauseActive are left as
        // they are.
        GameController.Instance.PauseGame(false);
        AudioManager.Instance.PlayEffect(AudioGame.Instance.buttonTap, false, 1);
        StartCoroutine(GameController.Instance.IE_EndGame(true));
    }

    public void SetInteractable(bool state)
    {
        // Only the on-screen button is affected; Escape still toggles pause through Update.
        pauseButton.interactable = state;
    }
}
