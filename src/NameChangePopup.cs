/*
 * Lets the player set a nickname that the server validates. On show, the field holds the current
 * nickname, and if the social platform gives a non-empty name, that name is submitted right away.
 * Otherwise the player unlocks the field with the edit button, and ending the edit submits the
 * text. Both submit coroutines lock editing while the request runs, then read
 * DatabaseHandler.nameChangeResponse: success stores the nickname and reveals the OK button, and
 * notvalid shows a localized error only for a typed name.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections;

public class NameChangePopup : PopupTemplate
{
	public Text title;
	public InputField nicknameField;
	public Text error;
	public Button nicknameEdit;
	public GameObject okButton;
	public Image fade;

	private GameSettings gs;

	//=============================================================================================================================
	public override void Show()
	{
		base.Show();

		// Cached before TryProcessNameChange can start, since that coroutine writes the nickname
		// through gs.
		gs = Singleton<GameSettings>.Instance;

		nicknameField.text = gs.playerData.nickname;

		if(Singleton<SocialManager>.Instance.socialName.Length > 0)
		{
			StartCoroutine(TryProcessNameChange());
		}

		error.text = string.Empty;
	}
	//=============================================================================================================================
	public void ExecuteContinue()
	{
		// Removes the fade and allows popups to hide again before closing this one.
		fade.enabled = false;
		Singleton<PopupManager>.Instance.CanHide = true;
		Hide();
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
	}
	//=============================================================================================================================	
	public void OnButtonEditName()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		// Clears the default placeholder name so the player starts typing into an empty field,
		// while a real nickname stays in place for editing.
		if(nicknameField.text.Equals("NewPlayer"))
		{
			nicknameField.text = string.Empty;
		}

		nicknameField.interactable = true;
		nicknameField.ActivateInputField();
	}
	//=============================================================================================================================
	public void OnNicknameInputEndEdit()
	{
		// Locked until ProcessNameChange finishes, so the text cannot change while the server
		// checks it.
		nicknameField.interactable = false;
		StartCoroutine(ProcessNameChange());
	}
	//=============================================================================================================================
	private IEnumerator TryProcessNameChange()
	{
		nicknameEdit.interactable = false;

		yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpdateName(Singleton<SocialManager>.Instance.socialName, null));

		// The result is read from a field on DatabaseHandler after the request ends, not passed to
		// a callback.
		if(Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("success"))
		{
			nicknameField.text = Singleton<SocialManager>.Instance.socialName;
			gs.playerData.nickname = nicknameField.text;
			okButton.SetActive(true);
			error.text = string.Empty;
		}
		else if(Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("notvalid"))
		{
		}
		else
		{
			error.text = string.Empty;
		}

		nicknameEdit.interactable = true;
		nicknameField.interactable = true;
	}
	//=============================================================================================================================
	private IEnumerator ProcessNameChange()
	{
		nicknameEdit.interactable = false;

		yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpdateName(nicknameField.text, null));

		if(Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("success"))
		{
			gs.playerData.nickname = nicknameField.text;
			okButton.SetActive(true);
			error.text = string.Empty;
		}
		else if(Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("notvalid"))
		{
			error.text = ScriptLocalization.Get("nickNotValid");
		}
		else
		{
			error.text = string.Empty;
		}

		nicknameEdit.interactable = true;
		nicknameField.interactable = true;
	}

}
