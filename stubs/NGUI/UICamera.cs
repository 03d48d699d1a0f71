// Stand-in for NGUI's UICamera: on the GUI camera, it hands a touch that hits no GUI collider to
// UICamera.fallThrough as OnPress(bool) and OnDrag(Vector2), as NGUI does, and sends OnClick to a
// tapped object.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static GameObject fallThrough;
    public LayerMask eventReceiverMask = -1;
    bool pressing;
    Vector3 last;

    void Update()
    {
        if (Input.GetMouseButtonUp(0) && Engine.Tappable(Engine.TapTarget) != null) Engine.TapTarget.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        if (fallThrough == null) return;
        Vector3 pos = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            Camera cam = GetComponent<Camera>();
            pressing = cam == null || !Physics.Raycast(cam.ScreenPointToRay(pos), out hit, float.PositiveInfinity, eventReceiverMask);
            last = pos;
            if (pressing) fallThrough.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        }
        else if (pressing && Input.GetMouseButton(0) && pos != last)
        {
            fallThrough.SendMessage("OnDrag", (Vector2)(pos - last), SendMessageOptions.DontRequireReceiver);
            last = pos;
        }
        else if (pressing && Input.GetMouseButtonUp(0))
        {
            pressing = false;
            fallThrough.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        }
    }
}
