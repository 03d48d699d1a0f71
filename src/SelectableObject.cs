using UnityEngine;

/// <summary>
/// On the child "SelectableObject" of a station or train: what the camera follows. Its collider is
/// what taps hit.
/// </summary>
public class SelectableObject : MonoBehaviour
{
	/// <summary>
	/// The older name of the SelectableObjectType values, as GameInputManager2 compares them.
	/// </summary>
	public static class Type
	{
		public const SelectableObjectType STATION = SelectableObjectType.Station;
	}

	public SelectableObjectType type;

	// The camera's view points, each one level below an object that may carry RotateAroundObject.
	public GameObject[] cameraViewObjects;

	public GameObject[] getCameraViewObjects()
	{
		return cameraViewObjects;
	}
}
