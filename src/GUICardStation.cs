/*
 * A station card driven by a BuildingSetup, whose state sits in UnlockManager's StationUnlock and
 * StationUnlockTime at Index. Start also works out how many more stations can be placed: the
 * player level's city limit minus the total city count. When none are left, the build button is
 * disabled and greyed and the message asks for a higher level. Stars show CitySize, and unlocking
 * and gold tickets follow the same dialog flow as the other cards.
 */
using UnityEngine;

public class GUICardStation : GUICard{
    public BuildingSetup BuildingSetup;
    public StarsIcon     starIcon;
    public exSpriteFont LimitText;
    public exSpriteFont MessageText;
    public exSpriteFont BuildingLimitCaption;

    public override void Start () {
		
		// For example, a limit of 5 with 5 cities gives 0, and 0 or a negative value takes the
		// disabled branch below.
		int stationStock = PlayerLevels.sInstance.GetCityLimit() - EL_Singleton<GlobalObjects>.GetInstance().TotalCityCount ;
            Title.text = "No." + (this.Page + 1) + " " + (string.IsNullOrEmpty(GameString.GetString(BuildingSetup.Name)) 
            ? string.Empty : GameString.GetString(BuildingSetup.Name));
        PointLabel.text = this.BuildingSetup.costToPlace.ToString();
        // Status is applied before the stars and the limit check, which can then restyle the
        // button SetStatus configured.
        SetStatus(EL_Singleton<UnlockManager>.GetInstance().StationUnlock[Index]);
	    SetStars(BuildingSetup.CitySize);
        GUIBuildPanel.OnMoveCompleted();

        LimitText.text = stationStock.ToString();

        if (stationStock < 1)
        {
            // Turning off the collider stops taps. Both the button sprite and its first child's
            // sprite are tinted grey (72, 72, 72).
            StatusButton.ButtonBuilding.collider.enabled = false;
            StatusButton.ButtonBuilding.GetComponent<exSprite>().color = new Color32(72, 72, 72, 0xff);
            StatusButton.ButtonBuilding.transform.GetChild(0).GetComponent<exSprite>().color = new Color32(72, 72, 72, 0xff);

            LimitText.text = string.Empty;
            // The NEED_LEVEL format string receives the text currently in the game face's honor
            // label.
            MessageText.text = string.Format(GameString.GetString("NEED_LEVEL"), GUIGameFace.sInstance.HonorLabel.text);  
        }
        else
        {
            MessageText.text = GameString.GetString("LAST_STATION_COUNT");
        }

        BuildingLimitCaption.text = GameString.GetString("STATION_SIZE");
    }

    /// <summary>
    /// Built the same way as the building preview, but only children named Select* are stripped,
    /// ColorMesh is kept and there is no extra 30 up.
    /// </summary>
    protected override void CreatePreview() {
        if (Resources.Load(this.BuildingSetup.TransformName) != null) {
            
            var go = (GameObject)Instantiate(Resources.Load(this.BuildingSetup.TransformName));

            foreach (var child in go.transform.GetComponentsInChildren<Transform>()) {
                if (child.transform.name.StartsWith("Select")) {
                    Destroy(child.gameObject);
                } else {
                    if (child.GetComponent<Renderer>() != null) {
                        child.renderer.material.shader = PreviewShader;
                    }
                }
            }
            
            Destroy(go.GetComponent<PlayerBuildingControl>());
            go.transform.parent = Preview;
			go.transform.localPosition = Vector3.back * 100;
			
			go.transform.localPosition += this.BuildingSetup.PreviewOffset;
			
			go.transform.localScale = this.BuildingSetup.PreviewScale;
			go.transform.localRotation = Quaternion.Euler (this.BuildingSetup.RotationOffset);
				
		}
	}
    void LateUpdate()
    {
        // The remaining station unlock time drives the bar, and a value of 0 triggers the rerun of
        // Start.
        UpdateProgress(BuildingSetup.UnlockTime, EL_Singleton<UnlockManager>.GetInstance().StationUnlockTime[Index]);
    }
    protected override void OnButtonUnlockPressed()
    {
        GUIBuildPanel.LockScreen = true;
        // The check uses >=, so exactly enough funds qualifies. The cost is deducted only when Yes
        // is chosen.
        if (EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.PlayerFunds >= BuildingSetup.UnLockCost) {
            var dialog = GUIDialog.Show(GameString.GetString("UNLOCK"), GUIDialog.GUIDialogButton.YesNo);
            dialog.Callback = (GUIDialog.GUIDialogButton b)=> { 
                if (b == GUIDialog.GUIDialogButton.Yes) {
                    EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.DeductFunds(BuildingSetup.UnLockCost);
                    EL_Singleton<UnlockManager>.GetInstance().StationUnlock[Index] = StatusProcessing;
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

                EL_Singleton<UnlockManager>.GetInstance().StationUnlockTime[Index] = 0;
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
        return BuildingSetup.UnLockCost;
    }

    protected override float GetUnlockTime()
    {
        return BuildingSetup.UnlockTime;
    }
};
