/*
 * Runs the shop panel. On show it slides in from below, blocks game input and hides the game face.
 * The scroll group follows drags within fixed bounds and coasts after a quick flick. Buttons are
 * dispatched by transform name: in release builds purchases go to the native store, and otherwise
 * items are granted locally, with ticket and train grants refreshing the counts and special-train
 * buttons. Using a special train prepares the route and input managers for train creation and
 * leaves only the dialog box visible until it is confirmed or closed.
 */
using UnityEngine;

/// <summary>
/// A GUI panel for showing shop list
/// </summary>
public class GUIShopPanel : GUIPanel
{

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened shop panel.
    /// </summary>
    public static GUIShopPanel sInstance;

    /// <summary>
    /// scrollMinY & scrollMaxY is a boundary for scrolling
    /// </summary>
    private float scrollMinY = 293;
    /// <summary>
    /// scrollMinY & scrollMaxY is a boundary for scrolling
    /// </summary>
    private float scrollMaxY = 760;
    public exSpriteFont GoldTitle;
    public exSpriteFont GoldDesc1;
    public exSpriteFont GoldDesc2;
    public exSpriteFont TrainTitle;
    public exSpriteFont TrainDesc1;
    public exSpriteFont TrainDesc2;
    public exSpriteFont AdsTitle;
    public exSpriteFont AdsDesc1;
    public exSpriteFont TicketCount;
    
	public exSpriteFont SpecialTrainCount1;
    public exSpriteFont SpecialTrainCount2;
	
    public exSpriteAnimClip ButtonUse;
	
    public exSprite SpecialTrainUse1;
    public exSprite SpecialTrainUse2;
    public exSpriteFont SpecialTrainCap1;
    public exSpriteFont SpecialTrainCap2;    
    public exSpriteFont SpecialTrainSpeed1;
    public exSpriteFont SpecialTrainSpeed2;
    /// <summary>
    /// Its local y is the scroll offset, held between scrollMinY (293) and scrollMaxY (760).
    /// </summary>
    public GameObject ScrollGroup;		
	
    private bool isInertialScroll = false;
    /// <summary>
    /// Sum of Time.deltaTime over the OnScroll calls since the last reset; a release counts as a
    /// flick only while this is under 0.7.
    /// </summary>
    private float inertialThreshold = 0;   
    /// <summary>
    /// Per-frame scroll step while coasting; it starts at the release delta and decays toward zero
    /// in Update.
    /// </summary>
    private float inertialY=0;   
	
	
    /// <summary>
    /// Mirrors the daily present flag and gates the EnableBonus button.
    /// </summary>
    private bool isDailyPresentEnable = false;
	
	//daily present button sprite
	public exSprite DailyPresentEnable;
	public exSprite DailyPresentDisable;
	
	public exSpriteFont BarCaption;
	
	public GameObject DialogBox;
	
    void Awake()
    {   
        sInstance = this;        
		// Loaded at wake-up; OnPostShow reloads it only while the present is not enabled.
		DailyPresent.LoadDailyPresentStatus();
    }
    
    // Use this for initialization
    void Start()
    {
		AssignTexts();		
		DialogBox.SetActiveRecursively(false);
		
		UpdateSpecialTrain();
    }

    // Update is called once per frame
    public override void Update()
    {   
        base.Update();

        // While input is inactive, the inertia state is kept, so coasting resumes when input
        // returns.
        if (!InputActive)
            return;

        if (isInertialScroll)
        {
            // Exponential decay: at 60 frames per second the factor is about 0.083, so a step of
            // 10 becomes about 9.17 on the next frame.
            inertialY = Mathf.Lerp(inertialY,0,Time.deltaTime * 5);
            Vector3 pos = ScrollGroup.transform.localPosition;
            // Subtracts in the same way as OnScroll, so coasting continues in the drag direction
            // and stays within the bounds.
            pos.y = Mathf.Clamp( pos.y - inertialY,  scrollMinY, scrollMaxY);
            ScrollGroup.transform.localPosition = pos;

            // Below 0.02 coasting ends and all inertia state is cleared.
            if (Mathf.Abs(inertialY) < 0.02f)
            {
                ResetInertialScroller();
            }
        }
    }

