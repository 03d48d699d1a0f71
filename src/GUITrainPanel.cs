/*
 * Drives the train inspection panel. Showing it slides the top and bottom groups in, switches
 * SoundController's SE clip setting off, enables the light camera, hides the HUD, chooses a target
 * train and takes input from the game input manager. Refresh fills the carriage sprite, star
 * ratings, bonus, title, type icon and per-carriage prices from TargetTrain's TrainController and
 * TrainGenerator data. Buttons dispatch by object name to upgrades, the change view, view mode,
 * route change, deletion and train cycling, often through yes/no dialogs whose callbacks do the
 * work. Each closing path undoes the show steps.
 */
using UnityEngine;
using Constants;
using System.Collections.Generic;
using System.Text;
using System;

public class GUITrainPanel : GUIPanel
{
	[SerializeField]
	private exSpriteAnimClip SpeedStarClips;
	
	public static GUITrainPanel sInstance;
	public GameObject TargetTrain;
	/// <summary>
	/// Position of TargetTrain in GeneratedTrainList, as found when the panel is shown.
	/// </summary>
	public int SelectedTargetTrainIndex = 0;

	public StarsIcon SpeedStar;
	public StarsIcon PowerStar;
	public GameObject TopGroup;
	public GameObject BottomGroup;
	public GameObject ViewModeGroup;

	public exSpriteFont TranNameLabel;

	/// <summary>
	/// True while the menus are slid out. SwitchViewMode and SwitchRouteChangeMode toggle it, and
	/// OnPreShow and OnEscape reset it.
	/// </summary>
	public bool IsViewMode;
	public GameObject ChangeView;
	public Vector3 ChangeViewPosition;
	
	public exSprite TrainTypeSprite;
	public exSpriteAnimClip TrainTypeSelection;
	
	public exSpriteFont BonusValue;
	public exSpriteFont[] TrainCarrigePriceList;
	public GameObject[] TrainCarrigeButtonList;
	public exSprite TrainCarrigeCount;
	public exSpriteAnimClip TrainCarrigeCountSelection;

	public GameObject BoxDialog;

	public GameObject ArrowDialog;
	public GameObject SwitchViewButton;
	public GameObject SwitchViewCloseButton;
	
	public GameObject CloseButton;
	
	private static Dictionary<string, int> bg;
	
	public void Awake()
	{
	    sInstance = this;   
	}

	public override void OnPreShow ()
	{
		// set panel appear flag
		GUIPanelManager.IsTrainView = true;
		
		// reduce SE sound
		SoundController.SetOnlySEClipsOnOff (false);

		CameraControl.sInstance.LightCameraEnabled (true);
		
		BoxDialog.SetActiveRecursively(false);
		this.ViewModeGroup.SetActiveRecursively (false);

		// The offset and slide run only when no tween is active on TopGroup, so a repeated show
		// does not add another 400-unit offset.
		if (TopGroup.GetComponent<iTween> () == null) {
			// ads remover pack has been purchased
			if ((EL_Singleton<ItemController>.GetInstance().GetItemCount("AdsRemover")) > 0) {
				// show at default position
				if (EL_Singleton<QuestManager>.GetInstance().CurrentQuestID >= 7) {
					// but to bottom
					this.BottomGroup.transform.localPosition = new Vector3(0, -2, 0);
				} else {
					this.BottomGroup.transform.localPosition = new Vector3(0, 72, 0);
				}
			}

			TopGroup.transform.Translate (Vector3.up * 400f);
			BottomGroup.transform.Translate (Vector3.up * -400f);
		
			iTween.MoveBy (TopGroup, iTween.Hash ("y", -400, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 0.3f));
			iTween.MoveBy (BottomGroup, iTween.Hash ("y", 400, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 0.3f));
		}
		
		// hide game panel
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(false);
		
		// Without a preset target, the first generated train is chosen and followed. A preset
		// target only has its list index looked up.
		if (TargetTrain == null) {
			if (TrainGenerator.GetInstance().GeneratedTrainList.Count > 0) {
				TargetTrain = TrainGenerator.GetInstance().GeneratedTrainList [0].gameObject;
				Camera.mainCamera.gameObject.SendMessage("followObject", TargetTrain.GetComponentInChildren<SelectableObject>().gameObject);
				SelectedTargetTrainIndex = 0;
			}
		} else {
			for (int i = 0; i != TrainGenerator.GetInstance().GeneratedTrainList.Count; ++i) {
				if (TrainGenerator.GetInstance().GeneratedTrainList [i].gameObject == this.TargetTrain) {
					SelectedTargetTrainIndex = i;
					break;
				}
			}
		}
		
		this.ChangeView.SetActiveRecursively(false);
		this.IsViewMode = false;
		// The change view is closed and view mode cleared before Refresh, so every show starts
		// from the plain menu layout.
		Refresh (false);

		// remove input since its handled here in town view
		// so disable to GameInputManager
		GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
		
		// The cycling arrows are hidden when exactly one train is active, since there is nothing
		// to switch to.
		if (TrainGenerator.GetInstance().GetActiveTrainCount() == 1) {
			ArrowDialog.SetActiveRecursively(false);
		}else{
			ArrowDialog.SetActiveRecursively(true);
		}
	}
	
