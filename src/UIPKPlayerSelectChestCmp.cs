/*
 * Shows one daily PK chest in one of three states (locked, claimable with light, particles and
 * shake, or claimed) and turns a click on a claimable chest into a bonus request. The lobby screen
 * sets the state from the day's wins, and a click marks the chest claimed at once and clears the
 * lobby's cached summary.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPKPlayerSelectChestCmp : MonoBehaviour
{
    public GameObject GOLight;
    public GameObject GOParticle;
    public GameObject GOGetted;

    public Button btnChest;
    public SmoothShake shake;

    private PKChestState currentState;

    private UIPKPlayerSelect pkPlayerSelect;


    /// <summary>
    /// Shake is switched off first and turned back on only for Active, so a chest leaving Active
    /// stops shaking.
    /// </summary>
    public void Init(UIPKPlayerSelect playerSelect, PKChestState state)
    {
        pkPlayerSelect = playerSelect;
        currentState = state;

        shake.enabled = false;

        switch (state)
        {
            case PKChestState.Active:
                GOLight.SetActive(true);
                GOParticle.SetActive(true);
                GOGetted.SetActive(false);
                shake.enabled = true;
                break;

            case PKChestState.NotActive:
                GOLight.SetActive(false);
                GOParticle.SetActive(false);
                GOGetted.SetActive(false);
                break;

            case PKChestState.Opened:
                GOLight.SetActive(false);
                GOParticle.SetActive(false);
                GOGetted.SetActive(true);
                break;
        }
    }

    public void OnBtnChestClick(int chestIndex)
    {
        // Clicks count only on an Active chest, after Init has set the owner, and never while a
        // match request is pending.
        if (currentState == PKChestState.Active && pkPlayerSelect != null && !pkPlayerSelect.isRequestingPVPInfo)
        {
            UIPKPlayerSelect playerSelect = (UIScreenController.Instance.GetScreen(UIScreenType.PKPlayerSelect) as UIPKPlayerSelect);
            playerSelect.ResetCache();


            // Marked opened before the bonus request, so a second click cannot request the same
            // chest again.
            Init(pkPlayerSelect, PKChestState.Opened);

            IDSBonusManager.Instance.RequestChestBonus(ChestType.pvpChest, chestIndex);
        }
    }
}
