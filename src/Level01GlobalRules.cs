/*
 * Runs the level's shared game state as a scene singleton. It holds the grid, the city controller
 * list, the recorded station locations and the settings used to place stations and player
 * buildings. Each frame, Update does several jobs: it resumes audio and offline timers after a
 * pause, may add offline business profits once after a boot or resume, moves the placement preview
 * under the screen centre, saves slot 1 on a timer and refreshes the population, production and
 * business totals every other frame. Placement runs in a fixed order: a ...Mode method creates a
 * coloured preview, a CheckIfAllowed... method validates the spot and stores the costs and the
 * cells to clear, and ConfirmCancelReply builds it, clears those cells and deducts the stored
 * costs. A new station joins a city controller within range or spawns a new one, and destroying a
 * station destroys its connected city too.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/****************************************************************************
* class NAME    : Level01GlobalRules.cs
*
* description   : 
* 	Used for maangements tasks that are used globally across the scene
****************************************************************************/

public class Level01GlobalRules : MonoBehaviour 
{
	/////////////// Required Grid Data ///////////////
	public int cellSizeLevel = 10;
	public int cellSizeLevelY = 5;
	public int gridSizeLevel = 1000; // 1000
	/// <summary>
	/// Radius, compared with &lt;=, within which CreateNewTrainStation connects a new station to an
	/// existing city controller instead of spawning a new city.
	/// </summary>
	public int placeStationLookForCityDistance;
	/// <summary>
	/// Strict upper bound on the distance between a location and a city controller when searching
	/// for the closest city, both for range checks and for connecting player buildings.
	/// </summary>
	public int placeBuildingLookForCityDistance = 100;
	/// <summary>
	/// Assigned in Awake from CityGrid; every occupancy query, OccupyCells and DeoccupyCells call
	/// goes through it, and OnDrawGizmos draws it when set.
	/// </summary>
	public IGrid _grid;
	/// <summary>
	/// Prefab that MakeNewCity instantiates for each new city controller.
	/// </summary>
	public GameObject cityContPrefab;
	public GameObject trainStationPrefab;
	/////////////// Required Grid Data ///////////////
	
	
	///////////////Actions that can be taken ///////////////
	public static Level01GlobalRules sInstance;
	/// <summary>
	/// Selects what Update does with the preview each frame; the confirm step also dispatches on
	/// it, and CreateBuilding only applies player settings in placePlayerBuildingMode.
	/// </summary>
	public PossibleActions actionToTake;
	public Vector3 placementOffset = new Vector3(3,0,3);
	public int currentStationType;
	/// <summary>
	/// Minimum spacing between a candidate station point and every recorded station location;
	/// NearbyStationCheck rejects anything strictly closer.
	/// </summary>
	public int nearbyStationCheckDistance;
	
	///////////////2D Float Array Things///////////////
	public int deleteCostStorage;
	/// <summary>
	/// These three values are written by the cost calculations during the check step and read by
	/// ConfirmStation and ConfirmPlayerBuilding, so a check must run before each confirm.
	/// </summary>
	public int placeBuildingCostStorage;
	public List<Vector3> gridSquaresToDestroyStorage = new List<Vector3>();
	
	///////////////2D Float Array Things///////////////
	
	//buidling train stations
	public List<GameObject> cityControllerArr = new List< GameObject >();
	/// <summary>
	/// World positions of station footprint centres, added by CreateNewTrainStation and removed by
	/// DestroyStation when they equal the station transform's position.
	/// </summary>
	public List<Vector3> stationLocationArr = new List<Vector3>();
	/// <summary>
	/// Extra yaw, in degrees, applied to every new station before intendedBuildingRotation is
	/// added.
	/// </summary>
	public float stationOrientationOffset;
	/// <summary>
	/// Holds 0, 90, 180 or 270, as kept by RotateBuilding. It drives preview rotation, the
	/// footprint x/z swap and built rotation, and CreateBuilding overwrites it with the saved
	/// rotation when it loads a building.
	/// </summary>
	public int intendedBuildingRotation = 0;
	/// <summary>
	/// Index into buildingSetupsTarget.buildingsToSetup for the station to build; ConfirmStation
	/// maps the values 0 to 4 to stock types.
	/// </summary>
	public int stationReference = 15;
	
	public int platformCount = 2;
	public float platformLength = 80.0f;
	public SaveHandler saveHandler;
	/// <summary>
	/// Written as a string into the "Slot{n}Version" key on every save.
	/// </summary>
	public float saveVersion = 1.0f;
	
	public CityControllerRules cityContScript;
	
	public RouteManager routeManagerTarget;
	public PlayerFinances playerFinancesTarget;
	
	public PlayerBuildings intendedPlayerBuilding;
	public StationTypes intendedTrainStation;
	
	public Vector3 mouseGridLocation = Vector3.zero;
	/// <summary>
	/// Grid cell the preview was last positioned at. The ...Down methods do no work while the
	/// cursor cell matches it, and RotateBuilding resets it to force a refresh.
	/// </summary>
	public Vector3 oldGridLocation = Vector3.zero;
	
	/// <summary>
	/// Set by SetPlayerBuilding. SuitableRegionCheck dereferences it even for station checks, so it
	/// must be assigned before any placement check.
	/// </summary>
	public BuildingSetup playerBuildingToCreate;
	public BuildingSetup stationToCreate;
	/// <summary>
	/// Live preview instances; each ...Mode method destroys the old one before creating a new one,
	/// and DestroyAllTempFeedbacks removes both.
	/// </summary>
	public Transform tempFeedbackPlayerBuilding;
	public Transform tempFeedbackTrainStation;
	
	/// <summary>
	/// Starts true, so the first Update goes through the resume path that restores audio and
	/// appends elapsed time.
	/// </summary>
	public bool Paused = true;

	public ClickState mouseClickState;
	public GameObject _gameInputManagerTarget;
	public bool tutorialMode = false;
	public GameObject tutorialHandler;
	public float factoryZOffset = 5.0f;
	/// <summary>
	/// Written as a side effect of GetDistanceToClosestCity (null when no city is in range) and
	/// read later by SuitableRegionCheck and ConfirmPlayerBuilding.
	/// </summary>
	public CityControllerRules closestCityController;
	public BuildingSetups buildingSetupsTarget;
	
	
	public bool saveToIntroSlot;
	public bool loadFromIntroSlot;
	public bool clearStartType;
	public bool saveIntroToText;
	
	public GameObject collectionsManager;
	
	public PossibleStockAlt currentStockType;
	
	
    #region
    /// <summary>
    /// Set when the level starts or the app resumes. The next Update consumes it to pay offline
    /// business profits and then clears it.
    /// </summary>
    public bool IsBoot = false;
    public float SaveTimer = 0;
    /// <summary>
    /// Seconds between automatic saves of slot 1.
    /// </summary>
    public float SaveTimerSpan = 60;
    public GameObject FaceIconPool;
    public GameObject BuildIconPool;
    /// <summary>
    /// Toggled each frame so that UpdatePopRankingLabel runs on alternate frames only.
    /// </summary>
    public bool IsRefreshRanking = false;
    #endregion
     
    public void  OnDrawGizmos()  
    {  
        if(_grid != null)
        {
            _grid.DrawGrid();
        }
    }

	/// <summary>
	/// Sets the static instance first so that other components reached during startup can find it,
	/// caps the frame rate at 30 and caches the grid, building setups and two scene objects found
	/// by name.
	/// </summary>
	public void Awake() 
	{
		sInstance = this;
		Application.targetFrameRate = 30;
		_grid = CityGrid.GetInstance();
		AccountManagerCS.setUpAccountManagerCS( false );
		buildingSetupsTarget = EL_Singleton<BuildingSetups>.GetInstance();
		_gameInputManagerTarget = GameObject.Find("GameInputManager2");
		collectionsManager = GameObject.Find("CollectionsManager");
	}
	
	/// <summary>
	/// Message-style query: answers through args.ReturnValue with the first city controller, or
	/// null when the list is empty.
	/// </summary>
	public void ResponderGetFirstCityController(MessageOutParam args) {
		if (cityControllerArr.Count == 0) {
			args.ReturnValue = null;
		} else {
			args.ReturnValue = cityControllerArr[0];
		}
	}
	
	/// <summary>
	/// Frees unreferenced assets at level start; setting IsBoot here makes the first Update run the
	/// offline profit check against the last paused time.
	/// </summary>
	public void  Start()
	{
		ReleaseMemoryAndResources(5);
		
		if (EL_Singleton<QuestManager> .GetInstance().CurrentQuestID == 0) { // the questID starts at 0.
		}

        if (!IsBoot) {
            IsBoot = true;
        }
	}
	
    /// <summary>
    /// Routes quit through the pause path so that quitting also saves slot 1 and records the paused
    /// time.
    /// </summary>
    public void OnApplicationQuit()
    {
        this.OnApplicationPause( true );
    }

