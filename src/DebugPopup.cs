/*
 * Debug options popup that flips two debug flags in the save data and shows each as a pair of
 * ON/OFF objects. It also has a reset that takes two taps and wipes PlayerPrefs before reloading
 * the game. The settings instance is cached in Show, which the button handlers rely on.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugPopup : PopupTemplate
{
    #region Public fields
    public InputField coinsField;
    public InputField gemsField;
    public InputField keysField;

    public GameObject chestsButtonON;
    public GameObject chestsButtonOFF;
    public GameObject chestsTextON;
    public GameObject chestsTextOFF;

    public GameObject levelsButtonON;
    public GameObject levelsButtonOFF;
    public GameObject levelsTextON;
    public GameObject levelsTextOFF;

    public Text resetText;
    #endregion

    #region Private fields
    private GameSettings gs;
    private bool confirmReset;
    #endregion

    #region Methods
    #region Popup methods
    public override void Show()
    {
        base.Show();

        gs = GameSettings.Instance;
        // Every Show re-arms the reset, so one tap from an earlier opening does not count toward
        // the two.
        confirmReset = false;
        resetText.text = "RESET";

        SetChestButtons(gs.saveData.options.debugChests);
        SetLevelsButtons(gs.saveData.options.debugLevels);
    }
    #endregion

    #region Public voids
    public void ExecuteContinue()
    {
        Hide();
    }

    public void OnButtonChests()
    {
        // Changes only the in-memory save data; nothing here writes it to storage.
        gs.saveData.options.debugChests = !gs.saveData.options.debugChests;
        SetChestButtons(gs.saveData.options.debugChests);
    }

    public void OnButtonLevels()
    {
        gs.saveData.options.debugLevels = !gs.saveData.options.debugLevels;
        SetLevelsButtons(gs.saveData.options.debugLevels);
    }
    #endregion

    #region Private voids
    private void SetChestButtons(bool state)
    {
        chestsButtonON.SetActive(state);
        chestsButtonOFF.SetActive(!state);
        // The text objects go the opposite way from their buttons: state true shows chestsButtonON
        // together with chestsTextOFF.
        chestsTextOFF.SetActive(state);
        chestsTextON.SetActive(!state);

        // Also shows or hides the debug chest display on the currency bar.
        Singleton<CurrencyBar>.Instance.debugChests.SetActive(state);
    }

    private void SetLevelsButtons(bool state)
    {
        levelsButtonON.SetActive(state);
        levelsButtonOFF.SetActive(!state);
        levelsTextOFF.SetActive(state);
        levelsTextON.SetActive(!state);
    }
    #endregion

    #region Request buttons
    public void OnButtonAdd(int index)
    {
        int value = 0;

        if (index == 0)
        {
            value = int.Parse(coinsField.text);
        }
        else if (index == 1)
        {
            value = int.Parse(gemsField.text);
        }
        else if (index == 2)
        {
            value = int.Parse(keysField.text);
        }
    }

    public void OnButtonUnlockAll()
    {
    }

    /// <summary>
    /// The first tap only relabels the button to CONFIRM; the second deletes every PlayerPrefs
    /// entry and reloads the game.
    /// </summary>
    public void OnButtonReset()
    {
        if (confirmReset)
        {
            PlayerPrefs.DeleteAll();
            GameSettings.ReloadWholeGame();
        }
        else
        {
            confirmReset = true;
            resetText.text = "CONFIRM";
        }
    }
    #endregion
    #endregion
}
