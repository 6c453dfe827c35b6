/*
 * Base class for boss special attacks. Start caches the transform, the Boss and the AudioSource on
 * the same object. Subclasses override Init and Execute.
 */
using UnityEngine;

public class BossSpecialAttack : MonoBehaviour {
    public Transform attackPrefab;
    protected Transform myTransform;
    protected Boss myBoss;
    protected AudioSource myAudio;
    protected Vector3 targetPosition;

	void Start () {
        myAudio = GetComponent <AudioSource> ();
        myBoss = GetComponent <Boss> ();
        myTransform = transform;
	}

    public virtual void Init () {
    }

	public virtual void Execute (float order) {
	}

	public void SetPosition () {
		// The player's ground position is stored for attacks that aim at targetPosition, with
		// Vector3.zero used when there is no player; it must be called before such an Execute.
		targetPosition = Singleton <GameController>.Instance.Player != null ? Functions.PositionGround (Singleton <GameController>.Instance.Player.MyTransform) : Vector3.zero;
	}
}
