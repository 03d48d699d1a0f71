/*
 * Holds one city's connected player buildings and its population, business and production totals.
 * CompletePlayerBuilding adds to these totals and DisconnectBuilding takes away from them. Every
 * checkInterval seconds, Update copies the totals to the linked Station. It then looks up the city
 * level for the current population in CityLevelController, which sets capacity and building range
 * and scales the range beacon. EnableRangeMask and DisableRangeMask show and hide that beacon and
 * a count label while building. Station links come from ConnectToStation, and station grid
 * positions from UpdateStationLocation.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityControllerRules : MonoBehaviour {
	
  public int cityIndex;
  public int citySize;
  public int cityCapacity;
  public int cityPopulation;
  public int cityBusiness;
  public int cityProduction;
  public float cityBuildingRange;

  /// <summary>
  /// Passed to CityLevelController as the station type when levels are looked up.
  /// </summary>
  public int stationReferenceIndex;
  public Station station;

  public Vector3 stationGridLoc;
  public Vector3 stationLocation;

  public List<PlayerBuildingControl> playerBuildingArr = new List<PlayerBuildingControl>();
  public GameObject rulesTarget;
  public float timeTracker = 0.0f;
  public int cellSizeCity;

  public BuildingSetups buildingSetupsTarget;
  public IGrid _grid;

  public GridArithmetic ga = new GridArithmetic();

  public GameObject rangeBeacon;
  public float avaiableRange = 600f;
  public Color BeaconFullColor;
  public Color BeaconAvaiableColor;

  public GameObject BuildingLimit;
  public GameObject BuildingLimitLabelPrefab;

  public int checkInterval = 3;

    public enum GetBuildingPositionSearchMode
    {
        OverlapSphere,
        GridDictSearch
    }
    public GetBuildingPositionSearchMode getBuildingPositionSearchMode = GetBuildingPositionSearchMode.GridDictSearch;

  public void Awake () {
    buildingSetupsTarget = EL_Singleton<BuildingSetups>.GetInstance();
    _grid = CityGrid.GetInstance();        
  }

  public void DeleteAllBuildings () {
   // Each building is also removed from BuildingsManager and its build count is returned before it
   // is destroyed. The city's totals, which come only from its completed buildings, go back to 0.
   for (int i = 0; i < playerBuildingArr.Count; i++) {
     if(playerBuildingArr[i] != null){
      PlayerBuildingControl _playerBuildingControl = playerBuildingArr[i];

      _playerBuildingControl.buildingGriddable.BuildTransform = null;
      BuildingsManager.sInstance.Remove(_playerBuildingControl.gameObject);
       
      int _SetupIndex = _playerBuildingControl.GetComponent<PlayerBuildingControl>().BuildingSetupIndex;
        if (BuildingSetups.sBuildingsToSetup[_SetupIndex].BuildCountMax > 0)
        {
            BuildingSetups.sBuildingsToSetup[_SetupIndex].AddBuildCount(-1);
        }

       Destroy(_playerBuildingControl.gameObject);
       
     }
    }
    // The list is cleared after the loop so that the index walk above is not disturbed.
    playerBuildingArr.Clear();
    cityPopulation = 0;
    cityBusiness = 0;
    cityProduction = 0;
    CityGrid.GetInstance().TransformAndGridDelete();    
  }

  public void Start(){
    timeTracker = 0.0f;
    DisableRangeMask ();
  }

  /// <summary>
  /// Resetting to 0 drops any time beyond the interval. With checkInterval 3, stats refresh about
  /// every 3 seconds.
  /// </summary>
  public void Update () {
     timeTracker+=Time.deltaTime;
     if(timeTracker >= checkInterval){
      timeTracker = 0f;
      UpdateStationStats();
     }
  }

  /// <summary>
  /// Counts every connected building, finished or not, against the capacity from the last stats
  /// update.
  /// </summary>
  public bool IsBuildingCapacityFull () {
   if(playerBuildingArr.Count>= cityCapacity){
    return true;
   }
   return false;
  }

  public void UpdateStationStats(){
   station.CityPop = cityPopulation;
   station.CityProd = cityProduction;
   station.CityBusiness = cityBusiness;

    // Relies on CityLevelList holding a level for this station type whose NeedPopulation is at or
    // below the population.
    CityLevelInfo _Level = CityLevelController.sInstance.GetCityLevel(stationReferenceIndex, cityPopulation);

   cityCapacity=_Level.CityCapacity;
   citySize=_Level.CityLevel;

   cityBuildingRange=_Level.CityRange;
   // The beacon's x and z scale are the range diameter. A range of 50 gives a scale of 100 by 5 by
   // 100.
   rangeBeacon.transform.localScale = new Vector3(_Level.CityRange*2,5,_Level.CityRange*2);
  }

  public void EnableRangeMask(){
   CityLevelInfo _Level = CityLevelController.sInstance.GetCityLevel(stationReferenceIndex,cityPopulation);
   rangeBeacon.active = true;
   // Uses the same capacity test as IsBuildingCapacityFull, but against the level looked up now.
   if(playerBuildingArr.Count>= _Level.CityCapacity){
    rangeBeacon.renderer.material.SetColor ("_TintColor", BeaconFullColor);
   }else{
    rangeBeacon.renderer.material.SetColor ("_TintColor", BeaconAvaiableColor);
   }

      // The label text is set only when it is created, so it keeps that count until
      // DisableRangeMask destroys it.
      if (BuildingLimit == null)
      {
          string _BuildingTxt = playerBuildingArr.Count + "/" + _Level.CityCapacity;
          BuildingLimit = (GameObject)GameObject.Instantiate(BuildingLimitLabelPrefab);
          BuildingLimit.GetComponent<BuildingLimit>().SetTraceObject(transform);
          BuildingLimit.GetComponent<BuildingLimit>().SetText(_BuildingTxt);
      }
  }

  public void DisableRangeMask(){
    rangeBeacon.active = false;

    if (BuildingLimit != null)
    {
        Destroy(BuildingLimit);
    }
  }

  /// <summary>
  /// Records this city's transform name on the building before adding it to the list.
  /// </summary>
  public void ConnectToPlayerBuilding(PlayerBuildingControl playerBuildingControl){
     playerBuildingControl.parentName = transform.name;
     playerBuildingArr.Add (playerBuildingControl);
  }

  /// <summary>
  /// Removes only the first match. Totals are reverted only for established city-generated
  /// buildings, mirroring CompletePlayerBuilding. A shop with Effect 5 and EffectExtra 2 takes 5
  /// from business and 2 from population.
  /// </summary>
  public void DisconnectBuilding(PlayerBuildingControl playerBuildingControl){
     for (int i = 0; i < playerBuildingArr.Count; i++) {
       if(playerBuildingArr[i] == playerBuildingControl){
        BuildingSetup _tempBuildingSetup = buildingSetupsTarget.buildingsToSetup[playerBuildingControl.BuildingSetupIndex];
        
        //if the building is completed then revert the counts.
        if(_tempBuildingSetup.buildingType == BuildingTypes.cityGeneratedBuilding && playerBuildingArr[i].IsEstablished){
         if(_tempBuildingSetup.Category == BuildingCategory.House){
          cityPopulation-=_tempBuildingSetup.Effect;
         }
         if(_tempBuildingSetup.Category == BuildingCategory.Shop){
          cityBusiness-=_tempBuildingSetup.Effect;
          cityPopulation-=_tempBuildingSetup.EffectExtra;
         }
         if(_tempBuildingSetup.Category == BuildingCategory.Office){
          cityBusiness-=_tempBuildingSetup.Effect;
         }
         if(_tempBuildingSetup.Category == BuildingCategory.Production){
          cityProduction-=_tempBuildingSetup.Effect;
         }
        }
        playerBuildingArr.RemoveAt(i);
        break;
       }
      }
  }

  /// <summary>
  /// Adds to the totals for city-generated buildings only. A house with Effect 10 raises population
  /// by 10. It does not check IsEstablished itself.
  /// </summary>
  public void CompletePlayerBuilding (PlayerBuildingControl playerBuildingControl) {
    BuildingSetup _tempBuildingSetup = buildingSetupsTarget.buildingsToSetup[playerBuildingControl.BuildingSetupIndex];
    if(_tempBuildingSetup.buildingType == BuildingTypes.cityGeneratedBuilding){
     if(_tempBuildingSetup.Category == BuildingCategory.House){
      cityPopulation+=_tempBuildingSetup.Effect;
     }
     if(_tempBuildingSetup.Category == BuildingCategory.Shop){
      cityBusiness+=_tempBuildingSetup.Effect;
      cityPopulation+=_tempBuildingSetup.EffectExtra;
     }
     if(_tempBuildingSetup.Category == BuildingCategory.Office){
      cityBusiness+=_tempBuildingSetup.Effect;
     }
     if(_tempBuildingSetup.Category == BuildingCategory.Production){
      cityProduction+=_tempBuildingSetup.Effect;
     }
    }
  }

  /// <summary>
  /// Links both ways and pushes stats at once, without waiting for the next interval.
  /// </summary>
  public void ConnectToStation (Station _station) {
    _station.AttachedGameObject = gameObject;
    _station.AttachedTo = PossibleStationAttachments.city;
    station = _station;
    UpdateStationStats();
  }

    /// <param name="location">The game object's world space position</param>
    public void UpdateStationLocation(Vector3 location){
        stationLocation = location;
        stationGridLoc = GridArithmetic.GetGridFromLocation(location);
   }

}
