/*
 * Component whose Awake is empty, so it runs no logic of its own.
 */
using UnityEngine;

public class GCMStarter : MonoBehaviour {

	void Awake()
	{
	}
}
