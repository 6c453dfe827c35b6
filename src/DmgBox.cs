/*
 * A moving damage volume. Init sets its direction, speed, damage and owning unit, schedules its
 * destruction after five seconds, and only then lets Update move it. A trigger contact with any
 * unit other than the owner applies the damage once per unit.
 */
using System.Collections.Generic;
using UnityEngine;

public class DmgBox : MonoBehaviour
{
	public Vector3 direction = Vector3.right;
    public float speed = 1.0f;
    public float damage = 10;
    public Vector3 triggerSize;

    Transform myTransform;
    BaseUnit myUnit;
    bool initialized;

    /// <summary>
    /// Units this box has already damaged, so a unit with several colliders, or one that enters the
    /// trigger again, is hit only once.
    /// </summary>
    List<BaseUnit> hitUnits = new List<BaseUnit>();

    private void Awake()
    {
        myTransform = transform;
    }

    public void Init(Vector3 direction, float speed, float damage, BaseUnit myUnit)
    {
        this.direction = direction;
        this.speed = speed;
        this.damage = damage;
        this.myUnit = myUnit;
        Die(5f);
        initialized = true;
    }

    public void Die(float timeToDie = 0)
    {
        Destroy(gameObject, timeToDie);
    }

    private void Update()
    {
        if(initialized)
            myTransform.position += direction * Time.deltaTime * speed;
    }

    private void OnTriggerEnter(Collider c)
    {
        // Expects each collider that enters to have an attached rigidbody, since the tag is
        // checked on the rigidbody's object.
        if(c.attachedRigidbody.CompareTag("Unit"))
        {
            var u = c.attachedRigidbody.GetComponent<BaseUnit>();
            if(u != myUnit)
            {
                if(!hitUnits.Contains(u))
                {
                    u.AddDamage(damage);
                    hitUnits.Add(u);
                }
            }
        }
    }
}
