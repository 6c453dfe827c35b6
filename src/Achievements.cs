/*
 * Declares an Achievements enum whose only member is none, with value 0.
 */
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using LitJson;

public enum Achievements
{
    none = 0
}
