/*
 * Spawns one slash projectile at the boss per Execute. The spawn offset and scale are mirrored to
 * match the boss's facing, and the sprite and particle fades are played backward. The projectile
 * then gets the weapon's layer, damage, team, owner and a force along the facing direction.
 */
using UnityEngine;

public class BossIllidanSpecialSlash : BossSpecialAttack {
    public AudioItem sound;
    public Vector3 spawnPosition;
    public float distance = 2f;

    public override void Init () {
        Singleton <AudioManager>.Instance.PlayEffect (sound, false, 1f);
    }

    public override void Execute (float order) {
        
        Vector3 sp = spawnPosition;
        sp.x *= myBoss.IsLookingLeft ? -1 : 1;
        // Uses myTransform, which is cached in the base class Start, so Execute must not run
        // before Start.
        Transform t = Instantiate (attackPrefab, myTransform.position + sp, Quaternion.identity) as Transform;
        // When the boss faces right, the whole scale vector is negated, which flips all three
        // axes.
        t.localScale = t.localScale * (myBoss.IsLookingLeft ? 1 : -1);
        Projectile p = t.GetComponent <Projectile> ();
        SpriteAlphaFade spriteAlphaFade = t.GetComponent <SpriteAlphaFade> ();
        ParticleAlphaFade particleAlphaFade = t.GetComponent <ParticleAlphaFade> ();
        spriteAlphaFade.PlayBackward ();
        particleAlphaFade.PlayBackward ();
        t.gameObject.layer = myBoss.myWeapon.Layer;
        p.damage = myBoss.myWeapon.GetDamage ();
        p.team = myBoss.myWeapon.team;
        p.Owner = myBoss;
        p.MyWeapon = myBoss.myWeapon;
        Vector3 direction = new Vector3 (myBoss.IsLookingLeft ? -1 : 1, 0);
        p.force = direction * p.MyWeapon.projectileForce;
        p.SetActive (true);
    }
}
