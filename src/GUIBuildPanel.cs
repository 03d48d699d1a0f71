/*
 * Runs the build menu, which shows station, city building, train or rail cards in a strip that
 * scrolls sideways, and turns a card press into a placement or delete mode by sending messages to
 * the global input manager, rules, route manager and camera objects. Showing the panel or pressing
 * a tab sets CurrentBuildingType and calls one of the UpdateScrollView methods. Each of these
 * clears the strip, creates cards spaced CardWidth apart and then calls ContentsUpdated, which
 * lines the strip up with CurrentPage. OnMoveCompleted finds the centred card and sets the arrows.
 * Swipes and arrow presses both go through MovePage, whose tween calls OnMoveCompleted when it
 * ends.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class GUIBuildPanel : GUIPanel {

	/// <summary>
	/// Card prefabs, cloned once for each matching entry by the UpdateScrollView method of their
	/// kind; each clone is renamed so that OnButtonPressed can route its press by name.
	/// </summary>
	[SerializeField] private GUICardBuilding CardBuildingPrefab;
	[SerializeField] private GUICardRail CardRailPrefab;
	[SerializeField] private GUICardStation CardStationPrefab;
	[SerializeField] private GUICardTrain CardTrainPrefab;
	
	[SerializeField] private GameObject CategoryPrefab;

	/// <summary>
	/// Hidden in OnPreShow and shown in a different form for each mode: ShowCloud for stations and
	/// buildings, ShowBoxSimple for trains, ShowBox for rail and ShowBack for delete.
	/// </summary>
	[SerializeField] public GUICloudPanel			CloudDialog;

	/// <summary>
	/// Both the gap between card slots and the length of one page. The card in slot n sits at
	/// n*CardWidth, and the strip is shifted to -CurrentPage*CardWidth. With CardWidth 120, page 2
	/// puts the strip at x -240.
	/// </summary>
	[SerializeField] private float CardWidth;
	[SerializeField] private float CategoryWidth;

	[SerializeField] private GameObject ScrollView;
	[SerializeField] private GameObject ScrollViewContents;
	[SerializeField] private GameObject Categories;

	/// <summary>
	/// Chooses which content OnPreShow builds. The value raw shows the train cards and road shows
	/// the rail cards.
	/// </summary>
	public BuildingTypes CurrentBuildingType = BuildingTypes.station;
	public string CurrentlyBuilding;
	public PlayerBuildings PlayerBuilding;
	public BuildingCategory CurrentBuildingCategory;
	/// <summary>
	/// Page of the centred card. Building cards count their page within the chosen category.
	/// Station, train and rail cards use their list index. The card handlers read it to pick the
	/// station reference, the train or the rail action.
	/// </summary>
	public int CurrentPage = 0;
	/// <summary>
	/// Set by OnScroll only when a drag lands inside the strip area, and cleared by
	/// OnScrollFinished, so drags elsewhere never snap the strip.
	/// </summary>
	private bool HasScrolled = false;
	/// <summary>
	/// Set by the delete button and cleared by every press that gets past the tutorial filter in
	/// OnButtonPressed.
	/// </summary>
	[System.NonSerialized]
	public bool IsDeleteMode = false;

	/// <summary>
	/// Set in Awake; if more than one panel wakes, the last one wins.
	/// </summary>
	public static GUIBuildPanel		sInstance;
	

	public GameObject ArrowLeft;
	public GameObject ArrowRight;

	
	public exSpriteFont MoneyLabel;

	public GameObject SelectedIcon;
	public GameObject Station;
	public GameObject Building;
	public GameObject Train;
	public GameObject Rail;
	public GameObject Break;
	
	public exSprite House;
	public exSprite Office;
	public exSprite Shop;
	public exSprite Factory;
	public exSpriteAnimClip OnOff;
	
	public GameObject BuildStateGroup;
	/// <summary>
	/// Filled by ShowBuildStateGroup to show the active mode's icon and caption while the panel is
	/// hidden.
	/// </summary>
	public exSprite BuildIcon = null;
	public exSpriteFont BuildCaption = null;
	public exSpriteAnimClip BuildStateIconClip = null;
	

	public void Awake() {
		// Assigned in Awake so that other objects can reach the panel from their own Start.
		sInstance = this; 
	}

	public void Start() {
		// The type is reset to station on start, so the check below always passes and the category
		// bar starts hidden.
		CurrentBuildingType = BuildingTypes.station;
		if(CurrentBuildingType != BuildingTypes.cityGeneratedBuilding)
			Categories.SetActiveRecursively(false);
	}
	
	public override void Update() {
		// base.Update is skipped while the first child of the tutorial dialog is active or any
		// message box is open, so the panel takes no input under those overlays.
		if (GUITutorialDialogPanel.sInstance != null
			&& GUITutorialDialogPanel.sInstance.transform.childCount > 0
			&& GUITutorialDialogPanel.sInstance.transform.GetChild(0).gameObject.active == true)
		{
			return;
		}
		
		if (GUIDialog.MessageBoxes.Count > 0) {
			return;
		}
		
		base.Update();
	}
	
	/// <summary>
	/// Number of cards made by the last station, building or train rebuild. OnMoveCompleted uses it
	/// to hide the right arrow on the last card. The rail rebuild leaves it unchanged.
	/// </summary>
	public int ScrollViewCardCount = 0;

	
	/// <summary>
	/// When true, OnScroll returns at once and the strip cannot be dragged.
	/// </summary>
	public bool LockScreen = false;

	public int Page;
		

	/// <summary>
	/// Clears the inherited ScrollDetect flag and hides both arrows. EnableScroll does not show
	/// them again; OnMoveCompleted decides that.
	/// </summary>
	public void DisableScroll()
	{
		ScrollDetect = false;
		ArrowLeft.active = false;
		ArrowRight.active = false;
	}
	
	public void EnableScroll()
	{
		ScrollDetect = true;
	}

	/// <summary>
	/// Cuts off scene input, hides the cloud dialog and the build state badge, and rebuilds the
	/// strip for the current type. It then hides the game face and drops the panel 1000 units down,
	/// so the 0.4 second MoveBy slides it back up into place.
	/// </summary>
	public override void OnPreShow () {
		PlayerFinances.sInstance.UpdateMoneyDisplay();
		EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
		
		CloudDialog.gameObject.SetActiveRecursively(false);
		BuildStateGroup.SetActiveRecursively(false);
		if (CurrentBuildingType != BuildingTypes.cityGeneratedBuilding)
			Categories.SetActiveRecursively(false);
		// No default case: any other type leaves the strip's old cards in place.
		switch (CurrentBuildingType) {
		case BuildingTypes.cityGeneratedBuilding:
			UpdateScrollViewBuildingContents(CurrentBuildingCategory);
			break;
		case BuildingTypes.station:
			UpdateScrollViewStationContents();
			break;
		case BuildingTypes.raw:
			UpdateScrollViewTrainContents();
			break;
		case BuildingTypes.road:
			UpdateScrollViewRailContents();
			break;
		}
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(false);
		Vector3 pos = transform.position;
		pos.y = -1000f;
		transform.position = pos;
		iTween.MoveBy(this.gameObject, Vector3.up*1000f, 0.4f);
	}
	
	/// <summary>
	/// Shows the panel again without rebuilding the cards. OnMoveCompleted then refreshes each
	/// card's status and the arrows from the strip's current position.
	/// </summary>
	public void Display() {
		EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
		
		gameObject.SetActiveRecursively(true);
		
		if (CurrentBuildingType != BuildingTypes.cityGeneratedBuilding) {
			Categories.SetActiveRecursively(false);
			BuildStateGroup.SetActiveRecursively(false);
		}
		OnMoveCompleted();
	}
	
	public override void OnPreHide () {
	}
	
	/// <summary>
	/// Button names follow "Category_&lt;Name&gt;". Removing "Category" from "Category_Office"
	/// leaves "_Office", and splitting on '_' gives {"", "Office"}, so parts[1] is the enum member
	/// name. Enum.Parse throws if that part is not a BuildingCategory member.
	/// </summary>
	public void OnButtonCategory(Transform iTransform) {
		if (iTransform.name.StartsWith("Category")) {
			string[] parts = iTransform.name.Replace("Category", string.Empty).Split('_');
			CurrentBuildingCategory = (BuildingCategory)(int)Enum.Parse(typeof(BuildingCategory), parts[1]);
			UpdateScrollViewBuildingContents(CurrentBuildingCategory);
		}
	}

	/// <summary>
	/// Station tab. The category bar is hidden because only city buildings use categories; the
	/// inherited Background is turned back on.
	/// </summary>
	public void OnButtonStation(Transform button) {
		CurrentBuildingType = BuildingTypes.station;
		Categories.SetActiveRecursively(false);
		UpdateScrollViewStationContents();
		Background.gameObject.SetActiveRecursively(true);
	}
	
	public void OnButtonBuilding(Transform button) {
		// The dialog tutorial is moved on before the tab switches, so its next step already
		// matches the building view.
		if (GUITutorialDialogPanel.sInstance != null)
		{
			GUITutorialDialogPanel.sInstance.NextStep();
		}
		CurrentBuildingType = BuildingTypes.cityGeneratedBuilding;
		Categories.SetActiveRecursively(true);
		// The argument is not read; this always opens the House category.
		UpdateCategories(typeof(BuildingCategory));
		Background.gameObject.SetActiveRecursively(true);
	}
	
	public void OnButtonTrain(Transform button) {
		if (GUITutorialPanel.sInstance != null)
		{
			GUITutorialPanel.sInstance.NextStep(0);
		}
		
		CurrentBuildingType = BuildingTypes.raw;
		UpdateScrollViewTrainContents();
		Categories.SetActiveRecursively(false);
		Background.gameObject.SetActiveRecursively(true);
	}
	
	public void OnButtonRail(Transform button) {
		
		if (GUITutorialPanel.sInstance != null)
		{
			GUITutorialPanel.sInstance.NextStep(0);
		}
		
		CurrentBuildingType = BuildingTypes.road;
		UpdateScrollViewRailContents();
		Categories.SetActiveRecursively(false);
		Background.gameObject.SetActiveRecursively(true);
	}
	
	/// <summary>
	/// Delete tool. It hides and empties the panel and shows badge 4 ("BREAK"). It then puts the
	/// camera in build view, sets the route manager to "beforeDestroying", starts the delete
	/// handler and sends input to it.
	/// </summary>
	public void OnButtonBreak(Transform button) {
		gameObject.SetActiveRecursively(false);
		Categories.SetActiveRecursively(false);
		ClearScrollViewContents();
		Background.gameObject.SetActiveRecursively(false);
		ShowBuildStateGroup(4);

		Camera.main.SendMessage("SetToBuildView");
		
		RouteManager.sInstance.SetActionToTake("beforeDestroying");
		EL_Singleton<GlobalObjects>.GetInstance().DeleteHandler.SendMessage("StartDeleteMode");
		EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.deleteHandler);
		
		CloudDialog.ShowBack();
		
		     
		// Station colliders are widened 4x in x and 2x in z from the 50 by 20 that CloudClose
		// restores, which makes stations easier to hit while deleting.
		foreach (GameObject item in StationManager.sInstance.StationList) {
			SelectableObject Selectable = item.GetComponentInChildren<SelectableObject>();
			// The cast expects each station's selectable collider to be a BoxCollider and throws
			// if it is not; the y size is kept.
			Vector3 size = ((BoxCollider)Selectable.collider).size;
			size.x = 50f * 4;
			size.z = 20f * 2;
			((BoxCollider)Selectable.collider).size = size;
		}
		IsDeleteMode = true;
	}
	
	/// <summary>
	/// aIndex picks both the frame in BuildStateIconClip and the caption key: 0 station, 1
	/// building, 2 train, 3 rail, 4 break. It must stay within 0 to 4, the length of captions.
	/// </summary>
	public void ShowBuildStateGroup(int aIndex) {
		string[] captions = new string[] {"STATION", "BUILDING", "TRAIN", "RAIL", "BREAK"};
		
		BuildStateGroup.SetActiveRecursively(true);
		BuildIcon.SetSprite(
			BuildStateIconClip.frameInfos[aIndex].atlas,
			BuildStateIconClip.frameInfos[aIndex].index,
			false);
		BuildCaption.text = GameString.GetString(captions[aIndex]);
	}
	
	public override void OnButtonPressed(Transform iTransform) {
		
		// Tutorial filter. A wrong button returns before dispatch. A right one calls
		// TutorialPanel.Next and then still runs its normal action below. In sequence 1, steps 3,
		// 8 and 14 allow only ButtonBuilding, step 7 only Rail and step 13 only Train. All other
		// steps let any button through.
		if (GUIPanelManager.GetTutorialSequence() == 1) {
			if (GUIPanelManager.GetTutorialStep() == 3 || GUIPanelManager.GetTutorialStep() == 8 || GUIPanelManager.GetTutorialStep() == 14) {
				if (iTransform.name == "ButtonBuilding") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					// Dont allow any other buttons
					return;
				}
			}
			if (GUIPanelManager.GetTutorialStep() == 7) {
				if (iTransform.name == "Rail") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					// Dont allow any other buttons
					return;
				}
			}
			if (GUIPanelManager.GetTutorialStep() == 13) {
				if (iTransform.name == "Train") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					// Dont allow any other buttons
					return;
				}
			}
		}
		
		if (GUIPanelManager.GetTutorialSequence() == 2) {
			
			// Sequence 2: step 4 needs the Building tab and step 5 needs a building card's
			// ButtonBuilding. Any other step allows only the names in allowedNames.
			if (GUIPanelManager.GetTutorialStep() == 4) {
				if (iTransform.name == "Building") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else if (GUIPanelManager.GetTutorialStep() == 5) {
				if (iTransform.name == "ButtonBuilding") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else {
				
				string[] allowedNames = {"Close", "Building", "CardBuilding", "ButtonBuilding"};
				List<string> names = new List<string>(allowedNames);
				if (!names.Contains(iTransform.name)) {
					return;
				}
			}
		}
		
		if (GUIPanelManager.GetTutorialSequence() == 3) {
			
			// Sequences 3 and 4 follow the same pattern with a category step added. Step 5 needs
			// Category_Office here and Category_Production below, and the fallback list includes
			// that category.
			if (GUIPanelManager.GetTutorialStep() == 4) {
				if (iTransform.name == "Building") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else if (GUIPanelManager.GetTutorialStep() == 5) {
				if (iTransform.name == "Category_Office") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else if (GUIPanelManager.GetTutorialStep() == 6) {
				if (iTransform.name == "ButtonBuilding") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else {
				
				string[] allowedNames = {"Close", "Building", "CardBuilding", "ButtonBuilding", "Category_Office"};
				List<string> names = new List<string>(allowedNames);
				if (!names.Contains(iTransform.name)) {
					return;
				}
			}
		}
		
		if (GUIPanelManager.GetTutorialSequence() == 4) {
			
			if (GUIPanelManager.GetTutorialStep() == 4) {
				if (iTransform.name == "Building") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else if (GUIPanelManager.GetTutorialStep() == 5) {
				if (iTransform.name == "Category_Production") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else if (GUIPanelManager.GetTutorialStep() == 6) {
				if (iTransform.name == "ButtonBuilding") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else {
				
				string[] allowedNames = {"Close", "Building", "CardBuilding", "ButtonBuilding", "Category_Production"};
				List<string> names = new List<string>(allowedNames);
				if (!names.Contains(iTransform.name)) {
					return;
				}
			}
		}
		
		if (GUIPanelManager.GetTutorialSequence() == 5) {
			
			// Sequence 5 guides Building, Category_House, then one ArrowRight page turn. Steps
			// other than 4, 5, 6 and 9 are not limited.
			if (GUIPanelManager.GetTutorialStep() == 4) {
				if (iTransform.name == "Building") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else if (GUIPanelManager.GetTutorialStep() == 5) {
				if (iTransform.name == "Category_House") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else if (GUIPanelManager.GetTutorialStep() == 6) {
				if (iTransform.name == "ArrowRight") {
					GUIPanelManager.sInstance.TutorialPanel.Next();
				} else {
					return;
				}
			}
			else if (GUIPanelManager.GetTutorialStep() == 9) {
				// ButtonUnlock matches no case in the switch below, so after the tutorial closes
				// the press goes on through the default branch to the current card.
				if (iTransform.name == "ButtonUnlock") {
					GUIPanelManager.sInstance.TutorialPanel.CloseAll();
				} else {
					return;
				}
			}
		}
		
		
		
		// Cleared before dispatch; the Break case sets it true again at the end of OnButtonBreak.
		IsDeleteMode = false;
		switch (iTransform.name) {
		// Categories
		case "Close":
			OnButtonClose(iTransform);
			break;
		case "Station":
			// Tab buttons reset the page to 0, but the rebuild they trigger may move it to the
			// last unlocked card.
			CurrentPage = 0;	
			OnButtonStation(iTransform);
			break;
		case "Building":
			CurrentPage = 0;
			OnButtonBuilding(iTransform);
			break;
		case "Train":
			CurrentPage = 0;
			OnButtonTrain(iTransform);
			break;
		case "Rail":
			CurrentPage = 0;
			OnButtonRail(iTransform);
			break;
		case "Break":
			CurrentPage = 0;			
			OnButtonBreak(iTransform);
			break;
			
		// Cards
		case "CardBuilding":
			OnButtonCardBuilding(iTransform);
			break;
		case "CardStation":
			OnButtonCardStation(iTransform);
			break;
		case "CardTrain":
			OnButtonCardTrain(iTransform);
			break;
		case "CardRail":
			OnButtonCardRail(iTransform);
			break;
			
		// Building categories
		case "Category_House":
			CurrentPage = 0;
			OnButtonCategory(iTransform);
			break;
		case "Category_Shop":
			// Shop and Production also move the dialog tutorial on; House and Office do not.
			if (GUITutorialDialogPanel.sInstance != null)
			{
				GUITutorialDialogPanel.sInstance.NextStep();
			}
			CurrentPage = 0;
			OnButtonCategory(iTransform);
			break;
		case "Category_Office":
			CurrentPage = 0;
			OnButtonCategory(iTransform);
			break;
		case "Category_Production":
			if (GUITutorialDialogPanel.sInstance != null)
			{
				GUITutorialDialogPanel.sInstance.NextStep();
			}
			CurrentPage = 0;
			OnButtonCategory(iTransform);
			break;
			
		case "ArrowLeft":
			MovePage(-1.0f);
			break;
		case "ArrowRight":
			MovePage(1.0f);
			break;
		default :
			// Unnamed buttons belong to a card. The press goes to the first card whose Page
			// (building cards) or Index (other cards) equals CurrentPage, and the search stops
			// there.
			foreach (GUICard item in this.ScrollView.GetComponentsInChildren<GUICard>()) {
				if (CurrentBuildingType == BuildingTypes.cityGeneratedBuilding) {
					if (item.Page == CurrentPage) {
						item.OnButtonPressed(iTransform);
						break;
					}
				} else {
					if (item.Index == CurrentPage) {
						item.OnButtonPressed(iTransform);
						break;
					}
				}
			}
			break;
		}
	}
	
	
	/// <summary>
	/// Gives control back to the game: shows the game face, restores the default input receiver,
	/// then hides the panel.
	/// </summary>
	public void OnButtonClose(Transform button) {
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
		EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.defaultState);
		Hide();
	}
	public override void OnEscape() {
		// Escape does nothing while any tutorial sequence is running, so the player cannot leave
		// the guided steps.
		if (GUIPanelManager.GetTutorialSequence()> 0)
		{
			return;
		}
		
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
		EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.defaultState);
		Hide();
	}

	public void OnButtonCardBuilding(Transform button) {
		BuildingSetup setup = button.GetComponent<GUICardBuilding>().BuildingSetup;
		// Funds equal to the cost are enough. The chosen setup is sent to the rules object before
		// OnBuild switches it into placement mode.
		if (setup.costToPlace <= PlayerFinances.sInstance.PlayerFunds) {
			ShowBuildStateGroup(1);
			EL_Singleton<GlobalObjects>.GetInstance().RulesTarget.SendMessage("SetPlayerBuilding", setup);
			OnBuild();
		} else {
			GUIDialog.Show(GameString.GetString("NOT_ENOUGH_MONEY"), GUIDialog.GUIDialogButton.OK);
			// Warn min cost
		}
	}
	
	public void OnButtonCardStation(Transform button) {
		BuildingSetup setup = button.GetComponent<GUICardStation>().BuildingSetup;
		// When IsEnableToCreateNewCity returns true, the station-limit dialog is shown and no
		// station is placed.
		if (PlayerLevels.sInstance.IsEnableToCreateNewCity()) {
			GUIDialog.Show(GameString.GetString("DIALOG_STATION_LIMIT"), GUIDialog.GUIDialogButton.OK);
			return;
		}
		
		if (setup.costToPlace <= PlayerFinances.sInstance.PlayerFunds) {
			// CurrentPage holds the centred station card's index in buildingsToSetup, because
			// station cards use that index as their page.
			EL_Singleton<GlobalObjects>.GetInstance().RulesTarget.SendMessage("SetStationReference", CurrentPage);
			EL_Singleton<GlobalObjects>.GetInstance().RulesTarget.SendMessage("PlaceStationMode");
			CurrentlyBuilding = "station";
			Camera.main.SendMessage("SetToBuildView");
			Hide();
			CloudDialog.ShowCloud();
			ShowBuildStateGroup(0);
			
			Camera.main.SendMessage("SetActionToTake", "dragCamera");
			// The camera gets input, with dragging turned on and the route manager set to do
			// nothing, so the player can pan to a spot while the station is being placed.
			GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget, "inputReciever", InputRecievers.camera);
			EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake", "doNothing");
			
			if (GUITutorialPanel.sInstance != null)
			{
				GUITutorialPanel.sInstance.NextStep(0);
			}
		} else {
			GUIDialog.Show(GameString.GetString("NOT_ENOUGH_MONEY"), GUIDialog.GUIDialogButton.OK);
			// Warn min cost
		}
	}

	public void OnButtonCardStationUnlock(Transform button) {
	}
	
	public void OnButtonCardTrain(Transform button) {
		// A train can be started if the player can afford it or holds at least one item with the
		// train's Prefix.
		if (EL_Singleton<TrainGenerator>.GetInstance().Trains[CurrentPage].CostToPlace <= PlayerFinances.sInstance.PlayerFunds
			|| EL_Singleton<ItemController>.GetInstance().GetItemCount(EL_Singleton<TrainGenerator>.GetInstance().Trains[CurrentPage].Prefix) > 0) {
			
			if (GUITutorialPanel.sInstance != null)
			{
				GUITutorialPanel.sInstance.NextStep(0);
			}
			
			EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetTrainCreateType", CurrentPage);
			CurrentlyBuilding = "train";
			Hide();
			CloudDialog.ShowBoxSimple();
			
			ShowBuildStateGroup(2);

			// The train's full CostToPlace is stored on the finances object for the step that
			// finishes creating the train.
			EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.TempTrainCost =
				EL_Singleton<TrainGenerator>.GetInstance().Trains[CurrentPage].CostToPlace;			
			
			// These three field writes put the input manager into train creation, with the route
			// manager receiving input and a station selection expected.
			GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget,
				"inputReciever",
				InputRecievers.routeManager);
			
			GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget,
				"state",
				GameInputManager2State.creatingTrains);
			GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget,
				"desiredSelection",
				DesiredSelections.station);
			
			 
			
			EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("ClearSelectedTrain");
			EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake2", "beforeScheduling");
		} else {
			GUIDialog.Show(GameString.GetString("NOT_ENOUGH_MONEY"), GUIDialog.GUIDialogButton.OK);
			// Warn min cost
		}
	}
	
	/// <summary>
	/// Rail pieces have no cost check here. The mode is set up first, then the page picks the route
	/// manager's extend action.
	/// </summary>
	public void OnButtonCardRail(Transform button) {
		
		if (GUITutorialPanel.sInstance != null)
		{
			GUITutorialPanel.sInstance.NextStep(0);
		}
		
		CurrentlyBuilding = "Rail";
		GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget,
				"inputReciever",
				InputRecievers.routeManager);
		
		GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget,
				"state",
				GameInputManager2State.creatingTrack);
		
		GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget,
				"desiredSelection",
				DesiredSelections.track);
				
		Hide();
		CloudDialog.ShowBox();
		
		ShowBuildStateGroup(3);
		// Pages 0 to 4 map to single, double, raised, raised double and cross-junction track; any
		// other page leaves the route manager's action unchanged.
		switch (CurrentPage) {
		case 0:
			EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake", "beforeExtending");
			break;
		case 1:
			EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake", "beforeDoubleExtending");
			break;
		case 2:
			EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake", "beforeRaisedExtending");
			break;
		case 3:
			EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake", "beforeRaisedDoubleExtending");
			break;
		case 4:
			EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake", "beforeCrossJunction");
			break;
		}
		
		Camera.main.SendMessage("SetToBuildView");
	}
	
	/// <summary>
	/// Shared end of a building card press: the rules object enters player-building placement and
	/// the camera takes input for panning.
	/// </summary>
	public void OnBuild() {
		EL_Singleton<GlobalObjects>.GetInstance().RulesTarget.SendMessage("PlacePlayerBuildingMode");
		CurrentlyBuilding = "playerBuilding";
		Hide();
		CloudDialog.ShowCloud();
		ShowBuildStateGroup(1);
		Camera.main.SendMessage("SetToBuildView");
		GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget, "inputReciever", InputRecievers.camera);
		EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake", "doNothing");
	}

	#region Scroll View Helpers
	public void UpdateCategories(System.Type categoryType) {
		UpdateScrollViewBuildingContents(BuildingCategory.House);
	}

	public void ClearScrollViewContents() {
		// Moves the strip back to x 0 so that the first new card, in slot 0, starts centred.
		ScrollViewContents.transform.localPosition = 
			new Vector3(0.0f, ScrollViewContents.transform.localPosition.y, ScrollViewContents.transform.localPosition.z);
		
		// Hidden as well, so the cards built in this frame are the only ones found until the old
		// ones are gone at the frame's end.
		for (int i = 0; i < ScrollViewContents.transform.childCount; i++) {
			ScrollViewContents.transform.GetChild(i).gameObject.SetActiveRecursively(false);
			Destroy(ScrollViewContents.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Builds one card per setup whose buildingType equals CurrentBuildingType. Slots count up with
	/// s, while Index and Page keep the full list index i.
	/// </summary>
	public void UpdateScrollViewStationContents() {
		ClearScrollViewContents();
		
		SelectedIcon.transform.parent = Station.transform;
		SelectedIcon.transform.localPosition = new Vector3(0.0f, SelectedIcon.transform.localPosition.y, SelectedIcon.transform.localPosition.z);
		
		List<BuildingSetup> setups = EL_Singleton<BuildingSetups>.GetInstance().buildingsToSetup;
		ScrollViewCardCount = 0;
		for (int i = 0, s = 0; i < setups.Count; i++) {
			BuildingSetup setup = setups[i];
			if (CurrentBuildingType == setup.buildingType) {
				GUICardStation item = (GUICardStation)Instantiate(CardStationPrefab);
				item.GUIBuildPanel = this;
				item.name = "CardStation";
		
				if(string.IsNullOrEmpty(setup.TransformName))
					Debug.LogWarning("Transform miss: " + i);
				item.Index = i;
				item.Page = i;
				// StationUnlock is indexed by the full list index. If stations 0 and 2 are
				// unlocked, CurrentPage ends at 2, the last unlocked one.
				if (EL_Singleton<UnlockManager>.GetInstance().StationUnlock[item.Index] == GUICard.StatusUnlocked) {
					CurrentPage = i;
				}
				item.BuildingSetup = setup;
				item.transform.parent = ScrollView.transform.GetChild(0);
				// Vector3.back lifts each card one unit toward the camera before its slot offset
				// is added.
				item.transform.localPosition = Vector3.back;
				item.transform.localPosition += Vector3.right*CardWidth*s++;
				item.starIcon.SetStars(setup.CitySize);
				ScrollViewCardCount++;
			}
		}
		ContentsUpdated();
		
	}
	
	public void UpdateScrollViewBuildingContents(BuildingCategory buildingCategory) {
		
		// All four category icons are first set to frame 0 of OnOff; then the chosen one gets
		// frame 1, so only it looks selected.
		House.SetSprite(OnOff.frameInfos[0].atlas, OnOff.frameInfos[0].index, false);
		Office.SetSprite(OnOff.frameInfos[0].atlas, OnOff.frameInfos[0].index, false);
		Shop.SetSprite(OnOff.frameInfos[0].atlas, OnOff.frameInfos[0].index, false);
		Factory.SetSprite(OnOff.frameInfos[0].atlas, OnOff.frameInfos[0].index, false);
		
		switch (buildingCategory)
		{
			case BuildingCategory.House: House.SetSprite(OnOff.frameInfos[1].atlas, OnOff.frameInfos[1].index, false); break;
			case BuildingCategory.Shop: Shop.SetSprite(OnOff.frameInfos[1].atlas, OnOff.frameInfos[1].index, false); break;
			case BuildingCategory.Production: Factory.SetSprite(OnOff.frameInfos[1].atlas, OnOff.frameInfos[1].index, false); break;
			case BuildingCategory.Office: Office.SetSprite(OnOff.frameInfos[1].atlas, OnOff.frameInfos[1].index, false); break;
		}
		
		ClearScrollViewContents();
		
		SelectedIcon.transform.parent = Building.transform;
		SelectedIcon.transform.localPosition = new Vector3(0.0f, SelectedIcon.transform.localPosition.y, SelectedIcon.transform.localPosition.z);
		
		List<BuildingSetup> setups = EL_Singleton<BuildingSetups>.GetInstance().buildingsToSetup;
		ScrollViewCardCount = 0;
		// s counts every city building across all categories and is used to look up
		// BuildingUnlock. c counts only those in the chosen category and gives the page and slot.
		// With House A, Office B and House C listed and House chosen, C gets Index 2 and Page 1.
		for (int i = 0, s = 0, c = 0; i < setups.Count; i++) {
			BuildingSetup setup = setups[i];
			if (CurrentBuildingType == setup.buildingType) {
				if (buildingCategory == setup.Category) {
					GUICardBuilding item = (GUICardBuilding)Instantiate(CardBuildingPrefab);
					item.GUIBuildPanel = this;
					item.name = "CardBuilding";
					item.Index = s;
					item.Page = c;
					// The last unlocked card in the category becomes the start page.
					if (EL_Singleton<UnlockManager>.GetInstance().BuildingUnlock[item.Index] == GUICard.StatusUnlocked) {
						CurrentPage = c;
					}
		
					if(string.IsNullOrEmpty(setup.TransformName))
						Debug.LogWarning("Transform miss: " + i);
					item.BuildingSetup = setup;
					item.transform.parent = ScrollView.transform.GetChild(0);
					item.transform.localPosition = Vector3.back;
					item.transform.localPosition += Vector3.right*CardWidth*c++;
					ScrollViewCardCount++;
				}
				s++;
			}
		}
		ContentsUpdated();
	}
	
	public void UpdateScrollViewTrainContents() {
		ClearScrollViewContents();
		
		SelectedIcon.transform.parent = Train.transform;
		SelectedIcon.transform.localPosition = new Vector3(0.0f, SelectedIcon.transform.localPosition.y, SelectedIcon.transform.localPosition.z);
		
		TrainGenerator.Train[] trains = EL_Singleton<TrainGenerator>.GetInstance().Trains;
		ScrollViewCardCount = 0;
		// The last BillingTrainCount trains get no card. With 10 trains and a count of 2, cards 0
		// to 7 are made.
		for (int i = 0; i < trains.Length - EL_Singleton<UnlockManager>.GetInstance().BillingTrainCount; i++)
		{
			GUICardTrain item = (GUICardTrain)Instantiate(CardTrainPrefab);
			item.GUIBuildPanel = this;
			item.Index = i;
			item.Page = i;
			if (EL_Singleton<UnlockManager>.GetInstance().TrainUnlock[i] == GUICard.StatusUnlocked) {
				CurrentPage = i;
			}
			item.name = "CardTrain";
			item.TrainSetup = trains[i];
			item.transform.parent = ScrollView.transform.GetChild(0);
			item.transform.localPosition = Vector3.back;
			item.transform.localPosition += Vector3.right*CardWidth*i;
			ScrollViewCardCount++;
		}
		ContentsUpdated();
	}

	public void ContentsUpdated() {
		
		// Sync book position to CurrentPage
		ScrollViewContents.transform.localPosition = 
			new Vector3(-CurrentPage*CardWidth, ScrollViewContents.transform.localPosition.y, ScrollViewContents.transform.localPosition.z);
	
			
		// Runs after the strip is moved so that the card status refresh and the arrow state match
		// the new position.
		OnMoveCompleted();
		
		
		// Disable arrow; a strip that OnMoveCompleted locked keeps both hidden
		if (ScrollDetect && CurrentPage == 0) {
			ArrowLeft.SetActiveRecursively(false);
			ArrowRight.SetActiveRecursively(true);
		} else if (ScrollDetect && CurrentPage == ScrollViewContents.transform.childCount-1) {
			ArrowLeft.SetActiveRecursively(true);
			ArrowRight.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// Scrolling is turned off first because the rail view never pages. One card is made for each
	/// RouteSetup, plus a copy of the last one in slot -1. With 5 setups, i runs 0 to 5, and i = 5
	/// gives p = 4 in slot -1. If RouteSetups is empty, p is -1 and the array lookup throws.
	/// </summary>
	public void UpdateScrollViewRailContents() {
		
		DisableScroll();
		
		ClearScrollViewContents();
		
		SelectedIcon.transform.parent = Rail.transform;
		SelectedIcon.transform.localPosition = new Vector3(0.0f, SelectedIcon.transform.localPosition.y, SelectedIcon.transform.localPosition.z);
		
		RouteManager routeManager =	EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.GetComponent<RouteManager>();
		
		for (int i = 0; i <= routeManager.RouteSetups.Length; i++) {
			
			int p = i;
			
			if (i == routeManager.RouteSetups.Length) {
				p--;
			}

			GUICardRail item = (GUICardRail)Instantiate(CardRailPrefab);
			item.name = "CardRail";
			item.GUIBuildPanel = this;
			item.Index = p;
			item.Page = p;
			item.RouteSetup = routeManager.RouteSetups[p];
			item.transform.parent = ScrollView.transform.GetChild(0);
			item.transform.localPosition = Vector3.back;
			item.transform.localPosition += Vector3.right*CardWidth*(i==routeManager.RouteSetups.Length ? -1 : p);
		}
		ContentsUpdated();
		
	}
	#endregion Scroll View Helpers

	#region ScrollView Snapping
	public override void OnScroll(Vector2 currentPosition, Vector2 deltaPosition) 
	{
		// Dragging is blocked while LockScreen is set or any tutorial panel exists.
		if (LockScreen)
		{
			return ;
		}
		
		if (GUITutorialPanel.sInstance != null)
		{
			return ;
		}
		
		Vector3 pos = GUIPanelManager.sInstance.GUICamera.ScreenToWorldPoint(currentPosition);
		
		// Only touches inside the strip's box, in GUI world units, drag it: x between -150 and
		// 150, and y between -200 and either 180 with the category bar shown or 250 without it.
		if ( pos.y < (Categories.gameObject.active ? 180 : 250)
			&& pos.x >-150 && pos.x <150 && pos.y > -200)
		{
			HasScrolled = true;
			// The strip's x moves by minus deltaPosition.x on each drag event.
			ScrollViewContents.transform.localPosition += Vector3.left * deltaPosition.x ;
			
			// A drag of more than 1 unit cancels the pending press. The button the touch began on
			// gets its normal scale, colour or first animation frame back, and mTouchStartObject
			// is cleared.
			if (Mathf.Abs(deltaPosition.x) > 1 && mTouchStartObject != null)
			{
				if (mTouchStartObject.gameObject.tag.StartsWith("Button"))
				{
					if (mTouchStartObject.gameObject.tag == "Button" || mTouchStartObject.gameObject.tag == "ButtonNoSE")
					{	
						mTouchStartObject.transform.localScale = Vector3.one;
						SetColor(mTouchStartObject.gameObject , Color.white);
					}
					else if (mTouchStartObject.gameObject.tag == "ButtonImageEffect")
					{
						exSprite sprite = mTouchStartObject.GetComponent<exSprite>();
						exSpriteAnimClip.FrameInfo atlasInfo = mTouchStartObject.GetComponent<exSpriteAnimation>().defaultAnimation.frameInfos[0];
						sprite.SetSprite(atlasInfo.atlas, atlasInfo.index, false);				
					}
				}
				
				mTouchStartObject = null;
			}

		}
	}
	
	/// <summary>
	/// Snaps one page in the sign of the final delta, only after a drag that moved the strip and
	/// only while the panel is active. A zero delta leaves the strip where it was dragged.
	/// </summary>
	public override void OnScrollFinished(Vector2 deltaPosition) {
		if (HasScrolled) {
			HasScrolled = false;
			if (this.gameObject.active == true)
			{
				if (deltaPosition.x != 0)
				{
					MovePage(deltaPosition.x);
				}
			}
		}
	}
	/// <summary>
	/// A negative direction goes back one page; zero or positive goes forward one. The page is held
	/// within 0 to childCount - 1. The strip is tweened linearly over 0.2 s to
	/// -CurrentPage*CardWidth, and OnMoveCompleted runs when the tween ends.
	/// </summary>
	public void MovePage(float direction) {
		// Scroll moves to left
		if (direction < 0) {
			if (CurrentPage-1 >= 0) {
				CurrentPage--;
			}
		} else {
			if (CurrentPage+1 < ScrollViewContents.transform.childCount) {
				CurrentPage++;
			}
		}
		
		iTween.MoveTo(ScrollViewContents, iTween.Hash(
			"x", -CurrentPage*CardWidth,
			"easetype", iTween.EaseType.linear,
			"time", 0.2,
			"oncomplete", "OnMoveCompleted",
			"oncompletetarget", this.gameObject));
		 
	}

	/// <summary>
	/// Card found within 10 units of world x 0 by the last OnMoveCompleted; it keeps its old value
	/// if none was found.
	/// </summary>
	public GUICard CurrentCard = null;
	
	public void OnMoveCompleted() {
		
		GUICard[] cards = ScrollView.GetComponentsInChildren<GUICard>();
		// UpdateStatus runs on each card up to and including the first one within 10 units of
		// world x 0. Cards after that one in child order are not refreshed on this pass.
		foreach (GUICard item in cards) {
			item.UpdateStatus();
			if (item.transform.position.x > -10) {
				if (item.transform.position.x < 10) {
					CurrentCard = item;
					CurrentPage = item.Page;
					break;
				}
			}
		}
		
		
		// Rail never pages, so the arrows stay hidden. Other views show both, then hide the left
		// one on page 0 or the right one on the last card.
		if (CurrentBuildingType == BuildingTypes.road)
		{
			DisableScroll();
		}
		else
		{
			ArrowLeft.SetActiveRecursively(true);
			ArrowRight.SetActiveRecursively(true);
		
			if (CurrentPage == 0) {
				ArrowLeft.SetActiveRecursively(false);
			} else if (CurrentPage == ScrollViewCardCount-1) {
				ArrowRight.SetActiveRecursively(false);
			}
			
			// While CurrentQuestID is below 4, scrolling is off and both arrows stay hidden,
			// whatever the page; from quest 4 on, scrolling is turned on.
			if (EL_Singleton<QuestManager>.GetInstance().CurrentQuestID < 4)
			{
				DisableScroll();
				ArrowLeft.SetActiveRecursively(false);
				ArrowRight.SetActiveRecursively(false);
			}
			else
			{
				EnableScroll();
			}
		}
	}
	#endregion ScrollView Snapping
}
