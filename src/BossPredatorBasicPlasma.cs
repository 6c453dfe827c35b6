/*
 * Plays the attack sound and has the boss fire its projectile once per Execute.
 */
using UnityEngine;

public class BossPredatorBasicPlasma : BossSpecialAttack {
    public AudioItem sound;

    public override void Execute (float order) {
        Singleton <AudioManager>.Instance.PlayEffect (sound, false, 1f);
        myBoss.FireProjectile ();
    }
}