	public override void OnButtonPressed(Transform iTransform){
		base.OnButtonPressed(iTransform);
		
		// Tutorial sequence 6 advances on Upgrade at step 4 and closes on SwitchView at step 7.
		// The press is still handled normally afterwards.
		if (GUIPanelManager.GetTutorialSequence() == 6) {
			// upgrade
			if (GUIPanelManager.GetTutorialStep () == 4) {
				if (iTransform.name == "Upgrade") {
					GUIPanelManager.sInstance.TutorialPanel.Next ();
				}
			} else if (GUIPanelManager.GetTutorialStep () == 7) {
				if (iTransform.name == "SwitchView") {
					GUIPanelManager.sInstance.TutorialPanel.CloseAll ();
				}
			}
		}
		// Before quest 5 the Upgrade button does nothing, although the tutorial check above has
		// already run.
		if (EL_Singleton<QuestManager>.GetInstance().CurrentQuestID < 5) {
			if (iTransform.name == "Upgrade") {
				return;
			}
		}

		// Names like TrainUpgrade_5 carry the requested carriage count, which
		// OnButtonPressedTrainUpgrade parses. They match no case in the switch.
		if (iTransform.name.StartsWith ("TrainUpgrade")) {
			this.OnButtonPressedTrainUpgrade (iTransform);
		}
		
		switch(iTransform.name){
		
			case "Close":
				ClosePanel();
				break;
			case "SwitchViewBack":
				this.SwitchViewMode();
				break;
			case "SwitchView":
				this.SwitchViewMode();
				Camera.main.SendMessage("cycleFollowCamera");
				break;
			case "SwitchViewDirection":
				Camera.main.SendMessage("cycleFollowCamera");
				break;
			case "RouteChange":
				// Opens the stop-train dialog for the current train. On Yes the train is refunded
				// and destroyed, and the panel closes.
				this.RemoveTrain (this.TargetTrain.GetComponent<TrainController>(), true);
				break;
			case "CloudClose":
				Camera.mainCamera.gameObject.SendMessage("followObject", this.TargetTrain.GetComponentInChildren<SelectableObject>().gameObject);
				Level01GlobalRules.sInstance.SetActionToTake("doNothing");
				RouteManager.sInstance.SetActionToTake("doNothing");
				this.ShowMenus();
				break;
			case "CloudConfirm":
				// If ManageResult fails, this acts like CloudClose. If it passes but
				// ManageResultTrain fails, only an error dialog shows and route mode stays on.
				if (RouteManager.sInstance.ManageResult()) {
					if (RouteManager.sInstance.ManageResultTrain()) {
						Camera.mainCamera.gameObject.SendMessage("followObject", this.TargetTrain.GetComponentInChildren<SelectableObject>().gameObject);
						Level01GlobalRules.sInstance.SetActionToTake("doNothing");
						RouteManager.sInstance.SetActionToTake("doNothing");
						GUIDialog.Show(GameString.GetString("DIALOG_RAIL_CHANGED"), GUIDialog.GUIDialogButton.OK);
						this.ShowMenus();
					}else{
						GUIDialog.Show(GameString.GetString("DIALOG_RAIL_SELECT_ERROR"), GUIDialog.GUIDialogButton.OK);
					}
				}else{
					Camera.mainCamera.gameObject.SendMessage("followObject", this.TargetTrain.GetComponentInChildren<SelectableObject>().gameObject);
					Level01GlobalRules.sInstance.SetActionToTake("doNothing");
					RouteManager.sInstance.SetActionToTake("doNothing");
					this.ShowMenus();
				}
				break;
			case "Arrow01":
				this.ShiftTargetTrain (1);
				break;
			case "Arrow02":
				this.ShiftTargetTrain (-1);
				break;
			case "Upgrade":
				this.ShowTrainChangeView();
				break;
			case "ChangeViewClose":
				this.CloseTrainChangeView();
				break;
			case "DeleteTrain":
				if (this.TargetTrain != null) {
					GUIDialog guiDialog = GUIDialog.Show(GameString.GetString("DIALOG_TRAIN_DELETE"), GUIDialog.GUIDialogButton.YesNo);
					guiDialog.Callback = delegate (GUIDialog.GUIDialogButton button) {
							if (button == GUIDialog.GUIDialogButton.Yes) {
								this.TargetTrain.SendMessage("DestroyTrain");

								// Top and bottom groups are reset to fixed rest positions.
								// OnPreShow moves them relatively, so the next show starts from
								// this layout even if the menus were slid out.
								this.TopGroup.transform.localPosition = new Vector3 (this.TopGroup.transform.localPosition.x, 360, this.TopGroup.transform.localPosition.z);
								this.BottomGroup.transform.localPosition = new Vector3 (this.BottomGroup.transform.localPosition.x, 70, this.BottomGroup.transform.localPosition.z);

								// SE sound
								SoundController.SetOnlySEClipsOnOff (true);

								CameraControl.sInstance.LightCameraEnabled (false);
								this.Hide ();
								this.TargetTrain = null;
								GUIPanelManager.IsTrainView = false;
								
								// show
								GUIGameFace.sInstance.gameObject.SetActiveRecursively (true);
								
								GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetToDefaultState");
							}
						};
				}
				break;
		}
	}