    /// <summary>
    /// called before showing
    /// </summary>
    public override void OnPreShow()
    {
		// Starts 1000 units below and tweens up by 1000 over 0.4 seconds, so the panel slides in
		// to world y 0.
		Vector3 newPos = transform.position;
		newPos.y = -1000;
		transform.position = newPos;
		iTween.MoveBy(gameObject, Vector3.up * 1000, 0.4f);

        // Game input goes nowhere while the shop is open; Close and OnEscape set it back to
        // defaultState.
        EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
		
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(false);

        DialogBox.SetActiveRecursively(false);
		
		// Paired with SetShopMenuButton(false) in OnPreHide.
		Native.SetShopMenuButton(true);
        AssignTexts();
    }
	
    /// <summary>
    /// called before hiding
    /// </summary>
    public override void OnPreHide()
    {
        base.OnPreHide();
		
        Native.SetShopMenuButton(false);
        
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
    }
    
    /// <summary>
    /// called after showing
    /// </summary>
    public override void OnPostShow()
    {                
		// Reloads the status only while the present is not enabled, then shows the matching button
		// sprite.
		if( !DailyPresent.GetIsDairyPresentEnable() ){
			DailyPresent.LoadDailyPresentStatus();	
		}
		SetDailyPresentStatus( DailyPresent.GetDailyPresentFlag() );
    }
	
	/// <summary>
	/// Stores the flag and activates exactly one of the enabled and disabled sprites.
	/// </summary>
	public void SetDailyPresentStatus(bool flag){
		isDailyPresentEnable = flag;
		DailyPresentEnable.gameObject.SetActiveRecursively( isDailyPresentEnable );
		DailyPresentDisable.gameObject.SetActiveRecursively( !isDailyPresentEnable );
	}

	/// <summary>
	/// Called when scrolling
	/// </summary>
	public override void OnScroll( Vector2 currentPosition, Vector2 deltaPosition)
    {               
        // Content moves against deltaPosition.y and is clamped: at y 300, a delta of 10 gives 290,
        // which is clamped to 293.
        Vector3 pos = ScrollGroup.transform.localPosition;
        pos.y = Mathf.Clamp( pos.y - deltaPosition.y,  scrollMinY, scrollMaxY);
        ScrollGroup.transform.localPosition = pos;

        // Grows with each drag event and is cleared only by ResetInertialScroller, so it measures
        // the drag time since the last reset.
        inertialThreshold += Time.deltaTime;
    }

	/// <summary>
	/// Called when scrolling finished
	/// </summary>
	public override void OnScrollFinished(Vector2 deltaPosition)
    {
        // A flick needs a release delta above 2 and under 0.7 seconds of drag. For example, delta
        // 8 after 0.3 seconds starts coasting at 8 per frame, while delta 8 after 1 second stops
        // at once.
        if (Mathf.Abs(deltaPosition.y) > 2 && inertialThreshold < 0.7f)
        {
            isInertialScroll = true;
            inertialY = deltaPosition.y;
        }
        else
        {
            ResetInertialScroller();
        }
    }

    /// <summary>
    /// Clears all three inertia fields, which ends any coasting.
    /// </summary>
    private void ResetInertialScroller()
    {
        isInertialScroll = false;
        inertialThreshold = 0;
        inertialY = 0;
    }

    /// <summary>
    /// Assign texts
    /// </summary>
    public void AssignTexts()
    {
        // Only the description texts are localized here; counts are shown as the caption, a colon
        // and the current item count.
        GoldDesc1.text = GameString.GetString("SHOP_GOLD_DESC1");

        TrainDesc1.text = GameString.GetString("SHOP_TRAIN_DESC1");

        AdsDesc1.text = GameString.GetString("SHOP_ADS_DESC1");
		
		TicketCount.text = GameString.GetString("SHOP_COUNT_CAPTION")+":"+EL_Singleton<ItemController>.GetInstance().GetItemCount("GoldTicket");
		
		SpecialTrainCount1.text = GameString.GetString("SHOP_COUNT_CAPTION")+":"+ EL_Singleton<ItemController>.GetInstance().GetItemCount("Train05_A");
		SpecialTrainCount2.text = GameString.GetString("SHOP_COUNT_CAPTION")+":"+ EL_Singleton<ItemController>.GetInstance().GetItemCount("Train05_B");
		
		
		SpecialTrainCap1.text = GameString.GetString("CARD_TRANS_CAP");
		SpecialTrainCap2.text = GameString.GetString("CARD_TRANS_CAP");
		
		SpecialTrainSpeed1.text = GameString.GetString("CARD_TRANS_SPEED");
		SpecialTrainSpeed2.text = GameString.GetString("CARD_TRANS_SPEED");		
		
		// Keeps the use buttons in step with the counts just written.
		UpdateSpecialTrain();
    }

