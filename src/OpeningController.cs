/*
 * Plays the intro. The main camera flies along the iTween path named Opening over OpeningTime
 * seconds, while the background fades from opaque black to clear over 5 seconds. After
 * StartButtonShowTime, the start button and logo scale in. Pressing the button restores game
 * input, the normal camera mode and the game HUD, starts the tutorial and destroys this object.
 * Game input and the HUD stay off from Start until that press.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OpeningController : GUIPanel
{
	public Camera OpeningCamera;
	public float StartButtonShowTime = 60.0f;
	public float OpeningTime = 60.0f;
	public iTweenPath PathCamera;
	public GameObject StartButton;
	public GameObject MainLogo;
	public GameObject BackgroundImage;
	
	// Use this for initialization
	void Start () {
		GameInputManager2.sInstance.enabled = false;
		
		OpeningCamera = Camera.mainCamera;
		OpeningCamera.GetComponent<CameraControl>().SetFreeCameraMode(true);
		
		// Placed on the path's first point beforehand, since movetopath is false and the tween
		// will not glide onto the path itself.
		OpeningCamera.transform.position = iTweenPath.GetPath("Opening")[0];
		OpeningCamera.near = 0.5f;
		
		StartButton.active = false;
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(false);
	
		iTween.MoveTo(OpeningCamera.gameObject, iTween.Hash(
			"path", iTweenPath.GetPath("Opening"),
			"movetopath", false,
			"orienttopath" , true,
			"time" , OpeningTime,
			"easetype" , iTween.EaseType.easeInOutQuad
		));
		
		StartCoroutine(FinishedMove());
		
		StartButton.GetComponent<exSprite>().renderCamera = EL_Singleton<GlobalObjects>.GetInstance().UICamera;
		MainLogo.GetComponent<exSprite>().renderCamera = EL_Singleton<GlobalObjects>.GetInstance().UICamera;
		// iTween calls OnColorUpdate by name each frame with the interpolated color.
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", new Color(0,0,0,1),
			"to", new Color(0,0,0,0),
			"time", 5.0f,
			"onupdate", "OnColorUpdate"
		));
		
		
		
	}
	
	public void OnColorUpdate(Color color)
	{
		BackgroundImage.GetComponent<exSprite>().color = color;
	}
	
	public IEnumerator FinishedMove()
	{
		// Both default times are 60 seconds, so the button appears as the flight ends unless
		// either value is changed.
		yield return new WaitForSeconds(StartButtonShowTime);
		EL_Singleton<GlobalObjects>.GetInstance().UICamera.far = 4000.0f;
		StartButton.active = true;
		iTween.ScaleTo( StartButton , iTween.Hash(
				"scale" , Vector3.one ,
				"time" , 1.0f ,
				"easetype" , iTween.EaseType.easeInOutBack )
		);
		
		iTween.ScaleTo( MainLogo , iTween.Hash(
				"scale" , Vector3.one ,
				"time" , 1.0f ,
				"easetype" , iTween.EaseType.easeInOutBack )
		);
		
		
	}
	
	
	public override void OnButtonPressed( Transform iTransform )
	{
		base.OnButtonPressed( iTransform );
		
		if( iTransform.name == "StartButton" )
		{
			GameInputManager2.sInstance.enabled = true;
			// Stops the camera tween before free camera mode is turned off and the HUD returns.
			iTween.Stop(OpeningCamera.gameObject);
			OpeningCamera.GetComponent<CameraControl>().SetFreeCameraMode(false);
			GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
			Level01GlobalRules.sInstance.StartTutorial();
			Destroy(this.gameObject);
		}
	}
}