	public void ClosePanel() {
		// An open change view is first scaled away. Its completion callback reactivates
		// BottomGroup and the arrows after the panel starts hiding.
		if (this.ChangeView.active) {
			this.CloseTrainChangeView();
		}
		
		Hide();
		this.TargetTrain = null;
		
		// show
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
		
		GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetToDefaultState");

		// SE sound
		SoundController.SetOnlySEClipsOnOff (true);

		CameraControl.sInstance.LightCameraEnabled (false);

		// unset panel appear flag
		GUIPanelManager.IsTrainView = false;
		
		// Closing advances tutorial sequence 6 at step 8. Outside that sequence, quest 5 advances
		// the tutorial panel if one exists.
		if (GUIPanelManager.GetTutorialSequence() == 6) {
			if (GUIPanelManager.GetTutorialStep () == 8) {
				GUIPanelManager.sInstance.TutorialPanel.Next ();
			}
		}
		else if (EL_Singleton<QuestManager>.GetInstance().CurrentQuestID == 5 && GUIPanelManager.sInstance.TutorialPanel != null){
			GUIPanelManager.sInstance.TutorialPanel.Next ();
		}
	}

	public override void OnEscape ()
	{
		// Escape is ignored before quest 6 and while the menu tween is running. In view mode it
		// brings the menus back and resets the follow camera, and otherwise it closes the panel.
		if (EL_Singleton<QuestManager>.GetInstance().CurrentQuestID < 6) {
			return;
		}

		if (TopGroup.GetComponent<iTween> () != null) {
			return;
		}

		if (this.IsViewMode) {
			// show
			this.ShowMenus ();
			Camera.main.SendMessage ("setFollowCameraToArrayPoint", (object)0);
			this.ViewModeGroup.SetActiveRecursively (false);
			
			this.IsViewMode = false;
		}else{
			this.ClosePanel();
		}
	}
	
