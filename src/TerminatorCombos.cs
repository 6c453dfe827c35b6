/*
 * Two gun combos with one fixed set of weapon models, muzzle flashes and fire pivots. StartCombo
 * marks the combo active, makes the unit kinematic and plays the clip. PrepareProjectile shows the
 * first gun, or both guns for index 1. Combo1 fires a three-shot burst from the first gun, and
 * Combo2 alternates eight shots between both guns. RestoreWeight hides the guns and clears weapon
 * readiness.
 */
using System.Collections;
using UnityEngine;

public class TerminatorCombos : GenericCombos {
	public GameObject comboWeaponGo1;
	public GameObject comboWeaponGo2;
	public ParticleSystem comboMuzzleFlash1;
	public ParticleSystem comboMuzzleFlash2;
	public Projectile bulletProjectile;
	public Transform firePivot1;
	public Transform firePivot2;

	protected override void Start() {
		base.Start();
	}

	public override void StartCombo(int index) {
		isComboActive = true;
		myUnit.SetKinematic(true);
		myUnit.MyAnimatorManager.PlayComboAnimation(comboClips[index]);
	}

	public override void PrepareProjectile(int index) {
		TryDestroyCurrentProjectile();

		// Index 0 needs only the first gun, while index 1 uses both, matching the pivots each
		// combo fires from.
		switch(index) {
		case 0:
			comboWeaponGo1.SetActive(true);
			break;
		case 1:
			comboWeaponGo1.SetActive(true);
			comboWeaponGo2.SetActive(true);
			break;
		}
	}

	public void RestoreWeight() {
		base.RestoreWeight();
		comboWeaponGo1.SetActive(false);
		comboWeaponGo2.SetActive(false);
		myWeapon.isReady = false;
	}

	protected override IEnumerator Combo1() {
		myWeapon.isReady = true;

		TryDestroyCurrentProjectile();
		comboWeaponGo1.SetActive(true);

		int projectileCount = 3;
		// Each of the three bullets gets a third of damages[0] and leaves 0.14 s after the last,
		// about 0.42 s in all.
		float divDmg = damages[0] / projectileCount;

		for(int i = 0;i < projectileCount;i++) {
			CreateProjectile(bulletProjectile, firePivot1.position, divDmg, combo1Force, new Vector3(0, -0.1f, 0));
			// Stop then Play restarts the flash for each shot, so rapid shots each show a flash.
			comboMuzzleFlash1.Stop();
			comboMuzzleFlash1.Play();

			yield return new WaitForSeconds(0.14f);
		}
	}

	protected override IEnumerator Combo2() {
		myWeapon.isReady = true;

		TryDestroyCurrentProjectile();
		comboWeaponGo1.SetActive(true);
		comboWeaponGo2.SetActive(true);

		int projectileCount = 8;
		float divDmg = damages[1] / projectileCount;

		// Even shots come from firePivot1 and odd shots from firePivot2, 0.06 s apart, so the
		// eight shots take about 0.48 s and each carries an eighth of damages[1].
		for(int i = 0;i < projectileCount;i++) {
			if(i % 2 == 0) {
				CreateProjectile(bulletProjectile, firePivot1.position, divDmg, combo2Force, new Vector3(0, -0.1f, 0));
				comboMuzzleFlash1.Stop();
				comboMuzzleFlash1.Play();
			} else {
				CreateProjectile(bulletProjectile, firePivot2.position, divDmg, combo2Force, new Vector3(0, -0.1f, 0));
				comboMuzzleFlash2.Stop();
				comboMuzzleFlash2.Play();
			}

			yield return new WaitForSeconds(0.06f);
		}
	}
}
