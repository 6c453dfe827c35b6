/*
 * Plays short result banners and sounds during and after a match. Round results show the win or
 * lose image, or the p1 or p2 object, for one second and then hide it. The match-end methods
 * return their coroutine so a caller can yield until the outro ends. Victory and flawless wins
 * hand off to their own outro components, and only defeat, victory and multiplayer victory fade
 * the music first.
 */
using UnityEngine;
using System.Collections;

public class EndOutro : MonoBehaviour {
	public VictoryOutro victoryOutro;
	public FlawlessOutro flawlessWin;
	public UnityEngine.UI.Image lose, win;
	public GameObject p1, p2;
	
	/// <summary>
	/// Both images start hidden, so they are only visible while their one-second coroutine runs.
	/// </summary>
	void Awake () {
		lose.enabled=false;
		win.enabled=false;
	}

	public Coroutine PlayDefeat()
	{
		Singleton<AudioManager>.Instance.FadeSource(AudioManager.SourceType.music, 0.1f, 0.5f);
		return StartCoroutine(IE_PlayEnemyWinUpdate());
	}

	public Coroutine PlayVictory()
	{
		Singleton<AudioManager>.Instance.FadeSource(AudioManager.SourceType.music, 0.1f, 0.5f);
		return StartCoroutine(victoryOutro.IE_PlayVictoryUpdate());
	}
	
	/// <summary>
	/// Unlike victory and defeat, the music is not faded here; the win sound plays before the
	/// flawless outro starts.
	/// </summary>
	public Coroutine PlayFlawless()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioGame>.Instance.win, false, 1f);
		return StartCoroutine(flawlessWin.IE_PlayFlawlessUpdate());
	}
	
	public Coroutine PlayRoundWin()
	{
		return StartCoroutine(IE_PlayPlayerWinUpdate());
	}

	IEnumerator IE_PlayEnemyWinUpdate () {
		lose.enabled=true;
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioGame>.Instance.loose, false, 1f);
		yield return new WaitForSeconds (1f, true);
		lose.enabled=false;
	}
	IEnumerator IE_PlayPlayerWinUpdate () {
		win.enabled=true;
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioGame>.Instance.win, false, 1f);
		yield return new WaitForSeconds (1f, true);
		win.enabled=false;
	}
	public void PlayP1Win (){StartCoroutine(IE_PlayP1WinUpdate());}
	IEnumerator IE_PlayP1WinUpdate () {
		p1.SetActive(true);
		yield return new WaitForSeconds (1f, true);
		p1.SetActive(false);
	}
	public void PlayP2Win (){StartCoroutine(IE_PlayP2WinUpdate());}
	IEnumerator IE_PlayP2WinUpdate () {
		p2.SetActive(true);
		yield return new WaitForSeconds (1f, true);
		p2.SetActive(false);
	}

	//multiplayer end game outro
	public Coroutine PlayMPVictory(int player)
	{
		Singleton<AudioManager>.Instance.FadeSource(AudioManager.SourceType.music, 0.1f, 0.5f);
		return StartCoroutine(IE_PlayMPVictoryUpdate(player));
	}
	
	/// <summary>
	/// Any player value other than 1 shows p2. The object needs children named "Won" and "Victory",
	/// otherwise Find returns null and the access throws. After two seconds both p1 and p2 are
	/// hidden, with the child switch left as set.
	/// </summary>
	IEnumerator IE_PlayMPVictoryUpdate(int player)
	{
		if (player == 1) {
			p1.SetActive(true);
			p1.transform.Find("Won").gameObject.SetActive(false);
			p1.transform.Find("Victory").gameObject.SetActive(true);
		}
		else {
			p2.SetActive(true);
			p2.transform.Find("Won").gameObject.SetActive(false);
			p2.transform.Find("Victory").gameObject.SetActive(true);
		}
		yield return new WaitForSeconds (2f, true);
		p1.SetActive(false);
		p2.SetActive(false);
	}
}
