/*
 * Default two-combo implementation. StartCombo flags the combo active, plays the clip and keeps
 * the unit non-kinematic. PrepareProjectile can put a held projectile on the weapon, and
 * ExecuteCombo starts the matching coroutine. That coroutine throws one projectile with the full
 * damage and clears isComboActive and myWeapon.isReady after a fixed wait. Subclasses override the
 * coroutines and usually StartCombo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GenericCombos : BasicCombos
{
    [Header("Combo 1 Settings")]
    public float combo1Force = 20f;
    [Header("Combo 2 Settings")]
    public float combo2Force = 15f;

    public bool prepareProjectile1;
    public bool prepareProjectile2;
    bool lookingLeft;
    
	public override void StartCombo(int index)
	{
		isComboActive = true; // This bool is necessary for players to know when they are not allowed to attack
        myUnit.MyAnimatorManager.PlayComboAnimation(comboClips[index]);
        myUnit.SetKinematic(false);
	}

	public override void ExecuteCombo(int index)
	{
		// Any index other than 0 runs the second combo.
		if(index == 0) StartCoroutine(Combo1());
		else StartCoroutine(Combo2());
	}

	public override void PrepareProjectile(int index)
	{
		// The prepareProjectile flags let a unit skip holding a visible projectile before the
		// throw, and any held projectile is destroyed first so only one sits on the weapon.
		switch (index)
        {
            case 0:
                if (prepareProjectile1)
                {
                    TryDestroyCurrentProjectile();
                    myWeapon.CreateProjectile(combo1Projectile.transform);
                }
                break;
            case 1:
                if (prepareProjectile2)
                {
                    TryDestroyCurrentProjectile();
                    myWeapon.CreateProjectile(combo2Projectile.transform);
                }
                break;
        }
	}

	protected virtual IEnumerator Combo1()
	{
		myWeapon.isReady = true;
		TryDestroyCurrentProjectile();

		CreateProjectile(combo1Projectile, myWeapon.throwPivot.position, damages[0], combo1Force);
		yield return new WaitForSeconds(0.84f);//This time is the length of the animation clip minus the frame it starts the coroutine
        isComboActive = false;
        myWeapon.isReady = false;
    }

	protected virtual IEnumerator Combo2()
	{
		myWeapon.isReady = true;
		TryDestroyCurrentProjectile();

		CreateProjectile(combo2Projectile, myWeapon.throwPivot.position, damages[1], combo2Force);
		// The second combo stays active for a full second before the weapon is released.
		yield return new WaitForSeconds(1f);
        isComboActive = false;
        myWeapon.isReady = false;
    }

	protected void TryDestroyCurrentProjectile()
	{
		// Destroys the weapon's currently held projectile, if there is one, so it does not linger
		// next to the spawned one.
		if(myWeapon.CurrentProjectile != null) Object.Destroy(myWeapon.CurrentProjectile.gameObject);
	}
}
