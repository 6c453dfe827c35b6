/*
 * Drives one unit card in the menus. Init takes a UnitData and an InitType and fills the card's
 * name, rarity colors, stats, lock and price display, upgrade timers and button listeners for that
 * screen. It then loads the unit prefab from Resources, moves each skin root under modelParent as
 * a preview model, and shows the saved skin through SetSkin. SetVariableData recomputes the stats
 * and card progress and sets isUpgradeable, which Init reads afterwards, so it has to run before
 * the button setup. Buying a locked unit runs setPrice, then ShowUnlockFromChestText, a purchase
 * popup, PrepareBonus_Cards, the server exchange and OnExchangeCallbackFromServer.
 * PlayLevelUpAnimation plays a tween sequence and then re-inits the card.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UnitMenuSettings : MonoBehaviour
{
	// This is used for the unit selection screen.
	// They come from CharacterIdleManager (they are skins).
	// We should clear them before instantiating skins.
	// Otherwise it causes issues.
	public bool ClearModelsBeforeShow = false;

    #region Variables
    #region References

    [Header("UI References")]
    public Button unitButton;
    public Button upgradeButton;
    public Button playButton;
    public Button tryButton;
    public Button selectButton;

    public Image cardBackground;
    public Image nameBackground;
    public GameObject lockGO;
    public GameObject lockGOGem;
    public GameObject lockGOCoin;
    public Text LockGoText;
    public Button lockBuyButton;
    public GameObject timerGO;
    public Timer timer;
    public TextMessageNotSingleton messageText;
    public TweenScale redCornerScale;
    public TweenScale levelTextScale;
    public TweenAlpha levelTextAlpha;
    public TweenScale playButtonScaleX;
    public TweenScale playButtonScaleY;
    public TweenPosition glareEffect;
    public Material queueMaterial;
    public TweenScale mainScale;

    [Header("UnitSelection screen references")]
    public GameObject ussStatsBG;
    public GameObject ussStats;
    public GameObject ussAttackGO;
    public GameObject ussHealthGO;
    public GameObject ussCardsGO;
    public RectTransform ussCardsProgress;
    public Image ussCardsProgressImage;
    public Image ussCardsImage;
    public Image ussLevelBadgeImage;
    public Image ussCardsButtonImage;
    public Image ussCardsButtonInnerImage;
    public Text ussAttackValue;
    public Text ussHealthValue;
    public Text ussCardsValue;
    public HorizontalLayoutGroup playUpgradeGroup;

    [Header("Upgrade screen references")]
    public GameObject usGO;
    public GameObject usSkinButtons;
    public GameObject usBuyWithCoinsGO;
    public GameObject usBuyWithGemsGO;
    public GameObject usBuyGemsSpeedupGO;

    public GameObject usUpgradingGO;
    public GameObject usNotEnoughCardsGO;
    public GameObject usNotEnoughCardsTextGO;
    public GameObject usCombo1LockGO;
    public GameObject usCombo2LockGO;
    public GameObject usCombo1StatsGO;
    public GameObject usCombo2StatsGO;

    public Image usNoCardsButtonImage;
    public Image usNoCardsIconImage;
    public Image usNoCardsProgressImage;

    public Text usSkinText;
    public Text usShieldText;

    public Text usBuyWithCoinsValue;
    public Text usBuyWithCoinsTimerValue;

    public Text usNotEnoughCardsValue;

    public Text usBuyWithGemsValue;
    public Text usBuyWithGemsSpeedValue;

    public Text usToLevelTitle;
    public Text usToLevelValue;
    public Text usToLevelCoins;
    public Text usToLevelGems;

    public Timer usUpgradingTimer;
    public Button usUpgradeWithCoins;
    public Button usUpgradeWithGems;
    public Button usUpgradeWithGemsInstant;
    public Button usCombo1;
    public Button usCombo2;
    public RectTransform usNotEnoughCardsProgress;
    public Image usCombo1Image;
    public Image usCombo1BadgeBGImage;
    public Image usCombo1BadgeImage;
    public Text usCombo1AttackText;
    public Text usCombo1CooldownText;
    public Text usCombo1LockText;
    public Image usCombo2Image;
    public Image usCombo2BadgeBGImage;
    public Image usCombo2BadgeImage;
    public Text usCombo2AttackText;
    public Text usCombo2CooldownText;
    public Text usCombo2LockText;

    public Text usAttackValue;
    public Text usHealthValue;

    public TweenScale usAttackScale;
    public TweenScale usHealthScale;
    public TweenScale usCombo1Scale;
    public TweenScale usCombo2Scale;

    public Material combo1QueueMaterial;
    public Material combo2QueueMaterial;
    
    [Header("UI Text to color references")]
    public Text unitNameText;   // seçilen and disabled
    public Text rarityText; // seçilen and disabled
    public RarityIcon rarityIcon;   // seçilen, disabled and upgrade screen
    public Text levelText;  // seçilen and disabled
    public Text levelNameText;  // seçilen and disabled
    public Text cardsText;      // seçilen and unit select screen (stats)
    public Text ussLevelBadgeText;      // seçilen and disabled

    [Header("Model references")]
    public Transform modelParent;

    /// <summary>
    /// Skin roots taken from the loaded prefab, one per entry of its skinParents. A list index is
    /// the skin index used by SetSkin, ChangeSkinButton and unitData.skinIndex. Init fills the list
    /// only while it is empty.
    /// </summary>
    List<Transform> models = new List<Transform>();
    /// <summary>
    /// Both combo clips are copied from the prefab's BaseUnit in Init, before that temporary
    /// instance is destroyed.
    /// </summary>
    [HideInInspector]
    public AnimationClip[] comboClips = new AnimationClip[2];

    public Material modelMaterial;
    /// <summary>
    /// SetSkin gives unit IDs below 200 the skinny controller plus SetSkinnyType, and every other
    /// ID this controller.
    /// </summary>
    public RuntimeAnimatorController idleController;
    public RuntimeAnimatorController idleSkinnyController;
    #endregion

    #region Int

    [Header("Data")]
    public UnitData unitData;
    #endregion

    #region Bool

    /// <summary>
    /// When true, Init puts the preview models on the "PopUps" layer instead of layer 5.
    /// </summary>
    public bool isInPopup = false;
    #endregion

    #region Private

    Rect screenRect;
    RectTransform rectTransform;
    Camera mainCamera;
    CharacterIdleManager myIdleManager;
    SkinnedMeshRenderer myRenderer; 
    #endregion

    #region UnitMenuSettings
    /// <summary>
    /// True while ChangeSkinButton is showing a skin that is not in unlockedSkins. SetSkin then
    /// skips saving, and the next press opens the skin popup instead of moving on.
    /// </summary>
    private bool isPreviewingSkin = false;
    /// <summary>
    /// Index last passed to SetSkin, and -1 until the first call. ChangeSkinButton moves on from
    /// this value.
    /// </summary>
    private int previewSkinIndex = -1;
    /// <summary>
    /// Reset by every SetVariableData call. It becomes true only when the cards reach the next
    /// level's requirement and the type is not chestOpen.
    /// </summary>
    private bool isUpgradeable = false;
    /// <summary>
    /// Makes mainScale play forward only on the first upgrade-screen Init of this instance.
    /// </summary>
    private bool scalePlayed = false;
    InitType currentInitType;
    Coroutine levelUpAnimCoroutine;
    #endregion
    #endregion

    /// <summary>
    /// Set from outside. The Init button listeners, OnUpgradeClick and onSelectClick all call it,
    /// so it must be assigned before any of those buttons is clicked.
    /// </summary>
    public UnitSelectionScreen selectionScreen { get; set; }
    /// <summary>
    /// Idle manager on the skin that is currently shown. SetSkin replaces it each time it runs.
    /// </summary>
    public CharacterIdleManager MyIdleManager { get { return myIdleManager; } }

    // type 0: in unit selection
    // type 1: in upgrade screen
    // type 2: in after screen

    #region Methods
    #region Setup

    public void Init(UnitData data,
                     InitType type,
                     bool tryMe = false,
                     bool showbuy = false)
    {
        // The select button is hidden on every Init, and only the pvp branch shows it again.
        if (selectButton != null)
        {
            selectButton.gameObject.SetActive(false);
        }
        currentInitType = type;


        if (messageText != null)
        {
            // Stretches the message text's parent over its whole parent rect and pushes it to z
            // -300.
            RectTransform mesRect = messageText.transform.parent.GetComponent<RectTransform>();
            mesRect.anchorMin = Vector2.zero;
            mesRect.anchorMax = Vector2.one;
            mesRect.anchoredPosition3D = new Vector3(0, 0, -300);
        }

        unitData = data;

        // Skin buttons start hidden. The end of Init shows them again only when there is more than
        // one skin, the upgrade screen is next and no upgrade timer is running.
        if (usSkinButtons)
            usSkinButtons.gameObject.SetActive(false);
		
        unitNameText.text = unitData.unitName.ToUpper();
        // Sets the localized rarity label and icon. A rarity outside these three cases leaves the
        // previous text in place.
        switch (unitData.unitRarity)
        {
            case Rarity.Common:
                rarityText.text = I2.Loc.ScriptLocalization.Get("rarityCommon");
                if (rarityIcon != null)
                {
                    rarityIcon.SetRarityIcon((int)Rarity.Common);
                }
                break;
            case Rarity.Rare:
                rarityText.text = I2.Loc.ScriptLocalization.Get("rarityRare");
                if (rarityIcon != null)
                {
                    rarityIcon.SetRarityIcon((int)Rarity.Rare);
                }
                break;
            case Rarity.Epic:
                rarityText.text = I2.Loc.ScriptLocalization.Get("rarityEpic");
                if (rarityIcon != null)
                {
                    rarityIcon.SetRarityIcon((int)Rarity.Epic);
                }
                break;
        }

        // Must come before the branches below, because it resets and recomputes isUpgradeable,
        // which the unitSelection, pvp and role branches read.
        SetVariableData(type);

        // Defaults are black text and a pale name background. Rare switches the background to
        // yellow, and Epic uses white text on a pink background.
        Color textC = Color.black;
        Color nameBGC = new Color(240f / 255f, 249f / 255f, 254f / 255f);
        Color levelNameC = Color.white;
        switch (unitData.unitRarity)
        {
            case Rarity.Common:
                levelNameC = new Color(6f / 255f, 154f / 255f, 155f / 255f);
                break;
            case Rarity.Rare:
                levelNameC = new Color(60f / 255, 35f / 255, 17f / 255);
                nameBGC = new Color(1f, 231f / 255, 39f / 255);
                break;
            case Rarity.Epic:
                levelNameC = Color.white;
                textC = Color.white;
                levelText.color = Color.white;
                nameBGC = new Color(207f / 255, 86f / 255, 160f / 255);
                break;
        }

        unitNameText.color = textC;
        rarityText.color = textC;
        rarityText.color = textC;

        levelNameText.color = textC;
        nameBackground.color = nameBGC;

        // Set when any branch shows an upgrade timer. The skin-button check near the end uses it
        // to keep skins hidden while an upgrade is running.
        bool isTimerActive = false;

        // Lock and upgrade panels start hidden so that a reused card does not keep them. Only
        // branches that need them turn them back on.
        lockGO.SetActive(false);
        usGO.SetActive(false);

        // Set Background
        cardBackground.sprite = Resources.Load<Sprite>(unitData.unitRarity.ToString() + "Stand");

        // A unit counts as owned when it has at least one card or its level is above 1. Otherwise
        // it shows the lock with a price.
        if (type == InitType.unitSelection)
        {
            if (data.cards > 0 || data.Level > 1)
            {
                // Local-only games take the "Force play" path further down, which wires only the
                // play button.
                if (!Singleton<GameSettings>.Instance.isLocalGameOnly)
                {
                    unitButton.enabled = true;
                    // Each button has its old listeners removed before new ones are added, so
                    // repeated Init calls do not stack handlers. These listeners run in the order
                    // added: blur, select, switch screen, sound.
                    unitButton.onClick.RemoveAllListeners();
                    unitButton.onClick.AddListener(() => 
                    {
                        Singleton<UIScreenController>.Instance.SetBlur(true, Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen).blurImage, true);
                    });
                    unitButton.onClick.AddListener(() => selectionScreen.SelectUnit(unitData.uniqueID));
                    unitButton.onClick.AddListener(() => Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UpgradeScreen));
                    unitButton.onClick.AddListener(() => Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap));

                    upgradeButton.onClick.RemoveAllListeners();
                    upgradeButton.onClick.AddListener(OnUpgradeClick);

                    playButton.onClick.RemoveAllListeners();
                    playButton.onClick.AddListener(() => selectionScreen.SelectUnit(unitData.uniqueID));
                    playButton.onClick.AddListener(() => selectionScreen.GoToGame());
                    playButton.onClick.AddListener(() => Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay));
                    playButton.gameObject.SetActive(true);
                    
					// This listener is added only while the first play has not happened. It sets
					// the flag and saves once, and the flag also stops the pulse in Update.
					if (!Singleton<GameSettings>.Instance.saveData.playPressedAtLeastOnce)
					{
						playButton.onClick.AddListener(() => 
						{
							Singleton<GameSettings>.Instance.saveData.playPressedAtLeastOnce = true;
							Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
							Singleton<GameSettings>.Instance.SaveAll();
						});
					}
					
					// When the unit is upgradeable, the upgrade button is shown and the left and
					// right padding of the play/upgrade group is cleared.
					if (isUpgradeable)
					{
						var padding = playUpgradeGroup.padding;
						padding.right = 0;
						padding.left = 0;

						upgradeButton.gameObject.SetActive(true);

						playUpgradeGroup.padding = padding;
					}
                    else
                        upgradeButton.gameObject.SetActive(false);

                    // In single-player games, play is hidden for units whose area differs from the
                    // selected area.
                    if (!Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
                        if (Singleton<GameSettings>.Instance.selectedArea != unitData.area)
                            playButton.gameObject.SetActive(false);

                    // Local multiplayer hides upgrading and makes the card itself
                    // non-interactable.
                    if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
                    {
                        upgradeButton.gameObject.SetActive(false);
                        unitButton.interactable = false;
                    }


                    // An upgrade is in progress when both newLevel and upgradeCompleteTime are
                    // positive. The countdown then replaces both the upgrade and play buttons.
                    if (data.newLevel > 0 && data.upgradeCompleteTime > 0)
                    {
                        timerGO.SetActive(true);
                        upgradeButton.gameObject.SetActive(false);
                        ConfigureTimer();
                        playButton.gameObject.SetActive(false);
                        isTimerActive = true;
                    }
                    else
                    {
                        timerGO.SetActive(false);
                    }
                }
                // Force play
                else
                {
                    unitButton.enabled = false;

                    upgradeButton.gameObject.SetActive(false);

                    playButton.onClick.RemoveAllListeners();
                    playButton.onClick.AddListener(() => selectionScreen.SelectUnit(unitData.uniqueID));
                    playButton.onClick.AddListener(() => selectionScreen.GoToGame());
                    playButton.onClick.AddListener(() => Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay));
                    playButton.gameObject.SetActive(true);
                }
            }
            else
            {
                // Unowned unit: no unit, upgrade or play buttons, and the lock is shown instead.
                unitButton.enabled = false;

                upgradeButton.gameObject.SetActive(false);

                playButton.gameObject.SetActive(false);
                lockGO.SetActive(true);

                // A price is set only when CharacterManager is initialised and has an entry for
                // this ID. If it is not initialised, the lock is hidden again. If it has no entry,
                // the lock stays up without a new price being set.
                if (CharacterManager.instance().isInited)
                {
                    CharacterManager.CharData chardata;
                    CharacterManager.charDataList.TryGetValue(data.uniqueID, out chardata);
                    if (chardata != null)
                    {
                        setPrice(chardata.currencyType, chardata.price);
                    }
                }
                else
                {
                    lockGO.SetActive(false);
                }

                ussCardsGO.SetActive(false);

                // tryMe offers a trial: the unit is selected and an ad is shown before the game.
                if (tryMe)
                {
                    tryButton.gameObject.SetActive(true);
                    tryButton.onClick.RemoveAllListeners();
                    tryButton.onClick.AddListener(() => selectionScreen.SelectUnit(unitData.uniqueID));
                    tryButton.onClick.AddListener(() => selectionScreen.ShowAdBeforeGame());
                    tryButton.onClick.AddListener(() => Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay));
                }
            }
        }
        else if (type == InitType.upgradeScreen)
        {
            if (!scalePlayed)
            {
                scalePlayed = true;
                mainScale.PlayForward();
            }

            // Same upgrade-in-progress test as above, but here it shows the upgrade screen's own
            // timer panel.
            if (data.newLevel > 0 && data.upgradeCompleteTime > 0)
            {
                usUpgradingGO.SetActive(true);
                ConfigureUSTimer();
                playButton.gameObject.SetActive(false);
                isTimerActive = true;
            }
            else
                usUpgradingGO.SetActive(false);

            // The upgrade panel replaces the selection-screen stats and the play/upgrade group.
            usGO.SetActive(true);
            ussStats.SetActive(false);
            ussStatsBG.SetActive(false);
            playUpgradeGroup.gameObject.SetActive(false);

            // The tutorial flag is used up once. It points the tutorial step's UIFollow at the
            // upgrade-with-coins button.
            if (Singleton<GameSettings>.Instance.activeUpgradeScreenTutorial)
            {
                Singleton<GameSettings>.Instance.activeUpgradeScreenTutorial = false;
                GameObject tutBG = GameObject.Find("Canvas/Tutorial/UpgradeScreenStep");
                if (tutBG)
                {
                    UIFollow folBG = tutBG.GetComponent<UIFollow>();
                    if (folBG)
                    {
                        folBG.objectToFollow = usUpgradeWithCoins.transform;
                    }
                }
            }
        }
        else if (type == InitType.afterscreen)
        {
            playUpgradeGroup.gameObject.SetActive(false);
            usUpgradingGO.SetActive(false);
        }
        else if (type == InitType.challenge)
        {
            // Challenge only rewires the play button. Button visibility stays as the earlier setup
            // left it.
            playButton.onClick.RemoveAllListeners();
            playButton.onClick.AddListener(() => selectionScreen.SelectUnit(unitData.uniqueID));
            playButton.onClick.AddListener(() => selectionScreen.GoToGame());
            playButton.onClick.AddListener(() => Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay));
        }
        else if (type == InitType.pvp)
        {
            // PvP uses the select button instead of play, and shows it only for owned units.
            if (selectButton != null)
            {
                selectButton.onClick.RemoveAllListeners();
                selectButton.onClick.AddListener(onSelectClick);
                if (data.cards > 0 || data.Level > 1)
                {
                    selectButton.gameObject.SetActive(true);
                }
                else
                {
                    selectButton.gameObject.SetActive(false);
                }
            }

            playButton.gameObject.SetActive(false);

            if (isUpgradeable)
            {
                upgradeButton.onClick.RemoveAllListeners();
                upgradeButton.onClick.AddListener(OnUpgradeClick);
                upgradeButton.gameObject.SetActive(true);
            }
            else
            {
                upgradeButton.gameObject.SetActive(false);
            }
            // With showbuy, unowned units get the same lock and price display as on the selection
            // screen.
            if (showbuy && data.cards <= 0 && data.Level <= 1)
            {
                lockGO.SetActive(true);
                if (CharacterManager.instance().isInited)
                {
                    CharacterManager.CharData chardata;
                    CharacterManager.charDataList.TryGetValue(data.uniqueID, out chardata);
                    if (chardata != null)
                    {
                        setPrice(chardata.currencyType, chardata.price);
                    }
                }
                else
                {
                    lockGO.SetActive(false);
                }

                ussCardsGO.SetActive(false);
            }
        }
        else if (type == InitType.role) // 'role' init
        {
            // Role always wires the upgrade listener, and isUpgradeable controls whether the
            // button is visible. The unowned check at the end overrides the earlier settings by
            // hiding upgrade and play and showing the lock.
            playButton.gameObject.SetActive(false);
            upgradeButton.onClick.RemoveAllListeners();
            upgradeButton.onClick.AddListener(OnUpgradeClick);

            if (isUpgradeable)
            {
                var padding = playUpgradeGroup.padding;
                padding.right = 0;
                padding.left = 0;

                upgradeButton.gameObject.SetActive(true);

                playUpgradeGroup.padding = padding;
            }
            else
                upgradeButton.gameObject.SetActive(false);
  
            if (data.newLevel > 0 && data.upgradeCompleteTime > 0)
            {
                timerGO.SetActive(true);
                upgradeButton.gameObject.SetActive(false);
                ConfigureTimer();
                playButton.gameObject.SetActive(false);
                isTimerActive = true;
            }
            else
            {
                timerGO.SetActive(false);
            }


			
			if (data.cards <= 0 && data.Level <= 1)
			{
				unitButton.enabled = false;

				upgradeButton.gameObject.SetActive(false);
				playButton.gameObject.SetActive(false);
				
				lockGO.SetActive(true);

				if (CharacterManager.instance().isInited)
				{
					CharacterManager.CharData chardata;
					CharacterManager.charDataList.TryGetValue(data.uniqueID, out chardata);
					if (chardata != null)
					{
						setPrice(chardata.currencyType, chardata.price);
					}
				}
				else
				{
					lockGO.SetActive(false);
				}

				ussCardsGO.SetActive(false);
			}
        }

        // The prefab is loaded by name under "Units/". If it is missing, a fixed fallback prefab
        // is loaded and an error is logged.
        Transform newModel = Resources.Load<Transform>("Units/" + unitData.prefab);

        if (newModel == null)
        {
            newModel = Resources.Load<Transform>("Units/Medium/Jordan");
            Debug.LogError(unitData.prefab + " model cannot be loaded. Please check if it exists. (Using Jordan instead)");
        }

		// Destroys every child of modelParent, not only the ones tracked in models. Clearing the
		// list afterwards makes the block below rebuild the models.
		if (this.ClearModelsBeforeShow && this.models.Count > 0)
		{
			for (int i = this.modelParent.childCount - 1; i >= 0; i--)
			{
				GameObject.Destroy(this.modelParent.GetChild(i).gameObject);
			}

            this.models.Clear();
		}
		
        // Models are built only while the list is empty. Later Init calls reuse the existing
        // models unless they were cleared or Deinitialize ran.
        if (models.Count == 0)
        {
            // The prefab is instantiated only to take its parts. Each skin root is reparented
            // under modelParent and given an Animator, DummyComboReceiver and
            // CharacterIdleManager, then the rest of the instance is destroyed. The moved skins
            // survive because they are no longer its children.
            Transform newModelInstance = Instantiate(newModel, Vector3.zero, Quaternion.identity);
            BaseUnit instancedBase = newModelInstance.GetComponent<BaseUnit>();

            // Layer 5 is Unity's built-in UI layer. Popups use the named "PopUps" layer instead.
            int layer = 5;
            if (this.isInPopup)
            {
                layer = LayerMask.NameToLayer("PopUps");
            }

            for (int i = 0; i < instancedBase.skinParents.Length; i++)
            {
                Transform newTrans = instancedBase.skinParents[i].transform;

                newTrans.SetParent(modelParent, false);
                newTrans.gameObject.AddComponent<Animator>();
                newTrans.gameObject.AddComponent<DummyComboReceiver>();
                newTrans.gameObject.AddComponent<CharacterIdleManager>();
                Functions.SetLayerRecursive(newTrans, layer); // Layer for popups
                
                models.Add(newTrans);
            }


            comboClips[0] = instancedBase.combos.comboClips[0];
            comboClips[1] = instancedBase.combos.comboClips[1];

            Destroy(instancedBase.gameObject);
        }

        if (models.Count > 1 && UIScreenController.IsNextScreen(UIScreenType.UpgradeScreen) && usSkinButtons && !isTimerActive)
        {
            usSkinButtons.gameObject.SetActive(true);
        }

        // Shows the saved skin. SetSkin falls back to index 0 when the saved index is past the
        // number of models.
        SetSkin(data.skinIndex);
    }

    /// <summary>
    /// Runs the same sequence as the unit button's listeners (blur, select, switch to the upgrade
    /// screen, tap sound), after finishing a tutorial step when one applies.
    /// </summary>
    void OnUpgradeClick()
    {
        // The tutorial step is finished only outside the role-upgrade guide, while the guide waits
        // for the upgrade click on unit selection.
        if (Singleton<NewTutorialManager>.Instance.IsRoleUpgradeGuided == false &&
            Singleton<NewTutorialManager>.Instance.UpgradeState == NewUpgradeState.UpgradeClick_UnitSelection)
        {
            Singleton<NewTutorialManager>.Instance.UpgradeGuideStateFinish(NewUpgradeState.UpgradeClick_UnitSelection);
        }

        Singleton<UIScreenController>.Instance.SetBlur(true, Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen).blurImage, true);
        selectionScreen.SelectUnit(unitData.uniqueID);
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UpgradeScreen);
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
    }

    /// <summary>
    /// Records this unit as the selected PK unit, selects it, and returns to Main or PKPlayerSelect
    /// depending on isFromMainUI.
    /// </summary>
    void onSelectClick()
    {
        // During the tutorial's choose-role step, this click finishes that step, moves on to the
        // battle-button step and logs the tutorial event.
        if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.SecondRankPK
            && Singleton<NewTutorialManager>.Instance.SecondRankPKState == SecondRankPKState.ChooseNewRole)
        {
            Singleton<NewTutorialManager>.Instance.MainGuideStateFinish(NewTutorialState.SecondRankPK);
            Singleton<NewTutorialManager>.Instance.SecondRankPKState = SecondRankPKState.ClickBattleButton;

            IDSEventLogManager.instance.Tutorial("MugameS_Choice_clmn", string.Empty, string.Empty);
        }

        Singleton<GameSettings>.Instance.SelectedPKUniqueID = unitData.uniqueID;
        selectionScreen.SelectUnit(unitData.uniqueID);
		if (Singleton<GameSettings>.Instance.isFromMainUI)
		{
			Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Main);
		}
		else
			Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.PKPlayerSelect);
    }

    /// <summary>
    /// Hides all models and shows one. An index at or past the count wraps to 0: with 3 models,
    /// index 5 becomes 0. At least one model must exist, so Init has to have run first.
    /// </summary>
    public void SetSkin(int index)
    {
        // Disable all models
        for (int i = 0; i < models.Count; i++)
        {
            models[i].gameObject.SetActive(false);
        }

        if (index >= models.Count)
            index = 0;

        models[index].gameObject.SetActive(true);

        if (usSkinText)
        {
            // The skin label is 1-based: index 0 is shown as skin 1.
            usSkinText.text = string.Format(I2.Loc.ScriptLocalization.Get("buttonSkin"), (index + 1).ToString());
        }

        myIdleManager = models[index].GetComponent<CharacterIdleManager>();

        if (unitData.uniqueID < 200)
        {
            myIdleManager.SetController(idleSkinnyController);
            myIdleManager.SetSkinnyType();
        }
        else
        {
            myIdleManager.SetController(idleController);
        }

        // The idle animation stays off while the lock is shown.
        myIdleManager.SetActive(lockGO.activeSelf == false);

        // Previewed skins are not saved. A real change is sent to the database handler and
        // GameSettings, and is mirrored into unitData so that the next comparison matches.
        if (isPreviewingSkin == false)
        {
            // Save skin
            if (unitData.skinIndex != index)
            {
                Singleton<DatabaseHandler>.Instance.RequestSkinUpdate(unitData.uniqueID, index);
                Singleton<GameSettings>.Instance.SetUnitSkin(unitData.uniqueID, index);
                unitData.skinIndex = index;
            }
        }

        // Updated whether or not the skin was saved, so ChangeSkinButton always moves on from the
        // skin on screen.
        this.previewSkinIndex = index;
    }

    private void PlayUpgradeSound()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.upgrade);
    }

    /// <summary>
    /// Checks the player's balance before opening the purchase popup. currencyType 1 means coins
    /// and 2 means gems, and other values go straight to the popup. On a shortfall it may offer a
    /// free-gems popup, then shows a hint and returns.
    /// </summary>
    void ShowUnlockFromChestText(int price, int currencyType)
    {
        Currency cT = Currency.coins;
        if (currencyType == 1)
        {
            cT = Currency.coins;
            if (Singleton<GameSettings>.Instance.playerData.coins < price)
            {

                Debug.LogError("not enought currency ");
                // The ad offer appears only while today's failure count is below its cap and a
                // rewarded ad is ready. Otherwise the shop opens on the coin category. The gem
                // branch below has no shop fallback.
                if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailCoinsCount) < FreeItemSpawner.maxFailCoinsCount
                    && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                {
                    Singleton<PopupManager>.Instance.ShowFreeGemsPopup(4, null);
                }
                else
                {
                    ((UIShop)Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop)).SetCategory(ShopItemType.coin);
				
                    Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
                }
				
                Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoCoins"));
                return;
            }
        }
        else if (currencyType == 2)
        {
            cT = Currency.gems;
            if (Singleton<GameSettings>.Instance.playerData.gems < price)
            {
                Debug.LogError("not enought currency ");
                if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailDiamondCount) < FreeItemSpawner.maxFailDiamondCount
                    && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                {
                    Singleton<PopupManager>.Instance.ShowFreeGemsPopup(3, null);
                }

                Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoGems"));
                return;
            }
        }

        // The popup previews the first skin (models[0]). On confirm it builds the exchange
        // request: eid "1", the price under the paying currency and "0" under the other, plus one
        // card of this unit.
        Singleton<PopupManager>.Instance.ShowBuyCharacterPopup(string.Empty, string.Empty, unitData.uniqueID,
                                                               price, models[0],
                                                               currencyType, () =>
        {
            
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("eid", "1");

            if (currencyType == 1)
            {
                param.Add("coins", price.ToString());
                param.Add("gems", "0");
            }
            else
            {
                param.Add("coins", "0");
                param.Add("gems", price.ToString());
            }

            PrepareBonus_Cards(unitData.unitRarity, unitData.uniqueID, 1, param);
            Singleton<DatabaseHandler>.Instance.RequestExchangeCard(param, OnExchangeCallbackFromServer);

        });
    }

    /// <summary>
    /// On success it refreshes the UnitSelection area and closes the ShopBuy screen if that is
    /// current. Any exception in this block is caught and ignored.
    /// </summary>
    void OnExchangeCallbackFromServer(bool result)
    {
        Debug.LogError("OnAdsFreeCoinCallbackFromServer: " + result.ToString());

        try
        {
            if (result == true)
            {
                Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).refreshArea();

                if (UIScreenController.IsCurrentScreen(UIScreenType.ShopBuy))
                {
                    ((ShopBuyScreen)Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.ShopBuy)).ButtonBack();
                }
            }
        }
        catch (System.Exception)
        {

        }
    }

    /// <summary>
    /// Adds one entry keyed by the rarity name with the value "id-count". For example, rare unit
    /// 205 with count 1 adds "rare" = "205-1". Dictionary.Add throws if that rarity key is already
    /// in param.
    /// </summary>
    public void PrepareBonus_Cards(Rarity rarity, int cardId, int cardCount, Dictionary<string, string> param)
    {
        string cardType = string.Empty;

        switch (rarity)
        {
            case Rarity.Common:
                cardType = "common";
                break;
            case Rarity.Epic:
                cardType = "epic";
                break;
            case Rarity.Rare:
                cardType = "rare";
                break;
        }

        // A rarity outside these three cases leaves cardType empty, so the entry is keyed by the
        // empty string.
        string val = cardId + "-" + cardCount;
        
        param.Add(cardType, val);

    }

    void ConfigureTimer()
    {
        // Remaining time is the stored completion time minus the server time. For example,
        // completion 1000 at server time 940 gives 60.
        int duration = unitData.upgradeCompleteTime - Singleton<TimeManager>.Instance.ServerTime;
        timerGO.SetActive(true);
        timer.Init(duration);
        timer.StartTimer();
    }

    /// <summary>
    /// Same calculation for the upgrade screen's timer. It does not toggle a GameObject, because
    /// Init activates usUpgradingGO before calling it.
    /// </summary>
    void ConfigureUSTimer()
    {
        int duration = unitData.upgradeCompleteTime - Singleton<TimeManager>.Instance.ServerTime;
        
        usUpgradingTimer.Init(duration);
        usUpgradingTimer.StartTimer();
    }

    /// <summary>
    /// Width is 24 + 130 × progress. For example, 0 gives 24, 0.5 gives 89 and 1 gives 154.
    /// </summary>
    public void UpdateCardsProgress(float progress)
    {
        Vector2 s = ussCardsProgress.sizeDelta;
        s.x = 24 + (144 - 14) * progress;
        ussCardsProgress.sizeDelta = s;

        // Exact equality works here because the caller clamps, so any card count at or above the
        // requirement arrives as 1. A full bar turns green.
        if (progress == 1)
        {
            Color green = new Color(42f / 255, 170f / 255, 71f / 255);
            ussCardsProgressImage.color = green;
            ussCardsButtonImage.color = green;
            ussCardsButtonInnerImage.color = Color.white;
        }
        else
        {
            ussCardsProgressImage.color = new Color(0, 147f / 255, 216f / 255);
            ussCardsButtonImage.color = Color.white;
            ussCardsButtonInnerImage.color = new Color(0, 154f / 255, 156f / 255);
        }
    }

    #endregion

    #region Cards
    #region Upgrades

    void SetVariableData(InitType type)
    {
        // Reset first so that a card which was upgradeable in an earlier call does not keep the
        // flag.
        isUpgradeable = false;

        UnitLevelData ned = unitData.GetNextLevelData();

        // While a level-up animation is pending, the old level stays on screen so that
        // IE_LevelUpAnim can reveal the new one.
        if (unitData.playUpgradeAnim == false)
        {
            levelText.text = unitData.Level.ToString();
        }

        // Min level or in Fight Screen
        if (type == InitType.unitSelection || type == InitType.chestOpen || type == InitType.afterscreen || type == InitType.role || type == InitType.pvp)
        {
            // Damage and health are shown times ten. For example, damage 1.5 is shown as 15.
            ussAttackValue.text = (unitData.GetCurrentLevelData().damage * 10).ToString();
            ussHealthValue.text = (unitData.GetCurrentLevelData().health * 10).ToString();
            ussCardsValue.text = unitData.cards + "/" + ned.requiredCards.ToString();

            // Card ratio is clamped to 0..1. For example, 15 of 20 gives 0.75, and 25 of 20 gives
            // 1, which makes the unit upgradeable unless the type is chestOpen.
            float progress = Mathf.Clamp((float)unitData.cards / ned.requiredCards, 0, 1);
            UpdateCardsProgress(progress);

            if (progress == 1 && type != InitType.chestOpen)
            {
                isUpgradeable = true;
            }
        }
        // Upgrade Screen
        else if (type == InitType.upgradeScreen)
        {
            int duration = (int)unitData.GetCurrentLevelData().shieldDuration;

            usShieldText.text = Functions.FormatToTime(duration, 
                                                       false, 
                                                       true, 
                                                       false).ToUpper();

            // Current Stats
            usAttackValue.text = (unitData.GetCurrentLevelData().damage * 10).ToString();
            usHealthValue.text = (unitData.GetCurrentLevelData().health * 10).ToString();

            
            // At the last level (Level 10 with 10 level entries), the "to level" texts are blanked
            // and the plain stats above are kept.
            if (unitData.Level + 1 > unitData.levelData.Count)
            {
                usToLevelTitle.text = usToLevelValue.text = string.Empty;
            }
            else
            {
                usToLevelTitle.text = string.Format(I2.Loc.ScriptLocalization.Get("upgradeToLevel"), string.Empty);
                usToLevelValue.text = (unitData.Level + 1).ToString();

                // The coins and gems labels get the next level number. The title gets an empty
                // argument because the number goes in usToLevelValue.
                usToLevelCoins.text = usToLevelGems.text = string.Format(I2.Loc.ScriptLocalization.Get("upgradeToLevel"),
                                                                (unitData.Level + 1).ToString());

                string d = "0.#";
                string upgradeReadyColorHex = Functions.ColorToHexString(Color.green);
                UnitLevelData current = unitData.GetCurrentLevelData();
				
				usAttackValue.text = (current.damage * 10).ToString();
                usHealthValue.text = (current.health * 10).ToString();
				
				// Appends the gain in green rich text when the next level is higher. For example,
				// damage 1.2 to 1.5 shows "12+3". With no gain, only "12" is shown.
				usAttackValue.text = (current.damage * 10).ToString(d)
				                     + ((ned.damage - current.damage > 0) ? "<color=" + upgradeReadyColorHex + ">+" + ((ned.damage - current.damage) * 10).ToString(d) + "</color>" : string.Empty);

				usHealthValue.text = (current.health * 10).ToString(d)
				                     + ((ned.health - current.health > 0) ? "<color=" + upgradeReadyColorHex + ">+" + ((ned.health - current.health) * 10).ToString(d) + "</color>" : string.Empty);
            }
        }
    }

    /// <summary>
    /// Re-runs the stat and progress update without rebuilding buttons or models.
    /// </summary>
    public void RefreshData(InitType type)
    {
        SetVariableData(type);
    }



    /// <summary>
    /// True when the cards cover the next level's requirement and no upgrade countdown is visible.
    /// Unlike isUpgradeable, this ignores the InitType.
    /// </summary>
    public bool IsReadyToLevelUp()
    {
        UnitLevelData ned = unitData.GetNextLevelData();

        if (unitData.cards >= ned.requiredCards && timerGO.activeInHierarchy == false)
        {
            return true;
        }

        return false;
    }
    #endregion

    /// <summary>
    /// DestroyImmediate removes the models at once, and the emptied list makes the next Init build
    /// them again from the prefab.
    /// </summary>
    public void Deinitialize()
    {
        for (int i = 0; i < models.Count; i++)
        {
            DestroyImmediate(models[i].gameObject);
        }
        models.Clear();
    }

    public void PlayLevelUpAnimation(float delay = 0)
    {
        Debug.Log("Playing level up anim");
        // Stops a running level-up coroutine held in the field before starting a new one.
        if (levelUpAnimCoroutine != null)
        {
            StopCoroutine(levelUpAnimCoroutine);
            levelUpAnimCoroutine = null;
        }

        StartCoroutine(IE_LevelUpAnim(delay));
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.charLevelUp);
    }

    /// <summary>
    /// Waits the optional delay, then clears playUpgradeAnim on both the local copy and the
    /// GameSettings copy, so the flag is gone and SetVariableData writes the level again.
    /// </summary>
    IEnumerator IE_LevelUpAnim(float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        // play here
        unitData.playUpgradeAnim = false;
        UnitData ud = Singleton<GameSettings>.Instance.GetUnitData(unitData.uniqueID);
        ud.playUpgradeAnim = false;
        Singleton<GameSettings>.Instance.SetUnitData(ud);

        levelUpAnimCoroutine = null;

        // Sequence: message, a 1 s pause, the red corner grows in 0.5 s, the level text fades out
        // in 0.75 s, the text changes, it fades and scales in for 0.75 s, then the corner shrinks
        // back.
        messageText.ShowMessage(I2.Loc.ScriptLocalization.Get("levelUp"));
        yield return new WaitForSeconds(1);

        redCornerScale.duration = 0.5f;
        redCornerScale.PlayForwardFromStart();
        while (redCornerScale.isRunning)
            yield return null;


        levelTextAlpha.duration = 0.75f;
        levelTextAlpha.PlayReverseFromEnd();
        while (levelTextAlpha.isRunning)
            yield return null;

        // The new level is written while the text is fully faded out.
        levelText.text = unitData.Level.ToString();
        levelTextAlpha.duration = 0.75f;
        levelTextScale.duration = 0.75f;

        levelTextAlpha.PlayForwardFromStart();
        levelTextScale.PlayForwardFromStart();
        while (levelTextAlpha.isRunning)
            yield return null;


        redCornerScale.PlayReverseFromEnd();
        while (redCornerScale.isRunning)
            yield return null;

        // On unit selection the whole card is re-initialised, as role or unitSelection depending
        // on isInRole. Reaching the else means UnitSelection is not the current screen, so the
        // conditional there gives upgradeScreen.
        if (UIScreenController.IsCurrentScreen(UIScreenType.UnitSelection))
        {
            if (Singleton<GameSettings>.Instance.isInRole)
            {
                Init(Singleton<GameSettings>.Instance.GetUnitData(unitData.uniqueID), InitType.role);
            }
            else
            {
                Init(Singleton<GameSettings>.Instance.GetUnitData(unitData.uniqueID), InitType.unitSelection);
            }
        }
        else
            SetVariableData((UIScreenController.IsCurrentScreen(UIScreenType.UnitSelection)) ? InitType.unitSelection : InitType.upgradeScreen);
    }

    void PlayPlayButtonAnimation()
    {
        StartCoroutine(IE_PlayButtonAnimation());
    }

    /// <summary>
    /// Scales on X, then starts the Y scale 0.25 s later.
    /// </summary>
    IEnumerator IE_PlayButtonAnimation()
    {
        playButtonScaleX.PlayForwardFromStart();
        yield return new WaitForSeconds(.25f);
        playButtonScaleY.PlayForwardFromStart();
    }

    void Update()
    {
        // Until the first play press, the pulse restarts each time the X tween is idle while the
        // play button is active.
        if (Singleton<GameSettings>.Instance.saveData.playPressedAtLeastOnce == false)
        {
            if (playButton != null && playButton.gameObject.activeSelf)
                if (playButtonScaleX.isRunning == false)
                        PlayPlayButtonAnimation();
        }
    }

    /// <summary>
    /// Puts every card graphic, including all Images under the upgrade button (inactive ones too,
    /// and its own Image), on queueMaterial.
    /// </summary>
    public void SetQueueMaterial()
    {
        cardBackground.material = queueMaterial;
        nameBackground.material = queueMaterial;
        unitNameText.material = queueMaterial;
        rarityText.material = queueMaterial;
        cardsText.material = queueMaterial;
        levelText.material = queueMaterial;
        ussLevelBadgeText.material = queueMaterial;
        ussLevelBadgeImage.material = queueMaterial;
        ussCardsImage.material = queueMaterial;
        ussCardsProgressImage.material = queueMaterial;
        ussCardsButtonImage.material = queueMaterial;
        ussCardsButtonInnerImage.material = queueMaterial;

        upgradeButton.GetComponent<Image>().material = queueMaterial;
        Image[] upgradeButtonImages = upgradeButton.GetComponentsInChildren<Image>(true);

        if (upgradeButtonImages != null)
        {
            for (int i = 0; i < upgradeButtonImages.Length; i++)
            {
                upgradeButtonImages[i].material = queueMaterial;
            }
        }

        upgradeButton.GetComponentInChildren<Text>().material = queueMaterial;
    }

    /// <summary>
    /// Same material change for the play button's image and text only.
    /// </summary>
    public void SetQueueMaterial_CharPlay()
    {
        playButton.GetComponent<Image>().material = queueMaterial;
        playButton.GetComponentInChildren<Text>().material = queueMaterial;
    }

    /// <summary>
    /// Equals the number of skin roots, so it is 0 before Init.
    /// </summary>
    public int GetSkinCount()
    {
        return models.Count;
    }

    #endregion
    #region Input

    /// <summary>
    /// Moves to the next skin and wraps around: with 3 skins, going from index 2 shows 0. Skin 0
    /// always counts as available.
    /// </summary>
    public void ChangeSkinButton()
    {
        int previewIndex = previewSkinIndex + 1;

        if (previewIndex >= models.Count)
            previewIndex = 0;
        
        // Active skins have changed. Show skin popup
        if (isPreviewingSkin == true)
        {
            // A second press during a preview does not move on. It opens the skin popup for the
            // previewed skin and ends the preview.
            Singleton<PopupManager>.Instance.ShowSkinPopup(previewSkinIndex, unitData.uniqueID, models[previewSkinIndex]);
            isPreviewingSkin = false;
        }
        // Skin is not unlocked
        else if (previewIndex > 0 && unitData.unlockedSkins.Contains(previewIndex) == false)
        {
            isPreviewingSkin = true;
            SetSkin(previewIndex);
        }
        // Skin is not active
        else
        {
            isPreviewingSkin = false;
            SetSkin(previewIndex);
        }
    }

    /// <summary>
    /// Turns off the upgrade screen's blur before switching to the shop.
    /// </summary>
    public void ButtonShop()
    {
        Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen).blurImage.enabled = false;
        Singleton<UIScreenController>.Instance.SetBlur(false);
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
    }
    #endregion

    public void OnMultiplayerClicked()
    {
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.PKPlayerSelect);
    }
    /// <summary>
    /// Type 1 shows the coin icon and any other type shows the gem icon. Text reads "x" plus the
    /// price, for example "x500". The buy button is rebound to ShowUnlockFromChestText with this
    /// price and type.
    /// </summary>
    void setPrice(int type, int price)
    {
        if (type == 1)
        {
            lockGOCoin.SetActive(true);
            lockGOGem.SetActive(false);
        }
        else
        {
            lockGOCoin.SetActive(false);
            lockGOGem.SetActive(true);
        }
        LockGoText.text = "x" + price;
        lockBuyButton.onClick.RemoveAllListeners();
        lockBuyButton.onClick.AddListener(() =>
        {
            ShowUnlockFromChestText(price, type);
        });
    }

    /// <summary>
    /// Numbered from 0. chestOpen has no branch in Init, so only the shared setup runs, and
    /// SetVariableData shows card stats without ever marking the unit upgradeable.
    /// </summary>
    public enum InitType
    {
        unitSelection = 0,
        upgradeScreen,
        afterscreen,
        chestOpen,
        challenge,
        role,
        pvp
    }
    #endregion
}
