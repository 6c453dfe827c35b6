/*
 * Holds a melee hit volume whose collider stays off except during an attack window. Attack enables
 * the collider and the optional enableOnFire object and starts a timeout. After activeTimeout
 * seconds, the collider is disabled, the active flag is cleared and DmgDealt is reset to false.
 */
using UnityEngine;
using System.Collections;

public class Meelee : MonoBehaviour {
    public float damage;
    public Transform localTransform;
    [HideInInspector]
    public Team team;

    public Collider myCollider;

    public ParticleSystem activeParticles;

    public Transform hitParticles;

    public GameObject enableOnFire;

    Transform myTransform;
    public bool DmgDealt { get; set; }
    public BaseUnit Owner { set; get; }

    public float knockForce = 1.0f;

    bool isActive;
    bool particleFired;

    public float activeTimeout = 0.5f;

    void Awake() {
        myTransform = transform;
        myCollider = GetComponent<Collider>();
        myCollider.enabled = false;
    }

    public void Attack() {
        if (enableOnFire)
            enableOnFire.SetActive(true);
        myCollider.enabled = true;
        isActive = true;
        StartCoroutine(ActiveTimeout());
    }

    /// <summary>
    /// Each Attack call starts its own timeout, so an earlier call's timeout can close the collider
    /// during a later call's window.
    /// </summary>
    IEnumerator ActiveTimeout() {
        yield return new WaitForSeconds(activeTimeout);
        isActive = false;
        DmgDealt = false;
        myCollider.enabled = false;
    }

    public void SetActive(bool state) {
        this.isActive = state;
    }

    public bool IsActive {
        get {
            return isActive;
        }
    }

    public void SetCollisions(bool collide) {
        // Only the object and its direct children move to layer 14; deeper descendants keep their
        // layer.
        gameObject.layer = 14;

        for (int i = 0; i < myTransform.childCount; i++) {
            myTransform.GetChild(i).gameObject.layer = 14;
        }
    }
}
