/*
 * A building card driven by a BuildingSetup, whose unlock state and remaining time sit in
 * UnlockManager's BuildingUnlock and BuildingUnlockTime at Index. Start fills the title and cost,
 * applies the stored state and moves layout groups when there is no build limit. It then calls
 * OnEnable to show the category icon, build time and remaining count, and replaces details with
 * "???" for locked cards. Unlocking charges funds after a yes/no dialog, and a gold ticket zeroes
 * the remaining time so the next UpdateProgress finishes the unlock. LockScreen is set while each
 * dialog is open and cleared in its callback.
 */
using UnityEngine;

public class GUICardBuilding : GUICard{
    public BuildingSetup BuildingSetup;

    public exSpriteFont BuildingTime;
    public exSpriteFont BuildingTimeHour;
    public exSpriteFont BuildingTimeMinute;

    public GameObject House;
    public GameObject Office;
    public GameObject Factory;
    public GameObject HouseOffice;
    public GameObject Bonus;
    public GameObject LimitGroup;
    public GameObject TimeGroup;
    public GameObject EffectGroup;
    public exSpriteFont LimitCount;
    public exSpriteFont Effect;
    public exSpriteFont Effect2;
    public exSpriteFont Effect3;
    /// <summary>
    /// The default positions are captured on the first Start. Vector3.zero means "not captured
    /// yet", so the offsets below are always applied from the original layout rather than piling up
    /// across reruns.
    /// </summary>
    private Vector3 mEffectGroupDefaultPos;
    private Vector3 mTimeGroupDefaultPos;

    public exSpriteFont EffectLabel;
    public exSpriteFont BuildingTimeLabel;
    public exSpriteFont LimitLabel;

    /// <summary>
    /// Runs on enable and again from Start. It hides all four category icons and shows only the one
    /// matching Category, so a category not listed leaves all hidden. Shop shows HouseOffice and
    /// hides the Effect text.
    /// </summary>
    private void OnEnable()
    {
        //clean
        House.SetActiveRecursively(false);
        Office.SetActiveRecursively(false);
        Factory.SetActiveRecursively(false);
        HouseOffice.SetActiveRecursively(false);
        Effect.gameObject.SetActiveRecursively(true);

        if (this.BuildingSetup.Category == BuildingCategory.House)
        {
            House.SetActiveRecursively(true);
        }
        else if (this.BuildingSetup.Category == BuildingCategory.Office)
        {
            Office.SetActiveRecursively(true);
        }
        else if (this.BuildingSetup.Category == BuildingCategory.Shop)
        {
            Effect.gameObject.SetActiveRecursively(false);
            HouseOffice.SetActiveRecursively(true);
        }
        else if (this.BuildingSetup.Category == BuildingCategory.Production)
        {
            Factory.SetActiveRecursively(true);
        }

        // The same largest-unit choice as GUICard.FormatTime, done inline on ProcessingTime.
        if (this.BuildingSetup.ProcessingTime >= 3600)
        {
            BuildingTime.text = (this.BuildingSetup.ProcessingTime / 3600) + GameString.GetString("Hour");
        }
        else if (this.BuildingSetup.ProcessingTime >= 60)
        {
            BuildingTime.text = (this.BuildingSetup.ProcessingTime / 60) + GameString.GetString("Minute");
        }
        else
        {
            BuildingTime.text = this.BuildingSetup.ProcessingTime + GameString.GetString("Second");
        }

        // A BuildCountMax of 0 means no limit, and the limit group is hidden. Otherwise it shows
        // max minus current count; for example, 3 max with 1 built shows 2.
        if (this.BuildingSetup.BuildCountMax == 0)
        {
            LimitGroup.SetActiveRecursively(false);
        }
        else
        {
            LimitGroup.SetActiveRecursively(true);

            LimitCount.text = GameString.GetString("SHOP_TRAIN_LEFT") + (BuildingSetup.BuildCountMax - BuildingSetup.GetBuildCount());
        }
    }

