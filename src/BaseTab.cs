/*
 * Activating hides the cover object; deactivating shows it again.
 */
using UnityEngine;

public class BaseTab: MonoBehaviour
{
	public GameObject hidden;

	public virtual void Activate() {
		hidden.SetActive( false );
	}

	public virtual void Deactivate() {
		hidden.SetActive( true );
	}
}
