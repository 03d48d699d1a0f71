/*
 * Guides the player to select two station points: each frame it moves pointer fingers onto
 * unselected station gizmos, shows the matching prompt and reveals OK once two are selected.
 */
using UnityEngine;
public class TutorialStep13 : MonoBehaviour
{
	public GameObject Finger1;
	public GameObject Finger2;
	public GameObject ButtonOK;
	public GameObject FingerOK;
	public GameObject MessageBox;
	public string Message1;
	public string Message2;
	public exSpriteFont Message;
	// Use this for initialization
	void Start ()
	{
		// Prompts are looked up by key once, when the step starts.
		Message1 = GameString.GetString("Select_first_point");
		Message2 = GameString.GetString("Select_last_point");
		GUITutorialPanel.sInstance.cameraControl.SetCameraHeight(610);
		GUITutorialPanel.sInstance.cameraControl.transform.position = new Vector3(180,560,-720);
	}
	
	// Update is called once per frame
	void Update ()
	{
		bool hasOne = false;
		int selectedCount = 0;
		foreach(GameObject gizmoObject in RouteManager.sInstance._stationGizmos)
		{
			GizmoControl gizmo = gizmoObject.GetComponent<GizmoControl>();
			StationRailNode node = (StationRailNode)gizmo.GetTarget();
			// Gizmos whose node has no route are hidden; of the rest, the first gets Finger1 and
			// each later one moves Finger2, so Finger2 ends on the last of them.
			if(node.Route != null)
			{
				if(!hasOne)
				{
					hasOne = true;
					Finger1.transform.position = gizmoObject.transform.position;
					Finger1.SetActiveRecursively(!gizmo._selected);	
				}
				else
				{
					Finger2.transform.position = gizmoObject.transform.position;
					Finger2.SetActiveRecursively(!gizmo._selected);	
				}
				if(gizmo._selected)
				{
					selectedCount++;
				}
			}
			else{
				gizmoObject.SetActiveRecursively(false);	
			}
		}
		// The prompt asks for the first point when none is selected and the last point when one
		// is, and it is hidden at two or more.
		if(selectedCount == 0)
		{
			MessageBox.SetActiveRecursively(true);
			Message.text = Message1;
		}
		else if(selectedCount == 1)
		{
			MessageBox.SetActiveRecursively(true);
			Message.text = Message2;
		}
		else{
			MessageBox.SetActiveRecursively(false);
		}
		// OK and its pointer finger show together, once both points are selected.
		ButtonOK.SetActiveRecursively(selectedCount == 2);
		FingerOK.SetActiveRecursively(selectedCount == 2);
	}
}
