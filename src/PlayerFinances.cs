/*
 * Holds the player's money and runs the pricing-and-confirmation flow for laying and demolishing
 * track and buying trains. Each purchase method sets _mode, totals a cost and stores it in a
 * storage field. It then opens a confirm dialog (or an alert when funds are short), or with the
 * "2" variants returns text for the caller's own dialog. ConfirmCancelReply later dispatches the
 * yes/no answer on _mode to the True/False handlers, which charge the stored amounts and tell
 * RouteManager to commit. Every funds change refreshes the money labels, and AddFunds and SetFunds
 * animate them with iTween.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerFinances : MonoBehaviour, IPlayerFinances {	
	/// <summary>
	/// Set in Awake, so when several instances exist the last one to wake is the one reached
	/// through here.
	/// </summary>
	public static PlayerFinances sInstance;
	[SerializeField]
	private exSpriteFont moneyDisplay;
	private RouteManager _routeManager;
	private GameObject _rulesTargetGameObject;
	public int DefaultFunds = 100000;
	[SerializeField]
	private int _playerFunds = 500000;
	private PlayerPrices _playerPrices;
	private IGrid _grid;
	private GameObject _gameInputManagerTarget;

	private GameObject genericTweenPlayer;
	/// <summary>
	/// The storage fields carry amounts priced when a dialog opens until the confirm reply arrives,
	/// so the charge matches what the dialog showed even if the game changes in between.
	/// </summary>
	private int buildingDelCostStorage;
	private int trackLayingCostStorage;
	private int trackDelCostStorage;
	private int buyTrainCostStorage;
	private List<Vector3> gridLocationsToDelStorage = new List<Vector3>();
	/// <summary>
	/// Decides which handler ConfirmCancelReply runs; it only returns to Nothing on a confirmed
	/// action.
	/// </summary>
	private Mode _mode;
	/// <summary>
	/// AddFunds adds every amount to this, unclamped, and SetFunds overwrites it.
	/// </summary>
	public int QuestStoredMoney;

	public int PlayerFunds {
		get {
			return _playerFunds;
		} set {
			_playerFunds = value;
		}
	}
	private GameObject buildViewButton;
	
	private void Awake(){
		sInstance = this;
		_grid = CityGrid.GetInstance();
		_routeManager = FindObjectOfType(typeof(RouteManager)) as RouteManager;
		_rulesTargetGameObject = GameObject.Find("Level01");
		_playerPrices = FindObjectOfType(typeof(PlayerPrices)) as PlayerPrices;
		_gameInputManagerTarget = GameObject.Find("GameInputManager2");
		genericTweenPlayer = GameObject.Find("GenericTweenPlayer");
	}

	private void Start() {
		// Start runs after every Awake in the scene, so the label is fetched once other objects
		// have initialised.
		moneyDisplay = GUIGameFace.sInstance.MoneyLabel;

		UpdateMoneyDisplay();
	}

	/// <summary>
	/// The price is whatever TempTrainCost was last set to, so it must be assigned first. The check
	/// uses &gt;=, so funds of 5000 against a cost of 5000 pass. Alert id 3 tells AlertDialogReply
	/// to restore BuildGroup_2c.
	/// </summary>
	public void PurchaseTrain() {
		int trainCost = 0;

		_mode = Mode.PurchasingTrain;

		trainCost = tempTrainCost;
		if (_playerFunds >= trainCost)
		{
			buyTrainCostStorage = trainCost;
			ConfirmCancel.CreateConfirmCancelDialog("Are you sure you want to buy this train?", "Cost to buy train : " + trainCost, string.Empty, gameObject);
			GameObject.Find("GenericConfirmCancelGroup").SendMessage("EnterScreen");
		} else
		{
			AlertDialog.CreateAlertDialog(string.Empty, "Not enough funds!", string.Empty, gameObject, 3);
			GameObject.Find("GenericAlertGroup").SendMessage("EnterScreen");
		}		
	}
	
	/// <summary>
	/// Runs the same affordability check as PurchaseTrain but returns localized text instead of
	/// opening a dialog. It still sets _mode and stores the cost, so a later
	/// ConfirmCancelReply(true) charges it.
	/// </summary>
	public string PurchaseTrain2() {
		int trainCost = 0;
		
		_mode = Mode.PurchasingTrain;

		trainCost = tempTrainCost;
		if (_playerFunds >= trainCost)
		{
			buyTrainCostStorage = trainCost;
			return string.Format(GameString.GetString("DIALOG_BUILD_TRAIN"), trainCost);
		} else
		{
			return GameString.GetString("DIALOG_LACK_MONEY");
		}		
	}

	/// <summary>
	/// Nothing is priced and no dialog opens here; a confirmed reply only resets the input state
	/// and leaves funds unchanged.
	/// </summary>
	public void SellTrain() {
		_mode = Mode.SellingTrain;
		genericTweenPlayer.SendMessage("ExitScreenLeft", buildViewButton);
	}
	
	private void PlayerSellTrainTrue() {
		_gameInputManagerTarget.SendMessage("SetToDefaultState");
		_mode = Mode.Nothing;
	}
	private void PlayerSellTrainFalse() {
		
	}
	
	/// <summary>
	/// Charges the cost stored by PurchaseTrain or PurchaseTrain2 before RouteManager creates the
	/// train.
	/// </summary>
	private void PlayerBuyTrainTrue() {
		DeductFunds(buyTrainCostStorage);
		_routeManager.PurchaseResultTrain();
		_gameInputManagerTarget.SendMessage("SetToDefaultState");
		_mode = Mode.Nothing;
	}

	/// <summary>
	/// Does the same commit as PlayerBuyTrainTrue but leaves funds untouched.
	/// </summary>
	private void PlayerBuyTrainFree() {
		_routeManager.PurchaseResultTrain();
		_gameInputManagerTarget.SendMessage("SetToDefaultState");
		_mode = Mode.Nothing;
	}

	private void PlayerBuyTrainFalse() {
		GameObject buildGroup = GameObject.Find("BuildGroup_2c");
		genericTweenPlayer.SendMessage("Reverse", buildGroup);
		genericTweenPlayer.SendMessage("EnterScreenLeft", buildViewButton);
	}
	
	/// <summary>
	/// Each entry's length is multiplied by its refund price and truncated before it is summed; for
	/// example, 12.5 × 40 adds 500. Track types not listed add nothing. The total is treated as a
	/// cost: it must be affordable, and PlayerSellTrackTrue deducts it. Alert id 1 restores
	/// DelGroup_2.
	/// </summary>
	public void SellTrack(Dictionary<TrackType, TrackPurchaseInfo> info) {
		int trackDelCost = 0;
		TrackType trackType;
		float amount = 0.0f;
		_mode = Mode.SellingTrack;
		genericTweenPlayer.SendMessage("ExitScreenLeft", buildViewButton);



		foreach (KeyValuePair<TrackType, TrackPurchaseInfo> kvp in info) {
			trackType = kvp.Key;
			amount = kvp.Value.length;

			switch (trackType) {
			case TrackType.singleTrack:
				trackDelCost += (int)(amount * _playerPrices._singleTrackRefundPrice);
				break;
			case TrackType.doubleTrack:
				trackDelCost += (int)(amount * _playerPrices._doubleTrackRefundPrice); 
				break;
			case TrackType.singleRaisedTrack:
				trackDelCost += (int)(amount * _playerPrices._raisedSingleTrackRefundPrice);
				break;
			case TrackType.doubleRaisedTrack:
				trackDelCost += (int)(amount * _playerPrices._raisedDoubleTrackRefundPrice);
				break;
			default:
				break;
			}
		}

		
		if (_playerFunds >= trackDelCost)
		{
			trackDelCostStorage = trackDelCost;
			ConfirmCancel.CreateConfirmCancelDialog("Are you sure you want to demolish all this track?", "Cost to demolish: " + trackDelCost, string.Empty, gameObject);
			GameObject.Find("GenericConfirmCancelGroup").SendMessage("EnterScreen");
		} else{
			AlertDialog.CreateAlertDialog(string.Empty, "Not enough funds!", string.Empty, gameObject, 1);
			GameObject.Find("GenericAlertGroup").SendMessage("EnterScreen");
		}
	}

	/// <summary>
	/// Totals the laying cost per track type plus the cost of demolishing whatever sits under the
	/// route. Road cells are queued individually. A building is charged its CostToDelete once, and
	/// its bottom-left square is queued. Occupiers of any other type are ignored. Only a confirmed
	/// reply stores these results for use.
	/// </summary>
	public void PurchaseTrack(Dictionary<TrackType, TrackPurchaseInfo> info) {
		List<Vector3> gridLocationsToDel = new List<Vector3>();
		List<Vector3> newGridLocations = new List<Vector3>();
		List<Vector3> checkedGridLocations = new List<Vector3>();

		TrackType trackType;
		float amount = 0.0f;
		int buildingDelCost = 0;
		int trackLayingCost = 0;
		IGriddable occupier = null;
		_mode = Mode.PurchasingTrack;
		genericTweenPlayer.SendMessage("ExitScreenLeft", buildViewButton);
		foreach (KeyValuePair<TrackType, TrackPurchaseInfo> kvp in info) {
			trackType = kvp.Key;
			amount = kvp.Value.length;

			switch (trackType) {
			case TrackType.singleTrack:
				trackLayingCost += (int)(amount * _playerPrices._singleTrackPrice);
				break;
			case TrackType.doubleTrack:
				trackLayingCost += (int)(amount * _playerPrices._doubleTrackPrice); 
				break;
			case TrackType.singleRaisedTrack:
				trackLayingCost += (int)(amount * _playerPrices._raisedSingleTrackPrice);
				break;
			case TrackType.doubleRaisedTrack:
				trackLayingCost += (int)(amount * _playerPrices._raisedDoubleTrackPrice);
				break;
			default:
				break;
			}
			// Each point is dropped to ground height, then snapped to its grid cell; duplicates
			// are skipped so a cell is inspected once per pass.
			foreach (Vector3 loc in kvp.Value.points) {
				Vector3 groundLocation = GridArithmetic.GetMapHeightAtLocation(loc);
				Vector3 gridLocation = GridArithmetic.GetGridFromLocation(groundLocation);
				if (!newGridLocations.Contains(gridLocation)) {
					newGridLocations.Add (gridLocation);
				}
			}
			trackType = kvp.Key;
			// newGridLocations keeps growing across entries and is rescanned each time, so
			// checkedGridLocations is what stops a cell from being charged twice.
			foreach (Vector3 gridLocation in newGridLocations) {
				occupier = null;
				if (_grid.IsGridCellOccupied(gridLocation)) 
				{
					occupier = _grid.GetOccupierFromGrid(gridLocation);
				}
				if (occupier != null)
				{
					if (checkedGridLocations.Contains(gridLocation))
					{
						continue;
					}
					else
					{
						switch (occupier.GriddableType)
						{
						case "Road":
							checkedGridLocations.Add(gridLocation);
							gridLocationsToDel.Add(gridLocation);
							continue;
						case "Building":
							BuildingGriddable building = occupier as BuildingGriddable;
							buildingDelCost += building.CostToDelete;
							Vector3 originalGridLocation = building.BotLeftSquare;
							// The building's whole footprint is marked checked. A 2×2 building
							// that the route crosses at two cells is therefore charged once.
							checkedGridLocations.AddRange(GridArithmetic.ProcessSquares(building.BuildingGridSize, building.BotLeftSquare));
							gridLocationsToDel.Add(originalGridLocation);
							continue;
						}
					}
				} else 
				{
					continue;
				}
			}
		}

		
		// Both track laying and demolition must be affordable. When they are not, nothing is
		// stored and the alert opens instead.
		if (_playerFunds >= (buildingDelCost + trackLayingCost))
		{
			gridLocationsToDelStorage = gridLocationsToDel;
			buildingDelCostStorage = buildingDelCost;
			trackLayingCostStorage = trackLayingCost;
			ConfirmCancel.CreateConfirmCancelDialog("Are you sure you want to lay all this track?", "Cost to lay track : " + trackLayingCost, "Cost to demolish: " + buildingDelCost, gameObject);
			GameObject.Find("GenericConfirmCancelGroup").SendMessage("EnterScreen");
		} else
		{
			// Alert id 0 makes AlertDialogReply restore BuildGroup_2b.
			AlertDialog.CreateAlertDialog(string.Empty, "Not enough funds!", string.Empty, gameObject, 0);
			GameObject.Find("GenericAlertGroup").SendMessage("EnterScreen");
		}
	}

	/// <summary>
	/// A variant that returns its result through args instead of showing a dialog. Only singleTrack
	/// is priced, at RouteSetups[0].CostToPlace per unit length, so other types cost nothing.
	/// fullLength sums every entry's length. ReturnValue is either an object[2] of formatted text
	/// and truncated length, or the string "NOT_ENOUGH_MONEY", so callers must check which they
	/// got.
	/// </summary>
	public void PurchaseTrack2(Dictionary<TrackType, TrackPurchaseInfo> info, MessageOutParam args) {
		List<Vector3> gridLocationsToDel = new List<Vector3>();
		List<Vector3> newGridLocations = new List<Vector3>();
		List<Vector3> checkedGridLocations = new List<Vector3>();
		
		TrackType trackType;
		float amount = 0.0f;
		int buildingDelCost = 0;
		int trackLayingCost = 0;
		float fullLength = 0.0f;
		IGriddable occupier = null;
		_mode = Mode.PurchasingTrack;
		foreach (KeyValuePair<TrackType, TrackPurchaseInfo> kvp in info) {
			trackType = kvp.Key;
			amount = kvp.Value.length;
			fullLength += amount;
			
			switch (trackType) {
			case TrackType.singleTrack:
				trackLayingCost += (int)(amount * RouteManager.sInstance.RouteSetups[0].CostToPlace);
				break;
			default:
				break;
			}
			foreach (Vector3 loc in kvp.Value.points) {
				Vector3 groundLocation = GridArithmetic.GetMapHeightAtLocation(loc);
				Vector3 gridLocation = GridArithmetic.GetGridFromLocation(groundLocation);
				if (!newGridLocations.Contains(gridLocation)) {
					newGridLocations.Add (gridLocation);
				}
			}
			trackType = kvp.Key;
			foreach (Vector3 gridLocation in newGridLocations) {
				occupier = null;
				if (_grid.IsGridCellOccupied(gridLocation)) 
				{
					occupier = _grid.GetOccupierFromGrid(gridLocation);
				}
				if (occupier != null)
				{
					if (checkedGridLocations.Contains(gridLocation))
					{
						continue;
					}
					else
					{
						switch (occupier.GriddableType)
						{
						case "Road":
							checkedGridLocations.Add(gridLocation);
							gridLocationsToDel.Add(gridLocation);
							continue;
						case "Building":
							BuildingGriddable building = occupier as BuildingGriddable;
							buildingDelCost += building.CostToDelete;
							Vector3 originalGridLocation = building.BotLeftSquare;
							checkedGridLocations.AddRange(GridArithmetic.ProcessSquares(building.BuildingGridSize, building.BotLeftSquare));
							gridLocationsToDel.Add(originalGridLocation);
							continue;
						}
					}
				} else 
				{
					continue;
				}
			}
		}
		// The check includes demolition cost even though the returned text formats only the length
		// and laying cost.
		if (_playerFunds >= (buildingDelCost + trackLayingCost))
		{
			gridLocationsToDelStorage = gridLocationsToDel;
			buildingDelCostStorage = buildingDelCost;
			trackLayingCostStorage = trackLayingCost;
				
			args.ReturnValue = new object[2] {string.Format(GameString.GetString("DIALOG_BUILD_TRACK"), (int)fullLength, trackLayingCostStorage), (int)fullLength};
		} else {
			args.ReturnValue = "NOT_ENOUGH_MONEY";
		}
	}
	

	/// <summary>
	/// Maps an alert id to the build panel it restores: 0 restores BuildGroup_2b for track laying,
	/// 1 restores DelGroup_2 for track removal, and 3 restores BuildGroup_2c for trains. Any other
	/// id does nothing.
	/// </summary>
	public void AlertDialogReply(int i) {
		switch (i){
		case 0:
			GameObject trackLayGroup = GameObject.Find("BuildGroup_2b");
			genericTweenPlayer.SendMessage("Reverse", trackLayGroup);
			genericTweenPlayer.SendMessage("EnterScreenLeft", buildViewButton);
			break;

		case 1:
			GameObject trackDelGroup = GameObject.Find("DelGroup_2");
			genericTweenPlayer.SendMessage("Reverse", trackDelGroup);
			genericTweenPlayer.SendMessage("EnterScreenLeft", buildViewButton);
			break;
		case 3:
			GameObject buildGroup = GameObject.Find("BuildGroup_2c");
			genericTweenPlayer.SendMessage("Reverse", buildGroup);
			genericTweenPlayer.SendMessage("EnterScreenLeft", buildViewButton);
			break;
		default:
			break;
		}
		
	}

	/// <summary>
	/// Acts according to the _mode set by the last purchase or sell call; Nothing and unknown modes
	/// are ignored. The cancel handlers leave _mode as it was until the next such call sets it.
	/// </summary>
	private void ConfirmCancelReply(bool reply) {
		switch (_mode){
		case Mode.PurchasingTrack:
			if (reply == true)
			{
				PlayerBuyTrackTrue();    		
			} else
			{        		
				PlayerBuyTrackFalse();
			}
			break;
		case Mode.SellingTrack:
			if (reply == true)
			{
				PlayerSellTrackTrue();
			} else
			{
				PlayerSellTrackFalse();
			}
			break;
		case Mode.PurchasingTrain:
			if (reply)
			{
				PlayerBuyTrainTrue();
			} else
			{
				PlayerBuyTrainFalse();
			}
			break;
		case Mode.SellingTrain:
			if (reply)
			{
				PlayerSellTrainTrue();
			} else
			{
				PlayerSellTrainFalse();
			}
			break;
		default:
			break;
		}

	}
	
	private void PlayerSellTrackTrue() {
		DeductFunds(trackDelCostStorage);
		_routeManager.DeleteResult();
		_gameInputManagerTarget.SendMessage("SetToDefaultState");
		_mode = Mode.Nothing;
	}
	private void PlayerSellTrackFalse() {
		GameObject trackDelGroup = GameObject.Find("DelGroup_2");
		genericTweenPlayer.SendMessage("Reverse", trackDelGroup);
		genericTweenPlayer.SendMessage("EnterScreenLeft", buildViewButton);
	}
	
	/// <summary>
	/// Charges laying and demolition together, then clears each queued cell (a building through its
	/// bottom-left square) before RouteManager commits the new track.
	/// </summary>
	private void PlayerBuyTrackTrue() {
		DeductFunds(buildingDelCostStorage + trackLayingCostStorage);
		foreach (Vector3 gridLocation in gridLocationsToDelStorage) {
			_rulesTargetGameObject.SendMessage("ClearGridLocation", gridLocation);
		}
		_routeManager.PurchaseResult();
		_gameInputManagerTarget.SendMessage("SetToDefaultState");
		_mode = Mode.Nothing;
	}
	
	private void PlayerBuyTrackFalse() {
		GameObject trackLayGroup = GameObject.Find("BuildGroup_2b");
		genericTweenPlayer.SendMessage("Reverse", trackLayGroup);
		genericTweenPlayer.SendMessage("EnterScreenLeft", buildViewButton);
	}
	
	/// <summary>
	/// No floor or clamp is applied here, so the balance can go negative. The label updates at
	/// once, without the tween AddFunds uses.
	/// </summary>
	public void DeductFunds(int amount) {
		_playerFunds -= amount;
		UpdateMoneyDisplay();
	}
	
	/// <summary>
	/// The tween feeds interpolated values to UpdateMoneyDisplay(int) while _playerFunds already
	/// holds the final sum. The balance is then kept within ±2,000,000,000.
	/// </summary>
	public void AddFunds(int amount) {
		iTween.ValueTo(gameObject, iTween.Hash("from", _playerFunds, "to", _playerFunds + amount, "time", 0.3f, "onupdate", "UpdateMoneyDisplay", "oncomplete", "UpdateMoneyDisplayComplete"));

		_playerFunds += amount;
		_playerFunds = Mathf.Clamp(_playerFunds, -2000000000, 2000000000);
		QuestStoredMoney += amount;
	}

	/// <summary>
	/// Unlike AddFunds, no clamp is applied, and QuestStoredMoney is reset to the same amount.
	/// </summary>
	public void SetFunds(int amount)
	{
		iTween.ValueTo(gameObject, iTween.Hash("from", _playerFunds, "to", amount, "time", 0.3f, "onupdate", "UpdateMoneyDisplay", "oncomplete", "UpdateMoneyDisplayComplete"));

		_playerFunds = amount;
		QuestStoredMoney = amount;
	}

	/// <summary>
	/// Called with each tweened value. It formats through Utils.MoneyFormat and mirrors the text to
	/// the build panel when one exists.
	/// </summary>
	public void UpdateMoneyDisplay(int funds) {
		moneyDisplay.text = Utils.MoneyFormat(funds);

		if (GUIBuildPanel.sInstance != null)
		{
			GUIBuildPanel.sInstance.MoneyLabel.text = Utils.MoneyFormat (funds);
		}
	}

	public void UpdateMoneyDisplayComplete() {
		iTween.PunchScale(moneyDisplay.gameObject, Vector3.one, 0.5f);
	}

	/// <summary>
	/// When the label is not yet cached, this call only fetches it and writes no text. "{0:#,0}"
	/// groups thousands, so 1234567 becomes "1,234,567" under an invariant-style culture.
	/// </summary>
	public void UpdateMoneyDisplay() {
		if (moneyDisplay == null)
			moneyDisplay = GUIGameFace.sInstance.MoneyLabel;
		else
		{
			moneyDisplay.text = string.Format ("{0:#,0}", _playerFunds);

			if (GUIBuildPanel.sInstance != null)
			{
				GUIBuildPanel.sInstance.MoneyLabel.text = moneyDisplay.text;
			}
		}
	}

	/// <summary>
	/// Sets the balance directly, with no tween, and leaves QuestStoredMoney unchanged.
	/// </summary>
	public void SetTutorialMode()
	{
		_playerFunds = 700000;
		UpdateMoneyDisplay();
	}
	
	/// <summary>
	/// Write-only through TempTrainCost; PurchaseTrain and PurchaseTrain2 read it as the train
	/// price.
	/// </summary>
	private int tempTrainCost;
	public int TempTrainCost 
	{
		set
		{
			tempTrainCost = value;
		}
	}

	public GameObject GetGameObject() {
		return gameObject;
	}
}
