/// <summary>
/// Station layouts: single, double outside or inside, and raised double outside or inside.
/// </summary>
public enum StationTypes
{
    nothing,
    singlePlatform,
    doublePlatformOutside,
    doublePlatformInside,
    raisedDoublePlatformOutside,
    raisedDoublePlatformInside,
}
