/*
 * Fills a named alert panel in the scene by broadcasting the header, label texts and, optionally,
 * a reply target and reply integer to its components. If no object with that name is found, the
 * call does nothing.
 */
using UnityEngine;

public static class AlertDialog {

	public static void CreateAlertDialog(string headerText, string label1string, string label2string, GameObject target, int replyInt) {
		GameObject obj = GameObject.Find("GenericAlertGroup"); 
		if (obj == null)
			return;
		obj.BroadcastMessage("SetTarget", target);
		obj.BroadcastMessage("SetHeaderText", headerText);
		obj.BroadcastMessage("SetLabel1Text", label1string);
		obj.BroadcastMessage("SetLabel2Text", label2string);
		obj.BroadcastMessage("SetReplyInt", replyInt);
	}
	
	/// <summary>
	/// This overload sends no target and no reply integer to the panel.
	/// </summary>
	public static void CreateAlertDialog(string headerText, string label1string, string label2string) {
		GameObject obj = GameObject.Find("GenericAlertGroup"); 
		if (obj == null)
			return;
		obj.BroadcastMessage("SetHeaderText", headerText);
		obj.BroadcastMessage("SetLabel1Text", label1string);
		obj.BroadcastMessage("SetLabel2Text", label2string);
	}	
	
	public static void CreateAlertDialogLarge(string headerText, string label1string, string label2string, GameObject target, int replyInt) {
		GameObject obj = GameObject.Find("GenericAlertGroupLarge"); 
		if (obj == null)
			return;
		// Only this SetTarget broadcast may reach no receiver; Unity logs an error for any other
		// broadcast that no component handles.
		obj.BroadcastMessage("SetTarget", target, SendMessageOptions.DontRequireReceiver);
		obj.BroadcastMessage("SetHeaderText", headerText);
		obj.BroadcastMessage("SetLabel1Text", label1string);
		obj.BroadcastMessage("SetLabel2Text", label2string);
		obj.BroadcastMessage("SetReplyInt", replyInt);
	}
}
