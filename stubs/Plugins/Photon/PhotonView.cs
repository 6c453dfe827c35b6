// Stand-in for PUN classic's PhotonView: a networked object's id, owner test, observed components and RPCs.
// Only this client is in a room, so an RPC to All runs the [PunRPC] method here at once and one to
// Others reaches nobody; observed components are never serialized (PUN sends nothing to a room of one).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    /// <summary>View ids of one owner: ownerId * MaxViewIds + 1..999.</summary>
    internal const int MaxViewIds = 1000;

    public int viewID { get; set; }

    public ViewSynchronization synchronization;

    public List<Component> ObservedComponents;

    /// <summary>True when the local player owns the view, or (as master client) controls a view whose
    /// owner is not in the room - every other owner here.</summary>
    public bool isMine
    {
        get { return viewID / MaxViewIds == PhotonNetwork.player.ID || PhotonNetwork.isMasterClient; }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (target != PhotonTargets.All) return;
        object[] args = parameters ?? new object[0];
        int calls = 0;
        foreach (UnityEngine.MonoBehaviour behaviour in GetComponents<UnityEngine.MonoBehaviour>())
        {
            MethodInfo method = FindRpc(behaviour.GetType(), methodName, args.Length);
            if (method == null) continue;
            calls++;
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
        if (calls == 0)
        {
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + args.Length);
        }
    }

    private static MethodInfo FindRpc(System.Type type, string name, int argCount)
    {
        for (System.Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name == name && m.GetParameters().Length == argCount && System.Attribute.IsDefined(m, typeof(PunRPC))) return m;
            }
        }
        return null;
    }
}
