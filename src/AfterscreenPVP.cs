/*
 * Drives the end-of-battle result screen. OnShow splits on online or simulated PvP. In PvP it
 * hides everything, parses the old and new rank strings from PVPGameDuanInfo, plays a rank-up,
 * rank-down, star-gain or star-loss effect, and staggers the win/lose text, reward panel and
 * buttons through disPlayButtons. Otherwise it shows the victory or defeat panels at once and
 * enables the rewarded-ad button according to ad readiness. Reward amounts pass through
 * dataReceive, either immediately or later through DatabaseHandler.actionBattleResult when all
 * three are zero. The stored amounts feed the ad chain OnCollect10Coins, afterVideoSucess,
 * get10CoinsSucess, which grants them as a bonus and returns to the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Events;

public class AfterscreenPVP : MonoBehaviour {
    public Shader blurShader;
    #region 胜利失败界面
    [Header ("胜利失败界面")]
    public GameObject WinGO;

    public GameObject FailGO;
    #endregion

    #region 控制的数据
    [Header ("控制的数据")]
    //主要的UI部分
    public GameObject mainGo;

    public GameObject mainGo_VictoryBody;
    public GameObject mainGo_FailBody;
    public Text txtCoinCount;
    public Text txtGemsCount;
    public Text txtExpCount;

    //广告按钮
    [Header ("广告按钮")]
    public Image adsBtnImage;

    public Button btnADS;
    public SimpleUIScale btnScale;
    #endregion

    #region PVP结算部分
    [Header ("PVP结算部分")]
    private string dan_old;
    private string dan_new;
    /// <summary>
    /// OnShow only tests for 1 and -1; any other value, including this -2 start value, takes the
    /// star-loss path. It and the two rank strings are not reset in OnShow, so a showing without
    /// the "dan_upgrade" key keeps values from an earlier one.
    /// </summary>
    private int dan_upgrade = -2;
    //0 次数用光 降级 -1   1晋级   2获胜级别
    public GameObject winText;
    public GameObject loseText;
    public UIPKPlayerSelectSummary SummaryCmp, OldSummaryCmp;
    public GameObject pvpFailBackgroundGo;
    public GameObject pvpCollectButtonGo;
    public GameObject pvpVideoButtonGo;
    public GameObject pvpEffectsGo;
    public GameObject addStarEffect;
    public GameObject loseStarEffect;
    public GameObject upgradeEffect;
    public GameObject downgradeEffect;

    public GameObject king;
    public Text starText;
    #endregion

    /// <summary>
    /// Captured in Awake so the non-PvP path can restore the ad button's colour after an earlier
    /// showing grayed it out.
    /// </summary>
    private Color adsBtnImageColorBak;

    /// <summary>
    /// The last amounts passed to dataReceive; afterVideoSucess grants exactly these, so they must
    /// be set before the ad finishes.
    /// </summary>
    private int receiveCoinCount;
    private int receivegemsCount;
    private int receiveExpCount;

    void Awake () {
        this.adsBtnImageColorBak = this.adsBtnImage.color;
    }

    private bool isFirstPKGuide = false;
    private bool isSecondPKGuide = false;

    /// <summary>
    /// Running value shown in starText during the king count-up; reset to 0 before each count so it
    /// always starts from zero.
    /// </summary>
    private int kingCount = 0;

    /// <summary>
    /// Resets the tutorial flags and the fail background, then reads the three reward amounts
    /// before branching, because both branches end in the same reward handling below.
    /// </summary>
    public void OnShow () {
        isFirstPKGuide = false;
        isSecondPKGuide = false;
        this.pvpFailBackgroundGo.SetActive (false);
        int coinCount = Singleton<GameSettings>.Instance.BattleResultAddedCoinCount;
        int gemsCount = Singleton<GameSettings>.Instance.BattleResultAddedDiamodeCount;
        int expCount = Singleton<GameSettings>.Instance.BattleResultAddedExpCount;
        if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate || Singleton<GameSettings>.Instance.isOnlineMultiplayerGame) {
            WinGO.SetActive (false);
            FailGO.SetActive (false);
            //UI显示部分
            mainGo.SetActive (false);

            winText.gameObject.SetActive (false);
            loseText.gameObject.SetActive (false);

            king.SetActive (false);

            pvpCollectButtonGo.gameObject.SetActive (false);
            pvpVideoButtonGo.gameObject.SetActive (false);

            SummaryCmp.gameObject.SetActive (false);
            OldSummaryCmp.gameObject.SetActive (false);
            // Only "dan_upgrade" is tested, so "dan_old" and "dan_new" must also be present
            // whenever it is, or the indexer throws.
            if (Singleton<GameSettings>.Instance.PVPGameDuanInfo.ContainsKey ("dan_upgrade")) {

                // If the value is not a number, TryParse writes 0, which later falls through to
                // the star-loss branch.
                int.TryParse(Singleton<GameSettings>.Instance.PVPGameDuanInfo ["dan_upgrade"], out this.dan_upgrade);
                dan_old = Singleton<GameSettings>.Instance.PVPGameDuanInfo ["dan_old"];
                dan_new = Singleton<GameSettings>.Instance.PVPGameDuanInfo ["dan_new"];
            }
            PVPSummaryInfo infoNew = new PVPSummaryInfo();

            // Without a new rank the rank display is skipped; the panel, rewards and tutorial
            // flags are still set below.
            if (!string.IsNullOrEmpty(dan_new))
            {

            // Rank strings have the form ID-Num-Stars, for example "3-2-1" gives DuanWeiID 3,
            // DuanWeiNum 2 and 1 star. Fewer than three parts or a non-numeric part throws, and
            // dan_old must be valid too whenever dan_new is non-empty.
            string[] temp = dan_new.Split('-');
            infoNew.DuanWeiID = int.Parse(temp [0]);
            infoNew.DuanWeiNum = int.Parse(temp [1]);
            infoNew.DuanWeiStarCount = int.Parse(temp [2]);
            SummaryCmp.Init(infoNew);

            PVPSummaryInfo infoOld = new PVPSummaryInfo();
            string[] temp1 = dan_old.Split('-');
            infoOld.DuanWeiID = int.Parse(temp1 [0]);
            infoOld.DuanWeiNum = int.Parse(temp1 [1]);
            infoOld.DuanWeiStarCount = int.Parse(temp1 [2]);

            UnityEngine.Debug.LogError(" dan_old " + dan_old + " dan_new:" + dan_new);

            //如果升级成功了
            if (dan_upgrade == 1) {
                // A rise in either ID or Num counts as a promotion: old "3-2-3" to new "3-3-0"
                // plays the upgrade swap from the old card to the new one. A same-rank win only
                // lights the star at the new star count.
                UnityEngine.Debug.LogError(" infoNew.DuanWeiStarCount " + infoNew.DuanWeiStarCount + " ");

                //如果显示赢的动画
                if(infoNew.DuanWeiID >infoOld.DuanWeiID || infoNew.DuanWeiNum>infoOld.DuanWeiNum)
                {
                    //显示升级动画
                    OldSummaryCmp.Init(infoOld);
                    this.OldSummaryCmp.gameObject.SetActive(true);
                    StartCoroutine(playUpgradeAnimation());

                    winText.GetComponent<Text>().text = "恭喜你 晋级成功！" ;

                }
                else
                {
                    this.SummaryCmp.gameObject.SetActive(true);

                    playAddStarAnimation(infoNew.DuanWeiStarCount);
                    
                    winText.GetComponent<Text>().text = "恭喜获胜 胜场+1" ;

                    
                }

                // When either new value is 7 or more, the king counter is shown and counts up to
                // the new star count.
                if(infoNew.DuanWeiID >= 7 || infoNew.DuanWeiNum >=7  )
                {
                    kingCount = 0;
                    StartCoroutine(playKingAnimation(infoNew.DuanWeiStarCount));

                }
            }
            else if (dan_upgrade == -1) {

                // Mirror of the promotion test. A drop in ID or Num swaps from the old card to the
                // new one with the downgrade effect. Otherwise the star effect sits on the old
                // card's star slot, so old 2 stars marks slot index 1.
                if(infoNew.DuanWeiID <infoOld.DuanWeiID || infoNew.DuanWeiNum<infoOld.DuanWeiNum)
                {
                    //显示降级动画
                    OldSummaryCmp.Init(infoOld);
                    this.OldSummaryCmp.gameObject.SetActive(true);
                    StartCoroutine(playDowngradeAnimation());
                    loseText.GetComponent<Text>().text = "不要灰心 再接再厉"  ;
                    
                }
                else
                {
                    this.SummaryCmp.gameObject.SetActive(true);
                    UnityEngine.Debug.LogError(" infoOld.DuanWeiStarCount " + infoOld.DuanWeiStarCount + " ");
                    playLoseStarAnimation(infoOld.DuanWeiStarCount);
                    loseText.GetComponent<Text>().text = "很遗憾，你失去了一星"  ;
                }

            }
            else {
                // Reached for every dan_upgrade other than 1 and -1, including a parse failure; it
                // shows the new card with the star-loss effect at the old star count.
                this.SummaryCmp.gameObject.SetActive(true);
                UnityEngine.Debug.LogError(" infoOld.DuanWeiStarCount " + infoOld.DuanWeiStarCount + " ");
                playLoseStarAnimation(infoOld.DuanWeiStarCount);
                loseText.GetComponent<Text>().text = "不要灰心 再接再厉"  ;
            }


            }

            // Both coroutines run whether or not a rank was parsed; ShowEndGameVideo waits 2 s
            // here so the ad check follows the rank animation.
            StartCoroutine(disPlayButtons());

            StartCoroutine(ShowEndGameVideo(true));
        }
        else {
            
            // Non-PvP path: all PvP-only widgets and effects are hidden so leftovers from a
            // previous PvP showing don't remain.
            SummaryCmp.gameObject.SetActive(false);
            OldSummaryCmp.gameObject.SetActive(false);

            winText.gameObject.SetActive(false);
            loseText.gameObject.SetActive(false);
            pvpCollectButtonGo.gameObject.SetActive(false);
            pvpVideoButtonGo.gameObject.SetActive(false);
            this.pvpEffectsGo.SetActive(false);
            king.SetActive(false);
            // The ad button is fully restored or grayed, made non-interactable and stripped of its
            // scale animation, depending on whether the battleResult10Coin ad is ready right now.
            if (Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.battleResult10Coin)) {
                this.adsBtnImage.color = this.adsBtnImageColorBak;
                this.btnADS.interactable = true;
                this.btnScale.enabled = true;
            }
            else {
                this.adsBtnImage.color = Color.gray;
                this.btnADS.interactable = false;
                this.btnScale.enabled = false;
            }

            bool playerWin = Singleton<GameSettings>.Instance.lastPKResultsPlayerWin;
            if (playerWin) {
                WinGO.SetActive (true);
                FailGO.SetActive (false);
				IDSEventLog.OutGame("battle_Success");
            }
            else {
                WinGO.SetActive (false);
                FailGO.SetActive (true);
                pvpCollectButtonGo.SetActive (false);

                this.pvpFailBackgroundGo.SetActive (true);
				IDSEventLog.OutGame("battle_Over");
            }

            if (playerWin) {
                mainGo_VictoryBody.SetActive (true);
                mainGo_FailBody.SetActive (false);
            }
            else {
                mainGo_VictoryBody.SetActive (false);
                mainGo_FailBody.SetActive (true);
            }
            StartCoroutine(ShowEndGameVideo(false));
        }
        // All-zero rewards first hide the reward rows. Then the DatabaseHandler callback is
        // registered so a later battle result fills them in. Non-zero amounts are shown at once
        // and no callback is registered.
        if (coinCount == 0 && gemsCount == 0 && expCount == 0) {
            this.dataReceive(0, 0, 0);
            Singleton<DatabaseHandler>.Instance.actionBattleResult = this.dataReceive;
        }
        else {
            this.dataReceive(coinCount, gemsCount, expCount);
        }

        // These flags only change which tutorial event name OnCollect and OnCollect10Coins log.
        if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.FreeChest) {
            
            isFirstPKGuide = true;
			
        }
        else if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.FirstAD) {
            
            isSecondPKGuide = true;
			
        }
    }

	/// <summary>
	/// Takes a 1-based star count and turns it into an index clamped to 0 to 2: 3 gives 2, 5 gives
	/// 2, 0 gives 0. SummaryCmp.duanWeiStarImages therefore needs at least three entries. The
	/// effect is reparented onto that star, centred, and restarted with Stop then Play.
	/// </summary>
	private void playLoseStarAnimation(int starPostion){
		if(this.loseStarEffect)
			
		{	
			starPostion--;
			if (starPostion >2)
			{
				starPostion = 2;
			}
			if (starPostion <0)
			{
				starPostion = 0;
			}
			loseStarEffect.transform.SetParent(SummaryCmp.duanWeiStarImages[starPostion].gameObject.transform);
			loseStarEffect.transform.localPosition = new Vector3(0,0,0);
			loseStarEffect.GetComponent<ParticleSystem>().Stop();
			loseStarEffect.GetComponent<ParticleSystem>().Play();
		}
	}
	/// <summary>
	/// Same index conversion and restart as playLoseStarAnimation, using the add-star effect on the
	/// new card.
	/// </summary>
	private void playAddStarAnimation(int starPostion){
		if(this.addStarEffect)
			
		{	
			starPostion--;
			if (starPostion >2)
			{
				starPostion = 2;
			}
			if (starPostion <0)
			{
				starPostion = 0;
			}
			addStarEffect.transform.SetParent(SummaryCmp.duanWeiStarImages[starPostion].gameObject.transform);
			addStarEffect.transform.localPosition = new Vector3(0,0,0);
			addStarEffect.GetComponent<ParticleSystem>().Stop();
			addStarEffect.GetComponent<ParticleSystem>().Play();
		}
	}

	/// <summary>
	/// Plays the upgrade particles, then after one second hides the old card and shows the new one
	/// with its scale tween restarted from the start.
	/// </summary>
	IEnumerator playUpgradeAnimation(){
		if(this.upgradeEffect)
		{
			upgradeEffect.GetComponent<ParticleSystem>().Stop();
			upgradeEffect.GetComponent<ParticleSystem>().Play();
		}
		yield return new UnityEngine.WaitForSeconds(1.0f);
		this.OldSummaryCmp.gameObject.SetActive(false);
		this.SummaryCmp.gameObject.SetActive(true);
		this.SummaryCmp.GetComponent<TweenScale>().PlayForwardFromStart();

	}


	/// <summary>
	/// Counts up by re-starting itself every 0.1 s rather than looping. Each step shows kingCount,
	/// then increments it while it is below kingNum. With kingNum 3 the text shows 0, 1, 2, 3 over
	/// about 0.4 s.
	/// </summary>
	IEnumerator playKingCount(int kingNum){
		yield return new UnityEngine.WaitForSeconds(0.1f);
		this.starText.text = "" + kingCount;
		if (kingNum > kingCount) {
			
			kingCount++;
			StartCoroutine(playKingCount(kingNum));
				
		}
	}
	/// <summary>
	/// After two seconds the win text's tween runs in reverse and the king widget scales in. At
	/// that point disPlayButtons has already shown winText at 1.5 s.
	/// </summary>
	IEnumerator playKingAnimation(int kingNum){
		if(this.upgradeEffect)
		{
			upgradeEffect.GetComponent<ParticleSystem>().Stop();
			upgradeEffect.GetComponent<ParticleSystem>().Play();
		}
		yield return new UnityEngine.WaitForSeconds(2.0f);
		winText.GetComponent<TweenScale>().PlayReverseFromEnd();
		this.king.GetComponent<TweenScale>().PlayForwardFromStart();
		this.king.gameObject.SetActive(true);
		StartCoroutine(playKingCount(kingNum));
		
	}


	/// <summary>
	/// Restarts every particle system under the downgrade effect, then after one second swaps the
	/// old card for the new one just as the upgrade does.
	/// </summary>
	IEnumerator playDowngradeAnimation(){
		if(this.downgradeEffect)
		{
			ParticleSystem[] effects = downgradeEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem effect in effects)
			{	
				effect.Stop();
				effect.Play();
			}
		}
		yield return new UnityEngine.WaitForSeconds(1.0f);
		this.OldSummaryCmp.gameObject.SetActive(false);
		this.SummaryCmp.gameObject.SetActive(true);
		this.SummaryCmp.GetComponent<TweenScale>().PlayForwardFromStart();

	}

    /// <summary>
    /// PvP reveal timeline: at 1.5 s the win or lose text scales in, and at 2.5 s the reward panel
    /// and buttons appear. The video button shows only on a win, after the main tutorial is
    /// finished, and when the ad is ready.
    /// </summary>
    IEnumerator disPlayButtons()
    {
		yield return new UnityEngine.WaitForSeconds(1.5f); 
        bool playerWin = Singleton<GameSettings>.Instance.lastPKResultsPlayerWin;
        if(playerWin)
        {		
            winText.SetActive(true);	
            loseText.SetActive(false);
            winText.GetComponent<TweenScale>().PlayForwardFromStart();
		}
        else
        {
			
            winText.SetActive(false);	
            loseText.SetActive(true);
			loseText.GetComponent<TweenScale>().PlayForwardFromStart();
		}
		yield return new UnityEngine.WaitForSeconds(1.0f); 
		this.mainGo.SetActive (true);


        if (playerWin) {
            mainGo_VictoryBody.SetActive (true);
            mainGo_FailBody.SetActive (false);
        }
        else {
            mainGo_VictoryBody.SetActive (false);
            mainGo_FailBody.SetActive (true);
        }

        if(playerWin)
        {
            pvpCollectButtonGo.SetActive(true);
            this.pvpFailBackgroundGo.SetActive (false);

            if (Singleton<NewTutorialManager>.Instance.IsMainGuideFinished && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.battleResult10Coin))
            {
                this.pvpVideoButtonGo.SetActive(true);
            }
            else
            {
                this.pvpVideoButtonGo.SetActive(false);
            }
        }
        else
        {
            pvpCollectButtonGo.SetActive(false);
            this.pvpVideoButtonGo.SetActive(false);
            this.pvpFailBackgroundGo.SetActive (true);
        }


	}

    /// <summary>
    /// A zero amount hides the parent object of its text, so the whole reward row disappears. The
    /// text fields are touched only when txtCoinCount is assigned, but the amounts are stored
    /// either way.
    /// </summary>
    void dataReceive(int coinCount, int gemsCount, int expCount) {
        if (this.txtCoinCount!= null) {
            if (coinCount == 0) {
                this.txtCoinCount.gameObject.transform.parent.gameObject.SetActive(false);
            }
            else {
                this.txtCoinCount.gameObject.transform.parent.gameObject.SetActive(true);
                this.txtCoinCount.text = "x" + coinCount;
            } 
            if (gemsCount == 0) {
                this.txtGemsCount.gameObject.transform.parent.gameObject.SetActive(false);
            }
            else {
                this.txtGemsCount.gameObject.transform.parent.gameObject.SetActive(true);
                this.txtGemsCount.text = "x" + gemsCount;
            }
            if (expCount == 0) {
                this.txtExpCount.gameObject.transform.parent.gameObject.SetActive(false);
            }
            else {
                this.txtExpCount.gameObject.transform.parent.gameObject.SetActive(true);
                this.txtExpCount.text = "x" + expCount;
            }
        }
        this.receiveCoinCount = coinCount;
        this.receivegemsCount = gemsCount;
        this.receiveExpCount = expCount;
    }


    IEnumerator IE_BlurUpdate () {
        var blur = Camera.main.gameObject.AddComponent<Blur> ();
        blur.iterations = 0;
        blur.blurSpread = 0.5f;
        blur.blurShader = blurShader;
        blur.enabled = true;

        yield return new WaitForSeconds (0.04f, true);
        while (blur.iterations < 6) {

            blur.iterations++;
            yield return new WaitForSeconds (0.04f, true);
        }
    }


    /// <summary>
    /// Clearing the callback stops a late battle result from calling dataReceive on this screen
    /// after leaving for the menu.
    /// </summary>
    public void OnCollect () {
        if (isFirstPKGuide) {

            IDSEventLogManager.instance.Tutorial ("MugameS_reward_1", string.Empty, string.Empty);

        }
        else if (isSecondPKGuide) {

            IDSEventLogManager.instance.Tutorial ("MugameS_reward_2", string.Empty, string.Empty);
			
        }
        Singleton<DatabaseHandler>.Instance.actionBattleResult = null;
        Singleton<GameController>.Instance.GoToMenu ();
    }

    /// <summary>
    /// The button is disabled right after requesting the ad so it can't be pressed again while the
    /// ad runs; afterVideoSucess is registered before ShowRewardedAd is called.
    /// </summary>
    public void OnCollect10Coins () {
        if (isFirstPKGuide) {

            IDSEventLogManager.instance.Tutorial ("MugameS_reward_1_10Coins", string.Empty, string.Empty);

        }
        else if (isSecondPKGuide) {

            IDSEventLogManager.instance.Tutorial ("MugameS_reward_2_10Coins", string.Empty, string.Empty);
			
        }
        Singleton<DatabaseHandler>.Instance.actionBattleResult = null;
        Singleton<AdsController>.Instance.SetAfterVideoAction(this.afterVideoSucess);
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.battleResult10Coin);
        this.btnADS.interactable = false;
    }

    /// <summary>
    /// Unpauses the game, then grants every positive stored amount in one bonus transaction;
    /// get10CoinsSucess receives the commit result.
    /// </summary>
    public void afterVideoSucess()
    {
        GameStateManager.GamePaused.Value = false;
        IDSBonusManager.Instance.BeginGetbonusTrans(IDSBonusID.BalltleResult10Coin);
        if (receiveCoinCount > 0)
        {
            IDSBonusManager.Instance.PrepareBonus_Coin(receiveCoinCount);
        }
        if (receivegemsCount > 0)
        {
            IDSBonusManager.Instance.PrepareBonus_Gems(receivegemsCount);
        }
        if (receiveExpCount > 0)
        {
            IDSBonusManager.Instance.PrepareBonus_Exp(receiveExpCount);
        }
        IDSBonusManager.Instance.CommitGetBonusTrans(this.get10CoinsSucess);
    }

    /// <summary>
    /// On success each label shows twice the stored amount, for example 15 coins becomes "x30",
    /// since the multiplication binds before the string join. On failure nothing changes and the
    /// screen stays open.
    /// </summary>
    public void get10CoinsSucess(bool sucess)
    {
        if (sucess)
        {
            this.txtCoinCount.text = "x" + this.receiveCoinCount * 2;
            this.txtGemsCount.text = "x" + this.receivegemsCount * 2;
            this.txtExpCount.text = "x" + this.receiveExpCount * 2;

            StartCoroutine(GoToMenu());
        }
    }

    /// <summary>
    /// The 0.2 s wait leaves the doubled amounts visible briefly before the menu loads.
    /// </summary>
    IEnumerator GoToMenu()
    {
        yield return new WaitForSeconds(0.2f, true);
        Singleton<GameController>.Instance.GoToMenu ();
    }

    /// <summary>
    /// Without PvP there is no yield before the call, so checkEndGameVideo runs synchronously
    /// inside StartCoroutine.
    /// </summary>
    IEnumerator ShowEndGameVideo(bool ispvp)
    {
        if(ispvp)
        {
             yield return new UnityEngine.WaitForSeconds(2.0f);
        }
        Singleton<AdsController>.Instance.checkEndGameVideo();
    }
}
