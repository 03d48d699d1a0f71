/*
 * Marks a land tile with its LandType and whether it slopes.
 */
using UnityEngine;

public class LandInfo : MonoBehaviour {
	public LandType land;
	
	public bool IsSlope;
}
