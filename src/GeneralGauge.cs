/*
 * Two gauge components that scale a sprite to a progress ratio and make the gauge follow a world
 * object on screen. A caller passes the target to SetTraceObject, which parents the gauge under a
 * UI object and enables it. Each frame Update maps the target's world position into viewport
 * coordinates. GeneralGauge destroys its own object once the target is gone, while GeneralGauge2
 * only disables itself and also shows the ratio as percent text.
 */
using UnityEngine;


public class GeneralGauge : MonoBehaviour {

	public exSprite GaugeValue;

	public Transform traceObject;
	public exViewportPosition ScreenPosition;
	public Vector3 screenPointDelta;
	
	public void Start () 
	{
	}

	/// <summary>
	/// Only the x scale changes, so 1 is a full bar and 0.5 is half width.
	/// </summary>
	public void SetRatio(float iRatio)
	{
		GaugeValue.scale = new Vector2(iRatio,1);
	}

	public void SetProgressValue(float iMax,float iValue)
	{
		// With 3 of 4 the ratio is 0.75; only 0/0 gives NaN, which falls back to a full bar.
		float lValue = iValue/iMax;	

		if(!float.IsNaN(lValue))
		{
			SetRatio(iValue/iMax);	
		}
		else
		{
			SetRatio(1);
		}
	}

	public void SetTraceObject(Transform aTraceObject)
	{
		traceObject = aTraceObject;                             
		// Needs an exSprite on this same object, drawn by the UI camera.
		GetComponent<exSprite>().renderCamera = GlobalObjects.GetInstance().UICamera;
		transform.parent = GUIGameFace.sInstance.IconPool.transform;
		transform.localPosition = Vector3.forward*1800;
		enabled = true;
	}
	
	void Update ()
	{
		if(traceObject == null)
		{
			enabled = false;
			// The target is gone, so the gauge removes itself along with it.
			GameObject.Destroy(gameObject);
			return;
		}

		Vector3 lScreenPoint = Camera.main.WorldToViewportPoint(traceObject.position);
		ScreenPosition.x = lScreenPoint.x;
		ScreenPosition.y = lScreenPoint.y;
	}
}

public class GeneralGauge2 : MonoBehaviour {
	
	public exSpriteBorder GaugeValue;
	
	public Transform traceObject;
	public exViewportPosition ScreenPosition;
	public exSpriteFont Percent;
	public Vector3 screenPointDelta;
	
	public void Start () 
	{
	}
	
	public void SetRatio(float iRatio)
	{
		GaugeValue.scale = new Vector2(iRatio,1);
	}
	
	public void SetProgressValue(float iMax,float iValue)
	{
		float lValue = iValue/iMax;	
		// Set before the NaN check, so 0/0 also shows its text; for 0.75, "P" gives about 75.00 %
		// under the current culture's format.
		Percent.text = lValue.ToString("P");
		
		if(!float.IsNaN(lValue))
		{
			SetRatio(lValue);	
		}
		else
		{
			SetRatio(1);
		}
	}
	
	public void SetTraceObject(Transform aTraceObject)
	{
		traceObject = aTraceObject;                             
		GetComponent<exSprite>().renderCamera = GlobalObjects.GetInstance().UICamera;
		transform.parent = GlobalObjects.GetInstance().UICamera.transform;
		transform.localPosition = Vector3.forward*2000;
		enabled = true;
	}
	
	void Update ()
	{
		if(traceObject == null)
		{
			enabled = false;
			// Unlike GeneralGauge, the object stays in place; it is only disabled.
			return;
		}
		
		Vector3 lScreenPoint = Camera.main.WorldToViewportPoint(traceObject.position);
		ScreenPosition.x = lScreenPoint.x;
		ScreenPosition.y = lScreenPoint.y;
	}
}
