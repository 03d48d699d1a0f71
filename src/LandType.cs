/// <summary>
/// Terrain kinds: ocean, hill or land.
/// </summary>
public enum LandType
{
    OCEAN,
    HILL,
    LAND

,}