	/// <summary>
	/// On pause, undoes pending route building unless a tutorial sequence is running, stamps the
	/// pause time for the offline-profit calculation, marks Paused so Update later runs the resume
	/// path, saves slot 1 and restarts the autosave timer. On resume, it only sets IsBoot.
	/// </summary>
	public void OnApplicationPause( bool isPaused )
	{
		if( isPaused )
		{
			if (GUIPanelManager.GetTutorialSequence() <= 0) {
                routeManagerTarget.SendMessage("UndoBuildAll");
			}
			Timer.sInstance.SetLastPauesedTime(DateTime.Now);
			Paused = true;

            SaveTimer = 0;
            SaveSlot(1);

			// piwik for ios & Android.
			Native.TrackPageView("/unlock/" + EL_Singleton<UnlockManager>.GetInstance().GetUnlockCount());
			Native.TrackPageView("/quest/" + EL_Singleton<QuestManager>.GetInstance().CurrentQuestID);
			
			if (GUIPanelManager.GetTutorialSequence() > 0) {
				Native.TrackPageView("/tut/" + GUIPanelManager.GetTutorialSequence() + "/" + GUIPanelManager.GetTutorialStep());
			}
		}
        else { 
            IsBoot = true;
        }
	}

	/// <summary>
	/// Unloads assets no longer referenced and forces a full garbage collection; waitTime does not
	/// affect what happens.
	/// </summary>
	public void ReleaseMemoryAndResources(float waitTime) {
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
	
	
	public void  Update()
	{	
		// While paused, a sound-resume value of 0 unmutes audio, adds the elapsed time to
		// buildings and unlocks once and clears Paused; any other value keeps audio muted and
		// polls again next frame.
		if (Paused) 
		{
            if( Native.getSoundResume() == 0 )
            {
                AudioListener.pause = false; 
                AudioListener.volume = 1;
                BuildingsManager.sInstance.AppendDeltaTimeToBuildings();
                EL_Singleton<UnlockManager>.GetInstance().AppendDeltaTime();
                Paused = false;
            }
            else
            {
                AudioListener.pause = true;
                AudioListener.volume = 0;
                Paused = true;
            }
		}

        // Offline profit is paid in steps by elapsed seconds since the last pause: 1440 or more
        // pays twice, 720 to 1439 once, less pays nothing. For example, 1000 seconds gives one
        // AddBusinessProfits call.
        if (IsBoot)
        {
            int delta = (int)(DateTime.Now - Timer.sInstance.LastPausedTime).TotalSeconds;

            if (delta >= 1440)
            {
                StationManager.sInstance.AddBusinessProfits();
                StationManager.sInstance.AddBusinessProfits();
            }
            else if (delta >= 720)
            {
                StationManager.sInstance.AddBusinessProfits();
            }

            IsBoot = false;
        }

		
		/////         mouse icon feedback things       /////
		GridLocRealLoc gridLocRealLoc;
		// Each frame in a placement mode, the preview follows the map point under the screen
		// centre; the ...Down methods only do work when that grid cell changes.
		switch ( actionToTake )
		{
		case PossibleActions.placeStationMode:
			gridLocRealLoc = new GridLocRealLoc( GridArithmetic.CentreScreenMapCoords(), GridLocRealLocType.RealLoc );
			PlaceTrainStationDown( gridLocRealLoc );
			break;
		case PossibleActions.placePlayerBuildingMode:
			gridLocRealLoc = new GridLocRealLoc( GridArithmetic.CentreScreenMapCoords(), GridLocRealLocType.RealLoc );
			PlacePlayerBuildingDown ( gridLocRealLoc );
			break;
		case PossibleActions.placeFactoryMode:
			break;
		}
		/////                                           /////
		
		
		if (clearStartType == true) {
			clearStartType = false;
			AccountManagerCS.setKeyString("StartType", "test");
		}

        // refresh time
        SaveTimer += Time.deltaTime;
        // Autosave: once SaveTimer reaches SaveTimerSpan (60 seconds by default), slot 1 is saved,
        // the timer restarts and a garbage collection runs.
        if( SaveTimer >= SaveTimerSpan )
        {
            this.SaveSlot( 1 );
            SaveTimer = 0;
            GC.Collect();
        }

        // refresh ranking
        if (IsRefreshRanking == false){

            UpdatePopRankingLabel();
            IsRefreshRanking = true;
        }
        else{
            IsRefreshRanking = false;
        }
        
    }
	
	
	/// <summary>
	/// Loads the "TutorialPanel" resource, instantiates it and starts its tutorial at once.
	/// </summary>
	public void StartTutorial() {
		GameObject tutorialPanel = (GameObject) Instantiate(Resources.Load("TutorialPanel"));
		tutorialPanel.GetComponent<GUITutorialPanel>().StartTutorial();
	}


	public void StartOpening() {
		GameObject dummy = (GameObject) Instantiate(Resources.Load("Opening"));
	}
	

	/// <summary>
	/// The dialog panel's children are deactivated while the root stays active, so its content
	/// starts hidden.
	/// </summary>
	public void StartTutorialDialog() {
		GameObject dialogPanel = (GameObject) Instantiate(Resources.Load("TutorialDialogPanel"));
		dialogPanel.SetActiveRecursively(false);
		dialogPanel.active = true;
	}
	

	
	/// <summary>
	/// Sums population, production and business over every city controller and publishes the totals
	/// and the city count to GlobalObjects. Each UI label that differs is rewritten and its parent
	/// pulses.
	/// </summary>
	public void UpdatePopRankingLabel() {
		
		int totalPop = 0;
        int totalProduction = 0;
        int totalBusiness = 0;
		
		// Every entry must carry a CityControllerRules component; destroyed controllers are
		// removed from the list by DestroyCityController before this runs again.
		foreach( GameObject aController in cityControllerArr )
		{
			CityControllerRules citycontscript = aController.GetComponent<CityControllerRules>();
			totalPop += citycontscript.cityPopulation;
            totalProduction += citycontscript.cityProduction;
            totalBusiness += citycontscript.cityBusiness;
		}
		
		
		
		EL_Singleton<GlobalObjects>.GetInstance().TotalPopulationCount = totalPop;
		EL_Singleton<GlobalObjects>.GetInstance().TotalProduction = totalProduction;
        EL_Singleton<GlobalObjects>.GetInstance().TotalBusiness = totalBusiness;
		EL_Singleton<GlobalObjects>.GetInstance().TotalCityCount = cityControllerArr.Count;
		
		// The labels must hold integer text, because int.Parse throws on anything else; the punch
		// scales the parent to 1.05 over 0.5 seconds so that a changed value draws attention.
		if( int.Parse( GUIGameFace.sInstance.PopulationLabel.text ) != totalPop )
		{
			GUIGameFace.sInstance.PopulationLabel.text = "" + totalPop;
			iTween.PunchScale(GUIGameFace.sInstance.PopulationLabel.transform.parent.gameObject, Vector3.one * 1.05f, 0.5f);
		}
		
        if (int.Parse(GUIGameFace.sInstance.ProductionLabel.text) != totalProduction)
        {
            GUIGameFace.sInstance.ProductionLabel.text = "" + totalProduction;
            iTween.PunchScale(GUIGameFace.sInstance.ProductionLabel.transform.parent.gameObject, Vector3.one * 1.05f, 0.5f);
        }

        if (int.Parse(GUIGameFace.sInstance.BusinessLabel.text) != totalBusiness)
        {
            GUIGameFace.sInstance.BusinessLabel.text = "" + totalBusiness;
            iTween.PunchScale(GUIGameFace.sInstance.BusinessLabel.transform.parent.gameObject, Vector3.one * 1.05f, 0.5f);
        }
	}
	
	
	public void SetStationReference( int referenceNo )
	{
		stationReference = referenceNo; 
	}

	
	public void LoadStart( int slot )
	{
		LoadHandlerJS.sInstance.LoadFromSlot( slot );
	}

	// The game keeps one save slot, 1.
	public void LoadFromIntroSlot()
	{
		LoadStart( 1 );
	}

	/// <summary>
	/// Skipped during tutorial sequence 1. Otherwise packs every city controller's state, hands it
	/// to the save handler for the slot and marks the slot as filled with the current version, e.g.
	/// keys "Slot1" = "filled" and "Slot1Version" = "1".
	/// </summary>
	public void SaveSlot( int slot )
	{
		if (GUIPanelManager.GetTutorialSequence() == 1) return;

		CitySaveInfoPackager newCityInfoPackager = new CitySaveInfoPackager();
		CityControllerSaveInfo[] newCityInfoPacked = newCityInfoPackager.PackageSaveInfo( cityControllerArr.ToArray() );

		saveHandler.InitiateSave( newCityInfoPacked, slot );
		AccountManagerCS.setKeyString("Slot" + slot, "filled");
		AccountManagerCS.setKeyString("Slot" + slot + "Version", saveVersion.ToString());
	}

	/// <summary>
	/// Stores the building chosen for placement and its stock type, which ConfirmPlayerBuilding
	/// later adds to the in-use collection.
	/// </summary>
	public void SetPlayerBuilding( BuildingSetup buildingsToSetup )
	{
		playerBuildingToCreate = buildingsToSetup;
        currentStockType = buildingsToSetup.StockType;
	}
	
	/// <summary>
	/// Enters station placement: a centre point of (-1,-1,-1) makes it return without changing
	/// mode. Otherwise it replaces any old preview with one for the setup at stationReference and
	/// sets placeStationMode so that Update moves that preview.
	/// </summary>
	public void PlaceStationMode()
	{
		Vector3 mousePosition = GridArithmetic.CentreScreenMapCoords();
		
		GridLocRealLoc gridLocRealLoc;
		if( mousePosition != new Vector3( -1, -1, -1 ) )		
		{
			Vector3 gridloc = GridArithmetic.GetGridFromLocation( mousePosition );
			gridLocRealLoc = new GridLocRealLoc( mousePosition, GridLocRealLocType.RealLoc );
		}
		else
		{
			return;
		}

		if( tempFeedbackTrainStation != null )
		{
			Destroy( tempFeedbackTrainStation.gameObject );
		}
		// The index must be valid for buildingsToSetup; an out-of-range stationReference throws
		// here.
		stationToCreate = buildingSetupsTarget.buildingsToSetup[ stationReference ];
		if(stationToCreate != null) 
		{
			PlaceFeedbackStation( gridLocRealLoc );
		}
		actionToTake = PossibleActions.placeStationMode;
	}
	
	/// <summary>
	/// Enters player building placement at the screen centre, replacing any old preview. Unlike
	/// PlaceStationMode, it does not test for the (-1,-1,-1) point.
	/// </summary>
	public void PlacePlayerBuildingMode()
	{
		GridLocRealLoc gridLocRealLoc = new GridLocRealLoc( GridArithmetic.CentreScreenMapCoords(), GridLocRealLocType.RealLoc );
		
		if( tempFeedbackPlayerBuilding != null )
		{
			Destroy( tempFeedbackPlayerBuilding.gameObject );
		}

		if (playerBuildingToCreate != null) {
			PlaceFeedbackBuilding( gridLocRealLoc );
		}
		actionToTake = PossibleActions.placePlayerBuildingMode;
	}
	
	/// <summary>
	/// Steps through 0, 90, 180, 270 and back to 0.
	/// </summary>
	public void RotateBuilding()
	{
		intendedBuildingRotation += 90;
		if (intendedBuildingRotation >= 360) {
			intendedBuildingRotation = 0;
		}
        // Resetting the last cell makes the next ...Down call refresh position and rotation even
        // if the cursor has not moved, unless the cursor cell is exactly (-1,-1,-1).
        oldGridLocation = new Vector3(-1, -1, -1);
	}
	
	
	
	/// <summary>
	/// Starts a station preview with rotation reset to 0. A setup is picked from stationReference
	/// only when intendedTrainStation is nothing; otherwise the previous stationToCreate is reused,
	/// and a null setup leaves no preview.
	/// </summary>
	public void PlaceTrainStationStart( GridLocRealLoc gridLocRealLoc )
	{
		intendedBuildingRotation = 0;
		
		if( tempFeedbackTrainStation != null )
		{
			Destroy( tempFeedbackTrainStation.gameObject );
		}
		
		switch ( intendedTrainStation )
		{
			case StationTypes.nothing:
			stationToCreate = buildingSetupsTarget.buildingsToSetup[ stationReference ];
			break;
		}
		if( stationToCreate == null ) 
		{
			return;
		}
		PlaceFeedbackStation( gridLocRealLoc );
		
	}
	
	/// <summary>
	/// Requires tempFeedbackTrainStation to exist, which a ...Mode or ...Start call ensures. On a
	/// new cell it snaps the preview to that cell's centre, recolours it and rebuilds its rotation
	/// from identity so that repeated calls do not add up.
	/// </summary>
	public void PlaceTrainStationDown( GridLocRealLoc gridLocRealLoc )
	{
		if( oldGridLocation != gridLocRealLoc.GridLoc )
		{
			oldGridLocation = gridLocRealLoc.GridLoc;
			
			tempFeedbackTrainStation.position = gridLocRealLoc.RealLocGridCentre;
						
			ColorStationCorrectly( gridLocRealLoc, tempFeedbackTrainStation );
						
			tempFeedbackTrainStation.rotation = Quaternion.identity;
			tempFeedbackTrainStation.Rotate( 0, intendedBuildingRotation, 0 );
			
		}
		
	}
	
	/// <summary>
	/// Compares the cursor's world point with every recorded station centre. An empty list returns
	/// false; e.g. with a check distance of 30, a station 20 units away returns true.
	/// </summary>
	public bool NearbyStationCheck( GridLocRealLoc gridLocRealLoc )
	{
		//loop through existing stations to see if near
		for( int i = 0; i < stationLocationArr.Count; i++ )
		{
			Vector3 locationOfStation = stationLocationArr[ i ];
			float distToOtherStation = Vector3.Distance( gridLocRealLoc.RealLoc, locationOfStation );
			if( distToOtherStation < nearbyStationCheckDistance )
			{				
				return true;
			}
		}
		return false;
	}
	
	public void TooCloseToOtherStationDialogCall()
	{
	}
	
	public void SetTutorialMode( bool setTo )
	{
		tutorialMode = setTo;
	}
	
	/// <summary>
	/// Checks run in a fixed order, and the first failure shows its dialog. Passing all checks
	/// stores costs and cells for ConfirmStation and, in tutorial mode, advances the tutorial; it
	/// does not build anything itself.
	/// </summary>
	public void CheckIfAllowedStation()
	{
		//this is called on determining if you are allowed to build a station,
		//first get placmenet co ordinates of the station
		//then check to see that other stations are not near.
		
		GridLocRealLoc gridLocRealLoc = new GridLocRealLoc( GridArithmetic.CentreScreenMapCoords(), GridLocRealLocType.RealLoc );
		
		if( NearbyStationCheck( gridLocRealLoc ) )
		{
            GUIDialog.Show(GameString.GetString("DIALOG_BAD_NEARBY"), GUIDialog.GUIDialogButton.OK);
		}
        else if( IsNotSlopeArea(90.0f) == false )
        {
            GUIDialog.Show(GameString.GetString("DIALOG_SLOPE_BUILDING"), GUIDialog.GUIDialogButton.OK);
        }
        else if (SuitableRegionCheck(gridLocRealLoc) == false)
        {
            GUIDialog.Show(GameString.GetString("DIALOG_BAD_POSITION"), GUIDialog.GUIDialogButton.OK);
        }
		else if( CalculateStationCosts() ) //calculate costs will return true if the station can be afforded
		{
			if( tutorialMode )
			{
				tutorialHandler.SendMessage( "GoToNextTutorialStep" );
			}
		}
		else //not allowed, issue dialog box
		{
            GUIDialog.Show(GameString.GetString("DIALOG_BAD_NEARBY"), GUIDialog.GUIDialogButton.OK);
		}
	}

	/// <summary>
	/// Message form of the station check: ReturnValue carries a localized reason, the literal
	/// "Sorry" when the footprint holds a route node, station or raw cell, or null when placement
	/// may proceed.
	/// </summary>
	public void CheckIfAllowedStation2(MessageOutParam args)
	{
		GridLocRealLoc gridLocRealLoc = new GridLocRealLoc( GridArithmetic.CentreScreenMapCoords(), GridLocRealLocType.RealLoc );

		if( NearbyStationCheck( gridLocRealLoc ) )
		{
			args.ReturnValue = GameString.GetString("DIALOG_CLOSE_STATION");
		}
        else if( IsNotSlopeArea(90.0f) == false )
        {
            args.ReturnValue = GameString.GetString("DIALOG_SLOPE_BUILDING");
        }
        else if (SuitableRegionCheck(gridLocRealLoc) == false)
        {
            args.ReturnValue = GameString.GetString("DIALOG_BAD_POSITION");
        }
		else if( CalculateStationCosts2() ) //calculate costs will return true if the station can be afforded
		{
			args.ReturnValue = null;
		}
		else //not allowed, issue dialog box
		{
			args.ReturnValue = "Sorry";
		}
	}
	
	/// <summary>
	/// Rejects a cell whose terrain zone is below 3, a footprint already occupied from the cursor
	/// cell, or, for building previews, a spot outside the closest city's building range. Each
	/// footprint test uses the cursor cell as its corner.
	/// </summary>
	public bool SuitableRegionCheck( GridLocRealLoc gridLocRealLoc )
	{
        Vector3 botLeftSquareStation = gridLocRealLoc.GridLoc;

        if ((byte)TerrainGrid.GetTerrainZone((int)( botLeftSquareStation.x ), (int)( botLeftSquareStation.z ) ) < 3) 
		{			
			return false;
		}
		// The station footprint is tested only while a station preview exists; the player building
		// footprint test below runs in every case.
		if( tempFeedbackTrainStation != null )
		{
			Vector3 buildingGridSpaceStation = RotatedGridSize( stationToCreate.buildingGridSize );
			if( _grid.IsGridCellRangeOccupied( botLeftSquareStation, buildingGridSpaceStation ) )
			{
				return false;
			}
		}
		
		if( _grid.IsGridCellRangeOccupied( botLeftSquareStation, RotatedGridSize( playerBuildingToCreate.buildingGridSize ) ) )
		{
			return false;
		}
		
		// GetDistanceToClosestCity returns -1 when no city lies within
		// placeBuildingLookForCityDistance; it also sets closestCityController, which the range
		// test and ConfirmPlayerBuilding both rely on.
		if( tempFeedbackPlayerBuilding != null )
		{
			Vector3 locationWithoutGrid = GridArithmetic.GetLocationFromGrid( botLeftSquareStation );
			float distToClosestCity = GetDistanceToClosestCity( locationWithoutGrid );
            if (distToClosestCity == -1 || distToClosestCity > closestCityController.cityBuildingRange)
            {
                return false;
            }
		}
		
		return true;
	}

	/// <summary>
	/// Casts a sphere of the given radius along the ray through the viewport centre and returns
	/// false as soon as any hit object carries LandInfo marked as a slope. Stations use radius 90
	/// and player buildings use 10.
	/// </summary>
	private bool IsNotSlopeArea( float Radius) {

        float heightOffset = 0.05f;
        int numColliders = 0;
        int layerMask = 1 << 13;
        Ray ray = Camera.mainCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

        foreach (RaycastHit hit in Physics.SphereCastAll(ray, Radius)) {
			LandInfo landInfo = hit.transform.GetComponent<LandInfo>();
			
			if (landInfo != null && landInfo.IsSlope) {
				return false;
			}
        }
        
        return true;
    }

    /// <summary>
    /// Message form of the player building check. It answers with an untranslated string key on
    /// failure; on success it only stores the costs, so a fresh args keeps a null ReturnValue.
    /// </summary>
    public void CheckIfAllowedBuilding2(MessageOutParam args)
    {
        //this is called on determining if you are allowed to build a player building,
        //first get placmenet co ordinates of the building
        //then check to see that other stuff in the way.
        //then calculate the costs, with the cost of previously built stuff in the way

        GridLocRealLoc gridLocRealLoc = new GridLocRealLoc(GridArithmetic.CentreScreenMapCoords(), GridLocRealLocType.RealLoc);
        
        if (playerBuildingToCreate.IsBuildCountMax())
        {
            args.ReturnValue = "DIALOG_BUILD_FULL";
            return;
        }
        
        // determine if there has nothing on the ground.
        if ( IsNotSlopeArea(10.0f) == false )
        {
            args.ReturnValue = "DIALOG_SLOPE_BUILDING";
            return;
        }

        if (SuitableRegionCheck(gridLocRealLoc) == false)
        {
            args.ReturnValue = "DIALOG_BAD_POSITION" ;
            return;
        }
        else
        {
            // Runs only after the region check passes; it repeats that check itself and stores the
            // costs for ConfirmPlayerBuilding.
            CalculateBuildingCosts2( args );
        }
    }

    /// <summary>
    /// The factory form of CheckIfAllowedBuilding2, sent by the cloud panel without an argument: a
    /// refused placement shows its dialog here, an allowed one is confirmed.
    /// </summary>
    public void CheckIfAllowedFactory()
    {
        // A fresh MessageOutParam is used, so a null ReturnValue after the check means every test
        // passed.
        MessageOutParam args = new MessageOutParam();
        CheckIfAllowedBuilding2(args);
        if (args.ReturnValue != null)
        {
            GUIDialog.Show(GameString.GetString(System.Convert.ToString(args.ReturnValue)), GUIDialog.GUIDialogButton.OK);
        }
        else
        {
            ConfirmCancelReply(true);
        }
    }

    /// <summary>
    /// Stores a delete cost of zero, an empty list of cells to destroy and the setup's costToPlace,
    /// so ConfirmPlayerBuilding charges only the placement price. A failed region check writes
    /// DIALOG_BAD_POSITION and leaves the stored values unchanged.
    /// </summary>
    private void CalculateBuildingCosts2(MessageOutParam args)
    {
        GridLocRealLoc gridLocRealLoc = new GridLocRealLoc(GridArithmetic.CentreScreenMapCoords(), GridLocRealLocType.RealLoc);

        int deleteCost = 0;
        int placeCost;
        Vector3 buildingGridSize = playerBuildingToCreate.buildingGridSize;
        List<Vector3> newGridSquaresToDestroy = new List<Vector3>();
        Vector3 gridLocation;
        bool hitRoute = false;
        Vector3 gridLocationToCompare;
		
        placeCost = playerBuildingToCreate.costToPlace;

        GridLocRealLoc botLeftSquareGLRL = DetermineBotLeftSquare(gridLocRealLoc, buildingGridSize);
        Vector3 botLeftSquare = botLeftSquareGLRL.GridLoc;
        //determine closest city controller and build-ability check
        if (SuitableRegionCheck(gridLocRealLoc) == false)
        {
            args.ReturnValue = "DIALOG_BAD_POSITION";
            return;
        }
        

        deleteCostStorage = deleteCost;

        gridSquaresToDestroyStorage = newGridSquaresToDestroy;

        placeBuildingCostStorage = placeCost;
    }

    //this is called mainly by gameinputgliphbutton.cs
    public void CancelBuild()
    {
        // Leaves placement without building: removes previews, resets the input manager and takes
        // the camera out of build view.
        DestroyAllTempFeedbacks();
        _gameInputManagerTarget.SendMessage("SetToDefaultState");
		Camera.mainCamera.SendMessage( "UnSetToBuildView" );
    }
	
	/// <summary>
	/// Walks every cell of the rotated station footprint to collect the buildings to remove and
	/// their delete cost. It returns false, storing nothing, if any cell is held by a route node,
	/// station or raw object; otherwise it stores the costs and cells for ConfirmStation.
	/// </summary>
	private bool CalculateStationCosts() 
	{
		//this function should return false if id is not possible to acquire enough money to build all the things
		//false also if cant build anything at all
	
		Vector3 centreScreenLoc = GridArithmetic.CentreScreenMapCoords();
        Vector3 centreScreenGrid = GridArithmetic.GetGridFromLocation(centreScreenLoc);
		Vector3 centreScreenGridWC; 
		
		int deleteCost = 0;
		int placeCost;
		// CreateNewTrainStation occupies the rotated footprint.
		Vector3 buildingGridSize = RotatedGridSize( stationToCreate.buildingGridSize );
		List<Vector3> newGridSquaresToDestroy = new List<Vector3>();
		List<BuildingGriddable> buildingsToDelete = new List<BuildingGriddable>();
		Vector3 gridLocation;
		bool hitRoute = false;
		Vector3 gridLocationToCompare;
		
		placeCost = stationToCreate.costToPlace;
		
        centreScreenGridWC = GridArithmetic.GetLocationFromGrid( centreScreenGrid );
		
		// the code below is used for ensuring the station is placed on the mouse cursor instead of centred on it. this solves also the subsequent check for allocated space, and should be used as the benchmark for station placement
        Vector3 botLeftSquare = centreScreenGrid;

        // The footprint corner is the centre cell minus half the size, rounded down; e.g. a 3x5
        // station at cell (10,0,20) has corner (9,0,18) and covers x 9 to 11 and z 18 to 22.
        botLeftSquare.x = botLeftSquare.x - Mathf.Floor(buildingGridSize.x / 2);
        botLeftSquare.z = botLeftSquare.z - Mathf.Floor(buildingGridSize.z / 2);

        // this code will go through all the squares that the station will occupy, and populate the records with the squares that currently occupy ground
        for (int i = 0; i < buildingGridSize.x; i++)
        {
            Vector3 columnStart = botLeftSquare;
            columnStart.x += i;
			
            for (int j = 0; j < buildingGridSize.z; j++)
            {
                Vector3 cell = columnStart;
                cell.z += j;

                Vector3 locationWithoutGrid = GridArithmetic.GetLocationFromGrid(cell);
                
				// Each building on the footprint adds its delete cost to the price once. A cell may
				// be added to the list more than once; ClearGridLocation returns early for cells
				// already freed.
				if( _grid.IsCellOccupied( locationWithoutGrid ) ) 
				{					
					IGriddable occupier = _grid.GetOccupier( locationWithoutGrid );
					switch( occupier.GriddableType )
					{
					case "Building":
						newGridSquaresToDestroy.Add( cell );
						BuildingGriddable asBuilding = occupier as BuildingGriddable;
						if( !buildingsToDelete.Contains( asBuilding ) )
						{
							buildingsToDelete.Add( asBuilding );
							deleteCost += asBuilding.CostToDelete;
						}
						break;
					case "RouteNode":
						hitRoute = true;
						break;
					case "Station":
						hitRoute = true;
						break;
					case "Raw":
						hitRoute = true;
						break;
					default:	
						newGridSquaresToDestroy.Add( cell );
						break;
					}
					newGridSquaresToDestroy.Add( cell );
				}

            }
        }

		if( hitRoute )
		{
			return false;
		}
		
		deleteCostStorage = deleteCost;
		gridSquaresToDestroyStorage = newGridSquaresToDestroy;
		placeBuildingCostStorage = placeCost;
		
		return true;
	}

    /// <summary>
    /// Uses the same footprint walk and storage as CalculateStationCosts; CheckIfAllowedStation2
    /// calls it so that the message-based check stores what ConfirmStation needs.
    /// </summary>
    private bool CalculateStationCosts2()
    {
        //this function should return false if id is not possible to acquire enough money to build all the things
        //false also if cant build anything at all

        Vector3 centreScreenLoc = GridArithmetic.CentreScreenMapCoords();
        Vector3 centreScreenGrid = GridArithmetic.GetGridFromLocation(centreScreenLoc);
        Vector3 centreScreenGridWC;

        int deleteCost = 0;
        int placeCost;
        Vector3 buildingGridSize = RotatedGridSize(stationToCreate.buildingGridSize);
        List<Vector3> newGridSquaresToDestroy = new List<Vector3>();
        List<BuildingGriddable> buildingsToDelete = new List<BuildingGriddable>();
        Vector3 gridLocation;
        bool hitRoute = false;
        Vector3 gridLocationToCompare;

        placeCost = stationToCreate.costToPlace;

        centreScreenGridWC = GridArithmetic.GetLocationFromGrid(centreScreenGrid);

        // the code below is used for ensuring the station is placed on the mouse cursor instead of centred on it. this solves also the subsequent check for allocated space, and should be used as the benchmark for station placement
        Vector3 botLeftSquare = centreScreenGrid;

        // Same corner rule: centre cell minus floor(size/2) on x and z.
        botLeftSquare.x = botLeftSquare.x - Mathf.Floor(buildingGridSize.x / 2);
        botLeftSquare.z = botLeftSquare.z - Mathf.Floor(buildingGridSize.z / 2);

        // this code will go through all the squares that the station will occupy, and populate the records with the squares that currently occupy ground
        for (int i = 0; i < buildingGridSize.x; i++)
        {
            Vector3 columnStart = botLeftSquare;
            columnStart.x += i;

            for (int j = 0; j < buildingGridSize.z; j++)
            {
                Vector3 cell = columnStart;
                cell.z += j;

                Vector3 locationWithoutGrid = GridArithmetic.GetLocationFromGrid(cell);

                if (_grid.IsCellOccupied(locationWithoutGrid))
                {
                    IGriddable occupier = _grid.GetOccupier(locationWithoutGrid);
                    switch (occupier.GriddableType)
                    {
                        case "Building":
                            newGridSquaresToDestroy.Add(cell);
                            BuildingGriddable asBuilding = occupier as BuildingGriddable;
                            if (!buildingsToDelete.Contains(asBuilding))
                            {
                                buildingsToDelete.Add(asBuilding);
                                deleteCost += asBuilding.CostToDelete;
                            }
                            break;
                        case "RouteNode":
                            hitRoute = true;
                            break;
                        case "Station":
                            hitRoute = true;
                            break;
                        case "Raw":
                            hitRoute = true;
                            break;
                        default:
                            newGridSquaresToDestroy.Add(cell);
                            break;
                    }
                    newGridSquaresToDestroy.Add(cell);
                }

            }
        }

        if (hitRoute)
        {
            return false;
        }

        deleteCostStorage = deleteCost;
        gridSquaresToDestroyStorage = newGridSquaresToDestroy;
        placeBuildingCostStorage = placeCost;

        return true;
	}
	
    //this is the detailed building of the station, including the city it si assigned and creating a new city if necessary
	public void ConfirmStation()
	{
		// Reads the centre point again, so the station is built where the cursor is now, while the
		// cells to clear and the costs come from the last check.
		GridLocRealLoc gridLocRealLoc = new GridLocRealLoc( GridArithmetic.CentreScreenMapCoords(), GridLocRealLocType.RealLoc ); 
		
		//first destroy objects in the array of things to destroy
		for( int i = 0; i < gridSquaresToDestroyStorage.Count; i++ )
		{
			// Clearing comes before creation so that removed buildings free their cells before
			// CreateNewTrainStation occupies the footprint.
			ClearGridLocation( gridSquaresToDestroyStorage[i] );
		}
		CreateNewTrainStation( gridLocRealLoc, true, 0 );
		
		//deduct from player finance the deleteCost and trackCostStorage
        playerFinancesTarget.DeductFunds(deleteCostStorage + placeBuildingCostStorage);
		GameObject.Find( "Main Camera" ).SendMessage( "UnSetToBuildView" );



		// Only station references 0 to 4 map to a stock type; any other value leaves
		// currentStockType as it was before it is added to the in-use collection.
		switch(stationReference)
		{
		case 0:
			currentStockType = PossibleStockAlt.StationBasic;
			break;
		case 1:
			currentStockType = PossibleStockAlt.StationDoublePlatformOutside;
			break;
		case 2:
			currentStockType = PossibleStockAlt.StationDoublePlatformInside;
			break;
		case 3:
			currentStockType = PossibleStockAlt.RaisedDoublePlatformInside;
			break;
		case 4:
			currentStockType = PossibleStockAlt.RaisedDoublePlatformOutside;
			break;
		}
		collectionsManager.SendMessage("AddToInUseDic", currentStockType);
	}
	
	/// <summary>
	/// Builds the chosen player building at the rotated footprint's corner. A city at building
	/// capacity shows a dialog and stops before anything is built or charged.
	/// </summary>
	public void ConfirmPlayerBuilding()
	{
		// CreateBuilding occupies the rotated footprint from this corner.
		Vector3 buildingGridSize = RotatedGridSize( playerBuildingToCreate.buildingGridSize );
		GridLocRealLoc gridLocRealLoc = new GridLocRealLoc( GridArithmetic.CentreScreenMapCoords(), GridLocRealLocType.RealLoc );

		GridLocRealLoc botLeftSquareGLRL = DetermineBotLeftSquare( gridLocRealLoc, buildingGridSize );
		//actual botttom left corner invisible square
        Vector3 botLeftSquare = botLeftSquareGLRL.GridLoc;

        // closestCityController comes from the last SuitableRegionCheck, so a passing check must
        // come before this call or the field may be null or stale.
        if (closestCityController.IsBuildingCapacityFull())
        {
            //halt the project, and issue a dialog box
            GUIDialog.Show(GameString.GetString("DIALOG_BUILD_FULL"), GUIDialog.GUIDialogButton.OK);
            return;
        }

        // A null data string marks a fresh build, not a load; CreateBuilding then applies the
        // current rotation and processing time.
        CreateBuilding(playerBuildingToCreate, botLeftSquare, null);

		//deduct from player finance the deleteCost and trackCostStorage
        playerFinancesTarget.DeductFunds(deleteCostStorage + placeBuildingCostStorage);

        GameObject.Find( "Main Camera" ).SendMessage("UnSetToBuildView");
		collectionsManager.SendMessage("AddToInUseDic", currentStockType);
	}
	
	/// <summary>
	/// Confirming builds according to the current mode, then removes previews, resets input and
	/// leaves build view. A false reply changes no state.
	/// </summary>
	public void ConfirmCancelReply( bool confirm )
	{
		if( confirm )
		{
			//confirmed is true, confirm the track
			switch( actionToTake )
			{
				case PossibleActions.placeStationMode:
					ConfirmStation();
					break;
				case PossibleActions.placePlayerBuildingMode:
					ConfirmPlayerBuilding();
					break;
				default:
					break;
			}
			//deactivate build mode
			//Destroy feedback objects
			DestroyAllTempFeedbacks();
			//GameInputManager2
			_gameInputManagerTarget.SendMessage( "SetToDefaultState" );
			GameObject.Find( "Main Camera" ).SendMessage( "UnSetToBuildView" );
		}
		else
		{
			//cancel the track
			switch( actionToTake )
			{
				case PossibleActions.placeStationMode:
					break;
				case PossibleActions.placePlayerBuildingMode:
					break;
				case PossibleActions.placeFactoryMode:
					break;
				default:
					break;
			}
		}
	}
	
	public void DestroyAllTempFeedbacks()
	{
		if( tempFeedbackTrainStation != null )
		{
			Destroy( tempFeedbackTrainStation.gameObject );
		}
		if( tempFeedbackPlayerBuilding != null )
		{
			Destroy( tempFeedbackPlayerBuilding.gameObject );
		}
	}
	
	/// <summary>
	/// Tints a station preview with the route manager's non-occupying colour when the spot is
	/// sloped, too near another station or unsuitable, and with the default colour otherwise. No
	/// tint is sent while a tutorial panel instance exists.
	/// </summary>
	public void ColorStationCorrectly( GridLocRealLoc gridLocRealLoc, Transform station )
	{
		Color colorToUse;
		if( IsNotSlopeArea(90.0f) == false ) 
		{
			colorToUse = routeManagerTarget.nonOccupyingRouteMaterial;
		}
		else if( NearbyStationCheck( gridLocRealLoc ) || !SuitableRegionCheck( gridLocRealLoc ) ) 
		{
			colorToUse = routeManagerTarget.nonOccupyingRouteMaterial;
		}
		else
		{
			colorToUse = routeManagerTarget.defaultRouteMaterial;
		}
		if( GUITutorialPanel.sInstance == null )
		{
			// DontRequireReceiver keeps the message from raising an error when no component
			// handles setMaterialColor.
			station.SendMessage( "setMaterialColor", colorToUse, SendMessageOptions.DontRequireReceiver );
		}
	}
	
	/// <summary>
	/// Building preview tint: a 10-unit slope test and the region test, with no station spacing
	/// rule.
	/// </summary>
	public void ColorPlayerBuildingCorrectly( GridLocRealLoc gridLocRealLoc, Transform building )
	{
		Color colorToUse;
		if( IsNotSlopeArea(10.0f) == false )
		{
			colorToUse = routeManagerTarget.nonOccupyingRouteMaterial;
		}
		else if( !SuitableRegionCheck( gridLocRealLoc ) ) 
		{
			colorToUse = routeManagerTarget.nonOccupyingRouteMaterial;
		}
		else
		{
			colorToUse = routeManagerTarget.defaultRouteMaterial;
		}
		building.SendMessage( "setMaterialColor", colorToUse, SendMessageOptions.DontRequireReceiver );
	}
	
	public void CalculateTrackCosts()
	{
	}
	
	/// <summary>
	/// Moves the building preview only when the cursor cell changes. Each even dimension larger
	/// than 1 shifts the preview back by half a cell; e.g. with cellSizeLevel 10, a width of 2
	/// gives an x offset of 5.
	/// </summary>
	public void PlacePlayerBuildingDown( GridLocRealLoc gridLocRealLoc )
	{
		if( oldGridLocation != gridLocRealLoc.GridLoc )
		{
			oldGridLocation = gridLocRealLoc.GridLoc;

			Vector3 offsetFix = Vector3.zero;
			Vector3 buildingGridSize = playerBuildingToCreate.buildingGridSize;
			int width, depth;

			width = (int)buildingGridSize.x;
			depth = (int)buildingGridSize.z;
			
			if (depth != 1 && depth % 2 == 0) {
				// cellSizeLevel / 2 is integer division, so an odd cell size rounds down, e.g. 5
				// gives 2.
				offsetFix.z = cellSizeLevel / 2;
			} 
			if (width != 1 && width % 2 == 0) {
				offsetFix.x = cellSizeLevel / 2;
			}

			tempFeedbackPlayerBuilding.position = gridLocRealLoc.RealLocGridCentre - offsetFix;
			tempFeedbackPlayerBuilding.rotation = Quaternion.identity;
			tempFeedbackPlayerBuilding.Rotate( 0, intendedBuildingRotation, 0 );
			ColorPlayerBuildingCorrectly( gridLocRealLoc, tempFeedbackPlayerBuilding );
		}
	}
	
	// The footprint as placed: x and z swap for 90 and 270 degrees.
	private Vector3 RotatedGridSize( Vector3 size )
	{
		// Example: a size of (2,1,4) becomes (4,1,2) at 90 or 270 degrees and stays (2,1,4) at 0
		// or 180.
		return intendedBuildingRotation == 90 || intendedBuildingRotation == 270 ? new Vector3( size.z, size.y, size.x ) : size;
	}
	
	/// <summary>
	/// Returns the corner cell of a footprint centred on the given cell, typed as a grid location;
	/// e.g. size (3,1,4) at cell (10,0,10) gives (9,0,8).
	/// </summary>
	public GridLocRealLoc DetermineBotLeftSquare( GridLocRealLoc gridLocRealLoc, Vector3 buildingGridSize )
	{
		//actual bottom left corner invisible square
		Vector3 botLeftSquare = gridLocRealLoc.GridLoc;

		botLeftSquare.x -= Mathf.Floor( buildingGridSize.x / 2 );
		botLeftSquare.z -= Mathf.Floor( buildingGridSize.z / 2 );
		
		return new GridLocRealLoc( botLeftSquare, GridLocRealLocType.GridLoc );
	}
	
	/// <summary>
	/// Starts from the centre of the footprint's corner cell and shifts by half a cell per extra
	/// column and row to reach the footprint's middle, then drops it to map height. E.g. with
	/// cellSizeLevel 10 and width 3, x moves 10 units.
	/// </summary>
	public GridLocRealLoc DetermineInstantiationLocation( GridLocRealLoc gridLocRealLoc, Vector3 buildingGridSize )
	{
		//actual bottom left corner invisible square
		GridLocRealLoc botLeftSquareGLRL = DetermineBotLeftSquare( gridLocRealLoc, buildingGridSize );

		//centre of that visible square
		//adjust real loc to mid of where building is to be placed
		Vector3 botLeftSquareRealLoc = botLeftSquareGLRL.RealLocGridCentre;
		int building_width = (int)buildingGridSize.x;		

		if (building_width != 1) {
			botLeftSquareRealLoc.x += ((cellSizeLevel / 2) * (building_width - 1));
		}
		botLeftSquareRealLoc.z += ((cellSizeLevel / 2) * (buildingGridSize.z - 1));

		botLeftSquareRealLoc = GridArithmetic.GetMapHeightAtLocation( botLeftSquareRealLoc );
		return new GridLocRealLoc( botLeftSquareRealLoc, GridLocRealLocType.RealLocGridCentre );
	}
	
	/// <summary>
	/// Instantiates the building preview at the footprint middle, using the unrotated size. An odd
	/// depth above 1 moves it half a cell further on z before it is rotated and tinted.
	/// </summary>
	public void PlaceFeedbackBuilding( GridLocRealLoc gridLocRealLoc )
	{
		Vector3 buildingGridSize = playerBuildingToCreate.buildingGridSize;
		GridLocRealLoc botLeftRealLocAdjusted = DetermineInstantiationLocation( gridLocRealLoc, buildingGridSize);
		Vector3 botLeftSquareRealLoc = botLeftRealLocAdjusted.RealLocGridCentre;
		
		int depth = (int)buildingGridSize.z;
		if (depth != 1 && depth % 2 == 1) {
			botLeftSquareRealLoc.z += cellSizeLevel / 2;
		}
		
		tempFeedbackPlayerBuilding = (Transform) Instantiate( playerBuildingToCreate.GetTransform(), botLeftSquareRealLoc, playerBuildingToCreate.GetTransform().transform.rotation );
		tempFeedbackPlayerBuilding.Rotate( 0, intendedBuildingRotation, 0 );
		ColorPlayerBuildingCorrectly(  botLeftRealLocAdjusted, tempFeedbackPlayerBuilding );
	}
	
	/// <summary>
	/// Instantiates the station preview at the footprint middle of the unrotated size, rotates it
	/// and tints it for the cursor point.
	/// </summary>
	public void PlaceFeedbackStation( GridLocRealLoc gridLocRealLoc )
	{
		Vector3 buildingGridSize = stationToCreate.buildingGridSize;
		GridLocRealLoc botLeftRealLocAdjusted = DetermineInstantiationLocation( gridLocRealLoc, buildingGridSize );
		Vector3 botLeftSquareRealLoc = botLeftRealLocAdjusted.RealLocGridCentre;
		
		tempFeedbackTrainStation = (Transform) Instantiate( stationToCreate.GetTransform(), botLeftSquareRealLoc, stationToCreate.GetTransform().transform.rotation );
		tempFeedbackTrainStation.Rotate( 0, intendedBuildingRotation, 0 );
		ColorStationCorrectly( gridLocRealLoc, tempFeedbackTrainStation );
	}
	
	/// <summary>
	/// Instantiates a building with its footprint's corner at gridLocation, occupies every
	/// footprint cell on the grid, registers it with BuildingsManager and increments the setup's
	/// build count. Returns false, creating nothing, when that count is at its maximum.
	/// </summary>
	public bool CreateBuilding( BuildingSetup building, Vector3 gridLocation, string playerBuildingControlData )
	{
		Vector3 buildingGridSize = new Vector3(0, 0, 0);
		Vector3 locToAdd;
		
        if( building.IsBuildCountMax() )
        {
            return false;
        }
		
		BuildingSetup[] setups = buildingSetupsTarget.buildingsToSetup.ToArray();
		int buildingsToSetupReference = -1;
		// Finds the setup's index by reference; a setup not in the list gives -1, which is stored
		// on the building and later used by ClearGridLocation to decrement the count.
		for (int i = 0; i < setups.Length; ++i ) {
			if (building == setups[i] ) {
				buildingsToSetupReference = i;
				break;
			}
		}

        buildingGridSize.x = building.buildingGridSize.x;
		buildingGridSize.y = building.buildingGridSize.y;
		buildingGridSize.z = building.buildingGridSize.z;

		locToAdd = GridArithmetic.GetLocationFromGrid( gridLocation );
		// Positions from the corner cell using the unrotated size; e.g. with cellSizeLevel 10, a
		// 3x2 building shifts +10 on x and +5 on z.
		locToAdd.x += ( cellSizeLevel / 2 ) * ( buildingGridSize.x - 1 );
		locToAdd.z += ( cellSizeLevel / 2 ) * ( buildingGridSize.z - 1 );
		Transform newBuildingTransform = (Transform) Instantiate( building.GetTransform(), locToAdd, building.GetTransform().transform.rotation );

		
		PlayerBuildingControl playerBuildingControl = newBuildingTransform.gameObject.GetComponent<PlayerBuildingControl>();
		if (actionToTake == PossibleActions.placePlayerBuildingMode) {

			playerBuildingControl.BuildingSetupIndex = buildingsToSetupReference;
			playerBuildingControl.ProcessingTime	 = building.ProcessingTime;
			playerBuildingControl.intendedBuildingRotation = intendedBuildingRotation;

			newBuildingTransform.Rotate( 0, intendedBuildingRotation, 0 );
			playerBuildingControl.StartBuild();
		}

		// With saved data the building restores its own state and rotation, and that rotation is
		// written back into the shared intendedBuildingRotation field, which the footprint swap
		// below then uses.
		if (playerBuildingControlData != null) {
			playerBuildingControl.Deserialize(playerBuildingControlData);
			playerBuildingControl.StartBuild();
			intendedBuildingRotation = playerBuildingControl.intendedBuildingRotation;
			newBuildingTransform.Rotate(0, intendedBuildingRotation, 0);
		}

		// 90 and 270 swap x and z so that the occupied cells match the turned model; 0 and 180
		// keep the setup's size.
		switch( intendedBuildingRotation )
		{
		case 90:
			//swap these for building spaces, as the building is rotated 90 degrees
			float x = buildingGridSize.x;
			buildingGridSize.x = buildingGridSize.z;
			buildingGridSize.z = x;
			break;
		case 180:
			break;
		case 270:
			//swap these for building spaces, as the building is rotated 90 degrees
			x = buildingGridSize.x;
			buildingGridSize.x = buildingGridSize.z;
			buildingGridSize.z = x;
			break;
		}
		
		// Parenting under this object keeps placed buildings together in the scene hierarchy; the
		// griddable and its control component are linked both ways for later lookups.
		newBuildingTransform.transform.parent = gameObject.transform;
		BuildingGriddable newBuilding = new BuildingGriddable( newBuildingTransform, building.buildingType, building.buildingPriority, buildingGridSize, building.belowCitySizeNumBuildings, gridLocation, building.costToDelete, building.costToPlace );
        newBuilding.BuildingsToSetupReference = buildingsToSetupReference;
		newBuilding.playerBuildingControl = newBuildingTransform.GetComponent<PlayerBuildingControl>();
		newBuilding.playerBuildingControl.buildingGriddable = newBuilding;
		
		List<Vector3> systemGridLocationList = new List<Vector3>();
		
		for( int i = 0; i < Mathf.FloorToInt( buildingGridSize.x ); i++ )
		{
			Vector3 columnStart = gridLocation;
			columnStart.x += i;

			for( int j = 0; j < Mathf.FloorToInt( buildingGridSize.z ); j++ )
			{
				Vector3 cell = columnStart;
				cell.z += j;
				
				Vector3 locationGridISpaceToPlace = GridArithmetic.GetLocationFromGrid( cell );

				systemGridLocationList.Add( locationGridISpaceToPlace );
			}
		}
		
		_grid.OccupyCells( newBuilding, systemGridLocationList );

		BuildingsManager.sInstance.Add (newBuildingTransform.gameObject);

		
        building.AddBuildCount(1);
		
		return true;
	}
	
	/// <summary>
	/// Connects a building to the nearest city controller strictly within
	/// placeBuildingLookForCityDistance. -1 marks "none found yet"; with no city in range, the
	/// building stays unconnected.
	/// </summary>
	public void ConnectPlayerBuildingToClosestCity( PlayerBuildingControl playerBuildingControl )
	{
		Vector3 buildingLocation = playerBuildingControl.transform.position;
		
		float distBuildingToCity = -1;
		GameObject closestCityControllerG = null;
		
		for( int i = 0; i < cityControllerArr.Count; i++ )
		{
			float distToThisCity;
			distToThisCity = Vector3.Distance( buildingLocation, cityControllerArr[i].transform.position );
			// Example: with a limit of 100 and cities at 120, 60 and 40 units, the first is
			// skipped, 60 is taken and then replaced by 40.
			if( distToThisCity < distBuildingToCity || distBuildingToCity == -1 )
			{
				if( distToThisCity < placeBuildingLookForCityDistance )
				{
					distBuildingToCity = distToThisCity;
					closestCityControllerG = cityControllerArr[i];
				}
			}
		}

		if ( closestCityControllerG != null ) {
			playerBuildingControl.cityControllerRules = closestCityControllerG;
			closestCityControllerG.SendMessage( "ConnectToPlayerBuilding", playerBuildingControl ); 
		}
	}
	
	/// <summary>
	/// Same nearest-city search as ConnectPlayerBuildingToClosestCity, but it returns the distance,
	/// -1 when none is in range, and stores the winner in closestCityController.
	/// </summary>
	private float GetDistanceToClosestCity( Vector3 location )
	{
		float distBuildingToCity = -1;
		GameObject closestCityControllerG = null;	
		
		for( int i = 0; i < cityControllerArr.Count; i++ )
		{
			float distToThisCity;
			distToThisCity = Vector3.Distance( location, cityControllerArr[i].transform.position );
			if( distToThisCity < distBuildingToCity || distBuildingToCity == -1 )
			{
				if( distToThisCity < placeBuildingLookForCityDistance )
				{
					distBuildingToCity = distToThisCity;
					closestCityControllerG = cityControllerArr[i];
				}
			}
		}
		
		if( closestCityControllerG != null )
		{
			closestCityController = closestCityControllerG.GetComponent<CityControllerRules>();
		}
		else
		{
			closestCityController = null;
		}
		return distBuildingToCity;
	}
	
	/// <summary>
	/// Builds the station for stationReference at the cursor and occupies its rotated footprint. It
	/// then connects the station to a city controller within range or creates a new city. profit
	/// restores a stored profit value, and updateStationLocationBool controls whether an existing
	/// city moves its station location.
	/// </summary>
	public void CreateNewTrainStation( GridLocRealLoc gridLocRealLoc, bool updateStationLocationBool = true, int profit = 0)
	{			
		Vector3 stationLocation = gridLocRealLoc.RealLoc;
		Vector3 stationGridLoc = gridLocRealLoc.GridLoc;
		
		int m_station_layer = 10;
		int m_raw_layer = 11;
		
		int bitmask_layer = ( 1 << m_station_layer ) | ( 1 << m_raw_layer ); // 10 is station, 11 is raw
		
        List<Vector3> systemGridLocationList = new List<Vector3>();
		Vector3 columnStart;
		Vector3 cell;
		Vector3 locationGridISpaceToPlace;
		
		int cityOffsetX = 0;
		int cityOffsetZ = 0;
		CityControllerRules nearbyController = null;
		float stationLookForCityDistance = placeStationLookForCityDistance;
		
		BuildingSetup buildingSetup = buildingSetupsTarget.buildingsToSetup[ stationReference ];
		Transform buildingToUse = buildingSetup.GetTransform();
		
		Vector3 buildingGridSize = buildingSetup.buildingGridSize;
		
        // The size is swapped here for 90 and 270, so DetermineInstantiationLocation and the
        // footprint loops use the rotated dimensions.
        switch (intendedBuildingRotation)
        {
            case 0:
                break;
            case 180:
                break;
            case 90:
                float temp;
                temp = buildingGridSize.x;
                buildingGridSize.x = buildingGridSize.z;
                buildingGridSize.z = temp;
                break;
            case 270:
                temp = buildingGridSize.x;
                buildingGridSize.x = buildingGridSize.z;
                buildingGridSize.z = temp;
                break;
        }

		GridLocRealLoc botLeftSquareStation = DetermineBotLeftSquare( gridLocRealLoc, buildingGridSize );
		
		//actual botttom left corner invisible square
		Vector3 botLeftSquare = botLeftSquareStation.GridLoc;
		
		//centre of that invisible square
		GridLocRealLoc botLeftSquareGLRL = DetermineInstantiationLocation( gridLocRealLoc, buildingGridSize);
		Vector3 botLeftSquareRealLoc = botLeftSquareGLRL.RealLocGridCentre;
		
		Transform buildingInstantiated;
		// Instantiated at the footprint middle; the recorded location is this same point, which
		// DestroyStation later matches against the transform's position.
		buildingInstantiated = (Transform) Instantiate( buildingToUse, botLeftSquareRealLoc, Quaternion.Euler( 0, stationOrientationOffset, 0 ) );
		buildingInstantiated.gameObject.AddComponent<BoxCollider>();
		StationManager.sInstance.Append( buildingInstantiated.gameObject );
		// Layer 12 puts stations on their own physics layer for raycasts and collisions; the added
		// BoxCollider gives them a hit volume.
		buildingInstantiated.gameObject.layer = 12;
		buildingInstantiated.Rotate( 0, intendedBuildingRotation, 0 );
		stationLocationArr.Add( botLeftSquareRealLoc );
		
		StationRules stationScript = buildingInstantiated.GetComponent<StationRules>();
		buildingInstantiated.name = "Station: " + buildingInstantiated.transform.position.ToString();
		Station newStation = new Station( buildingInstantiated, stationScript.height, stationScript.exits, stationScript.routeOffset, stationScript.trackSpacing, stationScript.exitDistance );
		
        newStation.BotLeftSquare = botLeftSquare;
        newStation.BuildingGridSize = buildingGridSize;
		newStation.BuildingsToSetupReference = stationReference;
        newStation.CentreLocation = stationLocation;
        newStation.Name = "Station: " + stationLocation;
        newStation.Profits = profit;
        newStation.BuildingRotation = intendedBuildingRotation;
        // A positive starting profit shows the money icon at once, since no profit event has run
        // for the new instance yet.
        if (newStation.Profits > 0) {
            newStation.ShowMoneyIcon();
        }
		
		//add to grid the locations that are taken by the stations
		for( int i = 0; i < buildingGridSize.x; i++ )
		{
			columnStart = botLeftSquare;
			columnStart.x += i;

			for( int j = 0; j < buildingGridSize.z; j++ )
			{
				cell = columnStart;
				cell.z += j;
				
				locationGridISpaceToPlace = GridArithmetic.GetLocationFromGrid( cell );
				// Cells already held by a route node are left with that node, so routes through
				// the footprint keep their cells; every other cell, including ones held by other
				// occupiers, is handed to the station.
				if( _grid.IsCellOccupied( locationGridISpaceToPlace ) )
				{
					IGriddable occupier = _grid.GetOccupier( locationGridISpaceToPlace );
					if( occupier.GriddableType != "RouteNode" )
					{
						systemGridLocationList.Add( locationGridISpaceToPlace );
					}
				}
				else
				{
					systemGridLocationList.Add( locationGridISpaceToPlace );
				}
			}
		}
		
		_grid.OccupyCells( newStation, systemGridLocationList );
		routeManagerTarget.AddStation( newStation );
		
		
		//DETERMINE WITHIN RNAGE OF STATION IF THERE ARE CITY CONTROLLERS.
		GameObject[] controllers = cityControllerArr.ToArray ();
		
		float dist;
		// The loop does not stop at the first match and does not compare distances, so the last
		// controller in cityControllerArr within range (<=) becomes the nearby controller.
		for( int i = 0; i < controllers.Length; i++ )
        {
            dist = Vector3.Distance(stationLocation, controllers[i].transform.position);
            if (dist <= stationLookForCityDistance)
            {
                nearbyController = controllers[i].GetComponent<CityControllerRules>();
            }
        }
		
		if( nearbyController != null )
		{
			nearbyController.stationReferenceIndex = stationReference;
			nearbyController.ConnectToStation( newStation );
			if( updateStationLocationBool )
			{
				nearbyController.UpdateStationLocation( stationLocation );
			}
		}
		
		// With both offsets at zero, both candidate positions are the station location at map
		// height; the new city is spawned at the second one.
		if( nearbyController == null )
		{
			Vector3 cityContLocation = stationLocation;
			cityContLocation.x += cityOffsetX * cellSizeLevel;
			cityContLocation.z += cityOffsetZ * cellSizeLevel;
			cityContLocation.y = 0;
			cityContLocation = GridArithmetic.GetMapHeightAtLocation( cityContLocation );
			
			Vector3 cityContLocationB = stationLocation;
			cityContLocationB.x += -1 * cityOffsetX * cellSizeLevel;
			cityContLocationB.z += -1 * cityOffsetZ * cellSizeLevel;
			cityContLocationB.y = 0;
			cityContLocationB = GridArithmetic.GetMapHeightAtLocation( cityContLocationB );
			
			CityControllerRules newController = MakeNewCity( cityContLocation, cityContLocationB );
			newController.UpdateStationLocation( stationLocation );
			newController.stationReferenceIndex = stationReference;
			newController.ConnectToStation( newStation );
			
			stationScript.connectedCity = newController;
			stationScript.connectedStation = newController.station;
	        // The build sound plays only when no tutorial panel instance exists.
	        if (GUITutorialPanel.sInstance == null) {
	            SoundController.PlaySE(SEClips.BUILD_SPECIAL);
	        }
		}
		else
		{
			stationScript.connectedCity = nearbyController;
			stationScript.connectedStation = nearbyController.station;
		}
	}
	
	
	/// <summary>
	/// Spawns a city controller at locationB, names it from location, appends it to
	/// cityControllerArr so totals and searches include it, and records locationB as its station
	/// location.
	/// </summary>
	public CityControllerRules MakeNewCity( Vector3 location, Vector3 locationB )
	{
        GameObject spawnedCityController = (GameObject) Instantiate( cityContPrefab, locationB, cityContPrefab.transform.rotation );
		spawnedCityController.name = "City" + location.ToString();
		cityControllerArr.Add( spawnedCityController );
		
		cityContScript = spawnedCityController.GetComponent<CityControllerRules>();
		Vector3 cityGridLoc = GridArithmetic.GetGridFromLocation(locationB);
		cityContScript.stationLocation = locationB;
		return cityContScript;
	}
	
	/// <summary>
	/// Maps a command string to a mode; "placeFactory" selects placeRaw, and any unknown string
	/// falls back to doNothing.
	/// </summary>
	public void SetActionToTake( string actionString )
	{
		switch( actionString )
		{
			case "placeTestBlock" : 
				actionToTake = PossibleActions.placeTestBlock;
				break;
			case "placeCity" :
				actionToTake = PossibleActions.placeCity;
				break;
			case "placePlayerBuilding" :
				actionToTake = PossibleActions.placePlayerBuilding;
				break;
			case "makeImpassable" :
				actionToTake = PossibleActions.makeImpassable;
				break;
			case "placeFactory" :
				actionToTake = PossibleActions.placeRaw;
				break;
			case "placeTrainStation" :
				actionToTake = PossibleActions.placeTrainStation;
				break;
			case "clickTest" :
				actionToTake = PossibleActions.clickTest;
				break;
			case "buySquare" :
				actionToTake = PossibleActions.buySquare;
				break;
			case "doNothing" :
				actionToTake = PossibleActions.doNothing;
				break;
			default :
				actionToTake = PossibleActions.doNothing;
				break;
		}
	}
	
	
	/// <summary>
	/// Frees the grid cell's occupier only when it is a building. That building is disconnected
	/// from its city, unregistered, its setup's build count is lowered by one, it is destroyed and
	/// its whole footprint is deoccupied. An empty cell returns at once, and other occupier types
	/// are left in place.
	/// </summary>
	public void ClearGridLocation( Vector3 gridLocation )
	{
		Vector3 columnStart;
		Vector3 gridCellOnGrid;
		
        List<Vector3> cellsToDeoccupy = new List<Vector3>();
		
		Vector3 gridSearchLoc = GridArithmetic.GetLocationFromGrid( gridLocation );
		if (!_grid.IsCellOccupied( gridSearchLoc ) ) {
			return;
		}
		
		IGriddable occupier = _grid.GetOccupier( gridSearchLoc );

		if( occupier != null )
		{
			switch( occupier.GriddableType )
			{
                case "Building":
					BuildingGriddable asBuilding = occupier as BuildingGriddable;
					
                    //similar style to Deoccupying the cell, we will now execute code to delete the building
                    Vector3 botLeftSquare = asBuilding.BotLeftSquare;
                    
                    // The Vector2 holds the footprint's x and z, so buildingGridSize.y below is
                    // the z extent.
                    Vector2 buildingGridSize = new Vector2( asBuilding.BuildingGridSize.x, asBuilding.BuildingGridSize.z );
					
					Transform buildingTransform = asBuilding.BuildTransform;
					
					buildingTransform.SendMessage("DisconnectToCity");
					BuildingsManager.sInstance.Remove (buildingTransform.gameObject);
					
					if (occupier.GriddableType == "Building") {
						BuildingSetup[] setups = buildingSetupsTarget.buildingsToSetup.ToArray();

						// BuildingsToSetupReference must be a valid index; a building created from
						// a setup outside the list holds -1 and would throw here.
						BuildingSetup building = setups[asBuilding.BuildingsToSetupReference];
						building.AddBuildCount(-1);
					}

                    Destroy(buildingTransform.gameObject);
					
                    for( int i = 0; i < buildingGridSize.x; i++ )
                    {
                        columnStart = botLeftSquare;
                        columnStart.x += i;

						for( int j = 0; j < buildingGridSize.y; j++ )
						{
							gridCellOnGrid = columnStart;
							gridCellOnGrid.z += j;

							Vector3 locationWithoutGrid = GridArithmetic.GetLocationFromGrid( gridCellOnGrid );
							cellsToDeoccupy.Add( locationWithoutGrid );
						}
                   }

                    _grid.DeoccupyCells( occupier, cellsToDeoccupy );					
				
                    break;
				default :
					break;
			}
		}

	}
	
	
	/// <summary>
	/// Removes the station from the route manager and from the recorded locations, deletes all
	/// buildings of its connected city and destroys that city and the station. It then deoccupies
	/// the station's footprint.
	/// </summary>
	public void DestroyStation( Station station )
	{
		routeManagerTarget.DeleteStation( station );
		
		Transform stationTransform = station.buildTransform;
		
		Vector3 stationPosition = stationTransform.position;
		Vector3 gridWorkerExtent = station.BuildingGridSize;
		
		// Iterating backwards lets RemoveAt delete every matching entry without skipping the
		// element that shifts into the removed slot.
		for( int i = stationLocationArr.Count - 1; i >= 0; i-- )
		{
			if( stationLocationArr[i] == stationPosition )
			{
				stationLocationArr.RemoveAt( i );
			}
		}
		
		StationRules stationScript =  stationTransform.gameObject.GetComponent<StationRules>();
		// Requires the station's connectedCity to be set, which CreateNewTrainStation always does
		// before returning.
		GameObject citycontGO = stationScript.connectedCity.gameObject;
		CityControllerRules citycontRules = citycontGO.GetComponent<CityControllerRules>();
		
		citycontRules.DeleteAllBuildings();
		DestroyCityController( citycontGO );
		StationManager.sInstance.Remove( station.buildTransform.gameObject );
		
		Destroy( stationTransform.gameObject );
		
		List<Vector3> listSquares = new List<Vector3>();
		
		Vector3 botLeftSquare = station.BotLeftSquare;
		for( int i = 0; i < gridWorkerExtent.x; i++ )
        {
            Vector3 columnStart = botLeftSquare;
            columnStart.x += i;

            for( int j = 0; j < gridWorkerExtent.z; j++ )
            {
				Vector3 cell = columnStart;
				cell.z += j;
				
				Vector3 locationWithoutGrid = GridArithmetic.GetLocationFromGrid( cell );
                listSquares.Add( locationWithoutGrid );
            }
        }
		
		_grid.DeoccupyCells( station, listSquares );
	}
	
	/// <summary>
	/// Removing from the list before destroying keeps UpdatePopRankingLabel and the city searches
	/// from reaching the destroyed object.
	/// </summary>
	public void DestroyCityController( GameObject aCityController )
	{
		cityControllerArr.Remove( aCityController );
		Destroy( aCityController );
	}
	
	/// <summary>
	/// Maps a grid location to the clickable object there. Building, raw and road occupiers return
	/// their building transform and stations return their own transform; route nodes, other types
	/// and empty cells return _isTrue false with no transform.
	/// </summary>
	public TransfNBool GetTransformFromLocation( Vector3 location )
	{
		//when user clicks on a grid square, they need to determine
		//what City, Station, Building, or Route the object is
		IGriddable objInQuestion = _grid.GetOccupier( location );
		Transform contender;
		
		TransfNBool returnObj = new TransfNBool();
		returnObj._isTrue = true;
		
		if( objInQuestion == null )
		{
			returnObj._isTrue = false;
			return returnObj;
		}
		
		switch( objInQuestion.GriddableType )
		{
		case "Building":
		case "Raw":
		case "Road":
			contender = ( objInQuestion as BuildingGriddable ).BuildTransform;
			
			returnObj._isTrue = true;
			returnObj._transform = contender;
			return returnObj;
		case "Station":
			contender = ( _grid.GetOccupier( location ) as Station).Transform;
			returnObj._isTrue = true;
			returnObj._transform = contender;
			return returnObj;
		case "RouteNode":
			returnObj._isTrue = false;
			return returnObj;
		default:
			returnObj._isTrue = false;
			return returnObj;
		}
	}
	

}
