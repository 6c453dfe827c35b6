/*
 * Chooses which follow-up buttons to offer after a loss each time the object is enabled. Until the
 * main tutorial is finished, all three buttons and the background image are hidden. After that,
 * the buy button always shows, and either upgrade or change shows depending on whether the current
 * unit can upgrade. Each click records a failGuideState in GameSettings and returns to the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class FailGuideButtonCtrl : MonoBehaviour
{
    [Header("所有的控制按钮")]
    public GameObject goBtnUpgrade;
    public GameObject goBtnChange;
    public GameObject goBtnBuy;

    private Image imageBg;


    /// <summary>
    /// The Image is fetched once and reused, since OnEnable runs on every activation.
    /// </summary>
    public void OnEnable()
    {
        if(imageBg==null)
        {
        	imageBg = GetComponent<Image>();
        }

        //如果主引导还没有完成
        if(!Singleton<NewTutorialManager>.Instance.IsMainGuideFinished)
        {
            goBtnUpgrade.SetActive(false);
            goBtnChange.SetActive(false);
            goBtnBuy.SetActive(false);

            imageBg.enabled=false;
            return;
        }
        else
        {
            imageBg.enabled=true;

            //这个按钮是一直显示的
            goBtnBuy.SetActive(true);
        }

        // The starting value is always replaced: online or simulated PvP uses the PK unit and
        // other modes use the menu-selected unit.
        int unitID = 200;
        if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame || Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate)
        {
            unitID = Singleton<GameSettings>.Instance.SelectedPKUniqueID;
        }
        else
        {
            unitID = Singleton<GameSettings>.Instance.selectedUnitUniqueID;
        }
        //记录下挑战失败后上一次选择的角色
        Singleton<GameSettings>.Instance.LastFailCharactorId = unitID;

        //如果可升级
        if (Singleton<GameSettings>.Instance.GetUnitData(unitID).canUpgrade())
        {
            // Upgrade and change are mutually exclusive; exactly one of them is active after this
            // point.
            goBtnUpgrade.SetActive(true);
            goBtnChange.SetActive(false);
        }
        else
        {
            goBtnChange.SetActive(true);
            goBtnUpgrade.SetActive(false);
        }
    }
    

    #region 按钮点击执行函数
    /// <summary>
    /// Each handler only sets the state and goes to the menu, leaving the menu side to act on
    /// failGuideState.
    /// </summary>
    public void OnBtnChangeRoleClick()
    {
        Singleton<GameSettings>.Instance.failGuideState = enumFailGuideState.ChangeRole;
        Singleton<GameController>.Instance.GoToMenu();
    }

    public void OnBtnUpgradeClick()
    {
        Singleton<GameSettings>.Instance.failGuideState = enumFailGuideState.UpgradeRole;
        Singleton<GameController>.Instance.GoToMenu();
    }
    
    public void OnBtnBuyNewRoleClick()
    {
        Singleton<GameSettings>.Instance.failGuideState = enumFailGuideState.BuyNewRole;
        Singleton<GameController>.Instance.GoToMenu();
    }
    #endregion
}
