/*
 * Init plays the cast sound and re-arms the one-time first-attack sound. Each Execute then spawns
 * attackPrefab near targetPosition, which must have been set beforehand by SetPosition. The
 * spawned object's Explode is run with the boss weapon's damage over damageArea.
 */
using UnityEngine;

public class BossIllidanSpecialGround : BossSpecialAttack {
    public AudioItem sound;
    public AudioItem soundFirstAttack;

    bool firstAttackAudioPlayed = false;

    public float damageArea = 1f;
    public float initialDistance = 2f;
    public float additionalDistance = 1.5f;

    public override void Init () {
        Singleton <AudioManager>.Instance.PlayEffect (sound, false, 1f);
        firstAttackAudioPlayed = false;
    }
    public override void Execute (float order) {
        // The first-attack sound plays only on the first Execute after each Init.
        if (!firstAttackAudioPlayed) {
            firstAttackAudioPlayed = true;
            Singleton <AudioManager>.Instance.PlayEffect (soundFirstAttack, false, 1f);
        }
        // The spawn point is shifted by a random X offset between -0.5 and 0.5, so repeated
        // strikes do not stack on one spot.
        Transform exploded = Instantiate (attackPrefab, targetPosition + new Vector3 (Random.Range (-0.5f, 0.5f), 0), Quaternion.identity) as Transform;
        Explode e = exploded.GetComponent <Explode> ();
        e.Execute (myBoss.myWeapon.damage, damageArea, true, true);
    }
}
