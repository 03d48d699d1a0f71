/*
 * Builds message dialogs from the Prefab/Dialog resource and keeps the open ones in a static list,
 * which sets how each new one is stacked. The short Show overloads forward to the four-argument
 * one with autoDestroy true. OnButtonPressed maps the pressed element to a GUIDialogButton and
 * passes Yes, No or OK to Callback. When autoDestroy is set, it then removes and destroys the
 * dialog.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GUIDialog : GUIController {
    public enum GUIDialogButton {
        None,
        Panel,
        Yes,
        No,
        YesNo,
        OK,
        GET
    }

    public GUIDialogCallback Callback;
    public SysFontText Title;
    public exSpriteFont Message;

    public GameObject ButtonYes;
    public GameObject ButtonNo;
    public GameObject ButtonOk;

    private bool mAutoDestroy;

    public static List<GUIDialog> MessageBoxes = new List<GUIDialog>();

    public bool Visible { 
        get { return gameObject.active; }
    }

    public static GUIDialog Show(string title, string message, GUIDialogButton button) {
        return Show(title, message, button, true);
    }

    public static GUIDialog Show(string message, GUIDialogButton button) {
        return Show(string.Empty, message, button, true);
    }

    public static GUIDialog Show(string title, string message, GUIDialogButton button, bool autoDestroy) {
        GameObject go = Object.Instantiate(Resources.Load("Prefab/Dialog")) as GameObject;
        GUIDialog dialog = go.GetComponent<GUIDialog>();
        // Only OK mode hides Yes and No. For any other value, just OK is hidden, and Yes and No
        // keep the prefab's state.
        if (button == GUIDialogButton.OK) {
            dialog.ButtonOk.SetActiveRecursively(true);
            dialog.ButtonYes.SetActiveRecursively(false);
            dialog.ButtonNo.SetActiveRecursively(false);
        } else {
            dialog.ButtonOk.SetActiveRecursively(false);
        }

        MessageBoxes.Add(dialog);
        dialog.Title.Text = title;
        dialog.Message.text = message;
        dialog.mAutoDestroy = autoDestroy;
        dialog.transform.parent = GUIPanelManager.sInstance.GUICamera.transform;
        // Depth is the camera's z plus 200 minus 10 per open dialog. With the camera at z 0, the
        // first dialog sits at 190 and the second at 180.
        dialog.transform.position = Vector3.up * 80.0f + Vector3.forward * (GUIPanelManager.sInstance.GUICamera.transform.position.z + 200.0f - MessageBoxes.Count * 10);

        return dialog;
    }

    public override void OnButtonPressed(Transform target) {
        // All three button sprites are reset to white before the press is resolved.
        ButtonYes.GetComponent<exSprite>().color = Color.white;
        ButtonNo.GetComponent<exSprite>().color = Color.white;
        ButtonOk.GetComponent<exSprite>().color = Color.white;

        // Names are tested in the order Yes, No, OK, then the dialog itself. Panel and None fall
        // through the switch, so nothing happens for them.
        GUIDialogButton action = GUIDialogButton.None;
        if (target.name == ButtonYes.name) {
            action = GUIDialogButton.Yes;
        } else if (target.name == ButtonNo.name) {
            action = GUIDialogButton.No;
        } else if (target.name == ButtonOk.name) {
            action = GUIDialogButton.OK;
        }else if (target.name == name) {
            action = GUIDialogButton.Panel;
        }

        switch (action) {
            case GUIDialogButton.Yes:
            case GUIDialogButton.No:
            case GUIDialogButton.OK:
                if(Callback != null) {
                    Callback(action);
                }
                // Without autoDestroy, the dialog stays in MessageBoxes and on screen, and nothing
                // here removes it.
                if(mAutoDestroy) {
                    MessageBoxes.Remove(this);
                    Destroy(gameObject);
                }

                break;
        }
    }

    /// <summary>
    /// The empty override means Escape does nothing on this dialog.
    /// </summary>
    public override void OnEscape() {
    }
}
