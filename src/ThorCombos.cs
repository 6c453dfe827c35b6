/*
 * Beam-style combo that streams moving damage boxes out of a particle emitter for half a second,
 * while Combo1 just runs the base combo. StartCombo overrides whatever index it receives with 1,
 * so the second animation and its sound always play. SetLookingLeft flips the emitter's start
 * speed to match facing, except while a combo runs.
 */
using System.Collections;
using UnityEngine;

public class ThorCombos : GenericCombos {
	public ParticleSystem combo1Particles;
	public ParticleSystem combo2Particles;
	public DmgBox dmgBox;
	public float speed = 10;

	public float pauseBetweenFire = 0.25f;

	protected override void Start() {
		base.Start();
	}

	public override void SetLookingLeft(bool state) {
		if(isComboActive)
			return;
		// The sign of startSpeed mirrors the particle stream to the facing side. It is left alone
		// during a combo, so an active stream keeps its direction.
		if(state)
			combo2Particles.startSpeed = Mathf.Abs(combo2Particles.startSpeed) * -1f;
		else
			combo2Particles.startSpeed = Mathf.Abs(combo2Particles.startSpeed);
	}

	public override void StartCombo(int index) {
		index = 1;
		isComboActive = true;
		myUnit.SetKinematic(true);
		myUnit.MyAnimatorManager.PlayComboAnimation(comboClips[index]);
		if(index == 1)
			Singleton<AudioManager>.Instance.PlayEffect(combo2Audio);
	}

	protected override IEnumerator Combo1() {
		yield return StartCoroutine(base.Combo1());
	}

	protected override IEnumerator Combo2() {
		Vector3 localPos = combo2Particles.transform.localPosition;
		Functions.EnableEmission(combo2Particles, true);

		float duration = 0.5f;
		float timer = 0;

		WaitForFixedUpdate wffu = new WaitForFixedUpdate();
		// One box spawns per fixed step, so damage is split by the step count: with a 0.02 s fixed
		// step, divisor is 25 and each box carries damages[1] / 25.
		float divisor = duration / Time.fixedDeltaTime;
		float divDmg = damages[1] / divisor;
		int enemyLayerMask = 2097152;

		while(timer < duration) {
			DmgBox db = (DmgBox)Instantiate(dmgBox, Vector3.zero, Quaternion.identity);
			db.transform.position = combo2Particles.transform.position;
			// The travel direction is the unit's right, negated when it looks left, so boxes
			// follow the beam.
			db.Init(myUnit.MyTransform.right * (myUnit.IsLookingLeft ? -1 : 1), speed, divDmg, myUnit);

			timer += Time.fixedDeltaTime;
			yield return wffu;
		}

		Functions.EnableEmission(combo2Particles, false);

		isComboActive = false;
		myUnit.SetKinematic(false);

		yield return new WaitForSeconds(0.5f);

		// The emitter's local position is restored 0.5 s after the unit is released from the
		// combo.
		combo2Particles.transform.localPosition = localPos;
	}
}
