/*
 * Pushes a rigidbody every frame along each enabled axis, with the force for that axis read from a
 * curve. Each axis has its own 0 to 1 phase that loops.
 */
using UnityEngine;

public class ForceWind : MonoBehaviour
{
	public AnimationCurve forceCurveX;
	public AnimationCurve forceCurveY;
	public AnimationCurve forceCurveZ;
	public ForceMode forceMode = ForceMode.Impulse;
	public float speedX = 1f;
	public float speedY = 1f;
	public float speedZ = 1f;
	public Rigidbody myRigidbody;
	public bool useX = true;
	public bool useY = true;
	public bool useZ = true;


	/// <summary>
	/// Phases advance by deltaTime / speed, so speedX 2 runs the curve once every 2 seconds, then
	/// wraps to 0.
	/// </summary>
	float sX = 0f;
	float sY = 0f;
	float sZ = 0f;

    /// <summary>
    /// One force per axis per rendered frame, so how many forces are applied depends on frame rate.
    /// </summary>
    void Update()
    {
        if (useX)
		{
			sX += Time.deltaTime / speedX;
            myRigidbody.AddForce(forceCurveX.Evaluate(sX), 0f, 0f, forceMode);
			if(sX >= 1f)
            {
				sX = 0f;
            }
		}

        if (useY)
        {
			sY += Time.deltaTime / speedY;
            myRigidbody.AddForce(0f, forceCurveY.Evaluate(sY), 0f, forceMode);
			if(sY >= 1f)
            {
				sY = 0f;
            }
        }

        if (useZ)
        {
			sZ += Time.deltaTime / speedZ;
            myRigidbody.AddForce(0f, 0f, forceCurveZ.Evaluate(sZ), forceMode);
			if(sZ >= 1f)
            {
				sZ = 0f;
            }
        }        
	}
}
