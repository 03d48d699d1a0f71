/*
 * Routes every touch that NGUI lets fall through its UI to one handler chosen by inputReciever:
 * the camera through SendMessage, RouteManager for track and route editing (with state choosing
 * the sub-mode), or DeleteHandler. Each touch flows through OnPressStart, then OnDragV3 for each
 * move, then OnPressFinish. The press start records TouchStartPosition and camDraggingNoOffset for
 * the later calls to use. A single instance is kept in sInstance, which DeleteHandler also uses to
 * start camera drags.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameInputManager2 : MonoBehaviour {
    public static GameInputManager2 sInstance;

    public InputRecievers inputReciever;

    private Camera _targetCamera;
    public GameObject _rulesTarget;
    private RouteManager _routeManagerTarget;
    public SelectionHandler selectionHandlerTarget;
    public GameInputManager2State state;
    public DesiredSelections desiredSelection = DesiredSelections.nothing;

    /// <summary>
    /// Fraction of screen height measured from the bottom; with a screen 800 pixels tall, presses
    /// starting below y 200 are ignored.
    /// </summary>
    public float IgnoreYRate = 0.25f;

    private DeleteHandler _deleteHandler;
    GameObject _infoButton;

    [SerializeField]
    int trackDragOffset = 70;

    /// <summary>
    /// Set when a route-mode press falls back to a camera drag, so later drags skip the offset;
    /// cleared on every release.
    /// </summary>
    public bool camDraggingNoOffset;

    public Vector3 TouchStartPosition;
    /// <summary>
    /// One-shot: the next release that reaches the check is swallowed and the flag cleared.
    /// </summary>
    public bool IgnoreInput;

	void Awake()
    {
        // A previous instance's component is destroyed so only the newest one receives input.
        if (sInstance != null)
        {
            Destroy(sInstance);
            sInstance = null;
        }

        sInstance = this;
        // NGUI sends touches that hit no UI widget to this object, which is where OnPress and
        // OnDrag arrive.
        UICamera.fallThrough = gameObject;
        _targetCamera = Camera.main;
        _routeManagerTarget = FindObjectOfType(typeof(RouteManager)) as RouteManager;
        selectionHandlerTarget = FindObjectOfType(typeof(SelectionHandler)) as SelectionHandler;
        _deleteHandler = FindObjectOfType(typeof(DeleteHandler)) as DeleteHandler;
	}

    void Start()
    {
        inputReciever = InputRecievers.defaultState;
        state = GameInputManager2State.nothing;
    }

    // NGUI's fall-through messages, handed to the handlers with the touch's screen point.
    void OnPress(bool pressed) { if (pressed) OnPressStart(Input.mousePosition); else OnPressFinish(Input.mousePosition); }
    void OnDrag(Vector2 delta) { OnDragV3(Input.mousePosition); }

    void OnPressStart(Vector3 mousePos)
    {
        // Unity's mouse y counts up from the bottom, so this skips presses in the bottom band;
        // TouchStartPosition then keeps the previous press's value.
        if (mousePos.y < IgnoreYRate * Screen.height)
        {
            return;
        }

        mousePos.z = _targetCamera.nearClipPlane;
        TouchStartPosition = mousePos;
        switch (inputReciever)
        {
            case InputRecievers.nothing:
                break;
            case InputRecievers.defaultState:
                // While CameraHeightController reports scaling, a press starts no drag.
                if (CameraHeightController.sInstance.IsScaling()) break;
                InitialiseCameraDrag(mousePos);
                break;
            case InputRecievers.camera:
                InitialiseCameraDrag(mousePos);
                break;
            case InputRecievers.routeManager:
                Vector3 worldPoint = Utils.ScreenToWorld(mousePos);
                switch (state)
                {
                    case GameInputManager2State.creatingTrack:
                    case GameInputManager2State.deletingTrack:
                        bool acceptClick = false;
                        List<IGriddable> trackPieces = selectionHandlerTarget.GetSelection(worldPoint, DesiredSelections.track);
                        if (trackPieces != null && trackPieces.Count > 0)
                        {
                            // Tries each track piece under the point until RouteManager accepts
                            // one; with none accepted, the press becomes a camera drag without the
                            // track offset.
                            for (int i = 0; i < trackPieces.Count && acceptClick == false && i < 5000; i++)
                            {
                                acceptClick = _routeManagerTarget.AcceptClickStart(mousePos, trackPieces[i], new Vector3(-1.0f, -1.0f, -1.0f));
                            }
                        }
                        if (!acceptClick)
                        {
                            InitialiseCameraDrag(mousePos);
                            camDraggingNoOffset = true;
                        }
                        else
                        {
                            _targetCamera.SendMessage("SetActionToTake", "doNothing");
                        }
                        break;
                    case GameInputManager2State.creatingTrains:
                    case GameInputManager2State.changingRoutes:
                        // With a station gizmo under the touch, the first one receives the click
                        // and the camera holds still; otherwise the camera drags.
                        List<IGriddable> gizmoTargets = _routeManagerTarget.checkStationGizmos();
                        if (gizmoTargets != null && gizmoTargets.Count > 0)
                        {
                            _targetCamera.SendMessage("SetActionToTake", "doNothing");
                            IGriddable griddable = gizmoTargets[0];
                            _routeManagerTarget.AcceptClickStart(mousePos, griddable, new Vector3(-1.0f, -1.0f, -1.0f));
                        }
                        else
                        {
                            InitialiseCameraDrag(mousePos);
                            camDraggingNoOffset = true;
                        }
                        break;
                }
                break;
            case InputRecievers.rulesTarget:
                break;
            // Delete mode only starts a drag here; DeleteHandler acts on the release.
            case InputRecievers.deleteHandler:
                InitialiseCameraDrag(mousePos);
                break;
        }
    }

    /// <summary>
    /// Sends the camera three messages in turn: choose dragging, reset any earlier drag, then take
    /// this press point.
    /// </summary>
    public void InitialiseCameraDrag(Vector3 mousePos)
    {
        //dragチェック
        _targetCamera.SendMessage("SetActionToTake", "dragCamera");
        _targetCamera.SendMessage("ResetDrag");
        _targetCamera.SendMessage("AcceptInput", mousePos);
    }

    public void PreventCameraDrag()
    {
        _targetCamera.SendMessage("SetActionToTake", "doNothing");
        _targetCamera.SendMessage("ResetDrag");
    }

    public void SetInputReceiver(InputRecievers aInputReceiver) 
    {
        inputReciever = aInputReceiver;
    }

    public void SetRouteChangeMode()
    {
        state = GameInputManager2State.changingRoutes;
        inputReciever = InputRecievers.routeManager;
    }

    void OnDragV3(Vector3 mousePos)
    {
        mousePos.z = _targetCamera.nearClipPlane;
        switch (inputReciever)
        {
            case InputRecievers.nothing:
                break;
            case InputRecievers.defaultState:
                if (CameraHeightController.sInstance.IsScaling()) break;
                _targetCamera.SendMessage("AcceptInput", mousePos);
                break;
            case InputRecievers.camera:
                if (CameraHeightController.sInstance.IsScaling()) break;
                _targetCamera.SendMessage("AcceptInput", mousePos);
                break;
            case InputRecievers.routeManager:
                // Unless the press fell back to a camera drag, the point is shifted up by
                // trackDragOffset, so a finger at y 300 edits track at y 370.
                if (!camDraggingNoOffset)
                {
                mousePos.y += trackDragOffset;
                }
                Vector3 worldPoint = Utils.ScreenToWorld(mousePos);
                switch (state)
                {
                    case GameInputManager2State.creatingTrack:
                    case GameInputManager2State.deletingTrack:
                        IGriddable griddable = selectionHandlerTarget.GetFirstSelection(worldPoint, DesiredSelections.track);
                        _routeManagerTarget.AcceptClickDown(mousePos, griddable, new Vector3(-1.0f, -1.0f, -1.0f));
                        _targetCamera.SendMessage("AcceptInput", mousePos);
                        break;
                    case GameInputManager2State.creatingTrains:
                    case GameInputManager2State.changingRoutes:
                        griddable = selectionHandlerTarget.GetFirstSelection(worldPoint, DesiredSelections.track);
                        _routeManagerTarget.AcceptClickDown(mousePos, griddable, new Vector3(-1.0f, -1.0f, -1.0f));
                        _targetCamera.SendMessage("AcceptInput", mousePos);
                        break;
                }
                break;
            case InputRecievers.rulesTarget:
                break;
            case InputRecievers.deleteHandler:
                _targetCamera.SendMessage("AcceptInput", mousePos);
                break;
        }
    }

    void OnPressFinish(Vector3 mousePos)
    {
        mousePos.z = _targetCamera.nearClipPlane;
        // Cleared first so the next press starts without the fallback flag.
        camDraggingNoOffset = false;

        // In the nothing state, a release far from its press is a drag, not a tap: with the
        // default offset of 70, a press at (100, 300) and a release at (100, 380) are 80 apart, so
        // the release is dropped. This check runs before IgnoreInput, so such a drag leaves that
        // flag set.
        if (sInstance.state == GameInputManager2State.nothing
            && Vector3.Distance(TouchStartPosition, mousePos) > trackDragOffset)
        {
            return;
        }

        if (IgnoreInput)
        {
            IgnoreInput = false;
            return;
        }
        switch (inputReciever)
        {
            case InputRecievers.nothing:
                break;
            case InputRecievers.defaultState:
                // A default-state tap may open the gold-ticket dialog for a building and then,
                // separately, the town panel for a station hit on layer 13 within 1500 units.
                TouchPlayerBuilding(mousePos);

                //デフォルトでスタションをタップ
                Ray ray = _targetCamera.ScreenPointToRay(mousePos);
                int layerMask = 1 << 13;
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 1500.0f, layerMask))
                {
                    SelectableObject selectableObject = hit.collider.gameObject.GetComponent<SelectableObject>();
                    if (selectableObject.type == SelectableObject.Type.STATION)
                    {
                        // Only outside the tutorial does a station tap open the town panel for its
                        // connected city and make the camera follow the station.
                        if (GUITutorialPanel.sInstance == null)
                        {
                            // デフォルトモードに変更
                            inputReciever = InputRecievers.defaultState;
                            var panel = (GUITownPanel)GUIPanelManager.GetPanel("Town");
                            panel.TargetCity = selectableObject.transform.parent.GetComponent<StationRules>().connectedCity.gameObject;
                            panel.Show();
                            panel.Refresh();
                            Camera.mainCamera.gameObject.SendMessage("followObject", hit.collider.gameObject);
                        }
                    }
                }

                break;
            case InputRecievers.camera:
                _targetCamera.SendMessage("ResetDrag");
                break;
            case InputRecievers.routeManager:
                // Release finishes the RouteManager click and stops the camera's drag.
                _routeManagerTarget.AcceptClickFinish();
                _targetCamera.SendMessage("SetActionToTake", "doNothing");
                _targetCamera.SendMessage("ResetDrag");
                break;
            case InputRecievers.rulesTarget:
                break;
            case InputRecievers.deleteHandler:
                // Delete taps are handled on release, after the press started a possible drag.
                _deleteHandler.AcceptInput(mousePos);
                _targetCamera.SendMessage("SetActionToTake", "doNothing");
                _targetCamera.SendMessage("ResetDrag");
                break;
        }
    }

    /// <summary>
    /// Each guard returns quietly: empty square, non-building occupier, or no
    /// PlayerBuildingControl. An unestablished building tapped while the panels are in their
    /// default state opens the gold-ticket dialog, first advancing the tutorial when it is at step
    /// 8 of sequence 3 or 4.
    /// </summary>
    public void TouchPlayerBuilding(Vector3 mousePos)
    {
        var worldPosition = GridArithmetic.ScreenCoordsToMapCoords(mousePos);

        var griddable = CityGrid.GetInstance().GetOccupier(worldPosition);

        if (griddable == null)
            return;

        if (griddable.GriddableType != "Building")
            return;

        var building = griddable as BuildingGriddable;

        if (building == null)
            return;

        var go = building.BuildTransform.gameObject;

        var controller = go.GetComponent<PlayerBuildingControl>();

        if (controller == null)
            return;

        if (!controller.IsEstablished && GUIPanelManager.IsDefaultPanelState())
        {
            if (GUIPanelManager.GetTutorialSequence() == 3 && GUIPanelManager.GetTutorialStep() == 8)
            {
                // ゴールドチケット係員に質問する
                GUIPanelManager.sInstance.TutorialPanel.Next();
            }
            if (GUIPanelManager.GetTutorialSequence() == 4 && GUIPanelManager.GetTutorialStep() == 8)
            {
                // タウン建設を許可する
                GUIPanelManager.sInstance.TutorialPanel.Next();
            }
            GUIPanelManager.sInstance.GoldTicketDialog.Show(true);
            GUIPanelManager.sInstance.GoldTicketDialog.Callback = (button) =>
            {
                if (button == GUIDialog.GUIDialogButton.Yes)
                {
                    // Re-checked at answer time, since the building may have been established
                    // while the dialog was open; otherwise one GoldTicket is taken and the
                    // building established.
                    if (controller.IsEstablished)
                    {
                        GUIDialog.Show(GameString.GetString("DIALOG_ALREADY_ESTABLISHED"), GUIDialog.GUIDialogButton.OK);
                    }
                    else
                    {
                        // ゴールドチケットを使用して確定
                        ItemController.GetInstance().AddItem("GoldTicket", -1);
                        controller.Established();
                    }
                   
                }
            };
        }
    }

    /// <summary>
    /// Write-only; reads go through the public fields.
    /// </summary>
    public InputRecievers InputReciever
    {
        set
        {
            inputReciever = value;
        }
    }

    public DesiredSelections DesiredSelection
    {
        set
        {
            desiredSelection = value;
        }
    }

    /// <summary>
    /// Returns input to the default receiver and state, and sends doNothing to the camera, rules
    /// target and route manager, also ending any camera build view and follow.
    /// </summary>
    public void SetToDefaultState()
    {
        inputReciever = InputRecievers.defaultState;
        state = GameInputManager2State.nothing;
        _targetCamera.SendMessage("SetActionToTake", "doNothing");
        _targetCamera.SendMessage("UnSetToBuildView");
        _targetCamera.SendMessage("unfollowObject");
        _rulesTarget.SendMessage("SetActionToTake", "doNothing");
        _routeManagerTarget.SendMessage("SetActionToTake", "doNothing");
    }
}
