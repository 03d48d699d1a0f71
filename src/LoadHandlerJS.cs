/*
 * Restores a saved game from key-value storage read through AccountManagerCS. Every key is the
 * slot number followed by a suffix, such as "_playerFunds". Awake registers the singleton, caches
 * the grid and global rules, then loads slot 1. LoadFromSlot works in a fixed order: funds, play
 * time and clock, camera, cities, buildings, stations, routes then trains through one shared
 * RouteIO, the sequence counter, unlocks, quests, sounds, tutorial state, items, and finally the
 * paused real time. Nearly every section sits in its own try block with an empty catch, so a
 * missing or malformed entry skips only that section and loading continues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the main class responsible for loading in the game.  The game loads and initializes various
/// other objects and scripts from here.  It is very closely coupled to various other classes as a result,
/// so should be kept in mind when these other classes are changed.
/// </summary>
public class LoadHandlerJS : MonoBehaviour {
	public static LoadHandlerJS sInstance;
	
	public string saveString;
	public string keyString;
	
	public IGrid _grid;
	
	public int defaultPlayerFunds = 50000;
	public int valueInt = -1;
	
	public string jsonString;
	
	/// <summary>
	/// Decoded buildings table from the last load: keys are grid positions in text form, values are
	/// pipe-separated building strings.
	/// </summary>
	public Hashtable hashtable = new Hashtable();
	public Hashtable stationHashtable = new Hashtable();
	public Hashtable stationInfoHashtable = new Hashtable();
	public Hashtable stockHashtable = new Hashtable();
	
	public Level01GlobalRules rulesTarget;
	/// <summary>
	/// Not assigned anywhere in this class, so it must be set before loading (for example in the
	/// inspector); if it is null, the building and station sections throw and are skipped.
	/// </summary>
	public BuildingSetups buildingSetupsTarget;
	public RouteManager routeManagerTarget;
	/// <summary>
	/// Also never assigned here; the quest section depends on it being set beforehand.
	/// </summary>
	public QuestManager questManager;
		
	public int recursionCounter = 0;
	
	public void Awake()
	{	
		sInstance = this;
		
		_grid = CityGrid.GetInstance();
		
		// Read from Level01GlobalRules.sInstance, so that component must have assigned its
		// instance before this Awake runs.
		rulesTarget = Level01GlobalRules.sInstance;
		
		
		// Loading happens during Awake, so every object found by name below (Timer,
		// GlobalTimeHelper, Main Camera, UnlockManager, Sounds, ItemController) must already exist
		// in the scene.
		LoadFromSlot(1);
	}
	
	/// <summary>
	/// Loads from save slot. This function loads from the save slot given.  It loads in the
	/// essential information to replicate the game from the last save point including things from
	/// the funds, cities, buildings, stations, player buildings, routes, sounds, and finally
	/// unlocks, quests, and items.
	/// </summary>
	/// <param name="saveSlot">Save slot.</param>
	public void LoadFromSlot( int saveSlot )
	{
		Vector3[] CityPositions = null;

		try
		{
			PlayerFinances playerFinances = PlayerFinances.sInstance;
			if (playerFinances != null)
			{
				// Falls back to defaultPlayerFunds when the slot has no stored funds, so a fresh
				// slot 1 starts with 50000 unless the field is changed.
				playerFinances.PlayerFunds = AccountManagerCS.getKeyInt(saveSlot + "_playerFunds", defaultPlayerFunds);
				playerFinances.UpdateMoneyDisplay();
			}
			else
			{
			}
		}
		catch (Exception e)
		{
		}

		try
		{
			// "nothingFound" is the sentinel default: a missing key skips the section instead of
			// trying to parse the sentinel.
			string loadedString = AccountManagerCS.getKeyString(saveSlot + "_TimePlayed", "nothingFound");
			if (loadedString != "nothingFound")
			{
				float value = float.Parse(loadedString);
				GameObject.Find("Timer").SendMessage("SetLoadedPlayTimeOffset", value);
			}
		}
		catch (Exception e)
		{			
		}
		
		try
		{
			string loadedString = AccountManagerCS.getKeyString(saveSlot + "_CurrentTime", "nothingFound");
			if (loadedString != "nothingFound")
			{
				float value = float.Parse(loadedString);
				GameObject.Find("GlobalTimeHelper").SendMessage("SetCurrentTime", value);
			}
		}
		catch (Exception e)
		{			
		}
		
		// Found once and shared by both camera sections; if it is missing, each of those sections
		// throws and is skipped.
		GameObject mainCamera = GameObject.Find("Main Camera");
				
		try{
			string loadedString = AccountManagerCS.getKeyString(saveSlot + "_CameraPosition", "nothingFound");
			if (loadedString != "nothingFound")
			{
				Vector3 value = StringParser.ParseVector3(loadedString);
				mainCamera.transform.position = value;
			}
		}
		catch (Exception e)
		{
		}
		
		try{
			string loadedString = AccountManagerCS.getKeyString(saveSlot + "_CameraHeight", "nothingFound");
			if (loadedString != "nothingFound")
			{
				float value = float.Parse(loadedString);
				mainCamera.SendMessage("SetCameraHeight", value);
			}
		}
		catch (Exception e)
		{
		}
		
		try{
			// recreate cities
			string loadedString = AccountManagerCS.getKeyString(saveSlot + "_CityIndex", "nothingFound");
			if (loadedString != "nothingFound")
			{
				// The city index holds the positions of all saved cities; each position then
				// locates that city's own entry.
				CityPositions = Vector3StringToVector3Array(loadedString);
			}
				
			if (CityPositions != null)
			{
				for (int cityCount = 0; cityCount < CityPositions.Length; cityCount++)
				{
					CityControllerSaveInfo cityControllerSaveInfo;
					
					// The key is built from the position's ToString form, so it only matches
					// entries stored under that exact text.
					string cityString = AccountManagerCS.getKeyString(saveSlot + "_CityController_" + CityPositions[cityCount], "nothingFound");
					if (cityString != "nothingFound")
					{
						cityControllerSaveInfo = new CityControllerSaveInfo(cityString);
						
						RecreateCity(cityControllerSaveInfo);
						
					}
				}
				
			}
		}			
		catch (Exception e)
		{			
		}
		
		try{
		jsonString = AccountManagerCS.getKeyString( saveSlot + "_BuildingsHashtable", "noStringFound" );
			if (jsonString != "noStringFound")
			{
				// Each value is a pipe-separated string whose field 0 is read as an index into
				// buildingsToSetup; the whole string is still handed unchanged to CreateBuilding.
				hashtable = (Hashtable)MiniJSON.JsonDecode((jsonString));
				
				int buildingType = -1;
				
				foreach(string buildingLoc in hashtable.Keys)
				{
					Vector3 buildingGridLocation = StringParser.ParseVector3(buildingLoc);
					string buildingValues = (string)hashtable[buildingLoc];
					string[] buildingValuesSplit = buildingValues.Split(new char[] {'|'});
					
					BuildingSetup buildingSetup = buildingSetupsTarget.buildingsToSetup[int.Parse(buildingValuesSplit[0])];
					
					rulesTarget.CreateBuilding(buildingSetup, buildingGridLocation, buildingValues);
				}
			}
		}			
		catch (Exception e)
		{			
		}
					
		bool isStationStockInfo = false;
		try{
			jsonString = AccountManagerCS.getKeyString( saveSlot + "_StationsInfoHashtable", "noStringFound" );
			if (jsonString != "noStringFound")
			{
				// Set before decoding, so once the newer key exists the older _StationsHashtable
				// is never read, even if decoding this one fails.
				isStationStockInfo = true;
				stationInfoHashtable = (Hashtable)MiniJSON.JsonDecode((jsonString));
				
				foreach(string stationLoc in stationInfoHashtable.Keys)
				{
					Vector3 stationGridLocation = StringParser.ParseVector3(stationLoc);
					
					Hashtable stationInfo = (Hashtable)stationInfoHashtable[stationLoc];
					// access as hashtable
					int stationId = int.Parse (stationInfo["StationReference"].ToString());
					int rotation = int.Parse (stationInfo["Rotation"].ToString());				
					int profit = int.Parse(stationInfo["Profit"].ToString());
					
					
					// Rotation and station reference are stored on the rules object before
					// CreateNewTrainStation is called for this station, and actionToTake is reset
					// to doNothing after each one.
					rulesTarget.intendedBuildingRotation = rotation;
					BuildingSetup buildingSetup = buildingSetupsTarget.buildingsToSetup[stationId];
					rulesTarget.stationReference = stationId;
					
					GridLocRealLoc gridLocToUse = new GridLocRealLoc(stationGridLocation, GridLocRealLocType.RealLoc);
					
					rulesTarget.CreateNewTrainStation(gridLocToUse, false, profit);
					
					rulesTarget.actionToTake = PossibleActions.doNothing;
				}
			}
		}
		catch (Exception e)
		{			
		}
		
		// if the player wasn't built with last save game version with
		// additional station info, we need to go back and check
		if (isStationStockInfo == false)
		{
			try{
				// Older layout: each value is only the station setup index, and stations are
				// created with profit 0 and no rotation set here.
				jsonString = AccountManagerCS.getKeyString( saveSlot + "_StationsHashtable", "noStringFound" );
				if (jsonString != "noStringFound")
				{
					stationHashtable = (Hashtable)MiniJSON.JsonDecode((jsonString));
					
					foreach(string stationLoc in stationHashtable.Keys)
					{
						Vector3 stationGridLocation = StringParser.ParseVector3( stationLoc );
						int stationId = int.Parse (stationHashtable[stationLoc].ToString());
																	
						BuildingSetup buildingSetup = buildingSetupsTarget.buildingsToSetup[stationId];
						rulesTarget.stationReference = stationId;	
					
						GridLocRealLoc gridLocToUse = new GridLocRealLoc(stationGridLocation, GridLocRealLocType.RealLoc);
				
						rulesTarget.CreateNewTrainStation(gridLocToUse, false, 0);
					}
				}
			}
			catch (Exception e)
			{			
			}		
		}
		
		// A single RouteIO handles both routes and trains, and routes are loaded first.
		RouteIO routeIO = new RouteIO();
		
		try{
			jsonString = AccountManagerCS.getKeyString(saveSlot + "_Routes", "noStringFound");
			// Unlike the neighbouring sections, the key is not compared with the sentinel; only
			// the decoded list is tested for null.
			ArrayList routesList = (ArrayList)MiniJSON.JsonDecode((jsonString));
			if (routesList != null)
			{
				routeIO.LoadRoutes(routesList);
			}
		}
		catch (Exception e)
		{			
		}
		
		try{
			jsonString = AccountManagerCS.getKeyString( saveSlot + "_Trains", "noStringFound" );
			ArrayList trainsList = (ArrayList)MiniJSON.JsonDecode((jsonString));
			if (trainsList != null)
			{
				routeIO.LoadTrains(trainsList);
			}
		}
		catch (Exception e)
		{			
		}
		
		try{
			jsonString = AccountManagerCS.getKeyString(saveSlot + "_Misc", "noStringFound" );
			if (jsonString != "noStringFound")
			{
				Hashtable miscHashtable = (Hashtable)MiniJSON.JsonDecode((jsonString));
				
				// Restores the shared sequence counter from the CurrentSequence entry of the misc
				// table.
				Utils.GetInstance().Sequence = int.Parse(miscHashtable["CurrentSequence"].ToString());
			}

		}
		catch (Exception e)
		{			
		}
		
		try{
			jsonString = AccountManagerCS.getKeyString(saveSlot + "_UnlocksHashtable", "noStringFound" );
			if (jsonString != "noStringFound")
			{
				// With saved unlocks the manager deserializes them; with none it is told to
				// initialize its default data instead.
				GameObject.Find ("UnlockManager").SendMessage("Deserialize", MiniJSON.JsonDecode((jsonString)) as Hashtable); 
			}else{
				GameObject.Find ("UnlockManager").SendMessage("InitializeData"); 
			}
		}
		catch (Exception e)
		{			
		}
		
		try{
			jsonString = AccountManagerCS.getKeyString(saveSlot + "_QuestsHashtable", "noStringFound" );
			if (jsonString != "noStringFound")
			{
				questManager.Deserialize( (Hashtable)MiniJSON.JsonDecode((jsonString)) ); // make sure to send it as a hashtable
			}
		}
		catch (Exception e)
		{			
		}
		
		try{
			jsonString = AccountManagerCS.getKeyString(saveSlot + "_SoundHashtable", "noStringFound" );
			if (jsonString != "noStringFound")
			{
				GameObject.Find ("Sounds").SendMessage("Deserialize", MiniJSON.JsonDecode((jsonString)) as Hashtable);
			}
		}
		catch (Exception e)
		{			
		}
		
		try{
			// Only stores the items string in jsonString; it is decoded at the end of the tutorial
			// section, so nothing may reassign jsonString in between.
			jsonString = AccountManagerCS.getKeyString( saveSlot + "_ItemsHashtable", "noStringFound" );
		}
		catch (Exception e)
		{			
		}
		try{
			// Tutorial flags default to 1, so a slot that never stored them counts as not yet
			// done.
			int tutorial = AccountManagerCS.getKeyInt (saveSlot + "_Tutorial", 1);
			// The opening or tutorial runs only when both Property.Tutorial and the saved flag
			// allow it. Otherwise a current quest id of -1 is set to 0.
			if( Property.Tutorial && tutorial == 1 ){
				if( Property.Opening ){
					rulesTarget.StartOpening();
					} else {
					rulesTarget.StartTutorial();
				}
				
			}else{
				if( EL_Singleton<QuestManager>.GetInstance().CurrentQuestID == -1 ){
					EL_Singleton<QuestManager>.GetInstance().CurrentQuestID = 0;
				}
			}

			int tutorial_house = AccountManagerCS.getKeyInt (saveSlot + "_TutorialShowHouse", 1);
			int tutorial_business = AccountManagerCS.getKeyInt (saveSlot + "_TutorialShowBusiness", 1);
			int tutorial_product = AccountManagerCS.getKeyInt (saveSlot + "_TutorialShowProduct", 1);
			int tutorial_sale = AccountManagerCS.getKeyInt (saveSlot + "_TutorialShowSale", 1);
			int tutorial_research = AccountManagerCS.getKeyInt (saveSlot + "_TutorialShowResearch", 1);
			if( Property.TutorialDialog ){
				// The dialog starts if any of the house, business, product or research flags is 1,
				// and each panel flag is copied from its own saved value.
				if( tutorial_house == 1 || tutorial_business == 1 ||
					tutorial_product == 1 || tutorial_research == 1 ){
					GUITutorialDialogPanel.House = (tutorial_house == 1);
					GUITutorialDialogPanel.Business = (tutorial_business == 1);
					GUITutorialDialogPanel.Product = (tutorial_product == 1);
					GUITutorialDialogPanel.Research = (tutorial_research == 1);
					rulesTarget.StartTutorialDialog();
				}
			}
			if( jsonString != "noStringFound" ){
				GameObject.Find ("ItemController").SendMessage("Deserialize", MiniJSON.JsonDecode((jsonString)) as Hashtable);
			}
		}
		catch (Exception e)
		{			
		}	
		
		try
		{
			string loadedString = AccountManagerCS.getKeyString(saveSlot + "_RealTime", "nothingFound");
			if (loadedString != "nothingFound")
			{
				// The saved real time is sent on as the raw string, without parsing.
				GameObject.Find ("Timer").SendMessage("SetLastPauesedTime", loadedString);
			}
		}
		catch (Exception e)
		{			
		}
		// Not wrapped in a try block, unlike the sections above.
		rulesTarget.UpdatePopRankingLabel();
	}
	
	/// <summary>
	/// Builds one city from its saved info. It clones the rules object's city prefab at the saved
	/// position with the prefab's rotation and registers it in cityControllerArr. It then sets the
	/// station location converted from grid to world space, initializes the controller, and applies
	/// the saved name and size.
	/// </summary>
	public void RecreateCity(CityControllerSaveInfo cityControllerSaveInfo)
	{
		Vector3 cityPosition = cityControllerSaveInfo.Position;
		
		GameObject cityControllerToClone = rulesTarget.cityContPrefab; 
		
		GameObject cityController = (GameObject)GameObject.Instantiate(cityControllerToClone, cityPosition, cityControllerToClone.transform.rotation);
		
		rulesTarget.cityControllerArr.Add(cityController);
		
		CityControllerRules cityControllerRules = cityController.GetComponent<CityControllerRules>();
		cityControllerRules.UpdateStationLocation( GridArithmetic.GetLocationFromGrid(cityControllerSaveInfo.StationGridLocation) );
		
		// to initialize the data 
		cityControllerRules.Start();
		
		cityController.transform.name = cityControllerSaveInfo.CityName;
		cityControllerRules.citySize = cityControllerSaveInfo.CitySize;  
	}
	
	/// <summary>
	/// Turns a semicolon-separated list into vectors. For example "A;B;" splits into "A", "B" and
	/// an empty last part; the loop stops before that last part, giving two vectors.
	/// </summary>
	private Vector3[] Vector3StringToVector3Array(string sourceString)
	{
		string[] splitStringArray = null;
		string editedSourceString = sourceString;
		List<Vector3> vectorsToReturn = new List<Vector3>();
		
		if (editedSourceString.EndsWith(";"))
		{
			editedSourceString = editedSourceString.Substring(0, editedSourceString.Length - 1);
		}
		
		splitStringArray = sourceString.Split(";"[0]); // as configured earlier, split at the delineation character
		for (int i = 0; i < splitStringArray.Length - 1; i++)
		{
			
			
			vectorsToReturn.Add ( StringParser.ParseVector3( splitStringArray[i] ) );
			
		}
		return vectorsToReturn.ToArray();
	}
	
}
