/*
 * Holds two animator controllers, one default and one manual, for serialization.
 */
using UnityEngine;

[System.Serializable]
public struct AnimControllerStruct
{
    public RuntimeAnimatorController defaultController;
    public RuntimeAnimatorController manualController;

}
