using UnityEngine;

public class ArtGlobals
{
	public static float DAY_LENGTH = 800; // assuming only 1/24 of our day cycle is used for daytime activities
	public static float CURRENT_TIME = 400; // same as above
	
	public static float MORNING_START = 0.18f;
	public static float MORNING_MID = 0.27f;
	public static float DAY_START = 0.33f;
	public static float EVENING_START = 0.75f;
	public static float EVENING_MID = 0.85f;
	public static float NIGHT_START = 0.95f;
	
	// Actually the seafloor height
	public static float SurfaceHeight = 190f;

	/// <summary>
	/// Casts straight down from y = 2000 at loc's X and Z. It returns the hit lifted 0.1 up, or
	/// (-1,-1,-1) on a miss or a slope whose normal y is under 0.99, about 8 degrees off flat.
	/// </summary>
	public static Vector3 getMapHeightAtLocation( Vector3 loc )
	{
		RaycastHit hit;
		if (Physics.Raycast(new Vector3(loc.x, 2000, loc.z), -Vector3.up, out hit) )
		{
			// Don't return results on near vertical surfaces like the sides of a road...
			if ( hit.normal.y < 0.99f )
				return new Vector3(-1,-1,-1);
			return hit.point + new Vector3(0,0.1f,0);
		}
		return new Vector3(-1,-1,-1);
	}

	/// <summary>
	/// Same cast and 0.1 lift as above, but it takes the hit at any slope. A miss still gives
	/// (-1,-1,-1).
	/// </summary>
	public static Vector3 getMapHeightAtLocationAnyAngle( Vector3 loc )
	{
		RaycastHit hit;
		if (Physics.Raycast(new Vector3(loc.x, 2000, loc.z), -Vector3.up, out hit) )
		{
			return hit.point + new Vector3(0,0.1f,0);
		}
		return new Vector3(-1,-1,-1);
	}

	// Clear trees in an XZWH format...
	public static void ClearTrees( Vector4 area )
	{
	}
	
	/// <summary>
	/// A miss gives (0,0). Unity fills textureCoord only for mesh colliders, so other hits also
	/// read as zero.
	/// </summary>
	public static Vector2 getMapUVAtLocation( Vector3 loc )
	{
		RaycastHit hit;
		if (Physics.Raycast(new Vector3(loc.x, 2000, loc.z), -Vector3.up, out hit) )
		{
			return hit.textureCoord;
		}
		return new Vector2(0,0);
	}
}
