/*
 * Generic message popup with a title and text from popupData. Continue runs the optional afterOk
 * callback and then closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimplePopup : PopupTemplate {

	public Text title;
	public Text text;
	/// <summary>
	/// Cached when the popup is shown.
	/// </summary>
	private GameSettings gs;

	public override void Show()
	{
		base.Show();
		gs = Singleton<GameSettings>.Instance;
		title.text = popupData.title;
		text.text = popupData.text;
	}

	public void ExecuteContinue()
	{
		// The callback runs before Hide, so it still sees this popup as open.
		if (popupData.afterOk != null)
			popupData.afterOk ();
		Hide();
		
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
	}
}
