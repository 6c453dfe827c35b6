using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hides one image while the tutorial is active. It does not re-enable the image afterwards.
/// </summary>
public class TutorialChecker : MonoBehaviour {

    public Image imageToDisable;
    TutorialManager tutMan;
	// Use this for initialization
	void Start () {
        // Looked up once at start. A TutorialManager created later is not found.
        tutMan = FindObjectOfType<TutorialManager>();
	}
	
	// Update is called once per frame
	void Update () {

        if(tutMan!= null && tutMan.isActive)
        {
            imageToDisable.enabled = false;
        }
	}
}
