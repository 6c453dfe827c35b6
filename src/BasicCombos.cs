/*
 * Abstract base for per-unit combo behaviour, holding cooldowns, damages, clips, projectile
 * prefabs and audio for two combos indexed 0 and 1. Start binds the component to the BaseUnit on
 * the same GameObject and to that unit's weapon. SetDefaultValues and SetTeam need to run before
 * projectiles spawn, so that damage, team and layer are set. CreateProjectile builds on
 * CreateDisabledProjectile, which instantiates a projectile, stamps its owner and records it in a
 * shared static list, and then launches it toward the unit's facing side.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BasicCombos: MonoBehaviour
{
	public bool isComboActive;
	[HideInInspector]
	public BaseUnit myUnit;
	[HideInInspector]
	public WeaponGame myWeapon;

	/// <summary>
	/// Static, so one list is shared by every combo component of every unit.
	/// </summary>
	public static List<Projectile> instantiatedProjectiles = new List<Projectile>();

	[HideInInspector]
	public float[] cooldowns = new float[2];
	[HideInInspector]
	public float[] damages = new float[2];
	public float[] comboExecuteTimes = new float[2] {1,1};
	public AnimationClip[] comboClips = new AnimationClip[2];
	
	public Projectile combo1Projectile;
	public Projectile combo2Projectile;

	public AudioItem combo1Audio;
	public AudioItem combo2Audio;
	
    protected Team team;
    protected int layer;
    protected bool isLookingLeft;
    protected int skinIndex; // skin used in the start game

	protected virtual void Start()
	{
		myUnit = GetComponent<BaseUnit>();
		myWeapon = myUnit.myWeapon;
	}

	public void SetDefaultValues(UnitLevelData data, int skinIndex)
	{
		cooldowns[0] = data.combo1Cooldown;
		cooldowns[1] = data.combo2Cooldown;
		damages[0] = data.combo1Dmg;
		damages[1] = data.combo2Dmg;
	    this.skinIndex = skinIndex;
	}

    /// <summary>
    /// By default the velocity is (1, 0.1, 0) times projectileForce, or (1, 0, 0) plus the given up
    /// vector; x is negated when the unit looks left. For example, a force of 20 facing left with
    /// no override gives (-20, 2, 0).
    /// </summary>
    protected Projectile CreateProjectile(Projectile prefab, Vector3 position, float damage, float projectileForce, Vector3? overrideUpDirrection = null, bool useGravity = true)
    {
        Projectile p = CreateDisabledProjectile(prefab, null, damage, projectileForce);
        position.z = 0f;
        p.MyTransform.position = position;
        var fDir = Vector3.right;
        fDir += overrideUpDirrection.HasValue? overrideUpDirrection.Value : Vector3.up*0.1f;
        fDir.x *= myUnit.IsLookingLeft? -1 : 1;
        p.MyRigidbody.velocity = fDir * projectileForce;
		p.MyRigidbody.useGravity = useGravity;
        p.MyRigidbody.isKinematic = false;
        p.Activate();
        return p;
    }

    /// <summary>
    /// Returns the projectile parked: kinematic, with zero velocity and inactive, so it stays put
    /// until a caller such as CreateProjectile positions it and activates it.
    /// </summary>
    protected Projectile CreateDisabledProjectile(Projectile prefab, Transform parent, float damage, float projectileForce)
    {
        Projectile p = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        // With worldPositionStays false the prefab's placement is kept relative to the parent;
        // with a null parent it stays at the origin.
        p.MyTransform.SetParent(parent, false);
        Vector3 pos = p.MyTransform.position;
        pos.z = 0;
        p.MyTransform.position = pos;
        p.gameObject.layer = layer;
        p.MyTransform.position = pos;
        p.damage = damage;
        p.team = team;
        p.Owner = myUnit;
        p.MyRigidbody.velocity = Vector3.zero;
		p.MyRigidbody.isKinematic = true;
        p.SetActive(false);
        instantiatedProjectiles.Add(p);
        return p;
    }

    /// <summary>
    /// Player team hits go on the PlayerWeapon layer and every other team on EnemyWeapon.
    /// </summary>
    public void SetTeam(Team t)
    {
        team = t;
        if (t == Team.Player)
        {
            layer = LayerMask.NameToLayer("PlayerWeapon");
        }
        else
        {
            layer = LayerMask.NameToLayer("EnemyWeapon");
        }
    }

	/// <summary>
	/// The index has to be 0 or 1, because these arrays hold two entries.
	/// </summary>
	public float GetComboExecuteTime(int index)
	{
		return comboExecuteTimes[index];
	}

	public float GetComboCooldown(int index)
	{
		return cooldowns[index];
	}

	public abstract void StartCombo(int index);
    public abstract void ExecuteCombo(int index);

	public virtual void PrepareProjectile(int index)
	{}

	public virtual void SetLookingLeft(bool state)
    {
        isLookingLeft = state;
    }

	public virtual void RestoreWeight()
	{
		isComboActive = false;
		myUnit.SetKinematic(false);
	}
}
