using UnityEngine;

/// <summary>
/// Turns its object about the world up axis while enabled; a camera view point below it circles
/// the followed object. CameraControl enables only the one it is looking from.
/// </summary>
public class RotateAroundObject : MonoBehaviour
{
	// Degrees a second.
	public float speed = 10f;

	void Update()
	{
		transform.Rotate(0, speed * Time.deltaTime, 0, Space.World);
	}
}
