/*
 * Combo behaviour for one unit: the first combo is the inherited single throw, and the second
 * emits particles while spawning damage boxes for half a second. StartCombo makes the unit
 * kinematic; the second coroutine clears isComboActive and makes the unit non-kinematic again once
 * the stream stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlashCombos : GenericCombos
{
	public ParticleSystem combo2Particles;
	public DmgBox dmgBox;
	public float speed = 10;
	public float pauseBetweenFire = 0.25f;
    
	protected override void Start()
	{
		base.Start();
    }

    /// <summary>
    /// The startSpeed magnitude is kept and only its sign follows the facing, and only while no
    /// combo runs, so an active stream is not mirrored partway through.
    /// </summary>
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
		yield return StartCoroutine(base.Combo1());
	}

	protected override IEnumerator Combo2()
	{
	    var localPos = combo2Particles.transform.localPosition;
		Functions.EnableEmission(combo2Particles, true);
		float duration = 0.5f;
		float timer = 0;
		var wffu = new WaitForFixedUpdate();
		float divisor = duration / Time.fixedDeltaTime;
		// One box per physics step shares damages[1]: a duration of 0.5 and a fixedDeltaTime of
		// 0.02 give 25 boxes with a twenty-fifth each.
		float divDmg = damages[1] / divisor;

		int enemyLayerMask = 1 << 21;
		
		while (timer < duration)
		{
            var db = Instantiate(dmgBox, Vector3.zero, Quaternion.identity);
            db.transform.position = combo2Particles.transform.position;
			db.Init(myUnit.MyTransform.right*((myUnit.IsLookingLeft)? -1 : 1), speed, divDmg, myUnit);
		    timer += Time.fixedDeltaTime;
			yield return wffu;
		}
		Functions.EnableEmission(combo2Particles, false);
		isComboActive = false;
		myUnit.SetKinematic(false);
		yield return new WaitForSeconds(0.5f);
		// Restores the emitter's local position half a second after the unit is released.
		combo2Particles.transform.localPosition = localPos;
	}
}
