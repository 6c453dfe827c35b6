/*
 * Lets the player assign consumables to one map area. Show resets the change counter and colours
 * the area label from the world-map screen. In a tutorial state it blocks hiding and may advance
 * the server tutorial state. It then starts RequestData, which fetches the area's consumables
 * before showing the counters. Add and remove move single units between totalAvailable and
 * totalUsed and keep a net count in changes. Holding a button repeats the step through one shared
 * coroutine. ExecuteContinue sends only the net change to the server, or just hides when nothing
 * changed.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ConsumablePopup : PopupTemplate {

	public Text usedValue;
	public Text totalValue;
	public Text cellIndex;
	public Image cellIcon;
	public RectTransform bg;
	public Transform loading;
	public GameObject container;
	public Button add, remove;
	public Image addImage1;
	public Image addImage2;
	public Image removeImage;
	public GameObject AAHandHelpGO;
	public MeshRenderer cardMesh;
	private int current;
	private int disponsible;
	/// <summary>
	/// Tint for the icons on a disabled add or remove button.
	/// </summary>
	private Color disabledColor = new Color32(4, 155, 156, 255);
	private Color activeButtonColor = new Color32(0, 170, 229, 255);
	private Color disabledButton = Color.gray;
	public Button confirm;
	public GameObject tutorialText;

	[HideInInspector]
	public int changes;
	int totalAvailable;
	int totalUsed;
	bool isTutorial;
	/// <summary>
	/// Handle to the only running hold-to-repeat coroutine, so a new press can stop the previous
	/// one.
	/// </summary>
	Coroutine updateConsumablesValueCoroutine;
	void Awake() {
		base.Awake();
	}

	// Use this for initialization
	public override void Show() {
		base.Show();
		//Initialize Hand Tutorial
		AAHandHelpGO.SetActive(false);
		changes = 0;
		cellIndex.text = popupData.areaIndex.ToString();
		UIScreen screen = Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.WorldMap);
		if (screen != null) {
			cellIndex.color = (screen as UIWorldMap).areas[popupData.areaIndex].textColor;
			cellIcon.color = (screen as UIWorldMap).areas[popupData.areaIndex].unlockedColor;
		}
		tutorialText.SetActive(false);
		container.SetActive(false);
		if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuTourneyWon || Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuConsumables) {
			isTutorial = true;
			// CanHide is changed here only if it was true; Hide sets it back to true on the
			// tutorial path.
			if(Singleton<PopupManager>.Instance.CanHide) {
				Singleton<PopupManager>.Instance.CanHide = false;
				StartCoroutine(IE_DelayCanHide());
			}
			tutorialText.SetActive(true);
			if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuTourneyWon) {
				// The tutorial-state request runs alongside RequestData and is not awaited.
				StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuConsumables));
			}
		}
		
		StartCoroutine(RequestData());
	}

	IEnumerator RequestData() {
		loading.gameObject.SetActive(true);
		// The counts below are read from GameSettings only after the consumables request coroutine
		// finishes.
		yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestConsumables(popupData.areaIndex));
		loading.gameObject.SetActive(false);
		container.SetActive(true);
		totalAvailable = Singleton<GameSettings>.Instance.playerData.consumables;
		totalUsed = Singleton<GameSettings>.Instance.areas[popupData.areaIndex].activeConsumables;
		AACheckHandHelp();
		UpdateValues();



		// The integer overload of Random.Range excludes its upper bound, so 0 to 7 is cast to
		// Consumables. The texture comes from the sprite named "Render_" plus that enum name.
		int randomCard = Random.Range(0 ,8);
		string spriteName = "Render_" + (((Consumables)randomCard) == Consumables.Barrel ? Consumables.Barrel.ToString() : ((Consumables)randomCard).ToString());
			cardMesh.material.mainTexture = (Resources.Load(spriteName, typeof(Sprite)) as Sprite).texture;

			yield break;
	}

	void AACheckHandHelp() {
		// A PlayerPrefs counter caps the hand hint at three showings. It increases only when the
		// area has none in use and the player has some available.
		int aahHelp = PlayerPrefs.GetInt("AACheckHandHelp", 0);
		if (aahHelp >= 3) {
			return;
		}
		if (totalUsed <= 0 && totalAvailable > 0) {
			aahHelp++;
			PlayerPrefs.SetInt("AACheckHandHelp", aahHelp);
			PlayerPrefs.Save();
			AAHandHelpGO.SetActive(true);
		}
	}

	public void ExecuteClose() {
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		Hide();
	}

	public override void Hide() {
		// On the tutorial path, afterOk runs and hiding is re-enabled before the popup closes.
		if (isTutorial) {
			if (popupData.afterOk != null) {
				popupData.afterOk();
			}
			Singleton<PopupManager>.Instance.CanHide = true;
		}
		base.Hide();
	}

	public void ExecuteContinue() {
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		// A zero net count skips the server call, for example after one add and one remove.
		if (changes != 0) {
			// Hiding and the confirm button stay locked while SetData runs; SetData unlocks both
			// once the request finishes and then hides.
			Singleton<PopupManager>.Instance.CanHide = false;
			confirm.interactable = false;
			confirm.image.color = disabledButton;
			StartCoroutine(SetData());
		} else {
			Hide();
		}
	}

	IEnumerator SetData() {
		Analytics.Instance.logSetConsumablesEvent("Area: " + popupData.areaIndex, changes);
		yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestSetConsumables(popupData.areaIndex, changes));
		Singleton<PopupManager>.Instance.CanHide = true;
		confirm.interactable = true;
		confirm.image.color = activeButtonColor;
		Hide();
	}

	void UpdateValues() {
		// Add is disabled when nothing is left to place, and remove is disabled when nothing is in
		// use.
		if (totalAvailable <= 0) {
			add.interactable = false;
			add.image.color = Color.white;
			addImage1.color = disabledColor;
			addImage2.color = disabledColor;
		} else {
			add.image.color = activeButtonColor;
			add.interactable = true;
			addImage1.color = Color.white;
			addImage2.color = Color.white;
		}
		if (totalUsed <= 0) {
			remove.image.color = Color.white;
			remove.interactable = false;
			removeImage.color = disabledColor;
		} else {
			remove.image.color = activeButtonColor;
			remove.interactable = true;
			removeImage.color = Color.white;
		}
		usedValue.text = Functions.FormatToCurrency(totalUsed);
		totalValue.text = Functions.FormatToCurrency(totalAvailable);
	}

	public void OnAddClicked() {
		AAHandHelpGO.SetActive(false);
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		if (totalAvailable > 0) {
			changes++;
			totalUsed++;
			totalAvailable--;
			UpdateValues();
		} else {
			Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintNoTraps"));
		}
	}

	public void OnRemoveClicked() {
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		if (totalUsed > 0) {
			changes--;
			totalUsed--;
			totalAvailable++;
			UpdateValues();
		}
	}

	public void OnAddDown() {
		OnAddClicked();
		// Stopping any earlier repeat first keeps two holds from stacking and stepping twice per
		// tick.
		if(updateConsumablesValueCoroutine != null) {
			StopCoroutine(updateConsumablesValueCoroutine);
		}
		updateConsumablesValueCoroutine = StartCoroutine(IE_UpdateConsumablesValue(true));
	}

	public void OnAddUp() {
		Debug.Log("OnAddUp");
		if(updateConsumablesValueCoroutine != null) {
			StopCoroutine(updateConsumablesValueCoroutine);
		}
	}

	public void OnRemoveDown() {
		OnRemoveClicked();
		if(updateConsumablesValueCoroutine != null) {
			StopCoroutine(updateConsumablesValueCoroutine);
		}
		updateConsumablesValueCoroutine = StartCoroutine(IE_UpdateConsumablesValue(false));
	}

	public void OnRemoveUp() {
		if(updateConsumablesValueCoroutine != null) {
			StopCoroutine(updateConsumablesValueCoroutine);
		}
	}

	IEnumerator IE_UpdateConsumablesValue(bool shouldAdd) {
		// The first repeat comes 0.5 seconds after the press, then one every 0.15 seconds. For
		// example, with 5 available the press takes one, then the repeats at 0.5, 0.65, 0.8 and
		// 0.95 seconds take the rest, and the loop stops at 0.
		yield return new WaitForSeconds(.5f);
		while(true) {
			if(shouldAdd) {
				OnAddClicked();
				if(totalAvailable <= 0) {
					break;
				}
			}
			else {
				if(totalUsed > 0) {
					OnRemoveClicked();
				}
				else {
					break;
				}
			}
			yield return new WaitForSeconds(0.15f);
		}
		// The handle is cleared only when the loop ends by itself; a stopped coroutine never
		// reaches this line.
		updateConsumablesValueCoroutine = null;
	}
}
