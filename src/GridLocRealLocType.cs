/// <summary>
/// Chooses grid location, real location or real location at the grid centre.
/// </summary>
public enum GridLocRealLocType
{
    GridLoc,
    RealLoc,
    RealLocGridCentre
}
