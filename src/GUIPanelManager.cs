using UnityEngine;
using System.Collections;

/// <summary>
/// Sits on the GUI root. Finds the panels below it by GameObject name (hidden ones too) and holds
/// the GUI camera, the gold ticket dialog and the running tutorial's sequence and step.
/// </summary>
public class GUIPanelManager : MonoBehaviour {
    public static GUIPanelManager sInstance;

    public Camera GUICamera;
    public GUIGoldTicketDialog GoldTicketDialog;

    /// <summary>
    /// The running quest tutorial; null when none runs.
    /// </summary>
    [System.NonSerialized]
    public GUIQuestTutorial TutorialPanel;

    // -1 while no tutorial runs.
    [System.NonSerialized]
    public int TutorialSequence = -1;
    [System.NonSerialized]
    public int TutorialStep = -1;

    public static bool IsTownView = false;
    public static bool IsTrainView = false;

    void Awake() {
        sInstance = this;
    }

    public static int GetTutorialSequence() {
        if (sInstance == null) return -1;
        return sInstance.TutorialSequence;
    }

    public static int GetTutorialStep() {
        if (sInstance == null) return -1;
        return sInstance.TutorialStep;
    }

    /// <summary>
    /// The panel whose GameObject has this name ("Build", "Train", "Town", "Item", ...), shown or
    /// hidden; null when there is none.
    /// </summary>
    public static GUIPanel GetPanel(string name) {
        foreach (GUIPanel panel in sInstance.GetComponentsInChildren<GUIPanel>(true)) {
            if (panel.gameObject.name == name) {
                return panel;
            }
        }
        return null;
    }

    /// <summary>
    /// Shows the named panel and leaves the others as they are. Unknown names do nothing.
    /// </summary>
    public static void Show(string name) {
        GUIPanel panel = GetPanel(name);
        if (panel != null) {
            panel.Show();
        }
    }

    /// <summary>
    /// True when only the HUD is up: no other panel, message box or gold ticket dialog is active.
    /// Tutorial overlays and the debug panel don't count.
    /// </summary>
    public static bool IsDefaultPanelState() {
        if (GUIGameFace.sInstance == null || !GUIGameFace.sInstance.gameObject.active) return false;
        if (GUIDialog.MessageBoxes.Count > 0) return false;
        if (sInstance.GoldTicketDialog != null && sInstance.GoldTicketDialog.gameObject.active) return false;

        foreach (GUIPanel panel in sInstance.GetComponentsInChildren<GUIPanel>(true)) {
            if (panel is GUIGameFace || panel is GUIQuestTutorial || panel is GUITutorialPanel
                || panel is GUITutorialDialogStep || panel is GUIDebug) {
                continue;
            }
            if (panel.gameObject.active) return false;
        }
        return true;
    }
}
