/*
 * Gives each type T one lazily found static instance, and clears it when that object is destroyed.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Each closed type such as Singleton&lt;Purchaser&gt; has its own static field.
    /// </summary>
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // Searches the loaded scene on first access and returns null if no object of type
                // T exists.
                instance = (T) FindObjectOfType(typeof(T));
            }

            return instance;
        }
    }

    void OnDestroy()
    {
        // Clears the cache so that the next access searches again instead of returning a destroyed
        // object.
        instance = null;
    }
}
