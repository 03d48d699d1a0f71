/*
 * Shows a single scene-resident dialog, reachable through sInstance, that offers to spend one gold
 * ticket. When the player has none, it instead points them to the Item panel. Show blocks camera
 * input, sets the before and after ticket counts and picks which buttons and captions to show.
 * OnButtonPressed passes the pressed button to Callback and hides the dialog, and camera input is
 * restored once the dialog is no longer visible. In tutorial sequences 3 and 4 at step 9, Show
 * grants a ticket when none is owned and only Yes is accepted.
 */
using UnityEngine;

[System.Serializable]
public class GUIGoldTicketDialog : GUIController {

    public static GUIGoldTicketDialog sInstance;

    public GUIDialogCallback Callback;

    public exSpriteFont From;
    public exSpriteFont To;

    public exSpriteFont useGoldTicketCaption;
    public exSpriteFont useGoldTicketSubCaption;

    public GameObject ButtonYes;
    public GameObject ButtonNo;
    public GameObject ButtonOK;
    public GameObject ButtonGet;
    public GameObject Bar;
    public exSpriteFont Arrow;

    private bool mAutoDestroy;

    public bool Visible { 
        get { return gameObject.active; }
    }

    void Awake()
    {
        sInstance = this;
    }

    // Use this for initialization
    void Start()
    {
        Debug.Log("GUIGoldTicketDialog");
    }

    public void Show(bool isBuilding) {
        GlobalObjects.CameraInputPrevent();
        // At these tutorial steps the count is raised to one when it is zero, so the ticket branch
        // below is taken.
        if (GUIPanelManager.GetTutorialSequence() == 3 && GUIPanelManager.GetTutorialStep() == 9 && ItemController.GetInstance().GetItemCount("GoldTicket") == 0)
        {
            ItemController.GetInstance().AddItem("GoldTicket", 1);
        }
        if (GUIPanelManager.GetTutorialSequence() == 4 && GUIPanelManager.GetTutorialStep() == 9 && ItemController.GetInstance().GetItemCount("GoldTicket") == 0)
        {
            ItemController.GetInstance().AddItem("GoldTicket", 1);
        }

        // Recursive activation turns back on every child hidden by an earlier Show, and each
        // branch then hides what it does not need.
        gameObject.SetActiveRecursively(true);

        int iTicketValue = ItemController.GetInstance().GetItemCount("GoldTicket");
        if (iTicketValue > 0) {
            // With 3 tickets, the counts read "3" and "2".
            From.text = iTicketValue.ToString();
            To.text = (iTicketValue - 1).ToString();
            ButtonOK.SetActiveRecursively(false);

            Bar.SetActiveRecursively(false);
            Arrow.text = "→";

            if (isBuilding)
            {
                useGoldTicketCaption.text = GameString.GetString("USE_GOLD_TICKET_BUILDING");
            }
            else
            {
                useGoldTicketCaption.text = GameString.GetString("USE_GOLD_TICKET");
            }
            Vector3 pos = useGoldTicketCaption.transform.localPosition;pos.y = 30;
            useGoldTicketCaption.transform.localPosition = pos;
        } else {
            // With no tickets, Yes and No are hidden and the OK button stays active.
            ButtonYes.SetActiveRecursively(false);
            ButtonNo.SetActiveRecursively(false);
            Arrow.text = GameString.GetString("SHOP_GOLD_TITLE");
            useGoldTicketCaption.text = GameString.GetString("SHOP_NO_GOLD_TITLE");
            Vector3 pos = useGoldTicketCaption.transform.localPosition; pos.y = 50;
            useGoldTicketCaption.transform.localPosition = pos;
            useGoldTicketSubCaption.text = GameString.GetString("SHOP_NO_GOLD");
            From.gameObject.SetActiveRecursively(false);
            To.gameObject.SetActiveRecursively(false);
        }
    }

    public override void OnButtonPressed(Transform target) {
        // At these tutorial steps, any press other than Yes is ignored before any action or camera
        // change.
        if (GUIPanelManager.GetTutorialSequence() == 3 && GUIPanelManager.GetTutorialStep() == 9)
        {
            if (target.name != ButtonYes.name)
            {
                return;
            }
        }
        if (GUIPanelManager.GetTutorialSequence() == 4 && GUIPanelManager.GetTutorialStep() == 9)
        {
            if (target.name != ButtonYes.name)
            {
                return;
            }
        }

        // Names are tested in the order Yes, No, OK, Get, then the dialog itself. Panel and None
        // change nothing.
        GUIDialog.GUIDialogButton action = GUIDialog.GUIDialogButton.None;
        if (target.name == ButtonYes.name)
        {
            action = GUIDialog.GUIDialogButton.Yes;
        }
        else if (target.name == ButtonNo.name)
        {
            action = GUIDialog.GUIDialogButton.No;
        }
        else if (target.name == ButtonOK.name)
        {
            action = GUIDialog.GUIDialogButton.OK;
        }
        else if (target.name == ButtonGet.name)
        {
            action = GUIDialog.GUIDialogButton.GET;
        }
        else if (target.name == name)
        {
            action = GUIDialog.GUIDialogButton.Panel;
        }

        switch (action) {
            case GUIDialog.GUIDialogButton.Yes:
            case GUIDialog.GUIDialogButton.No:
            case GUIDialog.GUIDialogButton.OK:
                if(Callback != null) {
                    Callback(action);
                }
                gameObject.SetActiveRecursively(false);
                break;
            case GUIDialog.GUIDialogButton.GET:
                // The callback also runs here, so the card that opened the dialog unlocks its strip.
                if(Callback != null) {
                    Callback(action);
                }
                gameObject.SetActiveRecursively(false);

                GUIBuildPanel buildPanel = ((GUIBuildPanel)GUIPanelManager.GetPanel("Build"));
                // The build panel is hidden if it is showing, before the Item panel opens.
                if (buildPanel.gameObject.active)
                {
                    GUIBuildPanel.sInstance.Hide();
                }


                GUIPanelManager.Show("Item");
                break;
        }
        // Restores camera input once a press has closed the dialog; a press on the panel or an
        // unmatched element leaves it open and the camera held.
        if (!Visible) {
            GlobalObjects.CameraInputSetDefault();
        }
    }

    /// <summary>
    /// The empty override means Escape does nothing on this dialog.
    /// </summary>
    public override void OnEscape() {
    }
}
