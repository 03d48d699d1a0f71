/*
 * Shows a town view for the city linked to a station. On show it slides the top and bottom groups
 * in, hides the game HUD, picks a target city, takes input away from the game input manager and
 * turns the map camera off. Update copies the target city's figures into labels every frame.
 * Refresh sets the town name that GetCityName builds. The arrow buttons step through
 * StationManager's station list, and Close or Escape restore the HUD and default input before
 * hiding.
 */
using UnityEngine;
using Constants;
using System.Text;
using System;
using System.Linq;

public class GUITownPanel : GUIPanel {
	public static GUITownPanel sInstance;
	public GameObject TargetCity;
	public GameObject TopGroup;
	public GameObject BottomGroup;
	public exSpriteFont LabelTownName;
	public exSpriteFont LabelCityPopulation;
	public exSpriteFont LabelBusiness;
	public exSpriteFont LabelProduction;
	public CityNameSizeSet[] cityNameSizeSetList;
	/// <summary>
	/// Index of TargetCity's station in StationManager.StationList. It stays -1 until a show finds
	/// one, and ShiftTargetCity steps from it.
	/// </summary>
	public int SelectedCityIndex = -1;
	
	public void Awake(){
		sInstance = this;
	}

	public override void Update ()
	{
		base.Update ();

		if (TargetCity != null) {
			MessageOutParam messageOutParam = new MessageOutParam ();
			CityControllerRules controllerRule = TargetCity.GetComponent<CityControllerRules> ();

			// update
			LabelCityPopulation.text = controllerRule.cityPopulation.ToString ();
			LabelProduction.text = controllerRule.cityProduction.ToString ();
			LabelBusiness.text = controllerRule.cityBusiness.ToString ();
		}
	}

	public override void OnPreShow()
	{
		// An iTween on TopGroup means the slide-in is still running. Returning here avoids adding
		// a second 400-unit offset to groups that are already moving.
		if (TopGroup.GetComponent<iTween> () != null) {
			return;
		}

		// The groups are pushed 400 units off screen and then slid back by the same amount over
		// 0.3 s, so they end where they started.
		TopGroup.transform.Translate (Vector3.up * 400f);
		BottomGroup.transform.Translate (Vector3.up * -400f);

		iTween.MoveBy (TopGroup, iTween.Hash ("y", -400, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 0.3f));
		iTween.MoveBy (BottomGroup, iTween.Hash ("y", 400, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 0.3f));

		// hide game panel
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(false);
		
		// default city
		if (TargetCity == null) {
			// With no stations TargetCity stays null, and Update and Refresh show nothing.
			if (StationManager.sInstance.StationList.Count > 0) {
				TargetCity = StationManager.sInstance.StationList [0].GetComponent<StationRules> ().connectedCity.gameObject;
				Camera.mainCamera.gameObject.SendMessage("followObject", StationManager.sInstance.StationList[0].transform.Find("SelectableObject").gameObject);
				
				SelectedCityIndex = 0;
			}
		} else {
			// A preset target keeps its city, and this loop only finds its station index. If no
			// station links to that city, SelectedCityIndex keeps its previous value.
			for (int i = 0; i != StationManager.sInstance.StationList.Count; ++i) {
				if (StationManager.sInstance.StationList [i].GetComponent<StationRules> ().connectedCity.gameObject == TargetCity) {
					this.SelectedCityIndex = i;
					break;
				}
			}
		}
		
		// remove input since its handled here in town view
		// so disable to GameInputManager
		GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
		
		// disable map cam
		MapCamController.sInstance.IsMovable = false;
		MapCamController.sInstance.Enable(false);
		
		// set town view flag
		GUIPanelManager.IsTownView = true;
		
		// refresh
		Refresh ();
	}

	public void ShiftTargetCity(int aDelta) {
		// get next index
		this.SelectedCityIndex += aDelta;
		// Wraps at both ends. With 3 stations, 2 + 1 becomes 0 and 0 - 1 becomes 2.
		if (this.SelectedCityIndex < 0) {
			this.SelectedCityIndex = StationManager.sInstance.StationList.Count - 1;
		}else if (this.SelectedCityIndex >= StationManager.sInstance.StationList.Count) {
			this.SelectedCityIndex = 0;
		}
		
		// update
		this.TargetCity = StationManager.sInstance.StationList[this.SelectedCityIndex].GetComponent<StationRules>().connectedCity.gameObject;

		// update follow camera
		Camera.mainCamera.gameObject.SendMessage ("unfollowObject");
		Camera.mainCamera.gameObject.SendMessage("followObject", StationManager.sInstance.StationList[this.SelectedCityIndex].transform.Find("SelectableObject").gameObject);

		Refresh ();
	}
	
	public void Refresh() {
		if (TargetCity != null)
			LabelTownName.text = GetCityName ();
	}

	public string GetCityName() {

		MessageOutParam messageOutParam = new MessageOutParam ();
		CityControllerRules controllerRule = TargetCity.GetComponent<CityControllerRules> ();
		
		// The ray goes straight down from the city for up to 2000 units and hits only layer 8. The
		// hit object's LandInfo picks a localized prefix, and a miss leaves the prefix empty.
		const int LayerMask_Station = (1<<8);
		string cityNamePrefix = string.Empty;
		RaycastHit hit;
		if (Physics.Raycast(TargetCity.transform.position, -Vector3.up, out hit, 2000, LayerMask_Station)) {
			string land = hit.transform.GetComponent<LandInfo>().land.ToString();
			
			// convert lang string
			cityNamePrefix += GameString.GetString("CITY_" + land);
		}

		string cityNameSuffix = GameString.GetString ("CITY_HUGE");
		// The first set whose CityPopulation is above the city's population supplies the size
		// word. The last set is never tested, so a city that reaches no earlier threshold reads as
		// CITY_HUGE. With thresholds 100 and 1000 before the last set, a population of 500 takes
		// the second set's key.
		for (int i = 0; i != (this.cityNameSizeSetList.Length - 1); ++i) {
			CityNameSizeSet cityNameSizeSet = this.cityNameSizeSetList [i];
			
			if (controllerRule.cityPopulation < cityNameSizeSet.CityPopulation) {
				cityNameSuffix = GameString.GetString ("CITY_" + cityNameSizeSet.CityNameKey);
				break;
			}
		}

		return cityNamePrefix + cityNameSuffix;
	}

	public override void OnPreHide ()
	{
		base.OnPostHide ();

		// disable map cam
		MapCamController.sInstance.Disable();

		// show
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
		
		// remove City
		this.TargetCity = null;
	}

	public override void OnPostHide ()
	{
		base.OnPostHide ();

		// remove City
		this.TargetCity = null;
	}
	
	public override void OnButtonPressed(Transform iTransform){
		
		base.OnButtonPressed(iTransform);

		if (iTransform.name == "Close") {
			GUIPanelManager.IsTownView = false;
			
			// show
			GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
		
			GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetToDefaultState");
		
			// hide itself
			this.Hide();
		}

		if (iTransform.name == "Arrow01") {
			this.ShiftTargetCity(1);
		}
		if (iTransform.name == "Arrow02") {
			this.ShiftTargetCity(-1);
		}
	}

	public override void OnEscape ()
	{
		// Escape is ignored while any tutorial sequence runs, that is, whenever the sequence is
		// not -1.
		if (GUIPanelManager.GetTutorialSequence () != -1) {
			return;
		}

		GUIPanelManager.IsTownView = false;
		
		// show
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
		
		GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetToDefaultState");
		
		// hide itself
		this.Hide();
	}
}
