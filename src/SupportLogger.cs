/*
 * Makes sure a persistent logging object exists and sets its traffic stats flag.
 */
using UnityEngine;

public class SupportLogger : MonoBehaviour
{
    public bool LogTrafficStats = true;



    public void Start()
    {
        GameObject logger = GameObject.Find("PunSupportLogger");
        // The lookup by name stops a second logger being created when later scenes also contain
        // this component.
        if (logger == null)
        {
            logger = new GameObject("PunSupportLogger");
            DontDestroyOnLoad(logger);

            SupportLogging supportScript = logger.AddComponent<SupportLogging>();
            supportScript.LogTrafficStats = this.LogTrafficStats;
        }
    }
}
