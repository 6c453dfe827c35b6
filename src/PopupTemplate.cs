/*
 * Base behaviour for a popup that caches its own GameObject, RectTransform and Animator in Awake,
 * then starts hidden at zero scale and inactive. Show and Hide fire the Animator's fade triggers.
 * Hiding goes through the singleton PopupManager, which must allow it. DeactivateGameObject clears
 * the popup from the manager before turning it off.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopupTemplate : MonoBehaviour
{
    protected GameObject myGameObject;
    protected RectTransform myRectTransform;
    protected Animator myAnimator;
    protected PopupData popupData;

    public GameObject MyGameObject
    {
        get { return myGameObject; }
    }
    public RectTransform MyRectTransform
    {
        get { return myRectTransform; }
    }
    public Animator MyAnimator
    {
        get { return myAnimator; }
    }

    protected bool wasDelayed;

    protected void Awake()
    {
        myGameObject = gameObject;
        myRectTransform = GetComponent<RectTransform>();
        myAnimator = GetComponent<Animator>();
    }

    protected void Start()
    {
        Init();
    }

    protected void Init()
    {
        // Zero scale plus inactive keeps the popup invisible until it is shown.
        myRectTransform.localScale = Vector3.zero;
        myGameObject.SetActive(false);
    }

    /// <summary>
    /// After a one-second wait, re-enables hiding on the manager only if wasDelayed is still set.
    /// </summary>
    protected IEnumerator IE_DelayCanHide()
    {
        yield return new WaitForSeconds(1f, true);
        if(wasDelayed)
        {
            Singleton<PopupManager>.Instance.CanHide = true;
        }
    }

    public virtual void Show()
    {
        myAnimator.SetTrigger("FadeIn");
    }
    public virtual void Hide()
    {
        // While the manager forbids hiding, the call is ignored and FadeOut never fires.
        if(Singleton<PopupManager>.Instance.CanHide == true)
        {
            Singleton<PopupManager>.Instance.HidePopupCallback();
            myAnimator.SetTrigger("FadeOut");
            Singleton<PopupManager>.Instance.IsShowingPopUp = false;
        }
    }
    public void SetData(PopupData _data)
    {
        popupData = _data;
    }
    public virtual void DeactivateGameObject()
    {
        // The manager is told before the object goes inactive.
        Singleton<PopupManager>.Instance.TryClearActualPopup(this);
        if(Singleton<GameSettings>.Instance != null)
            Singleton<GameSettings>.Instance.CheckStarterPackOffer();
        myGameObject.SetActive(false);
    }
    public virtual void ShowAnimationComplete()
    {

    }
}
