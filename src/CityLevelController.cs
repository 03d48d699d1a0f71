/*
 * Holds a list of city levels per station type and resolves which level a population has reached.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CityLevelInfo{
  public int StationType;
  public int CityLevel;
  public int NeedPopulation;
  public int CityCapacity;
  public float CityRange;
}

public class CityLevelController : MonoBehaviour {

  /// <summary>
  /// The most recently awakened controller becomes the shared instance.
  /// </summary>
  public static CityLevelController sInstance;

  public List<CityLevelInfo> CityLevelList;

  void Awake(){
    if(sInstance!=null){
      sInstance = null;
    }
    sInstance = this;
  }



  /// <summary>
  /// Returns the last entry in list order with a matching type and NeedPopulation at or below the
  /// population, or null if none match. With levels needing 0, 100 and 300, a population of 150
  /// gets the 100 level.
  /// </summary>
  public CityLevelInfo GetCityLevel(int aStationType, int aCityPopulation){
    CityLevelInfo _response = null;
    for(int i = 0; i < CityLevelList.Count;i++){
      CityLevelInfo _level = CityLevelList[i];
      if(_level.StationType == aStationType){
        if(aCityPopulation >= _level.NeedPopulation){
          _response = _level;
        }
      }else{
        continue;
      }
    }
    return _response;
  }
}
