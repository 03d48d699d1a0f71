using UnityEngine;
using System.Collections.Generic;
//not sure about this class, but can be used to converting the data necessary for save function
public class CitySaveInfoPackager {
  public CityControllerSaveInfo cityControllerSaveInfo;
  public List<CityControllerSaveInfo> cityControllerSaveInfoArr = new List<CityControllerSaveInfo>();
  public CitySaveInfoPackager () {
  }



  /// <summary>
  /// Appends to a list kept in the instance, so a second call on the same packager also returns the
  /// earlier cities.
  /// </summary>
  public CityControllerSaveInfo[] PackageSaveInfo (GameObject[] cityControllerArr) {	
	for(int i=0; i<cityControllerArr.Length; i++){
		GameObject cityController = cityControllerArr[i];
		CityControllerRules _cityControllerRules = cityController.GetComponent<CityControllerRules>();
        Station _station = _cityControllerRules.station;
        // These counts are always saved as zero.
        int _buildingIndex = 0;  int _housesBuilt = 0;  int _stationsBuilt = 0;  int _industrialStationsBuilt = 0; int _tiresBuilt = 0; int _lightPolesBuilt = 0;
        
        string _CityTransformName = _cityControllerRules.transform.name;
        cityControllerSaveInfo = new CityControllerSaveInfo(
													_cityControllerRules.citySize,												
                                                    _cityControllerRules.stationGridLoc,
													_station,
		                                            cityController.transform.position,
													_buildingIndex,_housesBuilt,_stationsBuilt,_industrialStationsBuilt,_tiresBuilt,_lightPolesBuilt,_CityTransformName
		                                          );
        cityControllerSaveInfoArr.Add(cityControllerSaveInfo);
      }
     
   return cityControllerSaveInfoArr.ToArray();
  }

}
