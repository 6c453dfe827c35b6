using System;

/// <summary>
/// The player's settings, kept in the local save. Sound, music and the aiming line start on.
/// faceType 1 shows the player's social picture, 0 the game's face.
/// </summary>
[Serializable]
public class SL_Options
{
    public bool                     sound = true;
    public bool                     music = true;
    public bool                     aimingLine = true;
    public bool                     batterySaver;
    public int                      faceType;
    public bool                     debugChests;
    public bool                     debugLevels;
}
