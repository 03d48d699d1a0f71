/*
 * Keeps a rigidbody-driven camera between MinHeight and MaxHeight. Pinch events subscribed in
 * OnEnable change its vertical velocity, and Update snaps it back when physics carries it past
 * either bound.
 */
using UnityEngine;

public class CameraHeightController : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so the last instance to wake is the one other code reaches.
	/// </summary>
	public static CameraHeightController sInstance;

	public float MaxHeight 	= 450;
	public float MinHeight		= 40;
	
	void Awake()
	{
		sInstance = this;
	}


	// Use this for initialization
	void Start () {
		
	}
	
	void OnEnable () 
	{
        FingerGestures.OnPinchMove += MyFingerGestures_OnPinch;
		
	}
	
		
	void OnDisable ()
	{
		 FingerGestures.OnPinchMove -= MyFingerGestures_OnPinch;
	}
	// Update is called once per frame
	void Update ()
	{
			IsScaling();
	
		
		if(transform.position.y < MinHeight)
		{		
			// Clamping also sets x and z to 0 and stops all motion.
			transform.position = new Vector3(0, MinHeight, 0);
			rigidbody.velocity = new Vector3(0,0,0);
		}
		if(transform.position.y > MaxHeight)
		{
			transform.position = new Vector3(0, MaxHeight, 0);
			rigidbody.velocity = new Vector3(0,0,0);
		}
	}
	
	void MyFingerGestures_OnPinch( Vector2 pos1, Vector2 pos2, float delta )
	{
		if( !( 
			GameInputManager2.sInstance.inputReciever == InputRecievers.defaultState ||
               GameInputManager2.sInstance.inputReciever == InputRecievers.camera	||
               GameInputManager2.sInstance.inputReciever == InputRecievers.routeManager||
                GameInputManager2.sInstance.inputReciever == InputRecievers.deleteHandler))
		{
			return;
		} 
		// A positive delta lowers the camera, e.g. delta 3 subtracts 6 from the y velocity.
		rigidbody.velocity = rigidbody.velocity - new Vector3(0,delta*2,0);
	}
	
	public bool IsScaling()
	{
        if (Input.touchCount > 1)
            return true;
        else

            return false;
	}
	
}
