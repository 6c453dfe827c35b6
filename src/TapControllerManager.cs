/*
 * Holds one TapController per ControllerType and keeps only the selected one active. In local
 * multiplayer, Awake instead switches on a two-player container chosen by the multiplayer control
 * setting and takes its Player1 and Player2 controllers. When the selected type differs from the
 * active one, Update activates the matching controller, tags its unit with the type and swaps the
 * unit's animator controller. changeToNextControllerType cycles the selection through the array,
 * and the next Update applies it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TapControllerManager : Singleton<TapControllerManager>
{
    [Serializable]
    public struct ControllerTypeStruct
    {
        public ControllerType type;
        public TapController controller;
    }

    [Header("References")]
    public ControllerTypeStruct[] tapControllers;
    public GameObject multiContainerJoySwing;
    public GameObject multiContainerStandart;
    public GameObject singleContainer;
    public Text buttonText;
    public AnimControllerStruct fatControllers;
    public AnimControllerStruct middleSkinnyControllers;
    /// <summary>
    /// Only changeToNextControllerType moves this index; setting selectedControllerType directly
    /// leaves it where it is.
    /// </summary>
    private int activeControllerIndex;
    private TapController player1;
    private TapController player2;
    [Header("Select controller type")]
    public ControllerType selectedControllerType = ControllerType.JoyWalkSwing;
    /// <summary>
    /// Both fields start equal, so Update does nothing until the selection changes.
    /// </summary>
    private ControllerType activeControllerType = ControllerType.JoyWalkSwing;

    public TapController GetActualTapController()
    {
        return tapControllers[activeControllerIndex].controller;
    }

    public TapController Player1
    {
        get { return player1; }
    }

    public TapController Player2
    {
        get { return player2; }
    }

    void Awake()
    {
        // player1 and player2 are set only in local multiplayer and stay null otherwise.
        if (GameSettings.Instance.isLocalMultiplayerGame)
        {
            if (GameSettings.Instance.multiplayerControls == ControllerType.JoyWalkSwing)
            {
                multiContainerJoySwing.SetActive(true);
                player1 = multiContainerJoySwing.transform.Find("Player1").GetComponent<TapController>();
                player2 = multiContainerJoySwing.transform.Find("Player2").GetComponent<TapController>();
            }
            else
            {
                multiContainerStandart.SetActive(true);
                player1 = multiContainerStandart.transform.Find("Player1").GetComponent<TapController>();
                player2 = multiContainerStandart.transform.Find("Player2").GetComponent<TapController>();
            }
            singleContainer.SetActive(false);
            // Both controllers take selectedControllerType, not the multiplayer setting used to
            // pick the container.
            player1.controllerType = selectedControllerType;
            player2.controllerType = selectedControllerType;
        }
    }

    void Update()
    {
        if (selectedControllerType != activeControllerType)
        {
            // If the target controller has no unit yet, ChangeControllerType returns false without
            // updating activeControllerType. Update then retries every frame until a unit is
            // assigned; controllers earlier in the array have already been deactivated by then.
            bool correct = ChangeControllerType(selectedControllerType);
            if (correct && buttonText != null)
            {
                buttonText.text = selectedControllerType.ToString();
            }
        }
    }

    public void SetControlledUnit(BaseUnit u)
    {
        for (int a = 0; a < tapControllers.Length; a++)
        {
            tapControllers[a].controller.controlledUnit = u;
            // Every controller gets the same unit, and that unit's controllerType is set to the
            // active type.
            tapControllers[a].controller.controlledUnit.controllerType = this.activeControllerType;
        }
    }

    public void SetPlayer1ControlledUnit(BaseUnit u)
    {
        player1.controlledUnit = u;
    }

    public void SetPlayer2ControlledUnit(BaseUnit u)
    {
        player2.controlledUnit = u;
    }

    public bool ChangeControllerType(ControllerType type)
    {
        // The four lean types count as walk types and get the manual animator controller; all
        // others get the default one.
        bool isWalk = type == ControllerType.JoyLean || type == ControllerType.JoyLeanWalk || type == ControllerType.ArrLean || type == ControllerType.ArrLeanWalk;
        for (int a = 0; a < tapControllers.Length; a++)
        {
            if (tapControllers[a].type == type)
            {
                if (tapControllers[a].controller.controlledUnit == null)
                {
                    return false;
                }
                tapControllers[a].controller.gameObject.SetActive(true);
                tapControllers[a].controller.controlledUnit.controllerType = type;

                // Player slot 0's unit data decides the body set: a uniqueID below 200 (for
                // example 150) uses the middle/skinny controllers, and 200 or above uses the fat
                // ones.
                int uid = GameSettings.Instance.GetPlayerSelectedUnitData(0).uniqueID;
                if (isWalk)
                {
                    if (uid<200)
                    {
                        tapControllers[a].controller.controlledUnit.MyAnimatorManager.SetAnimatorController(middleSkinnyControllers.manualController);
                    }
                    else
                    {
                        tapControllers[a].controller.controlledUnit.MyAnimatorManager.SetAnimatorController(fatControllers.manualController);
                    }
                }
                else
                {
                    if (uid<200)
                    {
                        tapControllers[a].controller.controlledUnit.MyAnimatorManager.SetAnimatorController(middleSkinnyControllers.defaultController);
                    }
                    else
                    {
                        tapControllers[a].controller.controlledUnit.MyAnimatorManager.SetAnimatorController(fatControllers.defaultController);
                    }
                }
            }
            else
            {
                // Non-matching controllers are deactivated; if no entry matches the type, all are
                // deactivated and the method still returns true.
                tapControllers[a].controller.gameObject.SetActive(false);
            }
        }
        activeControllerType = type;
        return true;
    }

    public void changeToNextControllerType()
    {
        // Wraps past the end; with three entries, index 2 moves to 0.
        activeControllerIndex++;
        if (activeControllerIndex >= tapControllers.Length)
        {
            activeControllerIndex = 0;
        }
        selectedControllerType = tapControllers[activeControllerIndex].type;
    }
}
