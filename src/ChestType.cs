/*
 * Lists the chest sources, with the numeric value of each member written beside it.
 */
using UnityEngine;
using LitJson;

public enum ChestType
{
    area,           //0
    boss,           //1
    shop,           //2
    pack,           //3
    challenge,      //4
    mail,           //5
    pvpChest,       //6
    seasonChest,    //7
    none            //8
}
