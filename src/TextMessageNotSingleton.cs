/*
 * The same message display as TextMessage, but as a plain component with no hide method or
 * scene-change hook.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextMessageNotSingleton : MonoBehaviour
{
	public GameObject container;
	public Text message;

	public Tween[] tweens;

	void Start()
	{
		container.SetActive(false);
	}

	public void ShowMessage(string text)
	{
		container.SetActive(true);
		message.text = text;
		for(int i = 0; i < tweens.Length; ++i)
		{
			tweens[i].PlayForwardFromStart();
		}
	}
}
