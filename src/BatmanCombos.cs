/*
 * Combo behaviour for one unit. The first combo throws three projectiles, 0.13 and 0.15 seconds
 * apart, that share damages[0]. The second plays audio and the emitter while spawning one damage
 * box per physics step for half a second. StartCombo makes the unit kinematic, and the second
 * coroutine makes it non-kinematic again; the first clears isComboActive after its last throw.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BatmanCombos : GenericCombos
{
	public ParticleSystem combo2Particles;
	public DmgBox dmgBox;
	public float speed = 10;
	public float pauseBetweenFire = 0.25f;
    
	protected override void Start()
	{
		base.Start();
    }

    public override void SetLookingLeft(bool state)
	{
	    if (!isComboActive)
	    {
            if (state)
            {
                combo2Particles.startSpeed = Mathf.Abs(combo2Particles.startSpeed) * -1;
            }
            else
            {
                combo2Particles.startSpeed = Mathf.Abs(combo2Particles.startSpeed);
            }
        }
    }

	public override void StartCombo(int index)
	{
		isComboActive = true;
		myUnit.SetKinematic(true);
		myUnit.MyAnimatorManager.PlayComboAnimation(comboClips[index]);
	}
    
	protected override IEnumerator Combo1()
	{
		myWeapon.isReady = true;
		var projectileCount = 3;
		// Each of the three throws carries a third: a damages[0] of 30 gives 10 per projectile.
		float divDmg = damages[0]/projectileCount;
		TryDestroyCurrentProjectile();
		CreateProjectile(combo1Projectile, myWeapon.throwPivot.position, divDmg, combo1Force);
		yield return new WaitForSeconds(0.13f);
		CreateProjectile(combo1Projectile, myWeapon.throwPivot.position, divDmg, combo1Force);
		yield return new WaitForSeconds(0.15f);
		CreateProjectile(combo1Projectile, myWeapon.throwPivot.position, divDmg, combo1Force);
		isComboActive = false;
		myWeapon.isReady = false;
	}

	protected override IEnumerator Combo2()
	{
	    var localPos = combo2Particles.transform.localPosition;
		Functions.EnableEmission(combo2Particles, true);
		Singleton<AudioManager>.Instance.PlayEffect(combo2Audio, false);
		combo2Particles.Play();
		float duration = 0.5f;
		float timer = 0;
		var wffu = new WaitForFixedUpdate();
		// With a fixedDeltaTime of 0.02 about 25 boxes spawn, each carrying damages[1]/25.
		float divisor = duration / Time.fixedDeltaTime;
		float divDmg = damages[1] / divisor;

		int enemyLayerMask = 1 << 21;
		
		while (timer < duration)
		{
            var db = Instantiate(dmgBox, Vector3.zero, Quaternion.identity);
            db.transform.position = combo2Particles.transform.position;
			// Boxes travel along the unit's right vector, negated when it looks left, so the
			// stream follows the unit's facing.
			db.Init(myUnit.MyTransform.right*((myUnit.IsLookingLeft)? -1 : 1), speed, divDmg, myUnit);
		    timer += Time.fixedDeltaTime;
			yield return wffu;
		}
		Functions.EnableEmission(combo2Particles, false);
		isComboActive = false;
		myUnit.SetKinematic(false);
		yield return new WaitForSeconds(0.5f);
		combo2Particles.transform.localPosition = localPos;
	}
}
