/*
 * Deactivates its GameObject on Awake whenever the saved battery-saver option is enabled.
 */
using UnityEngine;

public class BatterySaverCheck : MonoBehaviour {
    void Awake()
    {
        if (Singleton<GameSettings>.Instance.saveData.options.batterySaver)
        {
            gameObject.SetActive(false);
        }
    }

}
