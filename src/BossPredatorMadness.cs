/*
 * Each Execute starts a burst of five projectiles, fired 0.2 seconds apart. Before each shot, the
 * weapon's force multiplier is set from forceMulti sampled at counter values 0, 0.2, 0.4, 0.6 and
 * 0.8.
 */
using UnityEngine;
using System.Collections;

public class BossPredatorMadness : BossSpecialAttack {
    public AudioItem sound;
    public AnimationCurve forceMulti;
    
    public override void Execute (float order) {
        StartCoroutine (IE_MadnessUpdate ());
    }

    IEnumerator IE_MadnessUpdate () {
        float counter = 0;
        while (counter < 1) {
            // While the game is paused, the loop waits a frame without advancing counter, so no
            // shots are lost.
            if (GameStateManager.GamePaused.Value) {
                yield return null;
                continue;
            }
            Singleton <AudioManager>.Instance.PlayEffect (sound, false, 1f);
            myBoss.myWeapon.CreateProjectile (attackPrefab);
            myBoss.myWeapon.SetTempForceMultiplier (forceMulti.Evaluate (counter));
            myBoss.FireProjectile ();
            counter += 0.2f;
            yield return new WaitForSeconds (0.2f, true);
        }
    }
}
