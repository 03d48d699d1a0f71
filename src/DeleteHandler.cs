/*
 * Handles taps while the game is in a delete mode. A tap first raycasts for a station collider on
 * layer 13 whose parent sits on layer 12, and offers the station for destruction only when no
 * train's path uses a route of any of its exit nodes. Otherwise the grid occupier decides: a
 * building is marked by appending to four parallel lists (highlighted object, grid location, cost,
 * bottom-left square) and a Yes/No dialog follows, while anything else is passed to RouteManager
 * as a track pick. ConfirmDelete clears the marked locations, deducts the summed cost and empties
 * the lists; CancelDelete restores colours and returns input to its default state.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeleteHandler : MonoBehaviour {
    private DeleteMode _mode;

    /// <summary>
    /// Kept index-aligned with gridLocationsToBeCleared and botLeftSquareList; each building mark
    /// appends one entry to each list.
    /// </summary>
    public List<int> costToDeleteList = new List<int>();

    public List<GameObject> gameObjectsHighlighted = new List<GameObject>();
    public List<Vector3> gridLocationsToBeCleared = new List<Vector3>();

    private IGrid _grid;
    private GameObject _rulesTarget;

    /// <summary>
    /// Identifies a marked building by its bottom-left square, so a tap on any of its squares finds
    /// the same mark.
    /// </summary>
    private List<Vector3> botLeftSquareList = new List<Vector3>();

    /// <summary>
    /// The sum of costToDeleteList, set by ConfirmDelete before it deducts it.
    /// </summary>
    private int deletionCost;
    private PlayerFinances playerFinances;

    private GameInputManager2 _gameInputManager;
    private RouteManager routeManagerTarget;
    private SelectionHandler selectionHandler;
    private GameObject _targetCamera;

    /// <summary>
    /// Set in Awake; the dialog callbacks read the lists through it.
    /// </summary>
    public static DeleteHandler sInstance;

	// Use this for initialization
	void Awake () {
        sInstance = this;
        _grid = CityGrid.GetInstance();
        _rulesTarget = GameObject.Find("Level01");
        playerFinances = FindObjectOfType(typeof(PlayerFinances)) as PlayerFinances;
        _gameInputManager = FindObjectOfType(typeof(GameInputManager2)) as GameInputManager2;
        routeManagerTarget = FindObjectOfType(typeof(RouteManager)) as RouteManager;
        selectionHandler = FindObjectOfType(typeof(SelectionHandler)) as SelectionHandler;
        _targetCamera = GameObject.Find("Main Camera");
	}

    public void StartDeleteMode()
    {
        _mode = DeleteMode.Everything;
    }
    
    public void AcceptInput(Vector3 mousePos)
    {
        switch (_mode)
        {
            case DeleteMode.Nothing:
                break;
            case DeleteMode.Everything:
                // Bit 13 only, so the ray hits only colliders on layer 13.
                int layerMask = 1 << 13;
                Ray ray = _targetCamera.camera.ScreenPointToRay(mousePos);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask))
                {
                    GameObject go = hit.collider.gameObject;
                    Transform parent = go.transform.parent;
                    if (parent != null)
                    {
                        GameObject parentGameobject = parent.gameObject;
                        // Only a hit whose parent is on layer 12 is treated as a station; any
                        // other layer-13 hit still ends the tap at the return below without
                        // reaching the grid checks.
                        if (parentGameobject.layer == 12)
                        {
                            Vector3 location = parentGameobject.transform.position;
                            // The station is looked up at the parent's position; with no station
                            // found, the break leaves the mode switch with no dialog.
                            List<IGriddable> selection = selectionHandler.GetSelection(location, DesiredSelections.station);
                            Station station;
                            if (selection != null && selection.Count > 0)
                            {
                                station = selection[0] as Station;
                            }
                            else
                            {
                                break;
                            }
                            // Setting station to null marks it as in use and lets each of the
                            // three loops break out in turn; a null station then skips the delete
                            // dialog.
                            foreach (TrainController trainController in routeManagerTarget.Trains)
                            {
                                foreach (KeyValuePair<StationRailNode, PathData> item in trainController.TrainPathData)
                                {
                                    foreach (StationRailNode node in station.ExitNodes)
                                    {
                                        if (item.Value.Routes.Contains(node.Route))
                                        {
                                            GUIDialog stationOccupied = GUIDialog.Show(GameString.GetString("DIALOG_STATION_OCCUPIED"), GUIDialog.GUIDialogButton.OK);
                                            stationOccupied.Callback = (b) =>
                                            {
                                                if (b == GUIDialog.GUIDialogButton.Yes)
                                                {
                                                }
                                            };
                                            station = null;
                                            break;
                                        }
                                    }
                                    if (station == null)
                                    {
                                        break;
                                    }
                                }
                                if (station == null)
                                {
                                    break;
                                }
                            }

                            if (station == null)
                            {
                                break;
                            }

                            // 「Yes」「No」DIALOG
                            GUIDialog dialog = GUIDialog.Show(GameString.GetString("DIALOG_STATION_DELETE"), GUIDialog.GUIDialogButton.YesNo);
                            // 「Yes」「No」DIALOG
                            dialog.Callback = (b) =>
                            {
                                if (b == GUIDialog.GUIDialogButton.Yes)
                                {
                                    // Runs only after Yes; the captured station is non-null here,
                                    // since null ones left the switch earlier.
                                    _rulesTarget.GetComponent<Level01GlobalRules>().DestroyStation(station);
                                }
                            };
                        }
                    }
                    return;
                }

                // Reached only when the ray hit nothing on layer 13.
                Vector3 worldPosition = GridArithmetic.ScreenCoordsToMapCoords(mousePos);
                IGriddable griddable = _grid.GetOccupier(worldPosition);

                // An empty square starts a camera drag instead; an occupied one blocks the drag so
                // the tap can select it.
                if (griddable == null)
                {
                    _gameInputManager.SendMessage("InitialiseCameraDrag", mousePos);
                    break;
                }
                else
                {
                    _gameInputManager.SendMessage("PreventCameraDrag");
                }
                // Only buildings are handled here; any other occupier goes on to the track lookup
                // after this switch.
                switch (griddable.GriddableType)
                {
                    case "Building":
                        BuildingGriddable building = griddable as BuildingGriddable;
                        Vector3 botLeftSquare = building.BotLeftSquare;
                        GameObject buildingGO = building.BuildTransform.gameObject;
                        // A second tap on a marked building, on any of its squares, removes the
                        // mark: the entries at the mark's index in each list.
                        if (botLeftSquareList.Contains(botLeftSquare))
                        {
                            int markIndex = botLeftSquareList.IndexOf(botLeftSquare);
                            ColorGameObjectDefault(buildingGO);
                            gameObjectsHighlighted.Remove(buildingGO);
                            gridLocationsToBeCleared.RemoveAt(markIndex);
                            costToDeleteList.RemoveAt(markIndex);
                            botLeftSquareList.Remove(botLeftSquare);
                        }
                        else
                        {
                            botLeftSquareList.Add(botLeftSquare);
                            ColorGameObjectYellow(buildingGO);
                            gameObjectsHighlighted.Add(buildingGO);
                            // The grid square stored is the one tapped, which may differ from the
                            // building's bottom-left square.
                            gridLocationsToBeCleared.Add(GridArithmetic.GetGridFromLocation(worldPosition));
                            costToDeleteList.Add(building.CostToDelete);
                            
                            // The prefab name without its (Clone) suffix is looked up as a string
                            // key and filled into the confirm text; the dialog is then moved 200
                            // units up.
                            GUIDialog dialog = GUIDialog.Show(string.Format(GameString.GetString("DELETE_CONFIRM"), GameString.GetString(building.BuildTransform.name.Replace("(Clone)", string.Empty))), GUIDialog.GUIDialogButton.YesNo);
                            dialog.transform.Translate(Vector3.up * 200.0f);
                            dialog.Callback = (button) =>
                            {
                                if (button == GUIDialog.GUIDialogButton.Yes)
                                {
                                    // Yes goes through ConfirmCancelReply(true) to ConfirmDelete,
                                    // which deletes every marked building and any pending
                                    // RouteManager deletions at once, not only this one.
                                    if (sInstance.gridLocationsToBeCleared.Count > 0 || RouteManager.sInstance._deleteStacks.Count > 0)
                                    {
                                        ConfirmCancelReply(true);
                                    }
                                }
                                else
                                {
                                    // No undoes the mark by value in each list, whereas the
                                    // second-tap path above removes by index.
                                    ColorGameObjectDefault(buildingGO);
                                    gameObjectsHighlighted.Remove(buildingGO);
                                    gridLocationsToBeCleared.Remove(GridArithmetic.GetGridFromLocation(worldPosition));
                                    costToDeleteList.Remove(building.CostToDelete);
                                    botLeftSquareList.Remove(botLeftSquare);
                                }
                            };
                            // Returns so the new mark does not also run the track lookup.
                            return;
                        }
                        // This break leaves only the type switch, so after an unmark the tap still
                        // goes on to the track lookup below.
                        break;
                }
                
                // 渡されたマウス側の座標をゲーム空間へ補正後ゲーム空間からの線引きをしている
                Vector3 worldPoint = Utils.ScreenToWorld(mousePos);
                bool acceptClick = false;
                List<IGriddable> tracks = GameInputManager2.sInstance.selectionHandlerTarget.GetSelection(worldPoint, DesiredSelections.track);
                if (tracks != null && tracks.Count > 0)
                {
                    // Tries each track piece under the point until RouteManager accepts one, with
                    // at most 5000 tries.
                    for (int i = 0; i < tracks.Count && acceptClick == false && i < 5000; i++)
                    {
                        acceptClick = RouteManager.sInstance.AcceptClickStart(mousePos, tracks[i], new Vector3(-1.0f, -1.0f, -1.0f));
                        // Shown only when the last candidate fails too and no other message box
                        // is open.
                        if (!acceptClick && i == tracks.Count - 1 && GUIDialog.MessageBoxes.Count == 0)
                        {
                            GUIDialog.Show(GameString.GetString("DIALOG_STATION_OCCUPIED"), GUIDialog.GUIDialogButton.OK);
                        }
                    }
                }

                // With no track accepted, the tap becomes a camera drag, and camDraggingNoOffset
                // stops GameInputManager2 from adding its drag offset to later drag points.
                if (!acceptClick)
                {
                    GameInputManager2.sInstance.InitialiseCameraDrag(mousePos);
                    GameInputManager2.sInstance.camDraggingNoOffset = true;
                }
                else
                {
                    // No drops RouteManager's pending track deletion; Yes confirms it along with
                    // any marked buildings.
                    GUIDialog dialog = GUIDialog.Show(GameString.GetString("DELETE_TRACK_CONFIRM"), GUIDialog.GUIDialogButton.YesNo);
                    dialog.Callback = (button) =>
                    {
                        if (button == GUIDialog.GUIDialogButton.Yes)
                        {
                            if (sInstance.gridLocationsToBeCleared.Count > 0 || RouteManager.sInstance._deleteStacks.Count > 0)
                            {
                                ConfirmCancelReply(true);
                            }
                        }
                        else
                        {
                            RouteManager.sInstance.CancelDelete();
                        }
                    };
                    // Keeps the camera from dragging while the track deletion is pending.
                    _targetCamera.SendMessage("SetActionToTake", "doNothing");
                }
                break;
            // Track and Trains ignore taps here.
            case DeleteMode.Track:
                break;
            case DeleteMode.Trains:
                break;
        }
    }

    public void SetDeleteMode(DeleteMode mode)
    {
        _mode = mode;
    }

    private void ColorGameObjectYellow(GameObject go)
    {
        // The selected-route colour doubles as the mark colour; DontRequireReceiver lets objects
        // without a setMaterialColor handler ignore the message.
        Color newColor = routeManagerTarget.selectedRouteMaterial;
        go.SendMessage("setMaterialColor", newColor, SendMessageOptions.DontRequireReceiver);
    }

    private void ColorGameObjectDefault(GameObject go)
    {
        // Buildings not yet established go back to white instead of the default route colour.
        Color newColor = routeManagerTarget.defaultRouteMaterial;
        PlayerBuildingControl controller = go.GetComponent<PlayerBuildingControl>();
        if (!controller.IsEstablished)
        {
            newColor = Color.white;
        }
        go.SendMessage("setMaterialColor", newColor, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Pops the most recent mark from all four lists, so repeated presses undo marks newest first.
    /// Only Buildings and Stations modes act; Everything mode leaves the marks alone.
    /// </summary>
    public void UndoButtonPressed()
    {
        switch (_mode)
        {
            case DeleteMode.Buildings:
            case DeleteMode.Stations:
                if (gridLocationsToBeCleared.Count > 0)
                {
                    ColorGameObjectDefault(gameObjectsHighlighted[gameObjectsHighlighted.Count - 1]);
                    gameObjectsHighlighted.RemoveAt(gameObjectsHighlighted.Count - 1);
                    gridLocationsToBeCleared.RemoveAt(gridLocationsToBeCleared.Count - 1);
                    costToDeleteList.RemoveAt(costToDeleteList.Count - 1);
                    botLeftSquareList.RemoveAt(botLeftSquareList.Count - 1);
                }
                break;
            case DeleteMode.Track:
                break;
        }
    }

    /// <summary>
    /// deletionCost is the sum of every marked cost: marks costing 100 and 250 give 350, deducted
    /// once after both locations are cleared. In Everything mode RouteManager's pending deletions
    /// are confirmed even with no buildings marked. Every mode ends with empty lists but keeps its
    /// current mode.
    /// </summary>
    public void ConfirmDelete()
    {
        deletionCost = 0;
        foreach (int i in costToDeleteList)
        {
            deletionCost += i;
        }
        switch (_mode)
        {
            case DeleteMode.Buildings:
                if (gridLocationsToBeCleared.Count > 0)
                {
                    foreach (Vector3 location in gridLocationsToBeCleared)
                    {
                        _rulesTarget.SendMessage("ClearGridLocation", location);
                    }
                    playerFinances.DeductFunds(deletionCost);
                }
                break;
            case DeleteMode.Stations:
                if (gridLocationsToBeCleared.Count > 0)
                {
                    foreach (Vector3 location in gridLocationsToBeCleared)
                    {
                        _rulesTarget.SendMessage("ClearGridLocation", location);
                    }
                    playerFinances.DeductFunds(deletionCost);
                }
                break;
            case DeleteMode.Everything:
                if (gridLocationsToBeCleared.Count > 0)
                {
                    foreach (Vector3 location in gridLocationsToBeCleared)
                    {
                        _rulesTarget.SendMessage("ClearGridLocation", location);
                    }
                    playerFinances.DeductFunds(deletionCost);
                }
                RouteManager.sInstance.ConfirmDelete();
                break;
        }
        ClearLists();
    }

    /// <summary>
    /// With nothing marked, Buildings and Stations return at once and keep their mode, while
    /// Everything resets the mode to Nothing but returns before the build view is unset. Otherwise
    /// highlighted objects are recoloured, the lists cleared and input returned to its default
    /// state.
    /// </summary>
    public void CancelDelete()
    {
        switch (_mode)
        {
            case DeleteMode.Buildings:
            case DeleteMode.Stations:
                if (gridLocationsToBeCleared.Count <= 0)
                {
                    return;
                }
                foreach (GameObject go in gameObjectsHighlighted)
                {
                    ColorGameObjectDefault(go);
                }
                break;
            case DeleteMode.Track:
                routeManagerTarget.CancelDelete();
                break;
            case DeleteMode.Trains:
                break;
            case DeleteMode.Everything:
                routeManagerTarget.CancelDelete();
                _gameInputManager.SetToDefaultState();
                if (gridLocationsToBeCleared.Count <= 0)
                {
                    _mode = DeleteMode.Nothing;
                    return;
                }
                else
                {
                    foreach (GameObject go in gameObjectsHighlighted)
                    {
                        ColorGameObjectDefault(go);
                    }
                }
                break;
        }
        ClearLists();
        _mode = DeleteMode.Nothing;
        _gameInputManager.SetToDefaultState();
        _targetCamera.SendMessage("UnSetToBuildView");
    }

    public void CalculateDeletionCosts()
    {
        int cost = 0;
        foreach (int i in costToDeleteList)
        {
            cost += i;
        }

        // Track mode confirms route deletion straight away; every other mode shows a confirm
        // dialog with the summed cost, such as 350 for marks of 100 and 250.
        switch (_mode)
        {
            case DeleteMode.Track:
                routeManagerTarget.ConfirmDelete();
                break;
            default:
            ConfirmCancel.CreateConfirmCancelDialog("Want to delete all buildings?", "Cost to delete: " + cost,
                string.Empty, gameObject);
                break;
        }
    }

    /// <summary>
    /// True deletes all marks through ConfirmDelete; false discards them through CancelDelete.
    /// </summary>
    public void ConfirmCancelReply(bool reply)
    {
        if (reply)
        {
            ConfirmDelete();
        }
        else
        {
            CancelDelete();
        }
    }

    /// <summary>
    /// Clears all four lists together so their indices stay aligned.
    /// </summary>
    private void ClearLists()
    {
        gridLocationsToBeCleared.Clear();
        gameObjectsHighlighted.Clear();
        costToDeleteList.Clear();
        botLeftSquareList.Clear();
    }
}
