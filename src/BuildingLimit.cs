/*
 * Keeps a sprite or sprite-font label pinned to a world object. SetTraceObject binds the target,
 * points the renderer at the UI camera, parents the label under the icon pool and enables it. Each
 * Update then turns the target's position into main-camera viewport coordinates, adds the offset
 * and writes the result to ScreenPosition.
 */
using UnityEngine;

public class BuildingLimit : MonoBehaviour
{
    public Transform traceObject;
    public exViewportPosition ScreenPosition;
    public Vector2 DeltaViewPortPosition;
    public bool IsExSpriteFont;

    public void SetTraceObject(Transform aTraceObject)
    {
        traceObject = aTraceObject;
        if(IsExSpriteFont)
        {
            GetComponent<exSpriteFont>().renderCamera = EL_Singleton<GlobalObjects>.GetInstance().UICamera;
        }
        else
        {
            GetComponent<exSprite>().renderCamera = EL_Singleton<GlobalObjects>.GetInstance().UICamera;
        }
        transform.parent = GUIGameFace.sInstance.IconPool.transform;
        transform.localPosition = Vector3.forward * 200;
        this.enabled = true;
    }

    public void SetText(string iText)
    {
        GetComponent<exSpriteFont>().text = iText;
    }

    public void ToDestroy()
    {
        Destroy(gameObject);
    }

    public void Update()
    {
        // Unity's null check is also true once the target has been destroyed, so the label removes
        // itself along with it.
        if (traceObject == null)
        {
            enabled = false;
            Destroy(gameObject);
            return;
        }
        Vector3 posThroughCam = Camera.main.WorldToViewportPoint(traceObject.position);
        ScreenPosition.x = posThroughCam.x + DeltaViewPortPosition.x;
        ScreenPosition.y = posThroughCam.y + DeltaViewPortPosition.y;
    }
}
