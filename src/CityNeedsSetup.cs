/*
 * Serializable list of needs and amounts, paired with a belowCitySize value.
 */
using UnityEngine;

[System.Serializable]
public class CityNeedsSetup
{
    public int belowCitySize;
    public PotentialNeedsSetup[] needs;
}   
