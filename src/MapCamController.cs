/*
 * Lets the player pan the main camera by dragging on a map view. Update treats a single touch or
 * the left mouse button as one gesture, with the mouse taking priority. A press near the GUI
 * camera's world origin enables dragging, and each drag frame sets the main camera's x and z.
 * Enable and Disable switch the script, its camera, the map marker and the cities' range beacons
 * together. LateUpdate keeps the marker above the main camera.
 */
using System;
using UnityEngine;

/// <summary>
/// This class controls the camera pan function of the map.
/// </summary>
public class MapCamController : MonoBehaviour{
	/// <summary>
	/// Added to the main camera position in LateUpdate, so by default the marker sits 700 units
	/// above it.
	/// </summary>
	public Vector3 Offset = new Vector3(0, 700, 0);
	public int a;
	public GameObject MapMarker;
	
	/// <summary>
	/// The sInstance.
	/// </summary>
	public static MapCamController sInstance;
	
	void Awake(){
		sInstance = this;
	}
	
	void Start(){
		Disable();
	}
	
	public bool IsMovable = false;
	public bool canmove = false;
	
	public void Update(){
		if(!IsMovable)
			return;
		
		TouchPhase phase = TouchPhase.Stationary;
		Vector2 pos = Vector2.zero;
		
		if(Input.touchCount==1)
		{
			phase = Input.GetTouch(0).phase;
			pos = Input.GetTouch(0).position;			
		}
		if(Input.GetMouseButtonDown(0))
		{
			phase = TouchPhase.Began;
			pos = Input.mousePosition;
		}else if(Input.GetMouseButtonUp(0))
		{
			phase = TouchPhase.Ended;			
			pos = Input.mousePosition;		
		}else if(Input.GetMouseButton(0))
		{
			phase = TouchPhase.Moved;
			pos = Input.mousePosition;
		}
		
		switch(phase)
		{
		case TouchPhase.Began:
			Vector3 target = GUIPanelManager.sInstance.GUICamera.ScreenToWorldPoint(pos);
			// Dragging only starts when the press lands within 150 world units of the origin as
			// seen by the GUI camera.
			if(Vector2.Distance(new Vector2(0, 0), target) < 150)
			{
				canmove = true;
				
			}
			break;
		case TouchPhase.Moved:
			if(canmove)
			{
				
				// Samples a point 100 pixels above the finger, clamps its offset from the origin
				// to length 150, and scales it by 4600/300. For example, a point at (150, 0) or
				// beyond gives camera x = 150/300*4600 = 2300.
				Vector3 center = GUIPanelManager.sInstance.GUICamera.ScreenToWorldPoint(pos+Vector2.up*100);
				Vector2 norm = new Vector2(0, 0) - new Vector2(center.x, center.y); 
				norm.Normalize();
				float dis = Mathf.Min(Vector2.Distance(new Vector2(0, 0), center), 150);
				
				Vector2 result = new Vector2(0, 0) + norm*(-1*dis);
				
				Camera.mainCamera.transform.position = new Vector3( result.x/300*4600,Camera.mainCamera.transform.position.y, result.y/300*4600);
			}
			break;
		// Stationary, Ended and no-input frames all clear canmove, ending the drag.
		default:
			canmove = false;
			break;
		}
	}

	/// <summary>
	/// Disable this script and game object.
	/// </summary>
	public void Disable(){
		if(IsMovable){
			EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.camera);
		}
		MapMarker.active = false;
		enabled = false;
		camera.enabled = false;
		IsMovable = false;
		foreach(GameObject city in Level01GlobalRules.sInstance.cityControllerArr){
			city.GetComponent<CityControllerRules>().rangeBeacon.active = false;
		}
	}
		
		/// <summary>
		/// Enable the specified this script and game object.
		/// </summary>
		/// <param name="showBeacons">If true, show beacons.</param>
		public void Enable(bool showBeacons){
			if(IsMovable){
				EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
			}
			MapMarker.active = true;
			enabled = true;
			camera.enabled = true;
			
			if(showBeacons){
				foreach(GameObject city in Level01GlobalRules.sInstance.cityControllerArr){
					city.GetComponent<CityControllerRules>().rangeBeacon.active = true;
				}
			}
		}
			
				/// <summary>
				/// Keeps the map marker above the main camera.
				/// </summary>
				public void LateUpdate(){
					MapMarker.transform.position = Camera.main.transform.position + Offset;
				}
}
