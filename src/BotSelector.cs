/*
 * Chooses the BotSettingsData whose botLevel matches the requested level and hands it to the Bot
 * on the same object, falling back to a fixed entry when none matches.
 */
using UnityEngine;

public class BotSelector : MonoBehaviour
{

    [HideInInspector]
    public int selectedLevel;

    public void SetBotLevel(int level)
    {
        selectedLevel = level;
        for (int t = 0; t < GameSettings.Instance.botSettingsData.Length; t++)
        {
            if (GameSettings.Instance.botSettingsData[t].botLevel == level)
            {
                GetComponent<Bot>().CopySettings(GameSettings.Instance.botSettingsData[t]);
                return;
            }
        }

        // Without a match, levels at or past the array length take the last entry and lower levels
        // take the first; for example, with 5 entries, level 7 gets the last and level 0 the
        // first.
        if (level >= GameSettings.Instance.botSettingsData.Length)
            // set botlevel to level stored in the last location of arrays
            GetComponent<Bot>().CopySettings(GameSettings.Instance.botSettingsData[GameSettings.Instance.botSettingsData.Length - 1]);
        else
            GetComponent<Bot>().CopySettings(GameSettings.Instance.botSettingsData[0]);
    }

}
