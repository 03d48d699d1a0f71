// Stand-in for ex2D's exViewportPosition: places its object at viewport point (x, y) of its camera, keeping its depth.
using UnityEngine;

public class exViewportPosition : MonoBehaviour
{
    // When unset, the camera of the sprite or label on the same object, else the main camera.
    public Camera renderCamera;

    float _x;
    float _y;

    public float x
    {
        get { return _x; }
        set { _x = value; if (enabled) Place(); }
    }

    public float y
    {
        get { return _y; }
        set { _y = value; if (enabled) Place(); }
    }

    void Update()
    {
        Place();
    }

    void Place()
    {
        Camera cam = renderCamera;
        if (cam == null)
        {
            exPlane plane = GetComponent<exPlane>();
            if (plane != null) cam = plane.renderCamera;
        }
        if (cam == null) cam = Camera.main;
        if (cam == null) return;
        float depth = cam.WorldToViewportPoint(transform.position).z;
        transform.position = cam.ViewportToWorldPoint(new Vector3(_x, _y, depth));
    }
}
