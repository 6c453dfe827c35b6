/*
 * Quit confirmation: on continue it saves all settings and then quits the application.
 */
using UnityEngine;

public class QuitPopup : PopupTemplate {


	public override void Show()
	{
		base.Show();
	}

	public void ExecuteContinue()
	{
		Hide();
		
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		// Saves before Application.Quit so no progress is lost on exit.
		Singleton<GameSettings>.Instance.SaveAll();
		Application.Quit();
	}

	public override void ShowAnimationComplete ()
	{
		base.ShowAnimationComplete ();

		// Allows dismissing only once the show animation has finished.
		Singleton<PopupManager>.Instance.CanHide = true;
	}
}
