/*
 * Turns city controller GameObjects into CityControllerSaveInfo records for saving. It reads each
 * city's size, station grid location, station, position and transform name.
 */
using UnityEngine;
using System.Collections.Generic;
//not sure about this class, but can be used to converting the data necessary for save function
public class CitySaveInfoPackager {
  public CityControllerSaveInfo cityControllerSaveInfo;
  public List<CityControllerSaveInfo> cityControllerSaveInfoArr = new List<CityControllerSaveInfo>();
  public CitySaveInfoPackager () {
  }



  /// <summary>
  /// Each object must carry a CityControllerRules. The six traffic counters are always passed as 0.
  /// Records are added to the field list, and the whole list is returned as an array.
  /// </summary>
  public CityControllerSaveInfo[] PackageSaveInfo (GameObject[] cityControllerArr) {	
	for(int i=0; i<cityControllerArr.Length; i++){
		GameObject cityController = cityControllerArr[i];
		CityControllerRules _cityControllerRules = cityController.GetComponent<CityControllerRules>();
        Station _station = _cityControllerRules.station;
        int _peopleIn = 0;  int _peopleOut = 0;  int _raw = 0;  int _tourismOut = 0; int _businessIn = 0; int _businessOut = 0;
        
        string _CityTransformName = _cityControllerRules.transform.name;
        cityControllerSaveInfo = new CityControllerSaveInfo(
													_cityControllerRules.citySize,												
                                                    _cityControllerRules.stationGridLoc,
													_station,
		                                            cityController.transform.position,
													_peopleIn,_peopleOut,_raw,_tourismOut,_businessIn,_businessOut,_CityTransformName
		                                          );
        cityControllerSaveInfoArr.Add(cityControllerSaveInfo);
      }
     
   return cityControllerSaveInfoArr.ToArray();
  }

}
