/*
 * Adds no members; all of its behavior comes from PopupTemplate.
 */
using UnityEngine;

public class MaintenanceWarningPopup : PopupTemplate
{

}
