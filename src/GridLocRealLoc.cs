using UnityEngine;

//stores two representations of a location, grid and real, and also allows conversion of either into the other when requested
//speeds up a lot of processing where a grid loc is required but almost never stored
public class GridLocRealLoc{

    //stores both, with the real always being the centre of that grid where possible
    private Vector3 gridLoc;
    /// <summary>
    /// (-1,-1,-1) marks a real location not yet computed.
    /// </summary>
    private Vector3 realLoc = new Vector3(-1, -1, -1);
    private Vector3 realLocGridCentre = new Vector3(-1, -1, -1);

    //type specifies which is being passed in. The other one is calculated when needed...
    //vect3 will be assigned correctly as a bottom left of the grid, and a bottom centre in the case of the two sub-types of the location
    public GridLocRealLoc(Vector3 vect3, GridLocRealLocType type)
    {
        switch (type)
        {
            case GridLocRealLocType.GridLoc:
                // Only the grid is stored; both real locations are computed on first read.
                gridLoc = vect3;
            break;
            case GridLocRealLocType.RealLoc:
                // realLocGridCentre stays unset and is derived from the grid cell on first read.
                realLoc = vect3;
                gridLoc = GridArithmetic.GetGridFromLocation(realLoc);
                break;
            case GridLocRealLocType.RealLocGridCentre:
                // The given vector is taken to be the cell centre already, so it fills both.
                realLoc = vect3;
                realLocGridCentre = vect3;
                gridLoc = GridArithmetic.GetGridFromLocation(realLoc);
                break;
        }
    }

    //these getters check on each access whether relevant uncalculated data exists, and if so calculates on the fly

    public Vector3 GridLoc
    {
        get { return gridLoc; }
    }
    public Vector3 RealLoc
    {
        get {
            if (realLoc == new Vector3(-1, -1, -1))
            {
                // Filling from the cell centre also fills realLocGridCentre; if the height lookup
                // misses, it stays (-1,-1,-1) and is retried next read.
                realLoc = GridArithmetic.GetLocationFromGrid(gridLoc);
                realLocGridCentre = realLoc;
            }
            return realLoc;
        }
    }
    public Vector3 RealLocGridCentre
    {
        get
        {
            if (realLocGridCentre == new Vector3(-1, -1, -1))
            {
                realLocGridCentre = GridArithmetic.GetLocationFromGrid(gridLoc);
            }
            // If realLoc was given, it is kept even though the centre was just computed.
            if (realLoc == new Vector3(-1, -1, -1))
            {
                realLoc = realLocGridCentre;
            }
            return realLocGridCentre;
        }
    }
};
