/*
 * Shows the player's coins, gems and keys in a top bar, easing each displayed number toward the
 * saved value every frame instead of jumping. Update drives the three counters and the Escape key,
 * and each counter can be paused for a set time or until resumed. Keys also refill over server
 * time: the fractional hours since the last grant fill a bar, and a full bar adds one key until
 * the cap of maxKeys. The bar also owns the back button, whose listeners are rebuilt by
 * SetBackButtonAction and cleared by ClearBackButtonAction.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class CurrencyBar : Singleton<CurrencyBar>
{
	public Camera myCamera;
	public GraphicRaycaster myRaycaster;
	
	public Image coinsImage;
	public Image gemsImage;
	public Image keysImage;

	public Text coinsText;
	public Text gemsText;
	public Text keysText;

	public RectTransform keysRefill;
	public GameObject gemsNotification;

	public Transform coinsTarget;
	public Transform gemsTarget;
	public Transform keysTarget;

	public Transform currencyEffectPrefab;

	public SmoothShake diamondsShake;
	public ScalePulseUIObject diamondsPulse;

	public Button options;
	public Button back;
	public Button debug;
	public GameObject debugChests;

	[Header("Containers")]
	public GameObject content;
	public GameObject container;
	public GameObject rankContainer;

	[HideInInspector]
	public TutorialManager tutorial;

	private int refillWidth = 81;
	/// <summary>
	/// Displayed values that trail playerData and are eased toward it each frame.
	/// </summary>
	private float actualCoins = 0;
	private float actualGems = 0;
	private float actualKeys = 0;
	private int effectActualCoins = 0;
	private int effectActualGems = 0;
	/// <summary>
	/// Refill fraction and server time at the last key grant. The bar's progress is measured from
	/// these.
	/// </summary>
	private float origPercentage;
	private int origTime;
	private int actualRefillWidth = 0;
	/// <summary>
	/// Last saved coin total seen, so the collect sound plays once per change in the total rather
	/// than on every easing frame.
	/// </summary>
	private int lastCoins = 0;
	/// <summary>
	/// Becomes false once the shown key count settles within 0.1 of maxKeys, which stops the text
	/// from being rewritten each frame.
	/// </summary>
	private bool updatingKeysText = true;
	public const int maxKeys = 10;
	private bool isProgressBarSet = false;

	private bool pauseCoinsUpdate = false;
	private bool pauseGemsUpdate = false;
	private bool pauseKeysUpdate = false;

	private bool backButtonActionSet = false;

	[Header("News")]
	public GameObject newsNotification;

	/// <summary>
	/// Sets the displayed gem figure directly, so the next UpdateGems eases from this value instead
	/// of the old one.
	/// </summary>
	public void OverrideActualGems(int newGems)
	{
		actualGems = newGems;
	}
	
	void Update()
	{
		UpdateCoins();
		UpdateGems();
		UpdateKeys();
		
		UpdateBackButton();
	}

	void Start()
	{
		gemsNotification.SetActive(false);
		CheckNewsNotification();
	}
	
	void Awake()
	{
		// Snapshots the saved totals so the bar starts settled rather than counting up from zero,
		// and clears all pause flags.
		origPercentage = Singleton<GameSettings>.Instance.playerData.GetKeyPercentage();
		origTime = Singleton<TimeManager>.Instance.ServerTime;
		
		actualCoins = Singleton<GameSettings>.Instance.playerData.coins;
		actualGems = Singleton<GameSettings>.Instance.playerData.gems;
		actualKeys = Singleton<GameSettings>.Instance.playerData.keys;
		effectActualCoins = Singleton<GameSettings>.Instance.playerData.coins;
		effectActualGems = Singleton<GameSettings>.Instance.playerData.gems;
		lastCoins = Singleton<GameSettings>.Instance.playerData.coins;
		
		coinsText.text = Functions.FormatToCurrency(actualCoins);
		gemsText.text = Functions.FormatToCurrency(actualGems);
		keysText.text = actualKeys.ToString();
		
		options.onClick.AddListener(delegate ()
		{
			Singleton<PopupManager>.Instance.ShowOptionsPopup();
		});

		debug.onClick.AddListener(delegate ()
		{
			Singleton<PopupManager>.Instance.ShowDebugPopup();
		});
		
		debugChests.SetActive(Singleton<GameSettings>.Instance.saveData.options.debugChests);
		
		back.gameObject.SetActive(false);
		
		SetVisibility(true);
		SetCoinsPauseState();
		SetGemsPauseState();
		SetKeysPauseState();
	}
	
	private void UpdateCoins()
	{
		if (!pauseCoinsUpdate)
		{
			// Each frame the easing moves deltaTime × 5 of the remaining gap. At 60 fps, going
			// from 0 to 100 coins shows about 8 after one frame, then snaps to the target once
			// IsInRange reports it is close. Comparing the truncated value stops the work once the
			// integer part matches.
			int playerCoins = (int)actualCoins;
			if (playerCoins != Singleton<GameSettings>.Instance.playerData.coins)
			{
				// The sound plays only in the frame the saved total changes, and only while the
				// container is shown.
				if (lastCoins != Singleton<GameSettings>.Instance.playerData.coins)
				{
					lastCoins = Singleton<GameSettings>.Instance.playerData.coins;
					if (container.activeInHierarchy && Singleton<AudioManager>.Instance != null) {
						Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.coinCollect, false, 1.0f);
					}
				}
				actualCoins = Mathf.Lerp(actualCoins, Singleton<GameSettings>.Instance.playerData.coins, Time.deltaTime * 5.0f);
				if (Functions.IsInRange(actualCoins, Singleton<GameSettings>.Instance.playerData.coins))
				{
					actualCoins = Singleton<GameSettings>.Instance.playerData.coins;
				}


				coinsText.text = Functions.FormatToCurrency(actualCoins);
			}
		}
	}
	
	private void UpdateGems()
	{
		if (!pauseGemsUpdate)
		{
			int playerGems = (int)actualGems;
			if (playerGems != Singleton<GameSettings>.Instance.playerData.gems)
			{
				actualGems = Mathf.Lerp(actualGems, Singleton<GameSettings>.Instance.playerData.gems, Time.deltaTime * 5.0f);
				if (Functions.IsInRange(actualGems, Singleton<GameSettings>.Instance.playerData.gems))
				{
					actualGems = Singleton<GameSettings>.Instance.playerData.gems;
				}

				gemsText.text = Functions.FormatToCurrency(actualGems);
			}
		}
	}

	float percentage;
	public float Percentage{
		get{ return percentage;}
	}

	private void UpdateKeys()
	{
		if (pauseKeysUpdate)
			return;
		
		// At the cap, the refill bar is hidden once, the count eases toward maxKeys, and no refill
		// time is counted.
		if (Singleton<GameSettings>.Instance.playerData.keys >= maxKeys)
		{
			if (!isProgressBarSet)
			{
				isProgressBarSet = true;
				keysRefill.parent.gameObject.SetActive(false);
			}
			actualKeys = Mathf.Lerp(actualKeys, maxKeys, Time.deltaTime * 5.0f);
			UpdateKeysText(true);


			return;
		}

		// Below the cap, the count eases toward the whole number of saved keys.
		actualKeys = Mathf.Lerp(actualKeys, Mathf.Floor(Singleton<GameSettings>.Instance.playerData.keys), Time.deltaTime * 5.0f);
		UpdateKeysText();

		//Try grant new keys;
		if(percentage >= 1f)
		{
			// percentage still holds last frame's value. Reaching 1 grants one key and restarts
			// the refill clock from now with no carried progress.
			origTime = Singleton<TimeManager>.Instance.ServerTime;
			origPercentage = 0;
			Singleton<GameSettings>.Instance.playerData.keys ++;
		}

		//Refill update
		float timeDelta = (Singleton<TimeManager>.Instance.ServerTime - origTime) / 60f / 60f;
		
		// Hours since the last grant, capped at 10. Only the fractional part counts, so 2.5 hours
		// with origPercentage 0 gives 0.5 and a bar 58 units wide (116 × 0.5).
		timeDelta = Mathf.Clamp(timeDelta, 0.0f, 10f);;
		percentage = origPercentage + (timeDelta - (float)Math.Truncate(timeDelta));
		keysRefill.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 116f * percentage);

		// Re-shows the bar hidden at the cap once keys drop below it and fewer than 10 hours have
		// passed.
		if(isProgressBarSet && timeDelta < 10f)
		{
			keysRefill.parent.gameObject.SetActive(true);
			isProgressBarSet = false;
		}
	}
	
	private void UpdateKeysText(bool isMax = false)
	{
		if (updatingKeysText)
		{
			// The text stops updating within 0.1 of maxKeys and resumes when the value leaves that
			// band. At the cap, the /10 suffix is dropped.
			if (Functions.IsInRange(actualKeys, maxKeys, 0.1f))
			{
				updatingKeysText = false;
			}
			if (isMax)
			{
				keysText.text = actualKeys.ToString("0");
			}
			else
			{
				keysText.text = actualKeys.ToString("0") + "/" + maxKeys.ToString();
			}
		}

		else if (!Functions.IsInRange(actualKeys, maxKeys, 0.1f))
		{
			updatingKeysText = true;
		}
	}
	
	public void MakeCurrencyEffect(Currency type)
	{
		Vector3 pos = Vector3.zero;
		// Starts at the origin under the PopupManager's transform and layer.
		MakeCurrencyEffect(type, pos, Singleton<PopupManager>.Instance.transform, Singleton<PopupManager>.Instance.transform.gameObject.layer);
	}
	
	public void MakeCurrencyEffect(Currency type, Vector3 startPos, Transform parent = null, int layer = -1)
	{
		// The effect spawns under the container's parent and may then be moved to another parent
		// and layer. Its scale is reset to one after any reparenting. Coins are the target unless
		// the type is gems or keys.
		Transform t = Instantiate(currencyEffectPrefab, startPos, Quaternion.identity, container.transform.parent) as Transform;
		Debug.Log("Start pos " + startPos + "   t.pos " + t.position);
		if (parent)
		{
			t.SetParent(parent);
		}

		if (layer > -1)
		{
			Functions.SetLayerRecursive(t, layer);
		}

		t.localScale = Vector3.one;
		
		Debug.Log("Start pos " + startPos + "   t.pos " + t.position);
		
		Transform target = coinsTarget;
		
		if (type == Currency.gems)
		{
			target = gemsTarget;
		}
		
		else if (type == Currency.keys)
		{
			target = keysTarget;
		}
		
		t.GetComponent<CurrencyEffect>().Play(type, target);
	}
	
	public void ShakeCurrencyIcon(Currency type, bool oneTime = false)
	{
		Image targetIcon = coinsImage;
		
		if (type == Currency.gems)
		{
			targetIcon = gemsImage;
		}
		
		else if (type == Currency.keys)
		{
			targetIcon = keysImage;
		}
		
		targetIcon.GetComponent<SmoothShake>().enabled = true;
		ScalePulseUIObject pulse = targetIcon.GetComponent<ScalePulseUIObject>();
		// oneTime limits the pulse to a single pulse length; otherwise it runs for 0.7 seconds.
		if (oneTime)
		{
			pulse.totalDuration = pulse.pulseDuration;
		}
		else
		{
			pulse.totalDuration = 0.7f;
		}
		pulse.enabled = true;
	}
	
	public void SetVisibility(bool state, bool childOnly = false)
	{
		if (!childOnly)
		{
			content.SetActive(state);
		}
		container.SetActive(state);
		rankContainer.SetActive(state);
	}

	/// <summary> Enables or disables raycasting </summary>
	public void SetActive(bool state)
	{
		myRaycaster.enabled = state;
	}
	
	/// <summary>
	/// A duration of zero or less pauses until SetCoinsPauseState(false) or OnDisable clears it.
	/// The gem and key versions behave the same way.
	/// </summary>
	public void PauseCoinsUpdate(float duration = 1f)
	{
		SetCoinsPauseState(true);
		
		if (duration > 0f)
		{
			StartCoroutine(IE_CoinsUnpause(duration));
		}
	}
	
	public void PauseGemsUpdate(float duration = 1f)
	{
		SetGemsPauseState(true);
		
		if (duration > 0f)
		{
			StartCoroutine(IE_GemsUnpause(duration));
		}
	}
	
	public void PauseKeysUpdate(float duration = 1f)
	{
		SetKeysPauseState(true);
		
		if (duration > 0f)
		{
			StartCoroutine(IE_KeysUnpause(duration));
		}
	}
	
	private IEnumerator IE_CoinsUnpause(float duration)
	{
		yield return new WaitForSeconds(duration, true);
		
		SetCoinsPauseState(false);
	}
	
	private IEnumerator IE_GemsUnpause(float duration)
	{
		yield return new WaitForSeconds(duration, true);
		
		SetGemsPauseState(false);
	}
	
	private IEnumerator IE_KeysUnpause(float duration)
	{
		yield return new WaitForSeconds(duration, true);
		
		SetKeysPauseState(false);
	}
	
	public void SetCoinsPauseState(bool state = false)
	{
		pauseCoinsUpdate = state;
	}
	
	public void SetGemsPauseState(bool state = false)
	{
		pauseGemsUpdate = state;
	}
	
	public void SetKeysPauseState(bool state = false)
	{
		pauseKeysUpdate = state;
	}
	
	/// <summary>
	/// Unity stops this object's coroutines when it is deactivated, so pauses are cleared here to
	/// keep a pending unpause from being lost.
	/// </summary>
	private void OnDisable()
	{
		SetCoinsPauseState();
		SetGemsPauseState();
		SetKeysPauseState();
	}
	
	/// <summary>
	/// Matching lastCoins to the saved total makes the next coin easing run silently.
	/// </summary>
	public void SkipCoinsSoundEffect()
	{
		lastCoins = Singleton<GameSettings>.Instance.playerData.coins;
	}

	#region Click listeners
	
	public void OnKeysClicked()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
		
		// In a local-only game the tap sound still plays, but no popup or shop opens.
		if (Singleton<GameSettings>.Instance.isLocalGameOnly)
		{
			return;
		}
		Singleton<PopupManager>.Instance.ShowKeysPopup ();
	}
	
	public void OnCoinsClicked()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
		
		if (Singleton<GameSettings>.Instance.isLocalGameOnly)
		{
			return;
		}
		gemsNotification.SetActive(false);
		
		if (!UIScreenController.IsCurrentScreen(UIScreenType.Shop))
		{
			(Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.coin);
			Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
		}
		else
		{
			(Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked(1);
		}
	}
	
	public void OnGemsClicked()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
		
		if (Singleton<GameSettings>.Instance.isLocalGameOnly)
		{
			return;
		}
		gemsNotification.SetActive(false);
		
		if (!UIScreenController.IsCurrentScreen(UIScreenType.Shop))
		{
			(Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.coin);
			Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
		}
		else
		{
			(Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked(1);
		}
	}
	
	#endregion Click listeners

	#region Back button
	
	/// <summary>
	/// Listeners run in order: the caller's action, the tap sound, then hiding any text message.
	/// Earlier runtime listeners are replaced.
	/// </summary>
	public void SetBackButtonAction(UnityEngine.Events.UnityAction call)
	{
		backButtonActionSet = true;
		back.gameObject.SetActive(true);
		back.onClick.RemoveAllListeners();
		back.onClick.AddListener(call);
		back.onClick.AddListener(() =>
		                         {
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
		});
		back.onClick.AddListener(BackButtonDefaultAction);
	}
	
	private void BackButtonDefaultAction()
	{
		if (Singleton<TextMessage>.Instance != null)
		{
			Singleton<TextMessage>.Instance.Hide();
		}
	}
	
	public void ClearBackButtonAction()
	{
		back.onClick.RemoveAllListeners();
		back.gameObject.SetActive(false);
		backButtonActionSet = false;
	}
	
	public void SetBackButtonVisibility(bool state)
	{
		// Showing is refused until an action has been set, so the button cannot appear without a
		// handler.
		if (state && !backButtonActionSet)
		{
			return;
		}
		
		back.gameObject.SetActive(state);
	}
	
	#endregion Back button

	#region News notification
	public void CheckNewsNotification()
	{
		newsNotification.SetActive(false);
		if (!Singleton<GameSettings>.Instance.saveData.newNewsViewed)
		{
			newsNotification.SetActive(true);
		}
	}
	#endregion News notification

	private void UpdateBackButton()
	{
		// Escape is ignored during guided tutorials. Otherwise a visible back button is clicked.
		// On the world map with no tutorial or popup, Escape shrinks a scaled band or asks to
		// quit. The unit selection screen asks to quit only in a local-only game.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if(Singleton<NewTutorialManager>.Instance.IsInGuiding)
				return;
			Debug.LogError("UpdateBackButton UpdateBackButton UpdateBackButton");

			//Back Button
			if (back.gameObject.activeInHierarchy)
			{
				back.onClick.Invoke();
			}
			
			else if (Singleton<UIScreenController>.Instance)
			{
				if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap) && (tutorial == null || (tutorial != null && !tutorial.isActive)) && !Singleton<PopupManager>.Instance.IsShowingPopUp && Singleton<PopupManager>.Instance.GetActualPopup == null)
				{
					if ((Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).IsBandScaled)
	                {
					(Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).OnBandClicked();
	                }
	                else
	                {
					Singleton<PopupManager>.Instance.ShowQuitPopup();
	                }
				}
				else if (Singleton<UIScreenController>.Instance.currentScreen is UnitSelectionScreen
				         && !Singleton<PopupManager>.Instance.IsShowingPopUp
				         && Singleton<PopupManager>.Instance.GetActualPopup == null
				         && Singleton<GameSettings>.Instance.isLocalGameOnly)
				{
					Singleton<PopupManager>.Instance.ShowQuitPopup();
				}
			}
		}
	}
}
