/*
 * Asks the player to allow notifications; continuing closes the popup, registers for notifications
 * and saves, and hiding is allowed again once the show animation ends.
 */
using UnityEngine;
using I2.Loc;

public class NotificationsPopup : PopupTemplate
{

	//=============================================================================================================================
	public override void Show()
	{
		base.Show();
	}
	//=============================================================================================================================
	public void ExecuteContinue()
	{
		Hide();
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		Functions.RegisterForNotifications();
		Singleton<GameSettings>.Instance.SaveAll();
	}
	//=============================================================================================================================
	public override void ShowAnimationComplete()
	{
		base.ShowAnimationComplete();
		Singleton<PopupManager>.Instance.CanHide = true;
	}

}
