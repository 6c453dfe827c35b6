using System;
using UnityEngine;

/// <summary>
/// Custom pool hook for instantiating and destroying PUN objects.
/// </summary>
public interface IPunPrefabPool
{
    /// <summary>
    /// Called to instantiate an object (PhotonView has to be added) and Component.awake is done (but OnEnable and Start aren't called).
    /// </summary>
    /// <remarks>
    /// The position and rotation should be applied in addition to anything that
    /// does the initialization of the actual Object.
    ///
    /// CPU intensive logic that does not really need to run at initialization time, should be
    /// added in Start or OnEnable (add the OnEnable method to this class).
    ///
    /// This class will apply the position, rotation, active state of the returned GameObject. This logic can not be overriden.
    /// </remarks>
    /// <param name="prefabId">String ID of the prefab. </param>
    /// <param name="position">Target position of the Object.</param>
    /// <param name="rotation">Target rotation of the Object.</param>
    /// <returns>An active GameObject with at least a PhotonView and everything already initialized but Component.Start() and Component.OnEnable()</returns>
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

    /// <summary>
    /// Called to destroy a GameObject that was instantiated before.
    /// </summary>
    /// <param name="gameObject">The object to be destroyed. Has at least a PhotonView.</param>
    void Destroy(GameObject gameObject);
}