	public void RemoveTrain(TrainController train, bool ismyself)
	{
		GUIDialog guiDialog = GUIDialog.Show(GameString.GetString("STOP_TRAIN"), GUIDialog.GUIDialogButton.YesNo);
		guiDialog.Callback = delegate(GUIDialog.GUIDialogButton button) {

			if (button == GUIDialog.GUIDialogButton.Yes) {

				// The refund is UpgradeCost times the carriages bought above 3. A cost of 100 with
				// UpgradeLimit 5 refunds 200. One item named after the train is also added back.
				PlayerFinances.sInstance.AddFunds(TrainGenerator.GetInstance().Trains[(int)train.trainType].UpgradeCost * (train.UpgradeLimit - 3));
				EL_Singleton<ItemController>.GetInstance().AddItem(train.TrainName ,1);
				train.SendMessage("DestroyTrain");
				
				// Only a removal of the shown train closes the panel. For another train, just the
				// refund and destruction happen.
				if (ismyself) {
					this.TopGroup.transform.localPosition = new Vector3 (this.TopGroup.transform.localPosition.x, 360, this.TopGroup.transform.localPosition.z);
					this.BottomGroup.transform.localPosition = new Vector3 (this.BottomGroup.transform.localPosition.x, 70, this.BottomGroup.transform.localPosition.z);

					// SE sound
					SoundController.SetOnlySEClipsOnOff (true);
			
					CameraControl.sInstance.LightCameraEnabled (false);
					Hide ();
					this.TargetTrain = null;

					// show
					GUIGameFace.sInstance.gameObject.SetActiveRecursively (true);

					GlobalObjects.GetInstance ().GameInputManagerTarget.SendMessage ("SetToDefaultState");
					
					// unset panel appear flag
					GUIPanelManager.IsTrainView = false;
				}
			}
		};
	}
	
	public void OnButtonPressedTrainUpgrade(Transform iTransform) {

		// Strips the prefix and parses the rest as an int, so TrainUpgrade_5 gives 5.
		int upgradeValue = int.Parse (iTransform.name.Replace ("TrainUpgrade_", string.Empty));
		
		string text = string.Format (GameString.GetString("DIALOG_UPGRADE_TRAIN"), upgradeValue);
		GUIDialog guiDialog = GUIDialog.Show(text, GUIDialog.GUIDialogButton.YesNo);
		guiDialog.Callback = delegate(GUIDialog.GUIDialogButton button) {
			
			if (button == GUIDialog.GUIDialogButton.Yes) {
				
				// check money
				TrainController train =  TargetTrain.GetComponent<TrainController>();
				
				// Only a count above UpgradeLimit is charged and raises the limit. The price is
				// the difference times UpgradeCost: limit 3 to 5 at cost 100 costs 200. Lower or
				// equal counts are free and still change the carriages below.
				if (upgradeValue > train.UpgradeLimit) {
					TrainGenerator.Train param = TrainGenerator.GetInstance().Trains[train.ArtVariety];
				
					// calc buy/cell price
					int buyPrice = Mathf.Abs((train.UpgradeLimit - upgradeValue) * param.UpgradeCost);

					// confirm purchaed player's funds
					if (GUIPanelManager.GetTutorialSequence () != 6) {
						// Tutorial sequence 6 skips the funds check, so its upgrade always goes
						// through and funds are deducted regardless.
						if (GlobalObjects.GetInstance ().PlayerFinances.PlayerFunds < buyPrice) {
							GUIDialog.Show (GameString.GetString ("DIALOG_LACK_MONEY"), GUIDialog.GUIDialogButton.OK);
							return;
						}
					}
					
					// deduct funds
					GlobalObjects.GetInstance ().PlayerFinances.DeductFunds (buyPrice);

					// SE
					SoundController.PlaySE(SEClips.MONEY_USE);
				
					// set
					train.UpgradeLimit = upgradeValue;
				}

				// tutorial
				if (GUIPanelManager.GetTutorialSequence () == 6) {
					if (GUIPanelManager.GetTutorialStep () == 5) {
						GUIPanelManager.sInstance.TutorialPanel.Next();
					}
				}

				// change direct
				this.TrainCarrigeCount.SetSprite(this.TrainCarrigeCountSelection.frameInfos[upgradeValue - 3].atlas, this.TrainCarrigeCountSelection.frameInfos[upgradeValue - 3].index, false);
				
				// change visible units
				iTween.PunchScale(this.TrainCarrigeCount.gameObject, Vector3.one, 0.3f);
				
				train.setNumberCarriagesTotal(upgradeValue);
				train.setNumberCarriagesCurrent(upgradeValue);

				// During quest 5 the confirmation dialog is replaced by marking the special quest
				// achieved.
				if (EL_Singleton<QuestManager>.GetInstance().CurrentQuestID != 5) {
					GUIDialog.Show (GameString.GetString ("DIALOG_CHANGED_TRAIN"), GUIDialog.GUIDialogButton.OK);
				} else {
					EL_Singleton<QuestManager>.GetInstance ().SpecialQuestAchieved = true;
				}

				this.Refresh(true);
			}
		};
	}
	
