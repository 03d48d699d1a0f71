/*
 * A train card driven by a TrainGenerator.Train, whose state sits in UnlockManager's TrainUnlock
 * and TrainUnlockTime at Index. Start fills the title, cost, speed and capacity stars and bonus,
 * then shows how many of this train the player holds as items. When the player holds none, the
 * count is hidden and the speed row moved up into its place. The preview is a stripped copy of the
 * train's start object, and unlocking and gold tickets follow the same dialog flow as the other
 * cards.
 */
using UnityEngine;

public class GUICardTrain : GUICard {
    /// <summary>
    /// The Index of the one card whose preview renderers get TrainShader instead of PreviewShader.
    /// </summary>
    public int UseTrainShader = 8;
    public TrainGenerator.Train TrainSetup;
    public StarsIcon     CapacityStar;
    public StarsIcon     SpeedStar;
    public exSpriteFont  Bonus;
    public Shader        TrainShader;
    public GameObject    Speed;
    public GameObject    Count;
    public exSpriteFont  CountText;
    public exSpriteFont  TransCap;
    public exSpriteFont SpeedText;
    /// <summary>
    /// Remembers that Speed has already been moved, so reruns of Start move it only once.
    /// </summary>
    private bool speedShifted;

    public override void Start () {
        // Prefix serves both as the string key for the title and as the item name counted below.
        Title.text = "No." + (this.Page + 1) + " " + GameString.GetString(TrainSetup.Prefix);
        SetStatus(EL_Singleton<UnlockManager>.GetInstance().TrainUnlock[Index]);

        PointLabel.text = TrainSetup.CostToPlace.ToString();
        SpeedStar.SetStars(TrainSetup.SpeedLabel);
        CapacityStar.SetStars(TrainSetup.CapLabel);
		Bonus.text = "x" + TrainSetup.Bonus;
        // How many items named by the train's Prefix the player holds; above 0 shows the Count
        // group with that number.
        int count = EL_Singleton<ItemController>.GetInstance().GetItemCount(TrainSetup.Prefix);

        if (count > 0)
        {
            Count.SetActiveRecursively(true);
            CountText.text = count.ToString();
        }
        else
        {
			// Shifted once: Start runs again when an unlock finishes (GUICard.UpdateProgress).
			if (!speedShifted) {
				Speed.transform.localPosition += Vector3.down*8 ;
				speedShifted = true;
			}
            Count.SetActiveRecursively(false);
        }

        TransCap.text = GameString.GetString("CARD_TRANS_CAP");
        SpeedText.text = GameString.GetString("CARD_TRANS_SPEED");

        GUIBuildPanel.OnMoveCompleted();
    }
    void LateUpdate()
    {
        // The remaining train unlock time drives the bar, and a value of 0 triggers the rerun of
        // Start.
        UpdateProgress(TrainSetup.UnlockTime, EL_Singleton<UnlockManager>.GetInstance().TrainUnlockTime[Index]);
    }
    protected override void OnButtonUnlockPressed() {
		
        GUIBuildPanel.LockScreen = true;
		
        // The check uses >=, so exactly enough funds qualifies. The cost is deducted only when Yes
        // is chosen.
        if (EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.PlayerFunds >= TrainSetup.UnlockCost) {
            var dialog = GUIDialog.Show(GameString.GetString("UNLOCK"), GUIDialog.GUIDialogButton.YesNo);
            dialog.Callback = (GUIDialog.GUIDialogButton b)=> { 
                if (b == GUIDialog.GUIDialogButton.Yes) {
                    EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.DeductFunds(TrainSetup.UnlockCost);
                    EL_Singleton<UnlockManager>.GetInstance().TrainUnlock[Index] = StatusProcessing;
                    this.SetStatus(StatusProcessing);
                }
                // The lock is released on either answer.
                GUIBuildPanel.LockScreen = false;
            };
        }
        else {
            var dialog = GUIDialog.Show(GameString.GetString("NOT_ENOUGH_MONEY"), GUIDialog.GUIDialogButton.OK);
            dialog.Callback = (GUIDialog.GUIDialogButton b) => {
                GUIBuildPanel.LockScreen = false;
            };
        }
    }
    protected override void OnButtonBuildingPressed() {
        GUIBuildPanel.OnButtonPressed(this.transform);
    }

    protected override void OnButtonGoldTicketPressed()
    {
        GUIBuildPanel.LockScreen = true;
        GUIPanelManager.sInstance.GoldTicketDialog.Show(false);
        GUIPanelManager.sInstance.GoldTicketDialog.Callback = (GUIDialog.GUIDialogButton b) =>
        {
            if (b == GUIDialog.GUIDialogButton.Yes)
            {
                // On Yes, one GoldTicket is spent and the remaining time zeroed so the next
                // UpdateProgress finishes the unlock.
                EL_Singleton<ItemController>.GetInstance().AddItem("GoldTicket", -1);

                EL_Singleton<UnlockManager>.GetInstance().TrainUnlockTime[Index] = 0;
            }
            GUIBuildPanel.LockScreen = false;
        };
    }

    protected override string GetTitle()
    {
        return Title.text;
    }

    protected override float GetUnlockCost()
    {
        return TrainSetup.UnlockCost;
    }

    protected override float GetUnlockTime()
    {
        return TrainSetup.UnlockTime;
    }

    /// <summary>
    /// Clones the train's start object and swaps every renderer's shader. Children 1 and 2 are
    /// removed, child 0 is reset to the parent's origin, and the LODGroup is dropped. The clone
    /// then sits 100 units back plus PreviewOffset, at scale 10 and turned 270 degrees about Y.
    /// </summary>
    protected override void CreatePreview() {
        var trainPreview = (Transform)Instantiate(TrainSetup.GetStart());

        foreach (var child in trainPreview.transform.GetComponentsInChildren<Transform>())
        {
            if (child.GetComponent<Renderer>() != null) {
                if (UseTrainShader == Index) {
                    child.renderer.material.shader = TrainShader;
                } else {
                    child.renderer.material.shader = PreviewShader;
                }
            }
        }

        // Destroy is deferred to the end of the frame, so GetChild(2) on the next line still names
        // the original third child. The clone needs at least three children.
        Destroy(trainPreview.GetChild(1).gameObject);
        Destroy(trainPreview.GetChild(2).gameObject);

        trainPreview.GetChild(0).transform.localRotation = Quaternion.identity;
        trainPreview.GetChild(0).transform.localPosition = Vector3.zero;

        Destroy(trainPreview.GetComponent<LODGroup>());

        trainPreview.transform.parent = Preview;
        trainPreview.transform.localPosition = new Vector3(0, 0, -100) + TrainSetup.PreviewOffset;
        trainPreview.transform.localScale = new Vector3(10f, 10f, 10f);
        trainPreview.transform.localRotation = Quaternion.Euler(new Vector3(0, 270f, 0));
    }
};
