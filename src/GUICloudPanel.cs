/*
 * Drives the confirm and cancel panel shown while something is being placed, routed or deleted.
 * The Show methods pick which of its child groups are visible, and Awake publishes the instance in
 * sInstance. OnButtonPressed first drops presses that the current tutorial step does not allow,
 * then dispatches by button name. Confirm branches on delete mode and on the build panel's
 * CurrentlyBuilding string, and asks the rules, route manager or finances objects through
 * SendMessage, reading replies from a MessageOutParam. On success it hides this panel, shows
 * GUIGameFace and hides the build panel's BuildStateGroup.
 */
using UnityEngine;

public class GUICloudPanel : GUIPanel {

    /// <summary>
    /// This build panel's IsDeleteMode and CurrentlyBuilding steer every handler. Inside this class
    /// the bare name GUIBuildPanel binds to this field for instance members such as Show(), but
    /// GUIBuildPanel.sInstance reads the static on the type, which need not be the same object.
    /// </summary>
    [SerializeField]
    private GUIBuildPanel GUIBuildPanel;
    [SerializeField]
    private GameObject Box;
    [SerializeField]
    private GameObject Cloud;
    [SerializeField]
    private GameObject ButtonUndo;
    public GameObject Back;

    /// <summary>
    /// Assigned in Awake, so it is null until a panel has woken, and it holds the last one if
    /// several exist.
    /// </summary>
    public static GUICloudPanel sInstance;

    /// <summary>
    /// Each Show method first activates the whole panel recursively and only then switches children
    /// off; reversing the order would turn them back on. Here Box and ButtonUndo stay visible while
    /// Cloud and Back are hidden.
    /// </summary>
    public void ShowBox()
    {
        gameObject.SetActiveRecursively(true);
        Cloud.SetActiveRecursively(false);
        Back.SetActiveRecursively(false);
    }

    /// <summary>
    /// Back is the only one of the three groups left on; TrainIcon presses are acted on only while
    /// it is active.
    /// </summary>
    public void ShowBack()
    {
        gameObject.SetActiveRecursively(true);
        Cloud.SetActiveRecursively(false);
        Box.SetActiveRecursively(false);
        Back.SetActiveRecursively(true);
    }

    /// <summary>
    /// Leaves Cloud and ButtonUndo active and hides Box and Back.
    /// </summary>
    public void ShowCloud()
    {
        gameObject.SetActiveRecursively(true);
        Box.SetActiveRecursively(false);
        Back.SetActiveRecursively(false);
    }

    /// <summary>
    /// Same as ShowBox, but also hides ButtonUndo.
    /// </summary>
    public void ShowBoxSimple()
    {
        gameObject.SetActiveRecursively(true);
        Back.SetActiveRecursively(false);
        Cloud.SetActiveRecursively(false);
        ButtonUndo.SetActiveRecursively(false);
    }

    public void Awake()
    {
        sInstance = this;
    }

    public override void OnButtonPressed(Transform iTransform)
    {
        // control tutorial operation.
        if (GUIPanelManager.GetTutorialSequence() == 1)
        {
            // In sequence 1, step 4, only CloudConfirm gets through, and it advances the tutorial
            // before the confirm handler runs. The checks below call GetTutorialStep again, so
            // they see the step that Next leaves behind.
            if (GUIPanelManager.GetTutorialStep() == 4)
            {
                if (iTransform.name == "CloudConfirm")
                {
                    GUIPanelManager.sInstance.TutorialPanel.Next();
                }
                else
                {
                    return;
                }
            }
            // Steps 9, 10, 14 and 16 let through only the single button named in each check, and
            // step 15 blocks every button of this panel.
            if (GUIPanelManager.GetTutorialStep() == 9 && iTransform.name != "CloudUndo")
            {
                return;
            }
            if (GUIPanelManager.GetTutorialStep() == 10 && iTransform.name != "CloudConfirm")
            {
                return;
            }
            if (GUIPanelManager.GetTutorialStep() == 14 && iTransform.name != "CloudConfirm")
            {
                return;
            }
            if (GUIPanelManager.GetTutorialStep() == 15)
            {
                return;
            }
            if (GUIPanelManager.GetTutorialStep() == 16 && iTransform.name != "CloudConfirm")
            {
                return;
            }
        }
        // These three sequence and step pairs are the ones at which a successful playerBuilding
        // confirm advances the tutorial, so only CloudConfirm may be pressed there.
        if (GUIPanelManager.GetTutorialSequence() == 2 && GUIPanelManager.GetTutorialStep() == 6)
        {
            if (iTransform.name != "CloudConfirm")
            {
                return;
            }
        }
        if (GUIPanelManager.GetTutorialSequence() == 3 && GUIPanelManager.GetTutorialStep() == 7)
        {
            if (iTransform.name != "CloudConfirm")
            {
                return;
            }
        }
        if (GUIPanelManager.GetTutorialSequence() == 4 && GUIPanelManager.GetTutorialStep() == 7)
        {
            if (iTransform.name != "CloudConfirm")
            {
                return;
            }
        }
        // main process.
        switch (iTransform.name)
        {
            case "CloudClose":
                this.OnButtonCloudClose(iTransform);
                break;
            case "CloudConfirm":
                this.OnButtonCloudConfirm(iTransform);
                break;
            case "CloudRotation":
                this.OnButtonCloudRotation(iTransform);
                break;
            case "CloudUndo":
                this.OnButtonCloudUndo(iTransform);
                break;
            default:
                // A train icon press removes that train only while Back is shown. The
                // TrainController is taken from the grandparent of the icon's traced object, so a
                // TrainIcon must carry IconStationMoney with a traceObject in that hierarchy.
                if (iTransform.name.StartsWith("TrainIcon") && Back.active)
                {
                    GUITrainPanel guiTrainPanel = (GUITrainPanel)GUIPanelManager.GetPanel("Train");
                    guiTrainPanel.RemoveTrain(iTransform.GetComponent<IconStationMoney>().traceObject.transform.parent.parent.gameObject.GetComponent<TrainController>(), false);
                }
                break;
        }
    }

