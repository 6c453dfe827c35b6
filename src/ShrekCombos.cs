/*
 * Throw-based combos fired from the weapon's throw pivot. Combo1 sends three split-damage
 * projectiles, and Combo2 sends one projectile carrying the full second damage value. Each combo
 * clears isComboActive and weapon readiness after a fixed wait.
 */
using System.Collections;
using UnityEngine;

public class ShrekCombos : GenericCombos {
	public override void StartCombo(int index) {
		isComboActive = true;
		myUnit.SetKinematic(true);
		myUnit.MyAnimatorManager.PlayComboAnimation(comboClips[index]);
	}

	protected override IEnumerator Combo1() {
		myWeapon.isReady = true;
		TryDestroyCurrentProjectile();

		int projectileCount = 3;
		// Each of the three throws carries a third of damages[0].
		float divDmg = damages[0] / projectileCount;

		for(int i = 0;i < projectileCount;i++) {
			Debug.Log("Projectile");
			CreateProjectile(combo1Projectile, myWeapon.throwPivot.position, divDmg, combo1Force, Vector3.zero);
			yield return new WaitForSeconds(0.12f);
		}

		// Combo1 takes 3 × 0.12 + 0.84 = 1.2 s in total before the combo is released.
		yield return new WaitForSeconds(0.84f);
		isComboActive = false;
		myWeapon.isReady = false;
	}

	protected override IEnumerator Combo2() {
		myWeapon.isReady = true;
		TryDestroyCurrentProjectile();

		CreateProjectile(combo2Projectile, myWeapon.throwPivot.position, damages[1], combo2Force, null, true);

		// The unit stays in combo for one second after the single throw.
		yield return new WaitForSeconds(1f);
		isComboActive = false;
		myWeapon.isReady = false;
	}
}
