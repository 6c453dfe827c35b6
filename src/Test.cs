using UnityEngine;

/// <summary>
/// Scene test harness that moves addStarEffect under Test1.
/// </summary>
public class Test : MonoBehaviour
{
    public GameObject Test1;
    public GameObject Test2;
    public GameObject addStarEffect;
    public GameObject loseStarEffect;
    // Use this for initialization
    void Start () {
		
	}

    private void OnEnable()
    {
        // Every reference used here must be assigned in the inspector, or OnEnable throws.
        addStarEffect.transform.SetParent(Test1.transform);
    }
    // Update is called once per frame
    void Update () {
		
	}
}
