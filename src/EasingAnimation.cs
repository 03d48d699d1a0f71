/*
 * Declares a callback delegate that takes a GUIDialog.GUIDialogButton value.
 */
using UnityEngine;

public delegate void GUIDialogCallback( GUIDialog.GUIDialogButton button );
