/*
 * A switchable UI screen tagged with a ScreenType; Show activates it and then raises onShow, and
 * Hide only deactivates it.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameScreen : MonoBehaviour {

    public GameScreenController.ScreenType screenType;
    public UnityEvent onShow;
    public void Show() {
        gameObject.SetActive(true);
        onShow.Invoke();
    }

    public void Hide() {
        gameObject.SetActive(false);
    }
}
