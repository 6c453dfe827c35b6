/*
 * Maps a button index to a scene name and starts GameSettings' IE_LoadGame coroutine for it.
 * Indices 0 to 11 each map to one scene. Any other index does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UILevelSelect : UIScreen
{
    public const int numOfLevels = 11;

    public override void Show()
    {
        base.Show();
        // Back returns to unit selection. Only the back action is changed; the currency bar's
        // visibility is left as it was.
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(OnBackSelected);
    }

    public void OnBackSelected()
    {
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
    }
    /// <summary>
    /// Each case uses this component's StartCoroutine, so the load only runs while this screen's
    /// object stays active.
    /// </summary>
    public void OnlevelSelected(int index)
    {
        switch (index)
        {
            case 0: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Stadion")); } break;
            case 1: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("City_Train")); } break;
            case 2: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("City_Roof")); } break;
            case 3: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("City_Street")); } break;
            case 4: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Industrial_Scrapyard")); } break;
            case 5: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Industrial_Spalovna")); } break;
            case 6: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Olympus_Tennis")); } break;
            case 7: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Wildlands_Cave")); } break;
            case 8: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Wildlands_Cliff")); } break;
            case 9: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Wildlands_Forest")); } break;
            case 10: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Wildlands_Village")); } break;
            case 11: { StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Park")); } break;
        }
    }
}