    public void OnButtonCloudConfirm(Transform iTransform)
    {
        if (this.GUIBuildPanel.IsDeleteMode)
        {
            // If nothing is marked in either list, the press does nothing and the panel stays
            // open. Otherwise delete mode is left before the DeleteHandler is told to commit.
            if(DeleteHandler.sInstance.gridLocationsToBeCleared.Count > 0 || RouteManager.sInstance._deleteStacks.Count > 0)
            {
                //Delete the Aspect selected items
                this.GUIBuildPanel.IsDeleteMode = false;
                EL_Singleton<GlobalObjects>.GetInstance().DeleteHandler.SendMessage("ConfirmCancelReply", true);
                gameObject.SetActiveRecursively(false);
                GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
                GUIBuildPanel.sInstance.BuildStateGroup.SetActiveRecursively(false);
            }
        }
        else
        {
            string currentlyBuilding = this.GUIBuildPanel.CurrentlyBuilding;
            if (currentlyBuilding == "Rail")
            {
                // ConfirmBuild2 writes its answer into messageOutParam.ReturnValue: either the
                // string NOT_ENOUGH_MONEY, or an object array whose element 0 is a message and
                // element 1 a number. The using block disposes the parameter when this branch
                // ends; the Yes callback below does not use it.
                using (MessageOutParam messageOutParam = new MessageOutParam())
                {
                    EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("ConfirmBuild2", messageOutParam);
                    // While a tutorial panel exists, the build is committed at once, whatever
                    // ConfirmBuild2 answered.
                    if (GUITutorialPanel.sInstance != null)
                    {
                        GUITutorialPanel.sInstance.NextStep(0);
						
                        EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.SendMessage("ConfirmCancelReply", true);
                        gameObject.SetActiveRecursively(false);
                        GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
                        GUIBuildPanel.sInstance.BuildStateGroup.SetActiveRecursively(false);
                    }
                    else if (System.Convert.ToString(messageOutParam.ReturnValue) == "NOT_ENOUGH_MONEY")
                    {
                        GUIDialog.Show(GameString.GetString("NOT_ENOUGH_MONEY"), GUIDialog.GUIDialogButton.OK);
                    }
                    else
                    {
                        // Converting an object array to a string gives its type name, so an array
                        // reply fails the string test above and lands here. When element 1 is zero
                        // or less, no dialog appears and the panel stays open.
                        object[] returnValue = (object[])messageOutParam.ReturnValue;
                        if (System.Convert.ToInt32(returnValue[1]) > 0)
                        {
                            GUIDialog confirmDialog = GUIDialog.Show(System.Convert.ToString(returnValue[0]), GUIDialog.GUIDialogButton.YesNo);
                            // The callback runs later, when the player answers. Any answer other
                            // than Yes leaves this panel open.
                            confirmDialog.Callback = delegate(GUIDialog.GUIDialogButton button)
                            {
                                if (button == GUIDialog.GUIDialogButton.Yes)
                                {
                                    EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.SendMessage("ConfirmCancelReply", true);
                                    gameObject.SetActiveRecursively(false);
                                    GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
                                    GUIBuildPanel.sInstance.BuildStateGroup.SetActiveRecursively(false);
                                    if (GUIPanelManager.GetTutorialSequence() == 1)
                                    {
                                        GUIPanelManager.sInstance.TutorialPanel.Next();
                                    }
                                }
                            };
                        }
                    }
                }
            }
            else
            {
                // Every non-rail confirm stops the camera first, even when the check that follows
                // refuses.
                EL_Singleton<GlobalObjects>.GetInstance().CameraTarget.SendMessage("SetVelocityToZero");
                switch (currentlyBuilding)
                {
                    case "station":
                        using (MessageOutParam stationCheck = new MessageOutParam())
                        {
                            EL_Singleton<GlobalObjects>.GetInstance().RulesTarget.gameObject.SendMessage("CheckIfAllowedStation2", stationCheck);
                            // A null reply means the station is allowed. Otherwise the reply
                            // itself is shown as the dialog text, whereas the building check below
                            // treats its reply as a GameString key.
                            if (stationCheck.ReturnValue == null)
                            {
                                Level01GlobalRules.sInstance.ConfirmCancelReply(true);
                                gameObject.SetActiveRecursively(false);
                                GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
                                GUIBuildPanel.sInstance.BuildStateGroup.SetActiveRecursively(false);
                                // The tutorial moves on only when the station was allowed.
                                if (GUITutorialPanel.sInstance != null)
                                {
                                    GUITutorialPanel.sInstance.NextStep(0);
                                }
                            }
                            else
                            {
                                GUIDialog.Show(stationCheck.ReturnValue.ToString(), GUIDialog.GUIDialogButton.OK);
                            }
                        }
                        break;
                    case "playerBuilding":
                        using (MessageOutParam buildingCheck = new MessageOutParam())
                        {
                            EL_Singleton<GlobalObjects>.GetInstance().RulesTarget.gameObject.SendMessage("CheckIfAllowedBuilding2", buildingCheck);
                            if (buildingCheck.ReturnValue == null)
                            {
                                if (GUIPanelManager.GetTutorialSequence() == 2 && GUIPanelManager.GetTutorialStep() == 6)
                                {
                                    GUIPanelManager.sInstance.TutorialPanel.Next();
                                }
                                if (GUIPanelManager.GetTutorialSequence() == 3 && GUIPanelManager.GetTutorialStep() == 7)
                                {
                                    GUIPanelManager.sInstance.TutorialPanel.Next();
                                }
                                if (GUIPanelManager.GetTutorialSequence() == 4 && GUIPanelManager.GetTutorialStep() == 7)
                                {
                                    GUIPanelManager.sInstance.TutorialPanel.Next();
                                }
                                Level01GlobalRules.sInstance.ConfirmCancelReply(true);
                                gameObject.SetActiveRecursively(false);
                                GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
                                GUIBuildPanel.sInstance.BuildStateGroup.SetActiveRecursively(false);
                            }
                            else
                            {
                                GUIDialog.Show(GameString.GetString(System.Convert.ToString(buildingCheck.ReturnValue)), GUIDialog.GUIDialogButton.OK);
                            }
                        }
                        break;
                    // The factory check gets no reply here. This case hides only BuildStateGroup
                    // and leaves this panel and GUIGameFace as they are.
                    case "playerFactory":
                        EL_Singleton<GlobalObjects>.GetInstance().RulesTarget.SendMessage("CheckIfAllowedFactory");
                        GUIBuildPanel.sInstance.BuildStateGroup.SetActiveRecursively(false);
                        break;
                    case "train":
                        // With one station or none queued, the press does nothing. PurchaseTrain2
                        // runs before any branch is chosen, so it is called even when the tutorial
                        // or a free-train item settles the purchase; its text is used only by the
                        // last two branches.
                        if (RouteManager.sInstance.CurrentStationQueue.Count > 1)
                        {
                            string text = EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.PurchaseTrain2();
                            if (GUITutorialPanel.sInstance != null)
                            {
                                GUITutorialPanel.sInstance.NextStep(0);
                                EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.SendMessage("ConfirmCancelReply", true);
                                gameObject.SetActiveRecursively(false);
                                GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
                                SoundController.PlaySE(SEClips.BUILD_TRAIN);
                                GUIBuildPanel.sInstance.BuildStateGroup.SetActiveRecursively(false);
                            }
                            else if (EL_Singleton<ItemController>.GetInstance().GetItemCount(EL_Singleton<TrainGenerator>.GetInstance().Trains[RouteManager.sInstance._currentCreateTrainType].Prefix) > 0)
                            {
                                EL_Singleton<ItemController>.GetInstance().RemoveItem(EL_Singleton<TrainGenerator>.GetInstance().Trains[RouteManager.sInstance._currentCreateTrainType].Prefix, 1);
                                EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.SendMessage("PlayerBuyTrainFree");
                                gameObject.SetActiveRecursively(false);
                                GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
                                SoundController.PlaySE(SEClips.BUILD_TRAIN);
                                GUIBuildPanel.sInstance.BuildStateGroup.SetActiveRecursively(false);
                            }
                            else if (text == GameString.GetString("DIALOG_LACK_MONEY"))
                            {
                                // Refused: the stored cost is a former purchase's, so nothing may reply Yes.
                                GUIDialog.Show(text, GUIDialog.GUIDialogButton.OK);
                            }
                            else
                            {
                                // Yes commits through ConfirmCancelReply and plays the build
                                // sound; any other answer leaves the panel open.
                                GUIDialog trainDialog = GUIDialog.Show(text, GUIDialog.GUIDialogButton.YesNo);
                                trainDialog.Callback = delegate(GUIDialog.GUIDialogButton button)
                                {
                                    if (button == GUIDialog.GUIDialogButton.Yes)
                                    {
                                        EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.SendMessage("ConfirmCancelReply", true);
                                        gameObject.SetActiveRecursively(false);
                                        GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
                                        SoundController.PlaySE(SEClips.BUILD_TRAIN);
                                        GUIBuildPanel.sInstance.BuildStateGroup.SetActiveRecursively(false);
                                    }
                                };
                            }
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Unlike UndoBuild below, no DontRequireReceiver option is passed, so Unity reports an error
    /// if nothing on the rules object receives RotateBuilding.
    /// </summary>
    public void OnButtonCloudRotation(Transform iTransform)
    {
        EL_Singleton<GlobalObjects>.GetInstance().RulesTarget.SendMessage("RotateBuilding");
    }

    public void OnButtonCloudUndo(Transform iTransform)
    {
        // In delete mode, undo sends CancelDelete, the same message Close sends. Otherwise
        // UndoBuild goes to the route manager, and DontRequireReceiver keeps Unity from reporting
        // an error if nothing receives it.
        if (this.GUIBuildPanel.IsDeleteMode)
        {
            EL_Singleton<GlobalObjects>.GetInstance().DeleteHandler.SendMessage("CancelDelete");
        }
        else
        {
            EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("UndoBuild", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnButtonCloudClose(Transform iTransform)
    {
        if (this.GUIBuildPanel.IsDeleteMode)
        {
            EL_Singleton<GlobalObjects>.GetInstance().DeleteHandler.SendMessage("CancelDelete");
            GUIBuildPanel.Show();
            // Every station's SelectableObject collider is reset to 50 by 20 on x and z, keeping
            // y. Each station needs a SelectableObject child whose collider is a BoxCollider, or
            // the cast fails.
            foreach (GameObject station in StationManager.sInstance.StationList)
            {
                SelectableObject so = station.GetComponentInChildren<SelectableObject>();
                // BoxCollider.size is a Vector3 struct, so the copy is edited and then written
                // back; changing _size alone would not touch the collider.
                Vector3 _size = ((BoxCollider)so.collider).size;
                _size.x = 50f;
                _size.z = 20f;
                ((BoxCollider)so.collider).size = _size;
            }
        }
        else
        {
			
            if (this.GUIBuildPanel.CurrentlyBuilding != "Rail")
            {
                // Closing a train placement first walks the selected station gizmos and calls
                // OnNodeSelected on each RouteNode target. When that call returns false, the
                // node's Twin, if any, is passed too.
                if (this.GUIBuildPanel.CurrentlyBuilding == "train")
                {
                    //Level 01 Hardcode to allow more than two selected Routes
                    foreach (GameObject go in RouteManager.sInstance._stationGizmos)
                    {
                        if (go.GetComponent<GizmoControl>()._selected)
                        {
                            IGriddable target = go.GetComponent<GizmoControl>().GetTarget();
                            if (target != null)
                            {
                                if (target.GriddableType == "RouteNode")
                                {
                                    IRailNode rn = (IRailNode)target;
                                    bool nativeNode = RouteManager.sInstance.OnNodeSelected(rn);
                                    if(!nativeNode && rn.Twin != null)
                                    {
                                        RouteManager.sInstance.OnNodeSelected(rn.Twin);
                                    }
                                }
                            }
                        }
                    }
                }
                // Non-rail builds are cancelled on the rules object. Rail builds below go to the
                // route manager instead, and also reset input and take the main camera out of
                // build view.
                EL_Singleton<GlobalObjects>.GetInstance().RulesTarget.SendMessage("CancelBuild", SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                EL_Singleton<GlobalObjects>.GetInstance().RouteManagerTarget.SendMessage("CancelBuild", SendMessageOptions.DontRequireReceiver);
                EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetToDefaultState");
                // GameObject.Find returns null when no object is named Main Camera, so this call
                // needs one in the scene.
                GameObject.Find("Main Camera").SendMessage("UnSetToBuildView");
            }
            // Both cancel paths leave delete mode off and return to the build panel.
            this.GUIBuildPanel.IsDeleteMode = false;
            GUIBuildPanel.Show();
        }
    }
}
