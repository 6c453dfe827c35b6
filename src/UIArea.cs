/*
 * Drives one area panel on the map from an AreaSettings snapshot: tournament cells, coin
 * generation, shield timer, reward chest, conquering attacker and boss cell. Init is called with
 * each snapshot and picks the visible groups from the area state. For generating areas it starts
 * IE_Update, which recomputes the coin count from server time. Claiming sends a request through
 * DatabaseHandler and marks the save data. The next Init that reports zero coins while the panel
 * still shows some plays IE_ResetCoins, which clears gettingCoins so claiming works again.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using System;
using Random = UnityEngine.Random;
using UnityEngine.EventSystems;

public class UIArea : MonoBehaviour {
    public Area area;
    public AreaState state;
    public Text title;
    public GameObject areaCells;
    public GameObject bossCell;
    public GameObject lockedImage;
    public GameObject generate;
    public GameObject attackerGO;
    public GameObject consumablesGO;
    public GameObject rewardChestGO;
    public GameObject bossRewardChestGO;
    public GameObject shieldTimeGO;
    public GameObject[] cells;
    public Image rewrdChest;
    public Image bossRewardChest;
    public Image shieldOk;
    public Image shieldBroken;
    public Image coinsIcon;
    public Image attackerChar;
    public Image shieldChar;
    public Text generatedCoins;
    public Text shieldTime;
    public Text consumables;
    public Text generatedMax;
    public Text attackerName;
    public Color unlockedColor;
    public Color textColor;
    public Button claim;
    public TweenAlpha bossCellAlpha;
    public TweenAlpha bossRewardAlpha;
    public CanvasGroup bossCellGroup, bossRewardGroup;
    public Image bossLocked, bossRewardLocked;
    public Image bossButtonIcon, bossButtonIconLock;




    [Header("Chest chance refs")]
    public Text chanceText;


    /// <summary>
    /// This turns false when Init finds the boss unlocked in an area that is not occupied. Boss
    /// cell and boss reward clicks then show a hint instead of a popup.
    /// </summary>
    public bool IsBossPlayable {
        get {
            return isBossPlayable;
        }
    }


    /// <summary>
    /// Server time at which generation started. IE_Update derives the coin count from the seconds
    /// elapsed since then, and skips the computation while this is 0 or less.
    /// </summary>
    private int generateTime;
    private int maxGeneratedCoins;
    private int unlockedTournaments;
    /// <summary>
    /// The count shown on the panel. It is kept across Init calls so that a drop to zero from the
    /// server can be animated.
    /// </summary>
    private int currentGeneratedCoins;
    private ChestRarity chestType;
    private ChestRarity bossChestType;
    private bool chestAvailable;
    /// <summary>
    /// Prices cached by the last Init and passed on to the chest unlock popups.
    /// </summary>
    int keysPrice;
    int gemsPrice;
    int bossKeysPrice;
    int bossGemsPrice;
    Color claimColor = new Color(0xFC / 255f, 0xD4 / 255f, 0x08 / 255f, 255f / 255f);
    Color disabledButton = Color.gray;
    /// <summary>
    /// Guards the tutorial free chest request against repeated taps; Init resets it.
    /// </summary>
    bool gettingFreeChest = false;
    /// <summary>
    /// Claim sets this and only IE_ResetCoins clears it, which blocks a second claim while one is
    /// pending.
    /// </summary>
    private bool gettingCoins;
    private Coroutine updateCoroutine;
    private bool isBossPlayable = true;

    public void OnAreaCellClicked(int index) {
        // Only cells below the unlocked count react, matching the cells Init enables.
        if (index < unlockedTournaments) {
            Singleton<GameSettings>.Instance.SelectArea((int)area);
            Singleton<GameSettings>.Instance.SelectTournament(index);
            Singleton<PopupManager>.Instance.ShowTournamentListPopup((int)area, index);
        }
    }

    public void OnAreaGenerateAddClicked() {
        Singleton<GameSettings>.Instance.SelectArea((int)area);
        Singleton<PopupManager>.Instance.ShowConsumablesPopup((int)area);
    }

    public void OnAreaGenerateClaimClicked() {
        if (currentGeneratedCoins > 0 && gettingCoins == false) {
            // When a reward ad is ready the player is offered a multiplied payout: five times for
            // area 0 and double elsewhere, so 40 coins show as 200 or 80. Both popup callbacks end
            // in Claim, with or without the multiplier.
            if (Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.doubleCoin)) {
                if ((int)area == 0) {
                    Singleton<PopupManager>.Instance.ShowDoubleCoinPopup(currentGeneratedCoins, currentGeneratedCoins * 5, ClaimDoubled, DidNotClaimed);
                    IDSEventLog.AdEvent("Ad_Islandrevenue_five", AdStatus.start);

                }
                else {
                    Singleton<PopupManager>.Instance.ShowDoubleCoinPopup(currentGeneratedCoins, currentGeneratedCoins * 2, ClaimDoubled, DidNotClaimed);
                    IDSEventLog.AdEvent("Ad_Islandrevenue_Double", AdStatus.start);
                }
            }
            else {
                Claim();
            }
        }
    }

    private void DidNotClaimed() {
        Claim();
    }

    private void ClaimDoubled() {
        Claim(true);
    }

    /// <summary>
    /// Pauses the currency bar's coin updates for 1.2 seconds, sends the claim with the ad flag and
    /// marks earnings claimed in the local save. The shown count is reset only when a later Init
    /// receives zero from the server.
    /// </summary>
    private void Claim(bool doubleCoin = false) {
        gettingCoins = true;
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.claimCoins);
        Singleton<CurrencyBar>.Instance.PauseCoinsUpdate(1.2f);
        if (doubleCoin) {
            Singleton<DatabaseHandler>.Instance.SendClaimArea((int)area, true);
            if ((int)area == 0) {
                IDSEventLog.AdEvent("Ad_Islandrevenue_five", AdStatus.finish, currentGeneratedCoins * 5);
            }
            else {
                IDSEventLog.AdEvent("Ad_Islandrevenue_Double", AdStatus.finish, currentGeneratedCoins * 2);
            }
        }
        else {
            Singleton<DatabaseHandler>.Instance.SendClaimArea((int)area, false);
        }

        Singleton<GameSettings>.Instance.saveData.areas[(int)area].claimState = (int)ClaimState.claimedEarnings;
        Singleton<GameSettings>.Instance.SaveAll();
    }

    public void OnAreaGenerateRewardChestClicked() {
        if ((int)area == 0) {
            // During the tutorial, up to the menu chest step, area 0 requests a free chest once.
            // After that step the same button opens the shop's chest category instead.
            if (Singleton<GameSettings>.Instance.saveData.tutorialState <= TutorialState.MenuChest) {
                if (!gettingFreeChest) {
                    gettingFreeChest = true;
                    Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(0, 0);
                    Analytics.Instance.logFreeChest("Free Tutorial Reward Chest", Currency.free, 0);
                }
            }
            else {// chest reward
                ((Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop)) as UIShop).SetCategory(ShopItemType.chest);
                ((Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop)) as UIShop).SetScrollToItem(100);
                Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
                Analytics.Instance.logClickEvent("Free Reward Chest");
            }

        }
        else {
            // Other areas open the unlock popup with the chest rarity and prices cached by Init.
            Singleton<PopupManager>.Instance.ShowChestUnlockPopup((int)area, ChestType.area, chestType, keysPrice, gemsPrice);
        }
    }

    public void OnAreaBossCellClicked() {
        if (isBossPlayable) {
            Singleton<PopupManager>.Instance.ShowBossPopup((int)area);
        }
        else {
            Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintBossCell"));
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
        }
    }


    /// <summary>
    /// Rebuilds the whole panel from ass and is called again for each new snapshot. Each element is
    /// first reset, then enabled by the branch for the current state. The cells array must hold at
    /// least as many entries as ass.tournaments.
    /// </summary>
    public void Init(AreaSettings ass) {
        state = ass.state;
        title.text = ass.name;
        title.transform.GetChild(0).GetComponent<Text>().text = ass.name;
        chestType = (ChestRarity)ass.chestType;
        chestAvailable = ass.chestAvailable;
        keysPrice = ass.keysPrice;
        gemsPrice = ass.gemsPrice;
        // generate
        generateTime = ass.generateTime;
        maxGeneratedCoins = ass.generateCoinsMax;
        TweenAlpha taGC = generatedCoins.GetComponent<TweenAlpha>();
        TweenAlpha taGM = generatedMax.GetComponent<TweenAlpha>();
        // Resets the crossfade used by IE_Update so the current count is visible and the max label
        // is hidden.
        taGC.from = 1f;
        taGC.Reset();
        taGM.from = 0f;
        taGM.Reset();

        // Shows the drop rate from chestData entry 3 for this area's type as a percentage; a rate
        // of 0.25 shows as 25.
        if (chanceText != null && Singleton<GameSettings>.Instance.chestData.Count > 0 && 3 < Singleton<GameSettings>.Instance.chestData.Count) {
            float chance = Singleton<GameSettings>.Instance.chestData[3].areaRates[(int)ass.type] * 100f;
            chanceText.text = string.Format(ScriptLocalization.Get("dropChanceTitle"), chance.ToString("#.#"));
        }


        Functions.SetColorAlpha(generatedMax, 0f);
        Functions.SetColorAlpha(generatedCoins, 1f);
        generatedMax.enabled = true;
        generatedCoins.enabled = true;

        gettingFreeChest = false;

        unlockedTournaments = ass.unlockedTournaments;
        // chest
        if (rewrdChest) {
            rewrdChest.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(ass.chestType), typeof(Sprite)) as Sprite;
        }
        if (bossCell != null) {
            bossCell.SetActive(false);
            if (bossRewardChestGO) {
                bossRewardChestGO.SetActive(false);
            }
        }

        if (lockedImage) {
            lockedImage.SetActive(false);
        }
        if (shieldOk) {
            shieldOk.enabled = false;
        }
        if (shieldBroken) {
            shieldBroken.enabled = false;
        }
        if (attackerGO) {
            attackerGO.SetActive(false);
        }

        if (consumables) {
            consumables.text = ass.activeConsumables.ToString();
        }
        // Clears shakes left over from the previous Init before choosing new ones.
        StopAllShakeEffects();
        bool hasShaken = false;
        for (int i = 0; i < ass.tournaments.Length; i++) {
            var cell = cells[i].transform;
            // Cell i is unlocked when i is below unlockedTournaments. With 2 unlocked, cells 0 and
            // 1 become playable and the rest are greyed out and disabled.
            if (i <= (unlockedTournaments - 1)) {
                cell.GetComponent<Image>().color = unlockedColor;
                cell.Find("Text").gameObject.SetActive(true);
                cell.GetComponent<Button>().enabled = true;
                Transform lockImage = cell.Find("Lock");
                if (lockImage) {
                    lockImage.gameObject.SetActive(false);
                }

                TournamentStatus status = ass.tournaments[i].tournamentStatus;
                Transform okImage = cell.Find("OkayImage");
                if (okImage) {
                    okImage.gameObject.SetActive(status == TournamentStatus.Won);
                }

                Transform lostImage = cell.Find("LostImage");
                if (lostImage) {
                    lostImage.gameObject.SetActive(status == TournamentStatus.Lost);
                }

                // In a won area, a tournament that is not won but whose opponent index is still
                // within its opponent list shows the lost mark and shakes.
                if (ass.tournaments[i].opponents != null && ass.tournaments[i].currentOpponentIndex <= ass.tournaments[i].opponents.Count && ass.won && status != TournamentStatus.Won) {
                    if (lostImage) {
                        lostImage.gameObject.SetActive(true);
                    }
                    List<int> cellsToShake = new List<int>();
                    cellsToShake.Add(i);
                    PlayTourneysShakeEffect(cellsToShake);
                }

                // Separately, the first unlocked tournament not yet won also shakes.
                if (!hasShaken && status != TournamentStatus.Won) {
                    hasShaken = true;
                    List<int> cellsToShake = new List<int>();
                    cellsToShake.Add(i);
                    PlayTourneysShakeEffect(cellsToShake);
                }
                cell.GetComponent<EventTrigger>().enabled = true;
            }
            else {
                cell.GetComponent<Button>().enabled = false;
                cell.GetComponent<EventTrigger>().enabled = false;
                cell.GetComponent<Image>().color = disabledButton;
                Transform okImage = cell.Find("OkayImage");
                if (okImage) {
                    okImage.gameObject.SetActive(false);
                }
                Transform lostImage = cell.Find("LostImage");
                if (lostImage) {
                    lostImage.gameObject.SetActive(false);
                }
            }
        }
        // Cells and the generation panel start hidden. Only the unlocked state shows the cells,
        // and only occupied or taken shows the generation panel.
        areaCells.SetActive(false);
        if (generate) {
            generate.SetActive(false);
        }

        if (ass.state == AreaState.locked) {
            lockedImage.SetActive(true);
            if (bossCell) {
                bossCell.SetActive(false);
            }
        }
        else if (ass.state == AreaState.occupied || ass.state == AreaState.taken) {
            if (generate) {
                generate.SetActive(true);
                // A nonzero count on screen combined with zero from the server means a claim went
                // through, so the count is animated down instead of being set directly.
                if (currentGeneratedCoins != 0 && ass.generatedCoins == 0) {
                    StartCoroutine(IE_ResetCoins());
                }
                else {
                    generatedCoins.text = ass.generatedCoins.ToString();
                    currentGeneratedCoins = ass.generatedCoins;
                    // The claim button is only changed when its state actually has to change.
                    if (currentGeneratedCoins > 0 && claim.interactable == false) {
                        claim.interactable = true;
                        claim.image.color = claimColor;
                    }
                    else if (currentGeneratedCoins == 0 && claim.interactable == true) {
                        claim.interactable = false;
                        claim.image.color = disabledButton;
                    }
                }

                if (consumablesGO != null) {
                    consumablesGO.SetActive(true);
                }

                if (shieldTimeGO != null) {
                    // Remaining shield seconds are updatedAtTime + shieldTime - ServerTime, so
                    // 1000 + 600 - 1300 leaves 300. A Timer on the generate panel, reused if one
                    // is already there, counts this down and calls ShieldExpired at zero.
                    if (ass.shieldTime > 0 && ass.updatedAtTime + ass.shieldTime - Singleton<TimeManager>.Instance.ServerTime > 0) {
                        shieldTimeGO.SetActive(true);
                        if (shieldOk) {
                            shieldOk.enabled = true;
                        }
                        if (shieldBroken) {
                            shieldBroken.enabled = false;
                        }
                        int shieldTimeLeft = ass.updatedAtTime + ass.shieldTime - Singleton<TimeManager>.Instance.ServerTime;
                        Timer t = generate.GetComponent<Timer>() ? generate.GetComponent<Timer>() : generate.AddComponent<Timer>();
                        t.Init(shieldTimeLeft, shieldTime, true, ShieldExpired, true);
                    }
                    else {
                        ShieldExpired();
                    }

                    if (shieldChar) {
                        if (ass.defendingCharID < 0) {
                            shieldChar.enabled = false;
                        }
                        else {
                            shieldChar.enabled = true;
                            // The icon name is "icon_" plus the lowercased second segment of the
                            // unit prefab path, so a path X/Foo gives icon_foo.
                            shieldChar.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(ass.defendingCharID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
                        }
                    }

                }

                if ((int)area == 0) {
                    // Area 0 also passes the same remaining shield time to the free chest timers
                    // of the menu bar and, when it exists, the main UI.
                    Singleton<UIMenuBar>.Instance.SetFreeChestTimer(ass.updatedAtTime + ass.shieldTime - Singleton<TimeManager>.Instance.ServerTime);
                    if (UIMain.Instance != null) {
                        UIMain.Instance.SetFreeChestTimer(ass.updatedAtTime + ass.shieldTime - Singleton<TimeManager>.Instance.ServerTime);
                    }
                }

                if (rewardChestGO != null) {
                    // The reward chest is shown only when it is available and the area is not
                    // taken.
                    if (chestAvailable == false || ass.state == AreaState.taken) {
                        rewardChestGO.SetActive(false);
                    }
                    else {
                        rewardChestGO.SetActive(true);
                    }
                }

                if (ass.state == AreaState.taken) {// Conquested
                    consumablesGO.SetActive(false);
                    shieldTimeGO.SetActive(false);
                    bool got = false;
                    int charid = -1;
                    long facebookID = 0;
                    string attackerID = "TUTORIAL";
                    // Picks the first attacker, across all tournaments, whose score counts as
                    // defeated; the got flag breaks out of the outer loop as well. If no attacker
                    // is found, the name stays TUTORIAL and the unknown icon is used.
                    for (int i = 0; i < ass.tournaments.Length; i++) {
                        for (int j = 0; j < ass.tournaments[i].attackers.Count; j++) {
                            if (DatabaseHandler.CheckScoreDefeated(ass.tournaments[i].attackers[j].score)) {
                                got = true;
                                charid = ass.tournaments[i].attackers[j].charID;
                                attackerID = ass.tournaments[i].attackers[j].name;
                                facebookID = ass.tournaments[i].attackers[j].fbID;
                                break;
                            }
                        }
                        if (got) {
                            break;
                        }
                    }
                    // A social picture takes priority over the unit icon.
                    if (facebookID > 0) {
                        Singleton<SocialManager>.Instance.AssignPicture(attackerChar, facebookID);
                    }
                    else if (charid < 0) {
                        attackerChar.sprite = Resources.Load("Icon_Unknown", typeof(Sprite)) as Sprite;
                    }
                    else {
                        attackerChar.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(charid).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
                    }
                    attackerName.text = attackerID;
                    attackerGO.SetActive(true);
                }
                // Any running update loop is stopped first, so repeated Init calls never leave two
                // loops running. Taken areas get no new loop, so their count stops advancing.
                if (updateCoroutine != null) {
                    StopCoroutine(updateCoroutine);
                    updateCoroutine = null;
                }
                if (ass.state != AreaState.taken) {
                    updateCoroutine = StartCoroutine(IE_Update());
                }

            }
        }
        else if (ass.state == AreaState.unlocked) {
            areaCells.SetActive(true);
            // An unlocked area also animates leftover shown coins down to zero.
            if (generate && currentGeneratedCoins != 0 && ass.generatedCoins == 0) {
                StartCoroutine(IE_ResetCoins());
            }
        }
        // BOSS
        if (bossCell && ass.bossUnlocked && (int)ass.type < 3) {
            bossChestType = (ChestRarity)ass.bossReward;
            bossKeysPrice = ass.bossKeysPrice;
            bossGemsPrice = ass.bossGemsPrice;
            bossCell.SetActive(true);
            bossCellGroup.alpha = 1f;
            Text t = bossCell.transform.Find("Timer").Find("Text").GetComponent<Text>();
            // bossDuration is multiplied by 60 before being added to the start time. Start 5000,
            // duration 10 and server time 5200 leave 400 seconds. A negative result becomes 0.
            int seconds = ass.bossLastStart + ass.bossDuration * 60 - Singleton<TimeManager>.Instance.ServerTime;
            seconds = Mathf.Clamp(seconds, 0, seconds);
            Timer bt = bossCell.GetComponent<Timer>() ? bossCell.GetComponent<Timer>() : bossCell.AddComponent<Timer>();
            bt.Init(seconds, t, true, BossExpired, true);
            bossCellGroup.blocksRaycasts = true;
            bossRewardGroup.blocksRaycasts = true;
            isBossPlayable = true;
            // The boss is visible in every state that reaches this point but is playable only
            // while the area is occupied. Otherwise a lock icon shows and clicks give a hint.
            if (ass.state != AreaState.occupied) {
                bossButtonIcon.enabled = false;
                bossButtonIconLock.enabled = true;
                isBossPlayable = false;
            }
            else {
                bossButtonIcon.enabled = true;
                bossButtonIconLock.enabled = false;
            }
            bossLocked.enabled = false;
            InitBossReward(ass.bossReward);

        }
    }

    public void BossExpired() {
        // Removes the finished Timer and shows the ended text in its place.
        Timer t = bossCell.GetComponent<Timer>();
        Destroy(t);
        Text taxtTmp = bossCell.transform.Find("Timer").Find("Text").GetComponent<Text>();
        taxtTmp.text = ScriptLocalization.Get("timerEnded");
    }

    public void ShieldExpired() {
        if (shieldOk) {
            shieldOk.enabled = false;
        }
        if (shieldBroken) {
            shieldBroken.enabled = true;
        }
        shieldTime.text = ScriptLocalization.Get("timerExpired");
    }

    /// <summary>
    /// Reveals the cells and the boss cell directly, without a new Init.
    /// </summary>
    public void Unlock() {
        lockedImage.SetActive(false);
        areaCells.SetActive(true);
        if (bossCell) {
            bossCell.SetActive(true);
        }
    }

    /// <summary>
    /// Plays a currency effect from the coin icon, then each frame moves the count a fraction 5 ×
    /// deltaTime of the way to zero, truncated; at 60 fps, 100 becomes 91. Stops at zero or after 2
    /// seconds, then forces 0, disables the claim button and clears gettingCoins.
    /// </summary>
    IEnumerator IE_ResetCoins() {
        Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.coins, coinsIcon.transform.position + Vector3.right * 0.3f);
        float t = 2f;
        while (t > 0f) {
            t -= Time.deltaTime;
            currentGeneratedCoins = (int)Mathf.Lerp(currentGeneratedCoins, 0f, Time.deltaTime * 5f);
            generatedCoins.text = currentGeneratedCoins.ToString();
            if (currentGeneratedCoins == 0) {
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        currentGeneratedCoins = 0;
        claim.interactable = false;
        claim.image.color = disabledButton;
        gettingCoins = false;
    }

    /// <summary>
    /// Waits 2.5 seconds, then loops until stopped. Each pass recomputes the count while it is
    /// below the max, syncs the claim button, and waits 1 second, or 2.5 seconds once the max is
    /// reached.
    /// </summary>
    private IEnumerator IE_Update() {
        var wfs = new WaitForSeconds(1f, true);
        var wfs2 = new WaitForSeconds(2.5f, true);
        bool showingMax = false;
        TweenAlpha taCurrent = generatedCoins.GetComponent<TweenAlpha>();
        TweenAlpha taMax = generatedMax.GetComponent<TweenAlpha>();
        int perSec = Singleton<GameSettings>.Instance.globals.coinsGenerateSeconds;
        // A configured 0 falls back to 120 seconds per coin.
        perSec = perSec == 0 ? 120 : perSec;

        yield return wfs2;
        while (true) {
            // At the max, each 2.5-second pass crossfades the label between the count and the max
            // text. The incoming label starts 0.45 seconds after the outgoing one.
            if (currentGeneratedCoins == maxGeneratedCoins) {
                if (!showingMax) {
                    showingMax = true;

                    taCurrent.from = 1f;
                    taCurrent.to = 0f;
                    taCurrent.delay = 0f;
                    taCurrent.PlayForward();

                    taMax.from = 0f;
                    taMax.to = 1f;
                    taMax.delay = 0.45f;
                    taMax.PlayForward();
                }
                else {
                    showingMax = false;
                    taCurrent.from = 0f;
                    taCurrent.to = 1f;
                    taCurrent.delay = 0.45f;
                    taCurrent.PlayForward();

                    taMax.from = 1f;
                    taMax.to = 0f;
                    taMax.delay = 0f;
                    taMax.PlayForward();
                }
            }
            if (generateTime > 0 && currentGeneratedCoins < maxGeneratedCoins) {
                // Integer division floors before the rounding: 250 seconds at 120 seconds per coin
                // gives 2 coins, which is then clamped to the max.
                int seconds = Singleton<TimeManager>.Instance.ServerTime - generateTime;
                currentGeneratedCoins = Mathf.RoundToInt(seconds / perSec);
                currentGeneratedCoins = Mathf.Clamp(currentGeneratedCoins, 0, maxGeneratedCoins);
                generatedCoins.text = currentGeneratedCoins.ToString();
            }
            if (currentGeneratedCoins > 0 && claim.interactable == false) {
                claim.interactable = true;
                claim.image.color = claimColor;
            }
            else if (currentGeneratedCoins == 0 && claim.interactable == true) {
                claim.interactable = false;
                claim.image.color = disabledButton;
            }
            yield return currentGeneratedCoins == maxGeneratedCoins ? wfs2 : wfs;
        }
    }

    public void OnAreaBossRewardClicked() {
        // The boss chest popup opens only while the boss is playable, using the boss prices cached
        // by Init.
        if (isBossPlayable) {
            Singleton<PopupManager>.Instance.ShowChestUnlockPopup((int)area, ChestType.boss, bossChestType, bossKeysPrice, bossGemsPrice);
        }
        else {
            Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintBossReward"));
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
        }
    }

    /// <summary>
    /// A negative reward hides the boss chest; otherwise its sprite is loaded by the reward index.
    /// </summary>
    public void InitBossReward(int reward) {
        if (reward > -1) {
            bossRewardChest.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(reward), typeof(Sprite)) as Sprite;
            bossRewardChestGO.SetActive(true);
        }
        else {
            bossRewardChestGO.SetActive(false);
        }
    }

    public void PlayTourneysShakeEffect(List<int> tourneys) {
        // Does nothing during the tutorial's tap cell step. Indices past the end of cells are
        // skipped, and only shake and pulse components that exist are enabled.
        if (Singleton<NewTutorialManager>.Instance.ZhaoDaoState == NewZhanDaoState.TapCell) {
            return;
        }
        for (int i = 0; i < tourneys.Count; i++) {
            if (tourneys[i] < cells.Length) {
                if (cells[tourneys[i]].GetComponent<SmoothShake>()) {
                    cells[tourneys[i]].GetComponent<SmoothShake>().enabled = true;
                }
                if (cells[tourneys[i]].GetComponent<ScalePulseUIObject>()) {
                    cells[tourneys[i]].GetComponent<ScalePulseUIObject>().enabled = true;
                }
            }
        }
    }

    public void StopAllShakeEffects() {
        for (int i = 0; i < cells.Length; i++) {
            if (cells[i].GetComponent<SmoothShake>()) {
                cells[i].GetComponent<SmoothShake>().enabled = false;
            }
            if (cells[i].GetComponent<ScalePulseUIObject>()) {
                cells[i].GetComponent<ScalePulseUIObject>().enabled = false;
            }
        }
    }
    public void UpdateConsumables() {
        if (consumables) {
            // Reads the count from GameSettings rather than from the AreaSettings last passed to
            // Init.
            consumables.text = Singleton<GameSettings>.Instance.areas[(int)area].activeConsumables.ToString();
        }
    }
}
