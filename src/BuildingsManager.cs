/*
 * Keeps a scene-wide list of building GameObjects and derives counts and effect totals from it.
 * Awake publishes the instance as sInstance, and other components register buildings through Add
 * and Remove. Each query reads the PlayerBuildingControl on every entry. It counts only
 * established buildings and looks up their category and Effect in BuildingSetups.sBuildingsToSetup
 * by BuildingSetupIndex. Every entry must therefore carry a PlayerBuildingControl.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingsManager:MonoBehaviour {

  public static BuildingsManager sInstance;

  public List<GameObject> Buildings = new List<GameObject>();

  /// <summary>
  /// The most recently awakened manager becomes the shared instance.
  /// </summary>
  public void Awake(){
    sInstance = this;
  }


  public void Add(GameObject aObject){
    Buildings.Add(aObject);
  }

  public void Remove(GameObject aObject){
    Buildings.Remove(aObject);
  }

  /// <summary>
  /// Returns the most recently added building still in the list, or null when the list is empty.
  /// </summary>
  public GameObject GetLast(){
    if(Buildings.Count > 0)
     return Buildings[Buildings.Count - 1];
    return null;
  }


  /// <summary>
  /// Buildings that are still under construction are not counted.
  /// </summary>
  public int GetEstablishedCount(){
    int _Count = 0;
    foreach(GameObject _Building in Buildings){
      if(_Building.GetComponent<PlayerBuildingControl>().IsEstablished){
        _Count++;
      }
    }
    return _Count;
  }

  public int GetTotalProductionCount(){
    int _Count = 0;
    foreach(GameObject _Building in Buildings){
      if(_Building.GetComponent<PlayerBuildingControl>().IsEstablished){
        int _SetupIndex = _Building.GetComponent<PlayerBuildingControl>().BuildingSetupIndex;
        if(BuildingSetups.sBuildingsToSetup[_SetupIndex].Category == BuildingCategory.Production){
          _Count ++;
        }
      }
    }
    return _Count;
  }

  /// <summary>
  /// Sums the setup Effect of each established Production building, so two such buildings with
  /// Effect 3 give 6.
  /// </summary>
  public int GetTotalProductionEffect(){
    int _Count = 0;
    foreach(GameObject _Building in Buildings){
      if(_Building.GetComponent<PlayerBuildingControl>().IsEstablished){
        int _SetupIndex = _Building.GetComponent<PlayerBuildingControl>().BuildingSetupIndex;
        if(BuildingSetups.sBuildingsToSetup[_SetupIndex].Category == BuildingCategory.Production){
          _Count += BuildingSetups.sBuildingsToSetup[_SetupIndex].Effect;
        }
      }
    }
    return _Count;
  }

  /// <summary>
  /// Offices and shops together make up the business category here.
  /// </summary>
  public int GetTotalBusinessCount(){
    int _Count = 0;
    foreach(GameObject _Building in Buildings){
      if(_Building.GetComponent<PlayerBuildingControl>().IsEstablished){
        int _SetupIndex = _Building.GetComponent<PlayerBuildingControl>().BuildingSetupIndex;
        if(BuildingSetups.sBuildingsToSetup[_SetupIndex].Category == BuildingCategory.Office ||
           BuildingSetups.sBuildingsToSetup[_SetupIndex].Category == BuildingCategory.Shop ){
          _Count ++;
        }
      }
    }
    return _Count;
  }

  public int GetTotalBusinessEffect(){
    int _Count = 0;
    foreach(GameObject _Building in Buildings){
      if(_Building.GetComponent<PlayerBuildingControl>().IsEstablished){
        int _SetupIndex = _Building.GetComponent<PlayerBuildingControl>().BuildingSetupIndex;
        if(BuildingSetups.sBuildingsToSetup[_SetupIndex].Category == BuildingCategory.Office ||
           BuildingSetups.sBuildingsToSetup[_SetupIndex].Category == BuildingCategory.Shop ){
          _Count += BuildingSetups.sBuildingsToSetup[_SetupIndex].Effect;
        }
      }
    }
    return _Count;
  }

  /// <summary>
  /// Adds the whole seconds since Timer's last pause to the timer of each unfinished building. A
  /// gap of 90.7 seconds adds 90. Established buildings are left alone.
  /// </summary>
  public void AppendDeltaTimeToBuildings(){
    int _DeltaSeconds = (int)(System.DateTime.Now-Timer.sInstance.LastPausedTime).TotalSeconds;
    foreach(GameObject _Building in Buildings){
      PlayerBuildingControl _BuildingControl = _Building.GetComponent<PlayerBuildingControl>();
      if(!_BuildingControl.IsEstablished){
        _BuildingControl.CurrentTime += _DeltaSeconds;
      }
    }
  }

  /// <summary>
  /// Drops entries whose GameObjects have been destroyed, since Unity's == null is true for them.
  /// The loop runs backwards so that RemoveAt does not shift entries that have not been visited
  /// yet.
  /// </summary>
  public void Flush(){
    for(int i = Buildings.Count -1; i >= 0 ; i--){
      if(Buildings[i] == null){
        Buildings.RemoveAt(i);
      }
    }
  }
}
