/*
 * A rolling log obstacle that picks a random direction on Awake and spins its rigidbody at up to
 * rollSpeed radians per second with no angular drag. The spawn sound plays on reset unless the log
 * is being preloaded.
 */
using UnityEngine;

[SelectionBase, RequireComponent(typeof(Rigidbody))]
public class WoodenLog : BaseObstacle
{
    public bool goesRight;
    public float rollSpeed = 20;

    private void Awake()
    {
        base.Awake();
        // Integer Random.Range excludes 2, so each direction is equally likely.
        goesRight = UnityEngine.Random.Range(0, 2) == 1;
        myRigidbody.maxAngularVelocity = rollSpeed;
        myRigidbody.angularDrag = 0;
        // goesRight flips the sign of the z torque, which is applied once, here.
        myRigidbody.AddTorque(Vector3.forward * rollSpeed * (goesRight ? -1 : 1));
    }

    public override void ResetObstacle()
    {
        base.ResetObstacle();
        if (!preload)
        {
            PlaySpawnObstacleSound();
        }
    }
}