    public override void Start()
    {
        // An empty lookup for the name key leaves just "No.N ", e.g. "No.1 " for Page 0.
        Title.text = "No." + (Page + 1) + " " + (string.IsNullOrEmpty(GameString.GetString(BuildingSetup.Name)) ? string.Empty : GameString.GetString(BuildingSetup.Name));
        PointLabel.text = this.BuildingSetup.costToPlace.ToString();
        // SetStatus creates the overlay and, once processing or unlocked, the preview.
        this.SetStatus(EL_Singleton<UnlockManager>.GetInstance().BuildingUnlock[this.Index]);

        if (mTimeGroupDefaultPos == Vector3.zero)
        {
            mTimeGroupDefaultPos = TimeGroup.transform.localPosition;
        }
        if (mEffectGroupDefaultPos == Vector3.zero)
        {
            mEffectGroupDefaultPos = EffectGroup.transform.localPosition;
        }

        // With the limit group hidden, the effect and time groups move 5 and 10 units down.
        if (BuildingSetup.BuildCountMax == 0)
        {
            EffectGroup.transform.localPosition = mEffectGroupDefaultPos + Vector3.down * 5;
            TimeGroup.transform.localPosition = mTimeGroupDefaultPos + Vector3.down * 10;
        }

        // OnEnable is called directly so the icon, build time and limit match the data after every
        // rerun of Start.
        OnEnable();
        // OnEnable sets no effect text, so the effect values are written here and shown twice, in
        // Effect and Effect2.
        Effect2.text = Effect.text = BuildingSetup.Effect.ToString();
        Effect3.text = BuildingSetup.EffectExtra.ToString();

        // This must come after OnEnable, which has just written the real build time.
        if (Status == StatusCannotUnlock)
        {
            var unkn = "???";
            BuildingTime.text = unkn;
            Effect2.text = Effect.text = Effect3.text = unkn;
        }

        EffectLabel.text = GameString.GetString("EFFECT");
        BuildingTimeLabel.text = GameString.GetString("BUILDING_TIME");
        LimitLabel.text = GameString.GetString("BUILDING_LIMIT");

        // The panel is notified only after every label is set.
        GUIBuildPanel.OnMoveCompleted();
    }

    /// <summary>
    /// Loads the prefab named by TransformName from Resources and does nothing if it is missing.
    /// Children whose names start with Select or CementBase are destroyed, every other renderer
    /// gets PreviewShader, and the ColorMesh and PlayerBuildingControl components are removed. The
    /// copy then sits 100 units back, offset by PreviewOffset plus 30 up, with the setup's scale
    /// and rotation.
    /// </summary>
    protected override void CreatePreview() {
        if (Resources.Load(this.BuildingSetup.TransformName) != null) {
            
            var go = (GameObject)Instantiate(Resources.Load(this.BuildingSetup.TransformName));

            foreach (var child in go.transform.GetComponentsInChildren<Transform>()) {
                if (child.transform.name.StartsWith("Select") || child.transform.name.StartsWith("CementBase")) {
                    Destroy(child.gameObject);
                } else {
                    if (child.GetComponent<Renderer>() != null) {
                        // renderer.material gives each preview its own material instance, so the
                        // swapped shader does not reach the shared prefab material.
                        child.renderer.material.shader = PreviewShader;
                    }
                }
            }
            
            Destroy(go.GetComponent<ColorMesh>());
            Destroy(go.GetComponent<PlayerBuildingControl>());
            go.transform.parent = Preview;
			go.transform.localPosition = Vector3.back * 100;
			
			go.transform.localPosition += this.BuildingSetup.PreviewOffset + Vector3.up*30;
			
			go.transform.localScale = this.BuildingSetup.PreviewScale;
			go.transform.localRotation = Quaternion.Euler (this.BuildingSetup.RotationOffset);
				
		}
	}

    void LateUpdate()
    {
        // Feeds the shared remaining time into the base progress and completion logic every frame.
        UpdateProgress(BuildingSetup.UnlockTime, EL_Singleton<UnlockManager>.GetInstance().BuildingUnlockTime[Index]);
    }
    protected override void OnButtonUnlockPressed()
    {
        GUIBuildPanel.LockScreen = true;
        // The check uses >=, so exactly enough funds qualifies. Funds are taken only when Yes is
        // chosen, inside the callback.
        if (EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.PlayerFunds >= BuildingSetup.UnLockCost) {
            var dialog = GUIDialog.Show(GameString.GetString("UNLOCK"), GUIDialog.GUIDialogButton.YesNo);
            dialog.Callback = (GUIDialog.GUIDialogButton b)=> { 
                if (b == GUIDialog.GUIDialogButton.Yes) {
                    EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.DeductFunds(BuildingSetup.UnLockCost);
                    // The state is stored in UnlockManager before SetStatus, so a later Start
                    // rereads processing.
                    EL_Singleton<UnlockManager>.GetInstance().BuildingUnlock[Index] = StatusProcessing;
                    this.SetStatus(StatusProcessing);

                    // Advances the tutorial only at sequence 5, step 9.
                    if (GUIPanelManager.GetTutorialSequence() == 5 && GUIPanelManager.GetTutorialStep() == 9)
                    {
                        GUIPanelManager.sInstance.TutorialPanel.Next();
                    }
                    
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
                // On Yes, one GoldTicket is removed and the remaining time set to 0. The next
                // LateUpdate then sends 0 to UpdateProgress, which completes the unlock.
                EL_Singleton<ItemController>.GetInstance().AddItem("GoldTicket", -1);

                EL_Singleton<UnlockManager>.GetInstance().BuildingUnlockTime[Index] = 0;
            }
            GUIBuildPanel.LockScreen = false;
        };
    }

    protected override string GetTitle()
    {
        // Returns the card's current title, so the unlock overlay shows the "No.N name" text Start
        // wrote.
        return Title.text;
    }

    protected override float GetUnlockCost()
    {
        return BuildingSetup.UnLockCost;
    }

    protected override float GetUnlockTime()
    {
        return BuildingSetup.UnlockTime;
    }
};
