/*
 * Keeps one instance alive across scene loads; a newly awakened copy destroys the previous
 * instance's object before taking its place.
 */
using UnityEngine;

public class MenuLoadingController : MonoBehaviour {

	public static MenuLoadingController Instance;
	public GameObject LoadingGO;
	// Use this for initialization
	void Awake () 
	{
		if (Instance != null) {
			Unload();
		}

		Instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	public void Unload() {
		if (Instance != null) {
			Destroy(Instance.gameObject);
			Instance = null;
		}
	}
}
