// Stand-in for ex2D's exClipping (clips child sprites to a rectangle): a blank component, required by ExClippingHelper.
using UnityEngine;

public class exClipping : MonoBehaviour
{
}
