/*
 * A rail-route card driven by a RouteInfo, whose state sits in UnlockManager's RouteUnlock and
 * RouteUnlockTime at Index. Start fills the title, placement cost and track label and applies the
 * stored state. The unlock and gold ticket dialogs follow the same flow as the building card, with
 * no tutorial step.
 */
using UnityEngine;

public class GUICardRail : GUICard {
    public RouteInfo       RouteSetup;
    public exSpriteFont    TrackPlace;

    public override void Start () {
        // Without a Title, Start does nothing at all, including SetStatus and the panel
        // notification.
        if (Title != null)
        {
            Title.text = "No." + (this.Page + 1) + " " + GameString.GetString(RouteSetup.Name);
            PointLabel.text = RouteSetup.CostToPlace.ToString();
            SetStatus(EL_Singleton<UnlockManager>.GetInstance().RouteUnlock[Index]);
            TrackPlace.text = GameString.GetString("TRACK_PRICE");
            GUIBuildPanel.OnMoveCompleted();
        }
    }

    protected override void OnButtonUnlockPressed() {
        GUIBuildPanel.LockScreen = true;
        // The check uses >=, so exactly enough funds qualifies. The cost is deducted only when Yes
        // is chosen.
        if (EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.PlayerFunds >= RouteSetup.UnlockCost) {
            var dialog = GUIDialog.Show(GameString.GetString("UNLOCK"), GUIDialog.GUIDialogButton.YesNo);
            dialog.Callback = (GUIDialog.GUIDialogButton b)=> { 
                if (b == GUIDialog.GUIDialogButton.Yes) {
                    EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.DeductFunds(RouteSetup.UnlockCost);
                    EL_Singleton<UnlockManager>.GetInstance().RouteUnlock[Index] = StatusProcessing;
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

    void LateUpdate()
    {
        // The remaining route unlock time drives the bar, and a value of 0 triggers the rerun of
        // Start.
        UpdateProgress(RouteSetup.UnlockTime, EL_Singleton<UnlockManager>.GetInstance().RouteUnlockTime[Index]);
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

                EL_Singleton<UnlockManager>.GetInstance().RouteUnlockTime[Index] = 0;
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
        return RouteSetup.UnlockCost;
    }

    protected override float GetUnlockTime()
    {
        return RouteSetup.UnlockTime;
    }

    /// <summary>
    /// Clones RouteSetup.Preview with no children stripped and gives every renderer PreviewShader.
    /// It then places the clone 100 units back plus PreviewPosition, with a fixed rotation of (0,
    /// 90, 300).
    /// </summary>
    protected override void CreatePreview()
    {
        var go = (GameObject)Instantiate(RouteSetup.Preview);

        foreach (var child in go.transform.GetComponentsInChildren<Transform>())
        {
            if (child.GetComponent<Renderer>() != null)
            {
                child.renderer.material.shader = PreviewShader;
            }
        }

        go.transform.parent = Preview;
        go.transform.localPosition = Vector3.back * 100 + RouteSetup.PreviewPosition;
        go.transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 300));
        go.transform.localScale = RouteSetup.PreviewScale;
    }
};
