/*
 * Lists five challenge areas, Area1 through Area5, numbered 0 to 4.
 */
using UnityEngine;
using LitJson;

public enum ChallengeArea
{
    Area1,
    Area2,
    Area3,
    Area4,
    Area5
}
