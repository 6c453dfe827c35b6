using UnityEngine;

/// <summary>
/// Holds a promo prefab and spawn points; Start does nothing with them.
/// </summary>
public class PromoSpawner : MonoBehaviour {
    public Transform promoPrefab;
    public Transform[] spawns;
    // Use this for initialization
    void Start () {
        
    }
}
