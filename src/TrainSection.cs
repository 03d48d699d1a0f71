using UnityEngine;

/// <summary>
/// One bone of a train: its distance back from the front bone, the gap to the next bone, and where
/// it and its look point sit on the rails.
/// </summary>
public class TrainSection
{
	public GameObject gameObject;
	public float distance;
	public float length;

	public IRoute currentRoute;
	public IRoute currentLookRoute;
	public float distanceInRoute;
	public float distanceInLookRoute;
}
