using UnityEngine;

/// <summary>
/// Caches Input.acceleration once per frame so that other code reads a single value for the whole
/// frame.
/// </summary>
public class AccelerometerInput : Singleton<AccelerometerInput> {

	public Vector3 Acceleration { get; set; }

	// Update is called once per frame
	void Update () {
		Acceleration = Input.acceleration;
	}
}
