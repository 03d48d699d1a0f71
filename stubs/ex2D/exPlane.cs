// Stand-in for ex2D's exPlane: the base of the drawn ex2D components; keeps the camera they draw for.
using UnityEngine;

public class exPlane : MonoBehaviour
{
    public Camera renderCamera;
}
