/*
 * Fires one projectile from the boss on each Execute. The projectile takes the boss weapon's
 * layer, damage, team and owner, and travels along the boss's facing with the weapon's projectile
 * force.
 */
using UnityEngine;

public class BossIllidanSpecialMadness : BossSpecialAttack {
    public AudioItem sound;
    public Vector3 spawnPosition;

    public float damageArea = 1f;

    public override void Init () {
        Singleton <AudioManager>.Instance.PlayEffect (sound, false, 1f);
    }

    public override void Execute (float order) {
        Vector3 sp = spawnPosition;
        // The spawn offset is mirrored when the boss looks left, so (1.5, 1) becomes (-1.5, 1).
        sp.x *= myBoss.IsLookingLeft ? -1 : 1;
        Transform t = Instantiate (attackPrefab, transform.position + sp, Quaternion.identity) as Transform;
        Projectile p = t.GetComponent <Projectile> ();
        t.gameObject.layer = myBoss.myWeapon.Layer;
        p.damage = myBoss.myWeapon.GetDamage ();
        p.team = myBoss.myWeapon.team;
        p.Owner = myBoss;
        p.MyWeapon = myBoss.myWeapon;
        p.SetLookingLeft (!myBoss.IsLookingLeft);
        Vector3 direction = new Vector3 (myBoss.IsLookingLeft ? -1 : 1, 0);
        p.force = direction * p.MyWeapon.projectileForce;
        // The projectile is activated only after all of its fields are set.
        p.SetActive (true);
    }
}
