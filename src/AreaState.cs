/*
 * Lists four area states, from locked (0) through taken (3).
 */
using UnityEngine;
using LitJson;

public enum AreaState
{
    locked,
    unlocked,
    occupied,
    taken
}
