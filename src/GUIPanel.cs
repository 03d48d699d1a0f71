using UnityEngine;
using System.Collections;

/// <summary>
/// Base for GUI panels that are shown and hidden as a whole. Show activates the panel's tree and
/// Hide deactivates it; the On* hooks run around each.
/// </summary>
public class GUIPanel : GUIController {
    /// <summary>
    /// Optional part that the panel tweens in and out itself; when set, Show finishes in
    /// ShowMenuComplete and Hide in CloseColorComplete (iTween oncomplete).
    /// </summary>
    public GameObject Foreground;
    public GameObject Background;

    protected bool InputActive = false;

    private bool mHiding = false;

    public virtual void Start() {
    }

    public void Show() {
        mHiding = false;
        gameObject.SetActiveRecursively(true);
        OnPreShow();
        if (Foreground == null) {
            ShowMenuComplete();
        }
    }

    /// <summary>
    /// Does nothing when the panel is already hidden or on its way out.
    /// </summary>
    public void Hide() {
        if (!gameObject.active || mHiding) return;
        mHiding = true;
        InputActive = false;
        OnPreHide();
        if (Foreground == null) {
            CloseColorComplete();
        }
    }

    // LevelInitiator switches the intro, start menu and main GUI with these messages.
    public void PanelActivate() {
        Show();
    }

    public void PanelDeactivate() {
        Hide();
    }

    public void ShowMenuComplete() {
        InputActive = true;
        OnPostShow();
    }

    public void CloseColorComplete() {
        // A Show between Hide and the end of the tween keeps the panel up.
        if (!mHiding) return;
        mHiding = false;
        gameObject.SetActiveRecursively(false);
        OnPostHide();
    }

    public virtual void OnPreShow() {
    }
    public virtual void OnPostShow() {
    }
    public virtual void OnPreHide() {
    }
    public virtual void OnPostHide() {
    }
}
