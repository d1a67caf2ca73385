using UnityEngine;
using UnityEngine.UI;
using GILES;

/// <summary>
/// Custom toolbar button for EditorCanvas.
/// </summary>
public class pb_StageManagerButton : pb_ToolbarButton
{
    /// <summary>
    /// Window to show or hide.
    /// </summary>
    public CanvasGroup window;

    private readonly Color onColor = new Color(1, 1, 1, 1);
    private readonly Color offColor = new Color(1, 1, 1, 0.2f);

    /// <summary>
    /// Is the Window currentlyShown or not?
    /// </summary>
    public bool isOn = false;

    /// <summary>
    /// Called on Button click.
    /// Toggles the <see cref="CanvasGroup"/>.
    /// </summary>
    public void ToggleWindow()
    {
        ColorBlock colors = selectable.colors;
        // The colour is chosen from the state before the flip. Opening shows the button fully
        // opaque, and closing dims it to 20% alpha.
        colors.normalColor = !isOn ? onColor : offColor;
        selectable.colors = colors;
        window.alpha = isOn ? 0 : 1;
        // A hidden window also stops blocking raycasts and accepting input, so it does not catch
        // clicks meant for what lies behind it.
        window.blocksRaycasts = !isOn;
        window.interactable = !isOn;
        isOn = !isOn;
    }
}