	public void ShowTrainChangeView() {
		this.ArrowDialog.SetActiveRecursively(false);
		
		this.BottomGroup.SetActiveRecursively(false);
		
		// position
		ChangeView.transform.localScale = Vector3.zero;
		
		ChangeView.SetActiveRecursively(true);
		
		// The change view scales in from zero, after the arrows and bottom buttons are hidden so
		// they are not shown at the same time.
		iTween.ScaleTo(ChangeView, iTween.Hash("scale", Vector3.one, "easetype", iTween.EaseType.easeInOutBack, "time", 0.3f));
	}
	
	public void CloseTrainChangeView() {
		// tutorial
		if (GUIPanelManager.GetTutorialSequence () == 6) {
			if (GUIPanelManager.GetTutorialStep () == 6) {
				GUIPanelManager.sInstance.TutorialPanel.Next();
			}
		}

		// Deactivation waits for the shrink tween to finish, through the oncomplete callback to
		// CloseTrainChangeViewComplete.
		iTween.ScaleTo(ChangeView, iTween.Hash("scale", Vector3.zero, "easetype", iTween.EaseType.easeInOutBack, "time", 0.3f, "oncompletetarget", this.gameObject, "oncomplete", "CloseTrainChangeViewComplete"));
		
	}
	
	public void CloseTrainChangeViewComplete() {
		this.ChangeView.SetActiveRecursively(false);
		
		// show bottom buttons
		this.BottomGroup.SetActiveRecursively(true);
		
		this.ArrowDialog.SetActiveRecursively(true);
	}
	
	public void SwitchViewMode()
	{
		// A running tween on TopGroup blocks switching, so slide moves never overlap and leave the
		// groups offset.
		if (TopGroup.GetComponent<iTween> () != null) {
			return;
		}

		// Leaving view mode also resets the follow camera to array point 0, shows the 2D map and
		// advances tutorial sequence 6 at step 7.
		if (this.IsViewMode == false)
		{
			// hide
			this.HideMenus ();
			this.ViewModeGroup.SetActiveRecursively (true);
		} else {

			// show
			this.ShowMenus ();
			this.ViewModeGroup.SetActiveRecursively (false);

			Camera.main.SendMessage ("setFollowCameraToArrayPoint", (object)0);

			GUIGameFace.sInstance.ShowMap2DObject();

			if (GUIPanelManager.GetTutorialSequence() == 6) {
				if (GUIPanelManager.GetTutorialStep () == 7) {
					GUIPanelManager.sInstance.TutorialPanel.Next ();
				}
			}
		}

		this.IsViewMode = !this.IsViewMode;
	}
	
	/// <summary>
	/// The same menu toggle as SwitchViewMode, without the view mode group, camera reset or
	/// tutorial step.
	/// </summary>
	public void SwitchRouteChangeMode()
	{
		if (TopGroup.GetComponent<iTween> () != null) {
			return;
		}

		if (this.IsViewMode == false) {
			// hide
			this.HideMenus ();
		} else {

			// show
			this.ShowMenus ();
		}
		
		this.IsViewMode = !this.IsViewMode;
	}

