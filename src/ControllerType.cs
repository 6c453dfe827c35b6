/*
 * Lists eight controller layouts; the trailing comments give each member's value.
 */
using UnityEngine;
using LitJson;

public enum ControllerType {
    Standard,       //0
    JoyWalk,        //1
    JoyLean,        //2
    JoyLeanWalk,    //3
    ArrWalk,        //4
    ArrLean,        //5
    ArrLeanWalk,    //6
    JoyWalkSwing    //7
}
