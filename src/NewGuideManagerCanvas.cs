/*
 * Tutorial overlay that lifts chosen UI elements above a dimmed background and points a hand at
 * them. BeginGuide clears earlier callbacks and targets. PrepareGuide records each target's parent
 * and sibling index and hooks its button. StartGuide moves every target under Container and shows
 * the guide camera, background and hand, which follows the first target. A click on a hooked
 * button, or on the background once enabled, hides the background and raises event_BtnClickAction.
 * It then runs Clear, which returns each target to its old place and unhooks it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewGuideManagerCanvas : Singleton<NewGuideManagerCanvas>
{
	[Header("Background")]
	public Image GuideBackground;

	[Header("Container")]
	public Transform Container;

	[Header("Guide")]
	public GameObject GOGuide;

	public UIFollow Follow;

	public Camera Camera;

	private Transform canvasTransCache;

	private List<GuideGameobject> guideTrans = new List<GuideGameobject>();

	private Vector3 defaultOffset = new Vector3(1f, -0.6f, 0f);

	private bool isEnableBackgroundClose;

	private Action event_BackgroundClickCallback;

	public event Action event_BtnClickAction;

	private void Awake()
	{
		// A second instance destroys its own object, so the instance already registered stays the
		// only one.
		if (Singleton<NewGuideManagerCanvas>.Instance != null && Singleton<NewGuideManagerCanvas>.Instance != this)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void Start()
	{
		canvasTransCache = base.transform;
	}

	public void BeginGuide()
	{
		event_BackgroundClickCallback = null;
		event_BtnClickAction = null;
		isEnableBackgroundClose = false;
		// Each new guide resets the hand offset to (1, -0.6, 0), undoing any SetGuideOffset from
		// the previous guide.
		Follow.offset = defaultOffset;
		Clear();
	}

	public void SetGuideOffset(Vector3 offset)
	{
		Follow.offset = offset;
	}

	public void PrepareGuide(GameObject go)
	{
		PrepareGuide(go.transform);
	}

	public void PrepareGuide(Transform guideTrans)
	{
		if (guideTrans != null)
		{
			Button button = guideTrans.GetComponentInChildren<Button>();
			MultiImageButton multiImageButton = guideTrans.GetComponentInChildren<MultiImageButton>();
			// A Button found under the target wins over a MultiImageButton, and a target with
			// neither is lifted without any click hook.
			if (button != null)
			{
				PrepareGuide(guideTrans, GuideOverType.Button);
			}
			else if (multiImageButton != null)
			{
				PrepareGuide(guideTrans, GuideOverType.MultiButton);
			}
			else
			{
				PrepareGuide(guideTrans, GuideOverType.None);
			}
		}
	}

	public void PrepareGuide(GameObject guideGO, GuideOverType overType, bool isInScroll = false)
	{
		PrepareGuide(guideGO.transform, overType, isInScroll);
	}

	public void HideHand()
	{
		GOGuide.SetActive(value: false);
	}

	public void ShowHand()
	{
		GOGuide.SetActive(value: true);
	}

	public void PrepareGuide(Transform guideTrans, GuideOverType overType, bool isInScroll = false)
	{
		if (guideTrans == null)
		{
			return;
		}
		RectTransform rectTransform = guideTrans.GetComponent<RectTransform>();
		Debug.LogError("guideTrans:" + rectTransform.position);
		GuideGameobject guideGameobject = new GuideGameobject();
		guideGameobject.Self = guideTrans;
		guideGameobject.Parent = guideTrans.parent;
		guideGameobject.SiblingIndex = guideTrans.GetSiblingIndex();
		switch (overType)
		{
		// This type requires a Button under the target. Its click ends the guide through
		// OnBtnClick.
		case GuideOverType.Button:
		{
			Button button = guideTrans.GetComponentInChildren<Button>();
			guideGameobject.TriggerButton = button;
			button.onClick.AddListener(OnBtnClick);
			break;
		}
		case GuideOverType.MultiButton:
		{
			MultiImageButton multiImageButton = guideTrans.GetComponentInChildren<MultiImageButton>();
			guideGameobject.TriggerImageButton = multiImageButton;
			multiImageButton.onClick.AddListener(OnBtnClick);
			break;
		}
		}
		// For targets inside scroll lists, the nearest layout group and size fitter on the target
		// or its parents are kept. StartGuide can then disable them while the target is
		// reparented, and Clear can re-enable them.
		if (isInScroll)
		{
			HorizontalLayoutGroup horizontalLayoutGroup = guideTrans.GetComponentInParent<HorizontalLayoutGroup>();
			if (horizontalLayoutGroup != null)
			{
				guideGameobject.HorizontalLayoutGoup = horizontalLayoutGroup;
			}
			VerticalLayoutGroup verticalLayoutGroup = guideTrans.GetComponentInParent<VerticalLayoutGroup>();
			if (verticalLayoutGroup != null)
			{
				guideGameobject.VerticalLayoutGroup = verticalLayoutGroup;
			}
			ContentSizeFitter contentSizeFitter = guideTrans.GetComponentInParent<ContentSizeFitter>();
			if (contentSizeFitter != null)
			{
				guideGameobject.ContentSizeFitter = contentSizeFitter;
			}
		}
		this.guideTrans.Add(guideGameobject);
		Debug.LogError("aa guideTrans:" + rectTransform.position);
	}

	public void StartGuide()
	{
		for (int i = 0; i < guideTrans.Count; i++)
		{
			GuideGameobject guideGameobject = guideTrans[i];
			guideGameobject.Self.SetParent(Container);
			if (guideGameobject.ContentSizeFitter != null)
			{
				guideGameobject.ContentSizeFitter.enabled = false;
			}
			if (guideGameobject.HorizontalLayoutGoup != null)
			{
				guideGameobject.HorizontalLayoutGoup.enabled = false;
			}
			if (guideGameobject.VerticalLayoutGroup != null)
			{
				guideGameobject.VerticalLayoutGroup.enabled = false;
			}
		}
		Camera.gameObject.SetActive(value: true);
		GuideBackground.gameObject.SetActive(value: true);
		GOGuide.SetActive(value: true);
		// The hand follows only the first prepared target, so at least one PrepareGuide call with
		// a non-null target must come before this.
		Follow.objectToFollow = guideTrans[0].Self;
	}

	private void OnBtnClick()
	{
		GuideBackground.gameObject.SetActive(value: false);
		if (this.event_BtnClickAction != null)
		{
			this.event_BtnClickAction();
		}
		Clear();
	}

	private void Clear()
	{
		if (guideTrans.Count > 0)
		{
			for (int i = 0; i < guideTrans.Count; i++)
			{
				GuideGameobject guideGameobject = guideTrans[i];
				// Restoring the sibling index after SetParent puts the element back in its old
				// slot of the original layout.
				guideGameobject.Self.SetParent(guideGameobject.Parent);
				guideGameobject.Self.SetSiblingIndex(guideGameobject.SiblingIndex);
				Debug.LogError("gg.Self:" + guideGameobject.Self.name);
				if (guideGameobject.TriggerButton != null)
				{
					guideGameobject.TriggerButton.onClick.RemoveListener(OnBtnClick);
				}
				if (guideGameobject.TriggerImageButton != null)
				{
					guideGameobject.TriggerImageButton.onClick.RemoveListener(OnBtnClick);
				}
				if (guideGameobject.ContentSizeFitter != null)
				{
					guideGameobject.ContentSizeFitter.enabled = true;
				}
				if (guideGameobject.HorizontalLayoutGoup != null)
				{
					guideGameobject.HorizontalLayoutGoup.enabled = true;
				}
				if (guideGameobject.VerticalLayoutGroup != null)
				{
					guideGameobject.VerticalLayoutGroup.enabled = true;
				}
			}
		}
		Camera.gameObject.SetActive(value: false);
		GOGuide.SetActive(value: false);
		// Emptying the list afterwards means a second Clear call has nothing left to restore or
		// unhook.
		guideTrans.Clear();
	}

	public void OnBackgroundClick()
	{
		// The background callback runs once and is dropped, then the click is handled as a button
		// click. Background closing stays enabled until BeginGuide resets it.
		if (isEnableBackgroundClose)
		{
			if (event_BackgroundClickCallback != null)
			{
				event_BackgroundClickCallback();
				event_BackgroundClickCallback = null;
			}
			OnBtnClick();
		}
	}

	public void EnableBackgroundTriggerClick(Action clickCallback)
	{
		event_BackgroundClickCallback = clickCallback;
		isEnableBackgroundClose = true;
	}
}
