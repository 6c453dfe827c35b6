using UnityEngine;
using LitJson;

/// <summary>
/// Values must match the database ids: 1, 2 and 3, then 5 and 6. Id 4 is not used.
/// </summary>
public enum IDSBonusID
{
    ChestExtraBonus = 1,            //IDSBonusID in DB (10% extra for cheat chest opening ads)
    FirstADSGift,                   //IDSBonusID in DB (100 coon for first 3 ads)
    ADSFreeCoin,                    //IDSBonusID in DB (10 coin for random ads)
    BalltleResult10Coin = 5,        //IDSBonusID in DB (10 coins for single player battle result)
    DailyRwards,                    //IDSBonusID in DB (5 diamonds for davnc shop)
}