    /// <summary>
    /// Handling button event
    /// </summary>
    public override void OnButtonPressed(Transform iTransform)
    {
		
        // Matches on the pressed object's name; unknown names fall through and do nothing.
        switch (iTransform.name)
        {
            case "Close":
                EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.defaultState);
                Hide();                
                break;
			
			
			case "EnableBonus":
				// Pressing the bonus button while the present is disabled does nothing.
				if(isDailyPresentEnable){
					GUIPanelManager.Show( "DailyBounsDialog" );	
				}
				break;
			
			
            case "ButtonTicket1":
				OnPressedGoldTicket( ShopReceiver.RequestID.Ticket1 );
                break;

            case "ButtonTicket2":
				OnPressedGoldTicket( ShopReceiver.RequestID.Ticket2 );
                break;

            case "ButtonTicket3":
				OnPressedGoldTicket( ShopReceiver.RequestID.Ticket3 );
                break;

            case "ButtonTicket4":                
				OnPressedGoldTicket( ShopReceiver.RequestID.Ticket4 );
                break;

            case "ButtonTicket5":
				OnPressedGoldTicket( ShopReceiver.RequestID.Ticket5 );
                break;

            case "ButtonGetTrain1":
				OnPressedTrain( ShopReceiver.RequestID.Train1 );
                break;
				
            case "ButtonGetTrain2":
				OnPressedTrain( ShopReceiver.RequestID.Train2 );
                break;
				
            case "ButtonUseTrain1":
				OnPressedUseTrain( 1 );
                break;
				
            case "ButtonUseTrain2":
				OnPressedUseTrain( 2 );
                break;				

            case "ButtonRemoveAds":
                OnPressedAds();
                break;	

            case "CloudClose":
                OnPressedCloudClose();
                break;
            case "CloudConfirm":
                OnPressedCloudComfirm();
                break;

			
            default:
                break;
        }
    }
	
	
    public void OnPressedCloudComfirm()
    {
			// With one station or fewer queued, nothing happens and the dialog stays open.
			if (RouteManager.sInstance.CurrentStationQueue.Count > 1) 
			{							
				// The creation length is raised to 6 for this purchase and set back to 3 at the
				// end.
				RouteManager.sInstance.SetTrainCreateLength( 6 );
	            // One item of the matching special train is consumed; other train types consume
	            // nothing.
	            if(RouteManager.sInstance._currentCreateTrainType == (int)TrainTypes.resourceTrain1)
				{
					EL_Singleton<ItemController>.GetInstance().RemoveItem("Train05_A", 1);			
				}
				else if(RouteManager.sInstance._currentCreateTrainType == (int)TrainTypes.resourceTrain2)
				{
					EL_Singleton<ItemController>.GetInstance().RemoveItem("Train05_B", 1);	
				}				
				
				EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.TempTrainCost = 0;
				string message = EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.PurchaseTrain2();		
                EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.SendMessage("ConfirmCancelReply", true);

                // Deactivates the whole shop hierarchy and shows the game face again, which ends
                // train mode.
                gameObject.SetActiveRecursively(false);
				GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
				
		        SoundController.PlaySE(SEClips.BUILD_TRAIN);
				
				DialogBox.SetActiveRecursively(false);
				RouteManager.sInstance.SetTrainCreateLength( 3 );
			}
    }

    public void OnPressedCloudClose()
    {
        // Cancels the pending build; a receiver is optional for this message, unlike the
        // input-manager message that follows.
        EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("CancelBuild", SendMessageOptions.DontRequireReceiver);
        EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetToDefaultState");
        EscapeTrainMode();
    }

    public void EscapeTrainMode()
    {
        // Reactivates the whole panel hierarchy, then hides only the dialog box again.
        gameObject.SetActiveRecursively(true);
		DialogBox.SetActiveRecursively(false);
    }

    /// <summary>
    /// buy gold ticket
    /// </summary>
    private void OnPressedGoldTicket( ShopReceiver.RequestID reqID)
    {
		// Release builds send the request ID to the native store as an int and return, so no
		// tickets are granted here.
		if( Property.release ){
			Native.RequestPurchase((int)reqID);
			return;
		}
		
		// Non-release builds grant 120 tickets directly, put 120 into the dialog text and refresh
		// the counts.
		EL_Singleton<ItemController>.GetInstance().AddItem("GoldTicket", 120);	
		
		string st = string.Format(GameString.GetString("DIALOG_BUY_TICKET"), 120);
		GUIDialog.Show(st, GUIDialog.GUIDialogButton.OK);
		
		AssignTexts();
	}

    /// <summary>
    /// buy train
    /// </summary>
    private void OnPressedTrain( ShopReceiver.RequestID reqID )
    {
		if( Property.release ){
			Native.RequestPurchase((int)reqID);
			return;
		}
		
		// Defaults to the first special train, so any request other than Train2 grants Train05_A.
		string compleID = "Train05_A";
		string localeID = "DIALOG_BUY_TRAIN1";
		
		if(reqID == ShopReceiver.RequestID.Train2)
		{
			compleID = "Train05_B";
			localeID = "DIALOG_BUY_TRAIN2";			
		}
		
		EL_Singleton<ItemController>.GetInstance().AddItem(compleID, 1);	
		
		string st = GameString.GetString(localeID);
		GUIDialog.Show(st, GUIDialog.GUIDialogButton.OK);
		
		AssignTexts();
    }
	
	
	/// <summary>
	/// Each use button gets frame 1 of ButtonUse and an active collider when at least one of its
	/// train is owned, and frame 0 with no collider when the count is zero; ButtonUse needs at
	/// least two frames.
	/// </summary>
	public void UpdateSpecialTrain()
	{	
		
		int buttonID1 = 0;
		int buttonID2 = 0;		
		
		SpecialTrainUse1.collider.enabled = false;
		SpecialTrainUse2.collider.enabled = false;
				
		if(EL_Singleton<ItemController>.GetInstance().GetItemCount("Train05_A") > 0)
		{
			buttonID1 = 1;		
			SpecialTrainUse1.collider.enabled = true;
		}
			
		if(EL_Singleton<ItemController>.GetInstance().GetItemCount("Train05_B") > 0)
		{
			buttonID2 = 1;
			SpecialTrainUse2.collider.enabled = true;
		}
							
		SpecialTrainUse1.SetSprite(ButtonUse.frameInfos[buttonID1].atlas, ButtonUse.frameInfos[buttonID1].index, false);
		SpecialTrainUse2.SetSprite(ButtonUse.frameInfos[buttonID2].atlas, ButtonUse.frameInfos[buttonID2].index, false);
	}

	
    private void OnPressedUseTrain(int buttonID)
    {
        // Button 1 selects resourceTrain1 and any other ID selects resourceTrain2. The input
        // manager's fields are then written by name to enter train creation with station
        // selection.
        EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetTrainCreateType", 
			(buttonID == 1)?TrainTypes.resourceTrain1:TrainTypes.resourceTrain2);
        GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget, "inputReciever", InputRecievers.routeManager);
        GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget, "state", GameInputManager2State.creatingTrains);
        GlobalObjects.SetObjectFieldValue(EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget, "desiredSelection", DesiredSelections.station);
        EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("ClearSelectedTrain");
        EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake", "beforeScheduling");

        // Deactivating the hierarchy and then reactivating only the root leaves just the dialog
        // box visible.
        gameObject.SetActiveRecursively(false);

		gameObject.active = true;
		DialogBox.SetActiveRecursively(true);
		
		if(buttonID == 1)
		{
			// The bar caption is looked up using the item key itself.
			BarCaption.text = GameString.GetString("Train05_A");
		}
		else
		{
           BarCaption.text = GameString.GetString("Train05_B");
		}
    }
	
	
    private void OnPressedAds()
    {
		// Follows the same release path as the ticket and train purchases; the local path grants
		// AdsRemover without refreshing the counts.
		if( Property.release ){
			Native.RequestPurchase((int)ShopReceiver.RequestID.ADS);
			return;
		}

	   	EL_Singleton<ItemController>.GetInstance().AddItem("AdsRemover", 1);	
		
		string st = GameString.GetString("DIALOG_BUY_ADSREMOVER");
		GUIDialog.Show(st, GUIDialog.GUIDialogButton.OK);
    }

    public override void OnEscape()
    {
        // Escape is ignored while a tutorial sequence is running.
        if (GUIPanelManager.GetTutorialSequence() > 0)
            return;

        base.OnEscape();

		EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.defaultState);
		Hide();
    }
}
