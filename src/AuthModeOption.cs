/*
 * Lists three auth mode options, Auth, AuthOnce and AuthOnceWss.
 */
using UnityEngine;

public enum AuthModeOption
{
    Auth,
    AuthOnce,
    AuthOnceWss,
}
