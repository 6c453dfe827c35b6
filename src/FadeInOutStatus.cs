using UnityEngine;
using LitJson;

/// <summary>
/// Numbered modes. The trailing comments give the order of steps for each.
/// </summary>
public enum FadeInOutStatus { 
    In,                         //0     - fade in, leave enabled
    Out,                        //1     - fade out, disable
    InOut,                      //2     - fade in, wait, fade out

    In_OutAfterCollision,       //3     - fade in, collision(1), fade out, disable
    InAfterCollision,           //4     - fade in, collision(1), leave enabled
    OutAfterCollision,          //5     - wait, collision(1), fade out
    InOutAfterCollision,        //6     - wait, collision(1), fade in, fade out
}
