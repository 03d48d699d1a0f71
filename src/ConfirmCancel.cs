using UnityEngine;

// helper script in the code to bring up generic confirm / cancel window

public static class ConfirmCancel 
{
	public static void CreateConfirmCancelDialog( string headerText, string label1string, string label2string, 
                                                  GameObject target )
	{
		// Without an active dialog object of this name the request is dropped silently.
		GameObject gDialog = GameObject.Find("GenericConfirmCancelGroup");
		if (null == gDialog)
		{
			return;
		}
		// The target is set first, so later handlers already know who gets the reply.
		gDialog.BroadcastMessage("SetTarget", target);
		gDialog.BroadcastMessage("SetHeaderText", headerText);
		gDialog.BroadcastMessage("SetLabel1Text", label1string);
		gDialog.BroadcastMessage("SetLabel2Text", label2string);
	}
}
