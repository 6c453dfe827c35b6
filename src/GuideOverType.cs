/*
 * Lists guide overlay kinds: None, Button and MultiButton.
 */
using UnityEngine;
using LitJson;

public enum GuideOverType {
    None,
    Button,
    MultiButton
}
