/*
 * Holds the building list from the inspector and mirrors it into a static field, so code without
 * an instance reference can index it. It also hands out the first five placement costs and sums
 * the build counts of all entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingSetups : EL_Singleton<BuildingSetups>
{
    /// <summary>
    /// Shared copy of the inspector list, set on Awake and again in Start.
    /// </summary>
    public static List<BuildingSetup> sBuildingsToSetup; 
    public List<BuildingSetup> buildingsToSetup = new List<BuildingSetup>();
    public Vector2[] belowCitySizeMaxBuildingsTotal;
    public PlayerPrices playerPrices;

    protected override void Initialize()
    {
        sBuildingsToSetup = buildingsToSetup;
    }

    private void Start()
    {
        sBuildingsToSetup = buildingsToSetup;
        playerPrices = (PlayerPrices)FindObjectOfType(typeof(PlayerPrices));
    }

    public void ReturnStationPricesToPlayerPrices(GameObject go)
    {
        // Needs at least five entries in buildingsToSetup; with fewer, the indexer throws before
        // anything is sent.
        int[] pricesToMake = new int[5];
        for (int i = 0; i < pricesToMake.Length; ++i)
        {
            pricesToMake[i] = buildingsToSetup[i].costToPlace;
        }
        go.SendMessage("SetupStationCosts", pricesToMake);
    }

    public int GetTotalBuildingCount()
    {
        int count = 0;
        foreach(BuildingSetup setup in buildingsToSetup)
        {
            count += setup.GetBuildCount();
        }
        return count;
    }
}
