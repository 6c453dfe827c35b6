using UnityEngine;

/// <summary>
/// Empty placeholder behaviour used by test scenes.
/// </summary>
public class Test2 : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
