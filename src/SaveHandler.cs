using UnityEngine;
using System;
using System.Collections;
using System.Globalization;

/// <summary>
/// On the scene object "SaveHandler". Writes a save slot: every key LoadHandlerJS.LoadFromSlot
/// reads, as slot + key, in the form it parses, through AccountManagerCS, then PlayerPrefs.Save.
/// </summary>
public class SaveHandler : MonoBehaviour
{
	public static SaveHandler sInstance;
	
	/// <summary>
	/// The latest stock in-use counts, set by CollectionsManager whenever they change.
	/// </summary>
	public Hashtable CollectionsData;
	
	// The day clock, pushed by GlobalTimeHelper.
	private float mCurrentTime;
	
	void Awake()
	{
		sInstance = this;
	}
	
	public void SetCurrentTime(float aTime)
	{
		mCurrentTime = aTime;
	}
	
	/// <summary>
	/// 1 shows the opening tutorial on the next start, 0 not. Always slot 1, the slot that is loaded.
	/// </summary>
	public void SaveTutorial(int aValue)
	{
		AccountManagerCS.setKeyInt(1 + "_Tutorial", aValue);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// The whole unlock state is saved by InitiateSave ("_UnlocksHashtable"), so there is nothing
	/// more to keep here.
	/// </summary>
	public void SaveStationUnlock(int[] aStationUnlock)
	{
	}
	
	/// <summary>
	/// CameraControl.SaveCameraHeight answers with the height and the slot.
	/// </summary>
	public void SaveCameraHeightReply(FloatAndInt aReply)
	{
		AccountManagerCS.setKeyString(aReply.Int + "_CameraHeight", aReply.Float.ToString());
	}
	
	public void InitiateSave(CityControllerSaveInfo[] cities, int slot)
	{
		string prefix = slot + "_";
		
		AccountManagerCS.setKeyInt(prefix + "playerFunds", PlayerFinances.sInstance.PlayerFunds);
		AccountManagerCS.setKeyString(prefix + "TimePlayed", Timer.sInstance.PlayTime.ToString());
		
		SetCurrentTime(ArtGlobals.CURRENT_TIME);
		AccountManagerCS.setKeyString(prefix + "CurrentTime", mCurrentTime.ToString());
		
		// The time of this save; the next start credits the time away from it.
		AccountManagerCS.setKeyString(prefix + "RealTime", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
		
		GameObject mainCamera = GameObject.Find("Main Camera");
		if (mainCamera != null)
		{
			AccountManagerCS.setKeyString(prefix + "CameraPosition", mainCamera.transform.position.ToString());
			// Answered by SaveCameraHeightReply.
			mainCamera.SendMessage("SaveCameraHeight", slot);
		}
		
		// cities: an index of positions, each ending in ';', and one key per position
		string cityIndex = "";
		foreach (CityControllerSaveInfo city in cities)
		{
			cityIndex += city.Position.ToString() + ";";
			AccountManagerCS.setKeyString(prefix + "CityController_" + city.Position.ToString(), CityToSaveString(city));
		}
		AccountManagerCS.setKeyString(prefix + "CityIndex", cityIndex);
		
		// player buildings, by bottom-left grid cell
		Hashtable buildings = new Hashtable();
		foreach (GameObject building in BuildingsManager.sInstance.Buildings)
		{
			if (building == null)
				continue;
			PlayerBuildingControl control = building.GetComponent<PlayerBuildingControl>();
			if (control == null || control.buildingGriddable == null)
				continue;
			buildings[control.buildingGriddable.BotLeftSquare.ToString()] = control.Serialize();
		}
		AccountManagerCS.setKeyString(prefix + "BuildingsHashtable", MiniJSON.JsonEncode(buildings));
		
		// stations, by the real location they were placed at
		Hashtable stations = new Hashtable();
		foreach (Station station in RouteManager.sInstance._stations.Values)
		{
			stations[station.CentreLocation.ToString()] = station.Serialize();
		}
		AccountManagerCS.setKeyString(prefix + "StationsInfoHashtable", MiniJSON.JsonEncode(stations));
		
		RouteIO routeIO = new RouteIO();
		AccountManagerCS.setKeyString(prefix + "Routes", MiniJSON.JsonEncode(routeIO.SaveRoutes()));
		AccountManagerCS.setKeyString(prefix + "Trains", MiniJSON.JsonEncode(routeIO.SaveTrains()));
		
		Hashtable misc = new Hashtable();
		misc["CurrentSequence"] = Utils.GetInstance().Sequence;
		AccountManagerCS.setKeyString(prefix + "Misc", MiniJSON.JsonEncode(misc));
		
		AccountManagerCS.setKeyString(prefix + "UnlocksHashtable", MiniJSON.JsonEncode(EL_Singleton<UnlockManager>.GetInstance().Serialize()));
		AccountManagerCS.setKeyString(prefix + "QuestsHashtable", MiniJSON.JsonEncode(EL_Singleton<QuestManager>.GetInstance().Serialize()));
		AccountManagerCS.setKeyString(prefix + "SoundHashtable", MiniJSON.JsonEncode(SoundController.Serialize()));
		AccountManagerCS.setKeyString(prefix + "ItemsHashtable", MiniJSON.JsonEncode(EL_Singleton<ItemController>.GetInstance().Serialize()));
		if (CollectionsData != null)
		{
			AccountManagerCS.setKeyString(prefix + "CollectionsHashtable", MiniJSON.JsonEncode(CollectionsData));
		}
		
		// The tutorial dialogs still to show, as loaded ("_Tutorial" itself is kept by SaveTutorial).
		AccountManagerCS.setKeyInt(prefix + "TutorialShowHouse", GUITutorialDialogPanel.House ? 1 : 0);
		AccountManagerCS.setKeyInt(prefix + "TutorialShowBusiness", GUITutorialDialogPanel.Business ? 1 : 0);
		AccountManagerCS.setKeyInt(prefix + "TutorialShowProduct", GUITutorialDialogPanel.Product ? 1 : 0);
		AccountManagerCS.setKeyInt(prefix + "TutorialShowResearch", GUITutorialDialogPanel.Research ? 1 : 0);
		
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// The inverse of CityControllerSaveInfo(string): size_stationGridLoc_in;out;raw;tourOut;busIn;busOut__position_name
	/// (field 3 is not read and left empty).
	/// </summary>
	public static string CityToSaveString(CityControllerSaveInfo city)
	{
		return city.CitySize + "_" +
			city.StationGridLocation.ToString() + "_" +
			city.PeopleIn + ";" + city.PeopleOut + ";" + city.Raw + ";" +
			city.TourismOut + ";" + city.BusinessIn + ";" + city.BusinessOut + "_" +
			"_" +
			city.Position.ToString() + "_" +
			city.CityName;
	}
}
