/*
 * A screen-space icon that follows a world object: each frame, Update projects traceObject through
 * Camera.main into viewport coordinates, adds DeltaViewPortPosition and writes the result into
 * ScreenPosition. SetTraceObject must be called first to parent the icon under the pool and set
 * the sprite's render camera. Pressed and ShowLabel both end in ToDestroy.
 */
using UnityEngine;

public class IconStationMoney : MonoBehaviour
{
	public Transform traceObject = null;
	public exViewportPosition ScreenPosition;
	public Vector2 DeltaViewPortPosition = Vector2.zero;

	public bool IsExSpriteFont = false;

	public Collider stationCollider = null;
	

	public Vector3[] DollerIconPositions;
	public GameObject DollerIconPrefab;

	public float ZIndex = 0;

	public bool FixedInScreen;
	private bool mIsEmitted = false;

	// Use this for initialization
	void Start ()
	{
		iTween.ScaleTo (gameObject, iTween.Hash (
			"scale", Vector3.one,
			"easetype", iTween.EaseType.easeInOutBack,
			"time", 0.5f));
	}
	
	public void SetTraceObject(Transform aTraceObject)
	{
		SetTraceObjectWithPoolObject (aTraceObject, GUIGameFace.sInstance.IconPool.transform);
		Vector3 position = transform.localPosition;
		// This overrides the z of 200 that SetTraceObjectWithPoolObject just set.
		position.z = ZIndex;
		transform.localPosition = position;
	}

	public void SetTraceObjectWithPoolObject(Transform aTraceObject , Transform aPoolObject) 
	{

		traceObject = aTraceObject;
		if(IsExSpriteFont)
		{
			GetComponent<exSpriteFont>().renderCamera = GlobalObjects.GetInstance().UICamera;
		}
		else
		{
			GetComponent<exSprite>().renderCamera = GlobalObjects.GetInstance().UICamera;
		}
		transform.parent = aPoolObject;

		transform.localPosition = Vector3.forward * 200;
		enabled = true;

	}

	public void SetPoolObject(Transform aPoolObject) 
	{
		transform.parent = aPoolObject;
	}

	public void Hide()
	{
		gameObject.SetActiveRecursively(false);
	}

	public void Pressed()
	{
		GetComponent<Collider>().enabled = false;

		EmitDollerIcon ();

		iTween.ScaleTo (gameObject, iTween.Hash ("scale", Vector3.zero,
			"oncompletetarget", gameObject,
			"oncomplete", "ToDestroy"
			));
	}

	public void ShowLabel()
	{
		iTween.PunchScale (gameObject, Vector3.one * 1.2f, 0.5f);
		// PostShowLabel starts at 0.3 s, before the 0.5 s punch has finished.
		Invoke ("PostShowLabel", 0.3f);
	}

	public void PostShowLabel()
	{
		// Turning this off keeps the viewport positioning from resetting the upward MoveBy.
		GetComponent<exViewportPosition> ().enabled = false;
		iTween.MoveBy (gameObject, iTween.Hash (
			"y", 60,
			"time", 1.0f,
			"easetype", iTween.EaseType.bounce,
			"oncompletetarget", gameObject,
			"oncomplete", "ToDestroy"
			));
	}

	public void EmitDollerIcon()
	{
		// Pressing more than once still spawns only one set of icons.
		if(mIsEmitted)
		{
			return;
		}
		mIsEmitted = true;

		// DollerIconPositions is read at indexes 0 to 5, so it needs at least six entries.
		for(int i = 0 ; i < 6 ; ++i)
		{
			GameObject newObject = 
				((GameObject)Instantiate(DollerIconPrefab, transform.position + Vector3.back, Quaternion.identity));
			newObject.SendMessage("SetPosition",DollerIconPositions[i]);

		}
	}

	public void ToDestroy()
	{
		Destroy (gameObject);
	}

	// Update is called once per frame
	public void Update ()
	{
		// Once the traced object is destroyed, the icon removes itself.
		if(traceObject == null)
		{
			enabled = false;
			Destroy(gameObject);
			return;
		}

		Vector3 viewportPoint = Camera.main.WorldToViewportPoint (traceObject.position);

		ScreenPosition.x = viewportPoint.x +  DeltaViewPortPosition.x;
		ScreenPosition.y = viewportPoint.y +  DeltaViewPortPosition.y;
		if(FixedInScreen)
		{
			// The clamp keeps the icon on screen; for example, a viewport x of 1.3 becomes 0.9.
			ScreenPosition.x = Mathf.Clamp(ScreenPosition.x , 0.1f , 0.9f);
			ScreenPosition.y = Mathf.Clamp(ScreenPosition.y , 0.1f , 0.9f);
			// The angle is taken from the origin to the clamped point, plus 90 degrees. For
			// example, (0.9, 0.9) gives 45 + 90 = 135 degrees.
			float angle = Mathf.Atan2(ScreenPosition.y , ScreenPosition.x) * Mathf.Rad2Deg + 90;
			transform.rotation = Quaternion.Euler(new Vector3(0 , 0 , angle));
		}
	}
}
