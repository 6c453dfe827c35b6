/*
 * Base for a menu screen identified by screenType: Show and Hide toggle its GameObject, and Awake
 * caches the root GraphicRaycaster for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScreen : MonoBehaviour
{
	[Header("UI Screen Settings")]
	public UIScreenType screenType;

	protected GraphicRaycaster raycaster;

	private void Awake()
	{
		raycaster = base.transform.root.GetComponent<GraphicRaycaster>();
	}

	public virtual void Show()
	{
		base.gameObject.SetActive(true);
	}

	public virtual void Hide()
	{
		base.gameObject.SetActive(false);
	}
}
