/*
 * A single text toast: Start hides it and subscribes to scene changes, ShowMessage shows the text
 * and restarts its tweens, and any scene change hides it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextMessage : Singleton<TextMessage>
{
	public GameObject container;
	public Text message;

	public Tween[] tweens;

	void Start()
	{
		container.SetActive(false);
		UnityEngine.SceneManagement.SceneManager.activeSceneChanged += OnSceneChanged;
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

	public void Hide()
	{
		// Unity's bool check is false for a destroyed object, so Hide skips a container that has
		// already been destroyed.
		if(container)
		{
			container.SetActive(false);
		}
	}

	[ContextMenu("Test")]
	public void Test()
	{
		ShowMessage("TEST MESSAGE " + UnityEngine.Random.Range(0, int.MaxValue));
	}

	//==========================================================================================

	void OnSceneChanged(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.Scene arg1)
	{
		Hide();
	}
}
