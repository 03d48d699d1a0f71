using UnityEngine;

/// <summary>
/// On every station prefab. The track layout values are inspector data handed to the Station
/// constructor; the city and station are set when the station is placed.
/// </summary>
public class StationRules : MonoBehaviour
{
	public float height;
	public int exits;
	public float routeOffset;
	public float trackSpacing;
	public float exitDistance;

	public CityControllerRules connectedCity;
	public Station connectedStation;
}
