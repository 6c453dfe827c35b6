/*
 * Lists six areas, area1 through area6, numbered 0 to 5.
 */
using UnityEngine;
using LitJson;

public enum Area
{
    area1,
    area2,
    area3,
    area4,
    area5,
    area6,
}
