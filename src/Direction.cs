/*
 * Lists six directions, from up (0) to back (5).
 */
using UnityEngine;
using LitJson;

public enum Direction
{
    up,
    down,
    left,
    right,
    forward,
    back

}
