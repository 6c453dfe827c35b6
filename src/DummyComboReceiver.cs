/*
 * Empty combo handlers: each call is accepted and does nothing.
 */
using UnityEngine;

public class DummyComboReceiver : MonoBehaviour
{
	public void PrepareProjectile()
	{

	}

	public void ExecuteCombo()
	{

	}

	public void RestoreWeight()
	{

	}
}