	public void HideMenus()
	{
		// The slides are relative moves of 500 units, so each HideMenus must be paired with one
		// ShowMenus to return the groups to place.
		iTween.MoveBy (TopGroup, iTween.Hash ("y", 500, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 0.3f));
		iTween.MoveBy (BottomGroup, iTween.Hash ("y", -500, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 0.3f));
	}

	public void ShowMenus()
	{
		BoxDialog.SetActiveRecursively(false);
		
		iTween.MoveBy (TopGroup, iTween.Hash ("y", -500, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 0.3f));
		iTween.MoveBy (BottomGroup, iTween.Hash ("y", 500, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 0.3f));
	}
	
	public void ShiftTargetTrain(int aDelta) {
		// TrainGenerator chooses the neighbour in the direction of aDelta. A null result leaves
		// the current target and camera unchanged.
		TrainController nextTrain = TrainGenerator.GetInstance ().GetNextTrain (TargetTrain.GetComponent<TrainController> (), aDelta);
		if (nextTrain == null) {
			return;
		}
		this.TargetTrain = nextTrain.gameObject;
		
		// update follow camera
		Camera.mainCamera.gameObject.SendMessage ("unfollowObject");
		// The camera unfollows the old train before following the new train's selectable object.
		Camera.mainCamera.gameObject.SendMessage ("followObject", TargetTrain.GetComponent<TrainController> ().selectableObject.gameObject);
		
		// refresh
		Refresh (true);
	}
	
	public void Refresh(bool IsRefreshCarriageCount){

		TrainController train = TargetTrain.GetComponent<TrainController> ();
		
		// carriage
		int currentCarriageCount = train.GetDisplayTrainCarriage();
		this.TrainCarrigeCount.SetSprite(this.TrainCarrigeCountSelection.frameInfos[currentCarriageCount - 3].atlas, this.TrainCarrigeCountSelection.frameInfos[currentCarriageCount - 3].index, false);

		// speed
		this.SpeedStar.SetStars(TrainGenerator.GetInstance().Trains[train.ArtVariety].SpeedLabel);
		
		// capacity
		this.PowerStar.SetStars(TrainGenerator.GetInstance().Trains[train.ArtVariety].CapLabel);
		
		// message
		this.BonusValue.text = "x" + train.bonusRate;
		
		// title
		this.TranNameLabel.text = "No" + (TrainGenerator.GetInstance().GeneratedTrainList.IndexOf(train) + 1) + "." + GameString.GetString(train.TrainName);
		
		// change view icon value
		this.TrainTypeSprite.SetSprite(this.TrainTypeSelection.frameInfos[train.viewTypeIndex].atlas, this.TrainTypeSelection.frameInfos[train.viewTypeIndex].index, false);
		
		// calc carriage upgrade cost
		for (int i = 0; i != TrainCarrigePriceList.Length; ++i) {
			TrainGenerator.Train param = TrainGenerator.GetInstance().Trains[train.ArtVariety];
			// Price button i stands for i + 3 carriages and costs UpgradeCost per carriage above
			// UpgradeLimit. With cost 100 and limit 4, the buttons show "-", "-", 100 and so on,
			// because counts at or below the limit are free.
			int price = param.UpgradeCost * (i + 3 - train.UpgradeLimit);
			
			if (price < 0) {
				price = 0;
			}

			if (price == 0) {
				TrainCarrigePriceList[i].text = "-";
			}else{
				TrainCarrigePriceList[i].text = price.ToString ();
			}
		}
		
		// enable all buttons once
		for (int i = 0; i != TrainCarrigeButtonList.Length; ++i) {
			// Every button is re-enabled before the one for the current carriage count is
			// disabled, so exactly that choice cannot be pressed again.
			TrainCarrigeButtonList[i].GetComponent<Collider>().enabled = true;
		}

		// disable current buffer button
		this.TrainCarrigeButtonList[currentCarriageCount - 3].GetComponent<Collider>().enabled = false;
	}
}
