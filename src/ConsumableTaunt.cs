/*
 * Shows a floating character icon and upper-cased nickname that tracks a given transform on the
 * GUI canvas, then fades it out along an animation curve. Init must run first: it parents the
 * object under the game controller's taunt container, fills the icon and text, wires the UIFollow
 * component on the same object, and then starts the fade coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ConsumableTaunt : MonoBehaviour {
	public Image charImage;

	public Text name;

	public float fadeTime = 2.5f;

	public AnimationCurve alphaCurve;

	public CanvasGroup myGroup;

	public void Init(int charID, string nick, Transform follow) {
		transform.SetParent(Singleton<GameController>.Instance.consumableTauntContainer);
		transform.localScale = Vector3.one;

		// The icon name is "icon_" plus the lower-cased second slash-separated segment of the
		// unit's prefab path, so that path needs at least one slash or the index throws.
		charImage.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(charID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
		name.text = nick.ToUpper();

		UIFollow uiFollow = GetComponent<UIFollow>();
		uiFollow.canvas = Singleton<GameController>.Instance.guiCanvas;
		uiFollow.canvasRectT = Singleton<GameController>.Instance.guiCanvasRect;
		uiFollow.objectToFollow = follow;

		StartCoroutine(IE_FadeOut());
	}

	private IEnumerator IE_FadeOut() {
		WaitForEndOfFrame weof = new WaitForEndOfFrame();
		float t = 0;

		while(t < 1f) {
			// While the game is paused, t does not advance, so the fade resumes from the same
			// point when play continues.
			while(GameStateManager.GamePaused.Value)
				yield return weof;

			// t goes from 0 to 1 over fadeTime seconds of unpaused time; at 60 fps with the
			// default 2.5 s, each frame adds about 0.0067, and the coroutine ends once t reaches
			// 1.
			t += Time.deltaTime / fadeTime;
			myGroup.alpha = alphaCurve.Evaluate(t);

			yield return weof;
		}
	}
}
