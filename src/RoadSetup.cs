/*
 * Serializable road settings: a road count and a length range, paired with belowCitySize.
 */
using UnityEngine;

[System.Serializable]
public class RoadSetup 
{
    public int belowCitySize;
    public int numRoadsToGenerate;
    public int minRoadLength;
    public int maxRoadLength;
}
