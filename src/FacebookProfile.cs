/*
 * Holds a profile's string id and name.
 */
using System;
using UnityEngine;

[Serializable]
public struct FacebookProfile
{
    public string                           id;
    public string                           name;
}
