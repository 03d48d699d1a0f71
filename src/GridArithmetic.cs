using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Static helpers between world positions and grid cells of 10 by 5 by 10 units.
/// </summary>
public class GridArithmetic
{
    private static int cellSizeX = 10;
    private static int cellSizeY = 5;
    private static int cellSizeZ = 10;

    private static Dictionary<Vector2, float> heightCache;

    public static Vector3 GetGridFromLocation(Vector3 location){

        Vector3 gridLocVect3 = new Vector3();

        // Floor sends negative positions to the cell below: x = 25 gives 2, x = -3 gives -1.
        gridLocVect3.x = Mathf.Floor(location.x / cellSizeX);
        gridLocVect3.y = Mathf.Floor(location.y / cellSizeY); //basement, so 0.. 1.. 2.. up
        // Levels below ground clamp to 0: y = -7 floors to -2 and becomes 0.
        if (gridLocVect3.y < 0){

            gridLocVect3.y = 0;

        }
        gridLocVect3.z = Mathf.Floor(location.z / cellSizeZ);

        return (gridLocVect3);
    }

    //return the centre of the grid square
    public static Vector3 GetLocationFromGrid(Vector3 gridLocation){

        Vector3 realLocation;

        // cellSizeX/2 is integer division, 5, so grid x = 3 gives 35, the cell centre.
        realLocation.x = gridLocation.x * cellSizeX + (cellSizeX/2);
        realLocation.z = gridLocation.z * cellSizeZ + (cellSizeZ/2);
        realLocation.y = gridLocation.y * cellSizeY;
        // The terrain hit replaces the whole vector, so the grid level's y is discarded; a miss
        // gives (-1,-1,-1).
        return GetMapHeightAtLocation(realLocation);
    }

    //NB legacy garbage may appear and behave differently if cached
    //returns Vector3(-1,-1,-1) if error
    public static Vector3 GetMapHeightAtLocation(Vector3 loc)
    {
        //cache
        if (heightCache == null)
        {
            heightCache = new Dictionary<Vector2, float>();
        }

        // The key is the exact float x and z, so only identical positions hit the cache.
        Vector2 xz = new Vector2(loc.x, loc.z);
        if (heightCache.ContainsKey(xz))
        {
            return new Vector3(loc.x, heightCache[xz], loc.z);
        }

        // Layer 8 is the map; the ray starts at height 1600 and reaches 2000 down, covering
        // heights from -400 to 1600.
        int layerMask = 1 << 8;
        RaycastHit hit;
        Vector3 rayOrigin = new Vector3(loc.x, 1600, loc.z);
        if (Physics.Raycast(rayOrigin, -Vector3.up, out hit, 2000, layerMask))
        {
            // The result sits 0.1 above the hit point, and the cached y includes this offset.
            Vector3 normalRes = new Vector3(0, 0.1f, 0);
            normalRes += (hit.point);
            // Over 1000 entries the whole cache is cleared at once.
            if (heightCache.Keys.Count > 1000)
            {
                heightCache.Clear();
            }
            heightCache[xz] = normalRes.y;
            return (normalRes);
        }
        else
        {
            return (new Vector3(-1, -1, -1));
        }
    }

	//so named because buildings require two dimensions and despite tiles being representated literally as coloured squares
    //we will refer to them as squares
    public static List<Vector3> ProcessSquares(Vector3 buildingGridSize, Vector3 botLeftSquare){

        //try to sort ffast numbers to the botLeft

        List<Vector3> processList = new List<Vector3>();
        Vector3 square = botLeftSquare;
        // x runs outer and z inner: size (2,_,3) from (0,0,0) gives (0,0),(0,1),(0,2),(1,0)...
        // with y always that of botLeftSquare.
        for (int x = 0; x < buildingGridSize.x; x++){
            square.z = botLeftSquare.z;
            square.x = botLeftSquare.x + x;
            for (int z = 0; z < buildingGridSize.z; z++){
                square.z = botLeftSquare.z + z;
                processList.Add(square);
            }
        }
        return (processList);
    }
	
	//NB legacy garbage may appear and behave differently if cached
	//returns Vector3(-1,-1,-1) if error
	public static Vector3 ScreenCoordsToMapCoords(Vector3 screenCoords){
		
		int layerMask = (1 << 8); //this is the map

		Ray ray;
		ray = Camera.main.ScreenPointToRay (screenCoords);
		
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 5000, layerMask ))
		{
			return (hit.point);
		}else{
			return (new Vector3(-1,-1,-1));
		}
	}

    public static Vector3 CentreScreenMapCoords(){

		//locate point
		Vector3 result;
        Camera cam = Camera.main;
        Vector3 screenCoords = new Vector3(cam.pixelWidth / 2, cam.pixelHeight / 2, cam.nearClipPlane);
		result = ScreenCoordsToMapCoords(screenCoords);

		if (result != new Vector3(-1, -1, -1)) {
			return (result);
        }
        else
        {
			return (new Vector3(-1,-1,-1));
        }

	}

	public static Vector3 CentreScreenGridLoc(){
	
		//locate point
		Vector3 mapcoords = CentreScreenMapCoords();
		// A miss arrives as (-1,-1,-1) and comes out as grid (-1,0,-1).
		return GetGridFromLocation (mapcoords);
	}
}
