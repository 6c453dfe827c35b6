using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using I2.Loc;

/// <summary>
/// Options popup: sound, music and battery toggles write straight into the saved options, which are
/// persisted only when Continue is pressed.
/// </summary>
public class OptionsPopup : PopupTemplate {

	public Text playerID;
	public InputField nicknameField;
	public Button nicknameEdit;

	public GameObject soundButtonON;
	public GameObject soundButtonOFF;
	public GameObject soundTextON;
	public GameObject soundTextOFF;

	public GameObject musicButtonON;
	public GameObject musicButtonOFF;
	public GameObject musicTextON;
	public GameObject musicTextOFF;

	public GameObject batteryButtonON;
	public GameObject batteryButtonOFF;
	public GameObject batteryTextON;
	public GameObject batteryTextOFF;

	public Button faceCharacter;
	public Button faceFB;

	public GameObject faceButtonCharacter;
	public GameObject faceButtonFB;
	public GameObject faceTextCharacter;
	public GameObject faceTextFB;


	public GameObject fbStatus;
	public Image fbProfile;
	public Text fbDefault;
	public Button facebook;
	public Text facebookState;

	public Image [] languages;

	/// Resources
	[Header("Resources")]
	public Color disabledLanguageColor;

	/// GPGS
	[Header("GPGS")]
	public Sprite signedInSprite;
	public Sprite signedOutSprite;
	public Color signedInColor;
	public Color signedOutColor;
	public Image gpgsStateImage;
	public Text gpgsButtonText;
	public GameObject gpgsButtonGo;

	// Information from the GameSettings
	GameSettings gs;
	/// <summary>
	/// True only while the selected language differs from the one active when the popup was shown;
	/// a switch back to the original clears it.
	/// </summary>
	bool changedLanguage;
	string currentLanguage;

	public override void Show()
	{
		base.Show();

		// Cached here on every Show; the toggle handlers read gs, so they rely on Show having run
		// first.
		gs = Singleton<GameSettings>.Instance;

		// Update the information
		playerID.text = "#" + gs.playerData.id;
		nicknameField.text = gs.playerData.nickname;
		// Locked until the edit button is pressed, so the end-edit handler only fires after a
		// deliberate edit.
		nicknameField.interactable = false;

		SetSoundButtons(gs.saveData.options.sound);
		SetMusicButtons(gs.saveData.options.music);
		SetBatteryButton(gs.saveData.options.batterySaver);
		SetFaceButton(false);
		SetFacebookButton(false);

		// Get current language
		List<string> allLang = LocalizationManager.GetAllLanguagesCode();
		// Only highlights the active language's button (GUI only); no language change is applied
		// here.
		for (int i = 0; i < allLang.Count; i++)
		{
			if (allLang[i].Equals(LocalizationManager.CurrentLanguageCode)) {
				SetLanguage(i,true);}
		}

		// Set the default value of the language changed to detect if the game needs to be reloaded
		currentLanguage = LocalizationManager.CurrentLanguageCode;
		// Reset on every Show, so a language pick made before the popup was last closed never
		// triggers a reload later.
		changedLanguage = false;

		UpdateGPGSButton();

		faceFB.gameObject.SetActive(false);
	}

	public void ExecuteContinue()
	{
		// Settings are saved before a possible reload, so the new language and toggles survive the
		// reload.
		Hide();

		// Save the settings
		Singleton<GameSettings>.Instance.SaveAll();

		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		if (changedLanguage){
			Singleton<GameSettings>.Instance.ReloadWholeGameNonStatic();}
	}

	/// <summary>
	/// Sound Button pressed. Enable / Disable sound accordingly
	/// </summary>
	public void OnButtonSound()
	{
		// Flip the option
		gs.saveData.options.sound = !gs.saveData.options.sound;

		// The tap sound plays after the flip, so turning sound on is audible at once and turning
		// it off silences the tap, if the audio manager reads this flag.
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		SetSoundButtons(gs.saveData.options.sound);
	}

	/// <summary>
	/// Music Button pressed. Enable / Disable music accordingly
	/// </summary>
	public void OnButtonMusic()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		// Flip the option
		gs.saveData.options.music = !gs.saveData.options.music;

