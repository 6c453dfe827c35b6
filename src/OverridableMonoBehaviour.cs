/*
 * Base for behaviours that override UpdateMe and stay registered with UpdateManager only while
 * enabled and not destroyed.
 */
using UnityEngine;

public class OverridableMonoBehaviour : MonoBehaviour
{
	public virtual void UpdateMe()
	{
	}

	protected virtual void OnDestroy()
	{
		UpdateManager.RemoveSpecificItem(this);
	}

	protected void Refresh()
	{
		UpdateManager.AddItem(this);
	}

	private void OnEnable()
	{
		UpdateManager.AddItem(this);
	}

	private void OnDisable()
	{
		UpdateManager.RemoveSpecificItem(this);
	}
}
