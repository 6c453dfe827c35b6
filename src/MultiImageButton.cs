using UnityEngine.UI;

/// <summary>
/// A button drawn from several images; clicks and interactability are the Button's own.
/// </summary>
public class MultiImageButton : Button
{
}