		// Music is restarted or stopped right away instead of waiting for Continue.
		if (gs.saveData.options.music) {
			Singleton<AudioManager>.Instance.PlayMusic(Singleton<AudioMenu>.Instance.music);
			Singleton<BandController>.Instance.RestartAnimation();

		} else {
			Singleton<AudioManager>.Instance.StopMusic(true);
		}
			SetMusicButtons(gs.saveData.options.music);
	}

	/// <summary>
	/// Update the states of the buttons for battery saver mode
	/// </summary>
	public void OnButtonBattery()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		// Flip the option
		gs.saveData.options.batterySaver = !gs.saveData.options.batterySaver;

		SetBatteryButton(gs.saveData.options.batterySaver);

		Singleton<GameSettings>.Instance.SetBatterySaver();
	}

	/// <summary>
	/// Updates the States of the buttons for FB or Character Faces
	/// </summary>
	public void OnButtonFace(){
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		faceCharacter.interactable = false;
		faceFB.interactable = false;
		int faceNewFace;
		// Toggles between face types 0 and 1; any other stored value becomes 0. Both buttons stay
		// disabled until FaceThemeResponse re-enables them.
		if (gs.saveData.options.faceType == 0){faceNewFace = 1;} else {faceNewFace = 0;}
		Singleton<DatabaseHandler>.Instance.RequestUpdateFaceTheme(faceNewFace);
	}

	/// <summary>
	/// Facebook State button. It can be an Connect Button or an Disconnect
	/// </summary>
	public void OnButtonFacebook()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		facebook.interactable = false;
	}

	/// <summary>
	/// Callback from the SocialPlatform Handler for login attempts
	/// </summary>
	void LoginCallback()
	{
	}

	/// <summary>
	/// Callback from the SocialPlatform Handler for logout attempts
	/// </summary>
	void LogoutCallback()
	{
		Singleton<GameSettings>.Instance.playerData.fbID = "0";
	}

	/// <summary>
	/// Edit Button pressed. Change the Input Name and allow the user to submit a new nickname
	/// </summary>
	public void OnButtonEditName()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		nicknameField.interactable = true;
		nicknameField.ActivateInputField();
	}

	/// <summary>
	/// Engaged when the input field has finished recording. Sends a
	/// String to the server to change the username
	/// </summary>
	public void OnNicknameInputEndEdit()
	{
		nicknameField.interactable = false;
		// Unchanged text sends no request; CompareTo is an ordinal-aware comparison, so a
		// case-only change still counts as different.
		if (nicknameField.text.CompareTo(gs.playerData.nickname) != 0) {
			StartCoroutine(ProcessNameChange());}
	}

	/// <summary>
	/// Coroutine for the name change request.
	/// Status codes returned from the DatabaseHandler:
	/// 
	/// "success" = New nickname has been accepted and updated the game
	/// "notvalid" = New nickname has been rejected by the server
	/// Any other value = Error during the request
	/// </summary>
	/// <returns>The name change.</returns>

	IEnumerator ProcessNameChange()
	{

		nicknameEdit.interactable = false;

		// The coroutine waits for the request to finish before reading nameChangeResponse, which
		// the handler sets.
		yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpdateName(nicknameField.text, null));

		if (Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("success")) {
			// The main screen's name label is updated only when it is the active screen; other
			// screens pick up the nickname from playerData.
			if (Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.Main) {
				UIMain m = (UIMain) Singleton<UIScreenController>.Instance.currentScreen;
				m.txtPlayerName.text = nicknameField.text;
			}
			gs.playerData.nickname = nicknameField.text;
			nicknameEdit.interactable = true;

		} else if (Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("notvalid")) {
			// A rejected name reverts the field to the stored nickname; on other errors the typed
			// text is left in place.
			nicknameField.text = gs.playerData.nickname;
			nicknameEdit.interactable = true;
		} else {
			nicknameEdit.interactable = true;
		}
	}

	/// <summary>
	/// Opens a mail to the support
	/// </summary>
	public void OnButtonSupport()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		Functions.MailUs();
	}
	
	/// <summary>
	/// Each text object is shown opposite to its button, so with sound on the OFF caption is
	/// visible, naming the action a tap would take.
	/// </summary>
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
	}

	void SetBatteryButton(bool state)
	{
		batteryButtonON.SetActive(state);
		batteryButtonOFF.SetActive(!state);
		batteryTextOFF.SetActive(state);
		batteryTextON.SetActive(!state);
	}

	void SetFaceButton(bool state){

		faceButtonCharacter.SetActive(false);
		faceButtonFB.SetActive(false);
		faceTextFB.SetActive(false);
		faceTextCharacter.SetActive(false);

		if (Singleton<SocialManager>.Instance.IsFBInitializedAndLogged()) {
			faceButtonCharacter.GetComponent<Button>().interactable = false;
			UpdateFBPicture();
		} else {
			faceButtonCharacter.GetComponent<Button>().interactable = false;
			fbProfile.color = Color.black;
			fbDefault.enabled = true;
		}
	}

	public void FaceThemeResponse(bool success, int type){
		if (success) {
			// The face type is stored and saved only once the server confirms it; on failure the
			// previous value stays.
			gs.saveData.options.faceType = type;
			Singleton<GameSettings>.Instance.SaveAll();
		} else {
			
		}

		if (Singleton<SocialManager>.Instance.IsFBInitializedAndLogged()) {
			faceCharacter.interactable = true;
		} else {
			faceCharacter.interactable = false;
		}
		faceFB.interactable = false;
	}

	public void UpdateFBPicture()
	{
		long fbid = 0;
		
		// Only a numeric, positive id loads a picture; "0", as written on logout, or unparsable
		// text keeps the default placeholder.
		if (long.TryParse(Singleton<GameSettings>.Instance.playerData.fbID, out fbid)) {
			if (fbid > 0) {
				Singleton<SocialManager>.Instance.AssignPicture(fbProfile, fbid);
				fbDefault.enabled = false;}
		}
	}

	/// <summary>
	/// Changes the ConnectButton graphic & text depending on the state
	/// changes the fbState.text
	/// Doesn't register any listener for the button, it is statically
	/// assigned in the inspector
	/// </summary>
	/// <param name="state">If set to <c>true</c> state.</param>
	void SetFacebookButton(bool state)
	{
		if (state)
		{
			fbStatus.gameObject.SetActive(false);
			facebook.gameObject.SetActive(false);
		}
		else
		{
			facebook.gameObject.SetActive(false);
			fbStatus.gameObject.SetActive(false);
			facebookState.text = ScriptLocalization.Get("buttonFBConnect");
		}
	}

	/// <summary>
	/// Sets language. And changes the colors of the buttons to show wich language is selected.
	/// </summary>
	/// <param name="index">Index.</param>
	public void SetLanguage(int index)
	{
		SetLanguage(index, false);
	}
	/// <summary>
	/// With updateGUIOnly true only the button colours change; the localization language is left
	/// alone.
	/// </summary>
	public void SetLanguage(int index,bool updateGUIOnly = false)
	{
		SetlanguageButtonsColor(Color.white);
		// All buttons are whitened first, then every button except index is tinted, so only the
		// selected one stays white.
		SetlanguageButtonsColor(disabledLanguageColor,index);

		if (!updateGUIOnly) {
			List<string> allLang = LocalizationManager.GetAllLanguages();
			// Indexes into GetAllLanguages, while Show matches against GetAllLanguagesCode, so
			// both lists must share the same order as the languages array.
			LocalizationManager.CurrentLanguage = allLang[index];
			
			// Check if language has changed , if it is so we must reload the game to prevent localization errrors
			if (!currentLanguage.Equals(LocalizationManager.CurrentLanguageCode)) {
				changedLanguage = true;
			} else {
				changedLanguage = false;
			}
		}
	}

	/// <summary>
	/// Used to avoid having 2 sources for button colors
	/// 
	/// The 5 languages buttons will all be white and disabled with one exclusive-index button enabled.
	/// exclusiveIndex = -1 is used to set all buttons white.
	/// </summary>
	/// <param name="color">Color.</param>
	/// <param name="exclusiveIndex">Exclusive index.</param>
	void SetlanguageButtonsColor(Color color,int exclusiveIndex = -1)
	{
		// Buttons past the end of the language list are still coloured; an index past the
		// languages array just tints every button.
		for (int i = 0; i < languages.Length; i++) {
			if (i != exclusiveIndex) {
				languages[i].color = color;
			}
		}
	}

	/// <summary>
	/// Starts false, so a session that is already signed in refreshes the button on the first
	/// frame.
	/// </summary>
	private bool lastGPGSState;

	// Update is called once per frame
	void Update () {

		if (Singleton<SocialManager>.Instance != null) {
			// Refreshes the button only when the sign-in state changes, not every frame.
			if (lastGPGSState != Singleton<SocialManager>.Instance.isSignedIn || !gpgsButtonGo.activeSelf) {
				UpdateGPGSButton();
				lastGPGSState = Singleton<SocialManager>.Instance.isSignedIn;
			}
		} else if (gpgsButtonGo.activeSelf) {
			gpgsButtonGo.SetActive(false);
		}
	}

	void UpdateGPGSButton(){

		if (Singleton<SocialManager>.Instance != null &&!gpgsButtonGo.activeSelf) {
			gpgsButtonGo.SetActive(true);
		}

		// Text and sprite are only updated while the button object is active.
		if (gpgsButtonGo.activeSelf) {
			if (Singleton<SocialManager>.Instance.isSignedIn) {
				gpgsButtonText.text = "SIGN OUT";
				gpgsButtonText.color = signedInColor;
				gpgsStateImage.sprite = signedInSprite;
			}
			else {
				gpgsButtonText.text = "SIGN IN";
				gpgsButtonText.color = signedOutColor;
				gpgsStateImage.sprite = signedOutSprite;
			}
		}
	}

	// Callback Button

	public void OnGPGSButtonClicked(){

		// One button toggles: signs out when signed in, otherwise starts sign-in; the label
		// follows on the next Update that sees the new state.
		if (Singleton<SocialManager>.Instance.isSignedIn) {
			Singleton<SocialManager>.Instance.SignOut();
		}
		else {
			Singleton<SocialManager>.Instance.SignIn();
		}
	}
}
