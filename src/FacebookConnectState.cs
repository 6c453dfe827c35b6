using UnityEngine;
using UnityEngine.UI;

public class FacebookConnectState : AbstractChallengeState
{
	#region Public Members
	public GameObject contentFirstTime;
	public GameObject content;
	public Button login;
	#endregion

	#region Unity
	public override void Show() 
	{
		base.Show();
		login.interactable = true;

		if (Singleton<GameSettings>.Instance.saveData.hasLinkedFacebook) 
		{
			contentFirstTime.SetActive(false);
			content.SetActive(true);
		}
		else 
		{
			contentFirstTime.SetActive(true);
			content.SetActive(false);
		}
	}

	/// <summary>
	/// Lets the popup be hidden again once the login completes; this is checked every frame.
	/// </summary>
	void Update()
	{
		if (Singleton<SocialManager>.Instance.IsFBInitializedAndLogged()) 
		{
			Singleton<PopupManager>.Instance.CanHide = true;
		}
	}
	#endregion

	#region Buttons
	public void OnLoginButton() 
	{
		// The popup is locked until Update sees a finished login; if the login fails, closing the
		// popup unlocks it and the next Show enables the button again.
		Singleton<PopupManager>.Instance.CanHide = false;
		login.interactable = false;
		Singleton<SocialManager>.Instance.LoginFacebook(null);
	}
	#endregion
}
