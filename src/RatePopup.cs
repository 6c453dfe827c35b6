/*
 * Rate prompt: on continue it opens the game's rating through Functions.RateGame and saves
 * settings.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class RatePopup : PopupTemplate {
	
	public override void Show()
	{
		base.Show();
	}
	
	public void ExecuteContinue()
	{
		Hide();
		
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		Functions.RateGame();
		Singleton<GameSettings>.Instance.SaveAll();
	}
	
	public override void ShowAnimationComplete ()
	{
		base.ShowAnimationComplete ();
		
		// Allows dismissing only after the show animation has finished playing.
		Singleton<PopupManager>.Instance.CanHide = true;
	}
}
