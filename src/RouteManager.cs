/*
 * Drives interactive rail building, deletion and train scheduling on the city grid, and finds
 * paths between station platforms over the routes it keeps. A build runs in three calls:
 * AcceptClickStart picks a node and ExtendNode sets a mode flag (extending, splitting or
 * duplicating), AcceptClickDown reshapes the route tail on each drag and redraws it through
 * UpdateTrack, and AcceptClickFinish calls Finalize, which commits the new segment to the grid,
 * the build stack and the purchase list, or destroys it. ConfirmBuild prices the pending nodes and
 * PurchaseResult makes them permanent, while UndoBuild and CancelBuild unwind the build stack.
 * Scheduling collects clicked platforms in a station queue, and a depth-first walk,
 * doesNodeReachStation, decides which platform gizmos show and also gives GetPathFromTo a train's
 * path. Track visuals come from PlaceTrack, which lays section prefabs taken from pools keyed by
 * prefab name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RouteManager : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake, so it holds the RouteManager that woke last; it is null before any Awake has
	/// run.
	/// </summary>
	public static RouteManager sInstance;
	/// <summary>
	/// Tool mode chosen through SetActionToTake. OnNodeSelected dispatches on it, and the
	/// double-track branches of the drag and finalize code run only while it is
	/// beforeDoubleExtending. Raised building has no value of its own: it reuses the plain modes
	/// with _currentHeight set.
	/// </summary>
	private PossibleActions _actionToTake = PossibleActions.doNothing;
	/// <summary>
	/// Every registered route keyed by its Guid; AddRoute overwrites an entry with the same Guid
	/// and RemoveRoute drops it.
	/// </summary>
	private Dictionary<int, IRoute> _routes;
	/// <summary>
	/// Every train made by CreateTrain; OnNodeSelected checks their path data before it lets a
	/// route be marked for deletion.
	/// </summary>
	public List<TrainController> _trains;
	private IGrid _grid;
	private IPlayerFinances _playerFinances;
	public RouteInfo[] RouteSetups;
	/// <summary>
	/// Route being built in the current session, or the route of a node being checked for deletion.
	/// It is cleared when the build stack empties, when DestroyRoute runs, and when RemoveRoute
	/// removes that route.
	/// </summary>
	private IRoute _selectedRoute;
	private IRoute _connectingRoute;
	/// <summary>
	/// Station or track node the drag has snapped onto; set by SnappedToNode and adjusted by
	/// OnConnectingToTrack, then consumed and cleared by FinalizeConnectingToStation or
	/// FinalizeConnectingToTrack.
	/// </summary>
	private IRailNode _connectingNode;
	/// <summary>
	/// Rail of the target pair that the twin route joins in a double-track connection;
	/// OnConnectingToTrack may swap it with _connectingNode so each route meets the rail on its own
	/// side.
	/// </summary>
	private IRailNode _twinConnectingNode;
	/// <summary>
	/// Turning route of the junction made by a split or duplicate drag; AcceptClickDown redraws it
	/// on each drag and AcceptClickFinish commits it.
	/// </summary>
	private IRoute _splitRoute;
	/// <summary>
	/// Set by SplitTrack and cleared at the end of Finalize.
	/// </summary>
	private bool _trackSplit = false;
	/// <summary>
	/// Node the last click landed on. Finalize and the drag handlers compare segments against it
	/// for coloring and twin checks, and Finalize clears it.
	/// </summary>
	private IRailNode _selectedNode;
	/// <summary>
	/// First node selected in a build session, recorded together with _buildStart; set only while
	/// null, and cleared when the build stack empties, on purchase and on cancel.
	/// </summary>
	private IRailNode _starterNode;
	/// <summary>
	/// Node shown in the selected color while a build extends from it; Finalize and PurchaseResult
	/// put it and its twin back to the default color.
	/// </summary>
	private IRailNode _highlightNode;
	/// <summary>
	/// Segment UpdateRouteTrack last redrew; Finalize reuses the field for the segment it commits
	/// or destroys.
	/// </summary>
	private IRailNode _updateNode;
	/// <summary>
	/// Last station in the schedule queue; updateStationGizmos computes reachability from it.
	/// </summary>
	private StationRailNode _selectedStation;
	/// <summary>
	/// One gizmo per station rail passed to addStationNodeGizmo; each gizmo's GizmoControl target
	/// is that rail.
	/// </summary>
	public List<GameObject> _stationGizmos;
	private TrainController _selectedTrain;
	/// <summary>
	/// Ordered platforms for the train being scheduled; OnStationSelected toggles entries and
	/// records each change on _scheduleStack.
	/// </summary>
	private List<StationRailNode> _currentStationQueue;
	/// <summary>
	/// Object under the mouse during the current drag, read by SnappedToNode and cleared by
	/// Finalize.
	/// </summary>
	private IGriddable _selectedGriddable;
	/// <summary>
	/// Stations keyed by Name; AddStation overwrites an entry with the same name.
	/// </summary>
	public Dictionary<string, Station> _stations;
	/// <summary>
	/// Segments committed in this session, newest on top. A double-track pair is pushed once, by
	/// its primary rail, and the undo and cancel code destroy the Twin alongside it.
	/// </summary>
	private Stack<IRailNode> _buildStack;
	private Stack<IRailNode> _deleteStack;
	/// <summary>
	/// Nodes marked for deletion in beforeDestroying mode, in marking order; DeleteResult destroys
	/// them and CancelDelete only restores their color.
	/// </summary>
	public List<IRailNode> _deleteStacks;
	/// <summary>
	/// Undo records for schedule queue edits, popped by UndoTrainBuild.
	/// </summary>
	private Stack<ScheduleAction> _scheduleStack;
	/// <summary>
	/// Point that drag measurements start from; OnExtendingNode moves it to the tail after each
	/// stretch, and the turn code measures from the start of the extension instead.
	/// </summary>
	private Vector3 _extendingFrom;
	private Vector3 _worldMousePosition;
	private Vector3 _gridPosition;
	private Vector3 _clickedSquare;
	private Vector3 _twinJunctionPoint;
	private Vector3 _connectPoint;
	/// <summary>
	/// Where the current straight extension began; turns and connection curves are rebuilt from
	/// here through RevertToLinearAt.
	/// </summary>
	private Vector3 _extensionStart;
	/// <summary>
	/// Extension start of the session's first node; RevertToLinear sets FirstExtend again when a
	/// route is reverted back to this point.
	/// </summary>
	private Vector3 _buildStart;
	/// <summary>
	/// Twin route's counterpart of _extensionStart, read only in double-track mode.
	/// </summary>
	private Vector3 _twinExtensionStart;
	[SerializeField]
	public float surfaceHeight;
	/// <summary>
	/// Distance threshold against a segment's end: ExtendNode compares the click point with it, and
	/// OnConnectingToTrack joins end to end only within it.
	/// </summary>
	[SerializeField]
	public float splitDistance = 70f;
	/// <summary>
	/// ExtendNode starts a duplicate only when the click is at least this far from the end of a
	/// single-track final segment.
	/// </summary>
	[SerializeField]
	public float duplicateDistance = 60f;
	[SerializeField]
	public float maximumCurveAngle = 180f;
	[SerializeField]
	public float minimumTransitionLength = 60f;
	/// <summary>
	/// Bones per ordinary track section prefab; PlaceTrack divides by this count minus one to space
	/// them, so it must be at least 2.
	/// </summary>
	[SerializeField]
	public int trackSectionBoneCount;
	/// <summary>
	/// Nominal section length: PlaceTrack rounds a segment's length to a whole number of sections
	/// of this size, junction pieces take it as their length, and CrossJunction spaces its two
	/// junction pairs by it.
	/// </summary>
	[SerializeField]
	public float trackSectionLength;
	[SerializeField]
	public float trackSideExpansion = 5f;
	[SerializeField]
	public int trackSideExpansionCount = 2;
	[SerializeField]
	public int linearHistoryLength = 5;
	[SerializeField]
	public float trackSectionWidth;
	/// <summary>
	/// Distance between the two rails of a double track; GetTwinPoint offsets by it and PlaceTrack
	/// draws double pieces offset by half of it.
	/// </summary>
	[SerializeField]
	public float routeSpacing;
	[SerializeField]
	public float pillarDistance;
	/// <summary>
	/// Track prefabs. Awake registers a pool for each under its prefab name, and sections
	/// instantiated by PlaceTrack are given that name, the key of their pool.
	/// </summary>
	[SerializeField]
	public GameObject trackSection;
	[SerializeField]
	public GameObject doubleTrackSection;
	[SerializeField]
	public GameObject raisedTrackSection;
	[SerializeField]
	public GameObject raisedDoubleTrackSection;
	[SerializeField]
	public GameObject junctionLeftTrackSection;
	[SerializeField]
	public GameObject junctionRightTrackSection;
	[SerializeField]
	public GameObject doubleJunctionLeftTrackSection;
	[SerializeField]
	public GameObject doubleJunctionRightTrackSection;
	[SerializeField]
	public GameObject crossJunctionTrackSection;
	[SerializeField]
	public GameObject raisedJunctionLeftTrackSection;
	[SerializeField]
	public GameObject raisedJunctionRightTrackSection;
	[SerializeField]
	public GameObject raisedDoubleJunctionLeftTrackSection;
	[SerializeField]
	public GameObject raisedDoubleJunctionRightTrackSection;
	[SerializeField]
	public GameObject raisedCrossJunctionTrackSection;
	[SerializeField]
	public GameObject bridgeTrackSection;
	[SerializeField]
	public GameObject doubleBridgeTrackSection;
	[SerializeField]
	public GameObject tunnelTrackSection;
	/// <summary>
	/// Colors applied with SetTrackMaterial: selected for the node a build starts from, occupying
	/// for a pending valid segment, non-occupying for an invalid segment or a node marked for
	/// deletion, default otherwise.
	/// </summary>
	[SerializeField]
	public Color selectedRouteMaterial;
	[SerializeField]
	public Color defaultRouteMaterial;
	[SerializeField]
	public Color occupyingRouteMaterial;
	[SerializeField]
	public Color nonOccupyingRouteMaterial;
	/// <summary>
	/// Degrees. A drag bends into a turn only when it leans more than this from the track, and
	/// GetArc refuses arcs that turn less than it.
	/// </summary>
	[SerializeField]
	public int angleThreshold;
	[SerializeField]
	public int arcDistanceMax;
	/// <summary>
	/// Height SetActionToTake assigns to _currentHeight for the raised build modes.
	/// </summary>
	[SerializeField]
	public float raisedHeight;
	
	/// <summary>
	/// Segments and their twins waiting for purchase; AddPurchaseNode keeps each once, and
	/// ConfirmBuild prices exactly this list.
	/// </summary>
	public List<IRailNode> _purchasedNodes;
	private Stack<GameObject> _trackCache;
	private Stack<GameObject> _doubleTrackCache;
	private Stack<GameObject> _raisedTrackCache;
	private Stack<GameObject> _doubleRaisedTrackCache;
	private Stack<GameObject> _junctionLeftTrackCache;
	private Stack<GameObject> _junctionRightTrackCache;
	private Stack<GameObject> _doubleJunctionLeftTrackCache;
	private Stack<GameObject> _doubleJunctionRightTrackCache;
	private Stack<GameObject> _crossJunctionTrackCache;
	private Stack<GameObject> _raisedJunctionLeftTrackCache;
	private Stack<GameObject> _raisedJunctionRightTrackCache;
	private Stack<GameObject> _raisedDoubleJunctionLeftTrackCache;
	private Stack<GameObject> _raisedDoubleJunctionRightTrackCache;
	private Stack<GameObject> _raisedCrossJunctionLeftTrackCache;
	private Stack<GameObject> _bridgeTrackCache;
	private Stack<GameObject> _doubleBridgeTrackCache;
	/// <summary>
	/// Pools of drawn-but-idle sections keyed by prefab name; filled in Awake, read by PlaceTrack
	/// and exposed through GetTrackStack.
	/// </summary>
	private Dictionary<string, Stack<GameObject>> _trackStacks;
	/// <summary>
	/// Drag mode flags. AcceptClickDown acts on the first set one in the order extending, turning,
	/// duplicating, splitting, and Finalize clears them.
	/// </summary>
	private bool _nowExtending;
	private bool _nowDuplicating;
	private bool _nowTurning;
	/// <summary>
	/// True until the first turn of a drag has replaced the straight preview, so OnTurningNode
	/// reverts to the extension start only once per turn.
	/// </summary>
	private bool _firstTurn;
	private bool _nowSplitting;
	private bool _nowConnectingToStation;
	private bool _nowConnectingToTrack;
	/// <summary>
	/// Marks that the junction for the current action already exists: set by OnSplittingNode after
	/// its first split, and by JoinRouteToRoute when the target starts at a loose EndToEnd
	/// junction.
	/// </summary>
	private bool _junctionCreated;
	private bool tutorialMode = false;
	/// <summary>
	/// Junction type to create on release, written by JoinRouteToRoute and CurveRouteTowardsRoute
	/// and read by FinalizeConnectingToTrack.
	/// </summary>
	private JunctionType _currentJunctionType;
	private GameObject tutorialHandler;
	/// <summary>
	/// Raised height given to new extensions and turns: 0 for ground track, raisedHeight for the
	/// raised modes.
	/// </summary>
	private float _currentHeight = 0f;
	private GameObject _alertGroup;
	/// <summary>
	/// Counter for train names; incremented before use, so the first train is named Train 1.
	/// </summary>
	private int _trainId = 0;
	private List<Vector3> _updatedPoints;
	/// <summary>
	/// Station rail to the name of the train holding it. RemoveTrainStationNode releases every
	/// entry of a destroyed train, and the scheduling code treats a rail held under another name as
	/// taken.
	/// </summary>
	public Dictionary<StationRailNode,String> _UsingStationRails;
	public GameObject TrainStationGizmoPrefab;
	
	/// <summary>
	/// Gizmos recorded as the shown schedule when updateStationGizmos last ran with setcurrent;
	/// ManageResult compares the current selection against it.
	/// </summary>
	private List<GameObject> currentPoint = new List<GameObject>();
	
	/// <summary>
	/// Validity of the last drag preview, written by UpdateTrack and read by the tutorial check in
	/// AcceptClickFinish.
	/// </summary>
	public bool LastIsValid = false;
	
	/**
	 * Class constructor only initializes members.
	 */
	public RouteManager()
	{
		// Collections that need no scene data start here; the track pools, station maps and
		// _UsingStationRails are created in Awake, which also fills _trackStacks once the prefab
		// fields are set.
		_routes = new Dictionary<int, IRoute>();
		_trains = new List<TrainController> ();
		_stationGizmos = new List<GameObject>();
		_purchasedNodes = new List<IRailNode>();
		_buildStack = new Stack<IRailNode>();
		_deleteStack = new Stack<IRailNode>();
		_deleteStacks = new List<IRailNode>();
		_scheduleStack = new Stack<ScheduleAction>();
		_trackStacks = new Dictionary<string, Stack<GameObject>>();
		_selectedRoute = null;
		_selectedNode = null;
		_selectedStation = null;
		_selectedGriddable = null;
		_starterNode = null;
	}
	
	//Given a station return any other station link using the same node.
	public bool IsOtherTrainUsingStation(StationRailNode iNode,string iTrainName)
	{
		// True when either this platform rail or its Opposite is held under a different train
		// name; rails held under iTrainName itself do not count.
		if(IsOtherTrainUsingRail(iNode,iTrainName))
			return true;
		
		//check the other opposite rail to
		if(IsOtherTrainUsingRail(iNode.Opposite,iTrainName))
			return true;
		
		return false;
	}
	
	public bool IsOtherTrainUsingRail(StationRailNode iNode,string iTrainName)
	{
		// A null name means no train holds the rail.
		string  using_train_name = GetStationRailUsingTrainName(iNode);
		return using_train_name != null && using_train_name != iTrainName;
	}
	
	/// <summary>
	/// Returns the holding train's name, or null when the rail has no entry in _UsingStationRails.
	/// </summary>
	public string  GetStationRailUsingTrainName(StationRailNode iNode)
	{
		if(_UsingStationRails.ContainsKey(iNode))
			return _UsingStationRails[iNode];
		else 
			return null;
	}
	
	// When a train is destroyed it releases the station
	public void RemoveTrainStationNode(TrainController train)
	{
		// Entries are matched by the train's name.
		string train_name = train.name;
		
		// Keys are gathered first because removing from the dictionary while enumerating it would
		// throw.
		List<StationRailNode> nodes_to_be_release = new List<StationRailNode>();
		
		foreach(var item in _UsingStationRails)
		{
			if( item.Value == train_name)
			{
				nodes_to_be_release.Add(item.Key);
			}
		}
		
		foreach(var node in nodes_to_be_release)
		{
			// Each rail is freed for this train before its entry is dropped.
			node.Free(train);
			_UsingStationRails.Remove(node);
		}
	}
	
	
	/// <summary>
	/// Maps a UI action string to a mode. Raised variants reuse the plain modes with _currentHeight
	/// set to raisedHeight, modes that do not build keep the height as it was, and an unknown
	/// string leaves the mode unchanged. The refresh passes true, which clears currentPoint first
	/// so the shown schedule is recorded again.
	/// </summary>
	public void SetActionToTake(string actionString)
	{
		switch(actionString)
		{
		case "beforeExtending": 
			_actionToTake = PossibleActions.beforeExtending; _currentHeight = 0f; break;
		case "beforeDoubleExtending": 
			_actionToTake = PossibleActions.beforeDoubleExtending; _currentHeight = 0f; break;
		case "beforeRaisedExtending": 
			_actionToTake = PossibleActions.beforeExtending; _currentHeight = raisedHeight; break;
		case "beforeRaisedDoubleExtending": 
			_actionToTake = PossibleActions.beforeDoubleExtending; _currentHeight = raisedHeight; break;
		case "beforeDestroying": 
			_actionToTake = PossibleActions.beforeDestroying; break;
		case "beforeScheduling":
			_actionToTake = PossibleActions.beforeScheduling; break;
		case "beforeCrossJunction":
			_actionToTake = PossibleActions.beforeCrossJunction; break;
		case "clickTest":
			_actionToTake = PossibleActions.clickTest; break;
		case "doNothing":
			_actionToTake = PossibleActions.doNothing; break;
		default:
			break;
		}
		updateStationGizmos(true);
	}
	
	/// <summary>
	/// Same mapping as SetActionToTake, but the refresh keeps currentPoint, so gizmos recorded
	/// earlier stay recorded.
	/// </summary>
	public void SetActionToTake2(string actionString)
	{
		switch(actionString)
		{
		case "beforeExtending": 
			_actionToTake = PossibleActions.beforeExtending; _currentHeight = 0f; break;
		case "beforeDoubleExtending": 
			_actionToTake = PossibleActions.beforeDoubleExtending; _currentHeight = 0f; break;
		case "beforeRaisedExtending": 
			_actionToTake = PossibleActions.beforeExtending; _currentHeight = raisedHeight; break;
		case "beforeRaisedDoubleExtending": 
			_actionToTake = PossibleActions.beforeDoubleExtending; _currentHeight = raisedHeight; break;
		case "beforeDestroying": 
			_actionToTake = PossibleActions.beforeDestroying; break;
		case "beforeScheduling":
			_actionToTake = PossibleActions.beforeScheduling; break;
		case "beforeCrossJunction":
			_actionToTake = PossibleActions.beforeCrossJunction; break;
		case "clickTest":
			_actionToTake = PossibleActions.clickTest; break;
		case "doNothing":
			_actionToTake = PossibleActions.doNothing; break;
		default:
			break;
		}
		updateStationGizmos();
	}
	
	
	/// <summary>
	/// Drops the train and station selection and the recorded gizmos; the station queue itself is
	/// kept.
	/// </summary>
	public void ClearSelectedTrain()
	{
		_selectedTrain = null;
		_selectedStation = null;
		currentPoint.Clear ();
	}
	
	/// <summary>
	/// Train type for new trains; types 9 and 10 count as resource trains when updateStationGizmos
	/// decides which platforms apply.
	/// </summary>
	public int _currentCreateTrainType = 1;
	public int _currentCreatTrainLength = 2; 
	
	public void SetTrainCreateType(int type)
	{
		_currentCreateTrainType = type;
	}
	
	public void SetTrainCreateLength(int length)
	{
		_currentCreatTrainLength = length;
	}
	
	/// <summary>
	/// Registers the singleton, gets the grid, creates one pool per track prefab keyed by the
	/// prefab's name, and finds the scene objects PlayerFinances and TutorialHandler by name. Two
	/// prefabs with the same name would share the pool registered last.
	/// </summary>
	private void Awake()
	{
		sInstance = this;
		_grid = CityGrid.GetInstance();
		_trackCache = new Stack<GameObject>();
		_doubleTrackCache = new Stack<GameObject>();
		_raisedTrackCache = new Stack<GameObject>();
		_doubleRaisedTrackCache = new Stack<GameObject>();
		_junctionLeftTrackCache = new Stack<GameObject>();
		_junctionRightTrackCache = new Stack<GameObject>();
		_doubleJunctionLeftTrackCache = new Stack<GameObject>();
		_doubleJunctionRightTrackCache = new Stack<GameObject>();
		_crossJunctionTrackCache = new Stack<GameObject>();
		_bridgeTrackCache = new Stack<GameObject>();
		_doubleBridgeTrackCache = new Stack<GameObject>();
		_raisedJunctionLeftTrackCache = new Stack<GameObject>();
		_raisedJunctionRightTrackCache = new Stack<GameObject>();
		_raisedDoubleJunctionLeftTrackCache = new Stack<GameObject>();
		_raisedDoubleJunctionRightTrackCache = new Stack<GameObject>();
		_raisedCrossJunctionLeftTrackCache = new Stack<GameObject>();
		_trackStacks[trackSection.name] = _trackCache;
		_trackStacks[bridgeTrackSection.name] = _bridgeTrackCache;
		_trackStacks[doubleTrackSection.name] = _doubleTrackCache;
		_trackStacks[raisedTrackSection.name] = _raisedTrackCache;
		_trackStacks[raisedDoubleTrackSection.name] = _doubleRaisedTrackCache;
		_trackStacks[junctionLeftTrackSection.name] = _junctionLeftTrackCache;
		_trackStacks[junctionRightTrackSection.name] = _junctionRightTrackCache;
		_trackStacks[doubleJunctionLeftTrackSection.name] = _doubleJunctionLeftTrackCache;
		_trackStacks[doubleJunctionRightTrackSection.name] = _doubleJunctionRightTrackCache;
		_trackStacks[crossJunctionTrackSection.name] = _crossJunctionTrackCache;
		_trackStacks[raisedJunctionLeftTrackSection.name] = _raisedJunctionLeftTrackCache;
		_trackStacks[raisedJunctionRightTrackSection.name] = _raisedJunctionRightTrackCache;
		_trackStacks[raisedDoubleJunctionLeftTrackSection.name] = _raisedDoubleJunctionLeftTrackCache;
		_trackStacks[raisedDoubleJunctionRightTrackSection.name] = _raisedDoubleJunctionRightTrackCache;
		_trackStacks[raisedCrossJunctionTrackSection.name] = _raisedCrossJunctionLeftTrackCache;
		_trackStacks[doubleBridgeTrackSection.name] = _doubleBridgeTrackCache;
		_currentStationQueue = new List<StationRailNode>();
		_stations = new Dictionary<string, Station>();
		// GameObject.Find returns null when no object has this name, and calling GetComponent on
		// that would throw.
		GameObject playerFinances = GameObject.Find("PlayerFinances");
		_playerFinances = playerFinances.GetComponent<PlayerFinances>();
		tutorialHandler = GameObject.Find ("TutorialHandler");
		
		_UsingStationRails = new Dictionary<StationRailNode, String>();
	}
	
	private void Alert(string headline, string body, string otherBody)
	{
		AlertDialog.CreateAlertDialog(headline, body, otherBody, this.gameObject, 0);
	}
	
	public void SetTutorialMode(bool setTo) {
		tutorialMode = setTo;
	}
	
	/// <summary>
	/// Takes ref because it replaces the caller's dictionary with one holding an empty entry for
	/// each of the four track types DetermineTrackType can return.
	/// </summary>
	private void InitPurchaseInfo(ref Dictionary<TrackType, TrackPurchaseInfo> purchaseInfo)
	{
		purchaseInfo = new Dictionary<TrackType, TrackPurchaseInfo>();
		purchaseInfo[TrackType.singleTrack] = new TrackPurchaseInfo();
		purchaseInfo[TrackType.singleTrack].points = new List<Vector3>();
		purchaseInfo[TrackType.doubleTrack] = new TrackPurchaseInfo();
		purchaseInfo[TrackType.doubleTrack].points = new List<Vector3>();
		purchaseInfo[TrackType.singleRaisedTrack] = new TrackPurchaseInfo();
		purchaseInfo[TrackType.singleRaisedTrack].points = new List<Vector3>();
		purchaseInfo[TrackType.doubleRaisedTrack] = new TrackPurchaseInfo();
		purchaseInfo[TrackType.doubleRaisedTrack].points = new List<Vector3>();
		ResetPurchaseInfo(ref purchaseInfo);
	}
	
	/// <summary>
	/// Zeroes each length and empties each point list in place; the entries themselves stay.
	/// </summary>
	private void ResetPurchaseInfo(ref Dictionary<TrackType, TrackPurchaseInfo> purchaseInfo)
	{
		foreach (KeyValuePair<TrackType, TrackPurchaseInfo> pair in purchaseInfo)
		{
			pair.Value.length = 0f;
			pair.Value.points.Clear();
		}
	}
	
	/// <summary>
	/// Throws KeyNotFoundException for a name that AddStation never registered.
	/// </summary>
	public Station GetStation(string name)
	{
		return _stations[name];
	}
	
	/// <summary>
	/// Places a clickable gizmo above a station rail: a quarter of the rail's length back from its
	/// Position against Direction, then gizmoOffset scaled by 5, lifted 5 units. For Length 40 the
	/// anchor sits 10 units back. The argument must be a StationRailNode, as the cast below
	/// requires.
	/// </summary>
	public void addStationNodeGizmo (IRailNode station, Vector3 gizmoOffset)
	{
		// The anchor starts at the ground height under the station.
		Vector3 stationPoint = GridArithmetic.GetMapHeightAtLocation(station.Position);
		stationPoint -= station.Direction * (station.Length / 4);
		Vector3 gizmoPosition = stationPoint + gizmoOffset * 5.0f;
		gizmoPosition.y += 5f;
		GameObject gizmo = (GameObject)GameObject.Instantiate(TrainStationGizmoPrefab, 
		                                                      gizmoPosition, 
		                                                      Quaternion.identity);
		gizmo.GetComponent<GizmoControl>().SetTarget(station);
		// LookAt followed by Rotate(-90, 90, 0) turns the prefab to face the anchor; PlaceTrack
		// aims track bones with the same pair of calls.
		gizmo.transform.LookAt(stationPoint, Vector3.up);
		gizmo.transform.Rotate(-90, 90, 0);
		_stationGizmos.Add(gizmo);
		((StationRailNode)station).GizmoObject = gizmo;
		// Refreshes all gizmos so the new one takes the visibility of the current mode.
		updateStationGizmos();
	}
	
	public void unselectAllStationGizmos()
	{
		foreach(GameObject obj in _stationGizmos)
		{
			obj.GetComponent<GizmoControl>().SetUnSelected();
		}
	}
	
	public void updateStationGizmos()
	{
		updateStationGizmos(false);
	}
	
	/// <summary>
	/// Resets every gizmo to active and unselected, then in scheduling mode shows queued, reachable
	/// or free platforms and hides the rest; in any other mode every gizmo is turned off and
	/// hidden. With setcurrent the queued gizmos are recorded in currentPoint afresh.
	/// </summary>
	public void updateStationGizmos(bool setcurrent)
	{
		foreach(GameObject obj in _stationGizmos)
		{
			obj.SetActiveRecursively(true);
			obj.GetComponent<GizmoControl>().SetUnSelected();
		}
		
		if(setcurrent)
		{
			currentPoint.Clear ();
		}
		
		// A selected train decides both whether resource stations apply and the name held rails
		// are checked against; with none, the type chosen for a new train decides and the name is
		// the placeholder new train.
		bool clickingOnResourceStation;
		string iTrainName = "new train";
		if (_selectedTrain != null) {
			clickingOnResourceStation = _selectedTrain.IsResourceTrain();
			iTrainName = _selectedTrain.name; //for checking if some other train is using a rail node
		} else {
			clickingOnResourceStation = _currentCreateTrainType == 9 ||
				_currentCreateTrainType == 10;
		}
		
		if(_actionToTake == PossibleActions.beforeScheduling)
		{
			if(_selectedStation != null)
			{
				List<StationRailNode> reachableStations;
				
				// With two or more stations queued, reachability is searched from the Opposite
				// rail of the last one; with one, from that rail itself.
				if(_currentStationQueue.Count >= 2)//>1
				{
					reachableStations = GetConnectedPlatforms(_selectedStation.Opposite, clickingOnResourceStation, iTrainName);
				}
				else//==1
				{
					reachableStations = GetConnectedPlatforms (_selectedStation, clickingOnResourceStation, iTrainName);
				}

				foreach(GameObject obj in _stationGizmos)
				{
					StationRailNode node = (StationRailNode)obj.GetComponent<GizmoControl>().GetTarget();
					
					// Queued platforms are shown selected with their 1-based queue position from
					// LastIndexOf, and only the last-selected one gets the current flag. For queue
					// [A, B] the gizmo of B shows 2.
					if(_currentStationQueue.Contains(node))
					{
						if(node == _selectedStation)
						{
							obj.SetActiveRecursively(true);
							node.GizmoObject.GetComponent<GizmoControl>().SetSelected(_currentStationQueue.LastIndexOf(node) + 1, true);
							if(setcurrent)
							{
								currentPoint.Add(obj);
							}
						}
						else 
						{
							obj.SetActiveRecursively(true);
							node.GizmoObject.GetComponent<GizmoControl>().SetSelected(_currentStationQueue.LastIndexOf(node) + 1, false);
							if(setcurrent)
							{
								currentPoint.Add(obj);
							}
						}
					}
					else if(reachableStations.Contains(node))
					{
						// Reachable platforms not yet queued are shown plain.
						obj.SetActiveRecursively(true);
						obj.GetComponent<GizmoControl>().SetUnSelected();
					}
					else
					{
						// Anything neither queued nor reachable is hidden.
						obj.GetComponent<GizmoControl>().turnOff();
						obj.SetActiveRecursively(false);
					}
				}
			}
			else 
			{
				// Before any station is queued, the shown gizmos are the recorded ones plus
				// platforms no train holds that suit the train type, with resource stations only
				// for resource trains.
				foreach(GameObject obj in _stationGizmos)
				{
					StationRailNode node = (StationRailNode)obj.GetComponent<GizmoControl>().GetTarget();
					if(currentPoint.Contains (obj) || (!_UsingStationRails.ContainsKey(node) && (clickingOnResourceStation || !node.Station.IsResourceStation())))
					{
						obj.SetActiveRecursively(true);
						obj.GetComponent<GizmoControl>().SetUnSelected();
					}
					else 
					{
						obj.GetComponent<GizmoControl>().turnOff();
						obj.SetActiveRecursively(false);
					}
				}
			}
			
			// This pass runs last and overrides the ones above: a platform whose route is missing,
			// or does not both start and end at a station rail, is hidden.
			foreach(GameObject obj in _stationGizmos)
			{
				GizmoControl ctrl = obj.GetComponent<GizmoControl>();
				StationRailNode node = (StationRailNode)ctrl.GetTarget();
				if(node.Route == null || !(node.Route.FirstNode.Value is StationRailNode) || !(node.Route.LastNode.Value is StationRailNode))
				{
					obj.SetActiveRecursively(false);
				}
			}
		}
		else
		{
			foreach(GameObject obj in _stationGizmos)
			{
				obj.GetComponent<GizmoControl>().turnOff();
				obj.SetActiveRecursively(false);
			}
		}
	}
	
	/// <summary>
	/// Casts a ray from the mouse against gizmo colliders only, up to 10000 units; a hit gizmo gets
	/// a Pulse message and its target is returned in a list of one, otherwise the list is empty.
	/// </summary>
	public List<IGriddable> checkStationGizmos()
	{
		int layermask = 1 << 14;//(1<< Layer number) you can have 32 layers and this is how to create the mask.
		Ray pickRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hitInfo;
		
		List<IGriddable> result = new List<IGriddable> ();
		if (Physics.Raycast(pickRay,out hitInfo, 10000f ,layermask))
		{
			// The message goes to the hit collider's root object, which holds the GizmoControl
			// read below.
			hitInfo.transform.root.gameObject.SendMessage("Pulse");
			result.Add (hitInfo.transform.root.gameObject.GetComponent<GizmoControl>().GetTarget()); 
		}
		
		return result;
	}
	
	/// <summary>
	/// Returns the live dictionary, so changes made through it change the manager's routes.
	/// </summary>
	public Dictionary<int, IRoute> Routes
	{
		get {return _routes;}
	}
	
	public List<TrainController> Trains
	{
		get{return _trains;}
	}
	
	/// <summary>
	/// Starts a build or deletion click. The mouse point comes from Utils.ScreenToWorld with its
	/// height set to 0, unless worldPosition holds something other than the sentinel (-1,-1,-1),
	/// which is then used as given. Any griddable that is not a rail node returns false so the
	/// caller can handle it.
	/// </summary>
	public bool AcceptClickStart(Vector3 mousePosition, IGriddable selectedGriddable, Vector3 worldPosition)
	{
		//what part of the game world did i click on?
		_worldMousePosition = Utils.ScreenToWorld(mousePosition);
		_worldMousePosition.y = 0.0f;
		
		// calculate the world position by simple raycasting instead of using the complicated code above
		if (worldPosition != new Vector3 (-1f, -1f, -1f)) {
			_worldMousePosition = worldPosition;
		}
		
		//if I click on a track, extend it
		//Note: can't build on a track that's not the last extension of a route
		IGriddable node = selectedGriddable;
		if (node != null) {
			if(node.GriddableType == "RouteNode")
			{
				IRailNode railNode = (IRailNode)node;
				// A refused rail is retried through its Twin, so a click on either rail of a
				// double pair can reach the rail that belongs to the current build.
				bool rval = OnNodeSelected(railNode);
				if (!rval)
				{
					if (railNode.Twin != null)
					{
						rval = OnNodeSelected (railNode.Twin);
					}
				}
				return rval;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Runs on every drag step: it records the world point and the hovered object for
	/// SnappedToNode, lets the active mode reshape the route tail, and redraws when the handler
	/// reports a change. Duplicating has no handler and redraws its turning route each time. Always
	/// returns true.
	/// </summary>
	public bool AcceptClickDown(Vector3 mousePosition, IGriddable selectedGriddable, Vector3 worldPosition)
	{
		//what part of the game world did i click on?
		_worldMousePosition = Utils.ScreenToWorld(mousePosition);
		
		// calculate the world position by simple raycasting instead of using the complicated code above
		if (worldPosition != new Vector3 (-1f, -1f, -1f)) {
			_worldMousePosition = worldPosition;
		}
		
		// The height is flattened after any override, so the dot products in the drag handlers
		// work in the ground plane.
		_worldMousePosition.y = 0.0f;
		_selectedGriddable = selectedGriddable;
		//if I click on a track, extend it
		//Note: can't build on a track that's not the last extension of a route
		if (this._nowExtending)
		{
			if (this.OnExtendingNode())
			{
				this.UpdateTrack(this._selectedRoute);
			}
		}
		else if (this._nowTurning)
		{
			if (this.OnTurningNode())
			{
				this.UpdateTrack(this._selectedRoute);
			}
		}
		else if (this._nowDuplicating)
		{
			this.UpdateTrack(_splitRoute);
		}
		else if (this._nowSplitting)
		{
			if (this.OnSplittingNode())
			{
				this.UpdateTrack(_splitRoute);
			}
		}
		return true;
	}
	
	/// <summary>
	/// Ends a drag. An open connection is closed first, so the target node is part of the route
	/// before Finalize commits the segment leading to it. Always returns true.
	/// </summary>
	public bool AcceptClickFinish ()
	{
		if (this._nowConnectingToStation)
		{
			if (tutorialMode) {
				tutorialHandler.SendMessage("LayTrackTutorialConnectedTwoStations");
			}
			FinalizeConnectingToStation(_selectedRoute);
			
			// if last node of the tutorial is valid, proceed to next tutorial page
			Finalize(_selectedRoute);
			// Tutorial sequence 1, step 9 advances only when every node of the new route is valid
			// and off buildings and the last preview was valid. _selectedRoute is checked because
			// Finalize may already have cleared it.
			if(GUIPanelManager.GetTutorialSequence() == 1 && GUIPanelManager.GetTutorialStep()==9 
				&& _selectedRoute != null)
			{
				bool check = true;
				foreach (IRailNode iRailNode in _selectedRoute.Nodes)
				{
					if (iRailNode != null) {
						if (iRailNode.IsValid() && CheckBuilding (iRailNode)) {
							continue;
						} else {
							check = false;
							break;
						}
					}
				}
				
				if(LastIsValid == false)
					check = false;
					
				if (check == true)
				{
					GUIPanelManager.sInstance.TutorialPanel.Next();
				}
			}
		}
		else if (this._nowConnectingToTrack)
		{
			FinalizeConnectingToTrack(_selectedRoute);
			Finalize(_selectedRoute);
		}
		else if (this._nowExtending || this._nowTurning)
		{
			Finalize(_selectedRoute);
		}
		else if (_nowSplitting)
		{
			// A press that never bent off the track made no junction and leaves nothing to commit.
			if (_junctionCreated)
			{
				Finalize(_splitRoute);
			}
			_nowSplitting = false;
		}
		return true;
	}
	
	/// <summary>
	/// Redraws the segment at the route's tail and colors it by whether it can be placed: free
	/// cells, IsValid and no building under it. The result lands in LastIsValid, which the checks
	/// below may lower.
	/// </summary>
	private void UpdateTrack(IRoute route)
	{
		IRailNode second = UpdateRouteTrack(route);
		
		if (second != null)
		{
			if (second.CanOccupy && second.IsValid() && CheckBuilding(second))
			{
				second.SetTrackMaterial(occupyingRouteMaterial);
				LastIsValid = true;
			}
			else
			{
				second.SetTrackMaterial(nonOccupyingRouteMaterial);
				LastIsValid = false;
			}
		}
		
		// A route holding only its start station and one segment may not leave the station with a
		// turn or curve, unless that curve is the one joining another station.
		if (_selectedRoute.Nodes.Count == 2 && route.FirstNode.Value.Type == "Station" && second.Type != "Linear"
		    && ! _nowConnectingToStation)
		{
			second.SetTrackMaterial(nonOccupyingRouteMaterial);
			second.CanOccupy = false;
			LastIsValid = false;
		}
		
		// In double mode the twin's segment is redrawn too, and the pair shows valid only when
		// both rails are; one bad rail paints both.
		if (_actionToTake == PossibleActions.beforeDoubleExtending && route.Twin != null)
		{
			IRailNode twinSecond = UpdateRouteTrack(route.Twin);
			if (twinSecond != null)
			{
				if (twinSecond.CanOccupy && second.CanOccupy && twinSecond.IsValid() && second.IsValid())
				{
					twinSecond.SetTrackMaterial(occupyingRouteMaterial);
					LastIsValid = true;
				}
				else
				{
					twinSecond.SetTrackMaterial(nonOccupyingRouteMaterial);
					second.SetTrackMaterial(nonOccupyingRouteMaterial);
					LastIsValid = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Only a building in a cell blocks the node; other occupiers pass. Points are generated for
	/// the current shape, leaving the node's own Points (the cells it occupies) as they are.
	/// </summary>
	private bool CheckBuilding (IRailNode node)
	{
		// Points for the node's current shape, each dropped to ground height before its grid cell
		// is looked up; the scan stops at the first Building occupier, and a null point list
		// passes.
		List<Vector3> points = node.GeneratePoints(true, true);
		
		if (points != null)
		{
			foreach (Vector3 item in points)
			{
				Vector3 gridPosition = GridArithmetic.GetGridFromLocation(GridArithmetic.GetMapHeightAtLocation(item));
				IGriddable occupier = null;
				if (_grid.IsGridCellOccupied(gridPosition))
				{
					occupier = _grid.GetOccupierFromGrid(gridPosition);
				}
				if (occupier != null)
				{
					switch (occupier.GriddableType)
					{
					case "Building":
						return false;
					default:
						break;
					}
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Totals the pending segments by track type and hands the totals to PlayerFinances. A double
	/// pair adds its length once, through the left-twin rail or a rail with no twin, while the
	/// cells of both rails go into the point list. For two 120-unit twin rails the doubleTrack
	/// length is 120.
	/// </summary>
	public void ConfirmBuild()
	{
		Dictionary<TrackType, TrackPurchaseInfo> purchaseInfo = new Dictionary<TrackType, TrackPurchaseInfo>();
		InitPurchaseInfo(ref purchaseInfo);
		foreach (IRailNode node in _purchasedNodes)
		{
			TrackType type = DetermineTrackType(node);
			float length = node.Length;
			if (node.Twin == null || node.Route.IsLeftTwin)
			{
				purchaseInfo[type].length += length;
			}
			else
			{
				// intentionally left blank
			}
			purchaseInfo[type].points.AddRange(node.Points);
		}
		_playerFinances.PurchaseTrack(purchaseInfo);
	}
	
	/// <summary>
	/// Same totals as ConfirmBuild, passing args through to PurchaseTrack2.
	/// </summary>
	public void ConfirmBuild2(MessageOutParam args)
	{
		Dictionary<TrackType, TrackPurchaseInfo> purchaseInfo = new Dictionary<TrackType, TrackPurchaseInfo>();
		InitPurchaseInfo(ref purchaseInfo);
		foreach (IRailNode node in _purchasedNodes)
		{
			TrackType type = DetermineTrackType(node);
			float length = node.Length;
			if (node.Twin == null || node.Route.IsLeftTwin)
			{
				purchaseInfo[type].length += length;
			}
			else
			{
				// intentionally left blank
			}
			purchaseInfo[type].points.AddRange(node.Points);
		}
		_playerFinances.PurchaseTrack2(purchaseInfo, args);
	}
	
	/// <summary>
	/// Destroys every segment of the session newest first together with its Twin, restores
	/// FirstExtend on the selected route pair so a later drag starts a new segment, and clears the
	/// session state.
	/// </summary>
	public void CancelBuild()
	{
		while (this._buildStack.Count > 0)
		{
			IRailNode node = this._buildStack.Pop();
			this.DestroyNode(node);
			if (node.Twin != null)
			{
				this.DestroyNode(node.Twin);
			}
		}
		if (this._selectedRoute != null)
		{
			this._selectedRoute.FirstExtend = true;
			if (this._selectedRoute.Twin != null)
			{
				this._selectedRoute.Twin.FirstExtend = true;
			}
		}
		_purchasedNodes.Clear();
		this._buildStack.Clear();
		this._starterNode = null;
		this._selectedRoute = null;
		this._selectedNode = null;
		this._updateNode = null;
	}
	
	/// <summary>
	/// Reverses the last schedule edit: an added station is removed, a removed one is reinserted at
	/// its saved index, and the queue's last entry becomes the selected station again. Nothing
	/// happens when the undo stack is empty.
	/// </summary>
	public void UndoTrainBuild()
	{
		if(_scheduleStack.Count > 0)
		{
			ScheduleAction action = _scheduleStack.Pop();
			if(action.Added)
			{
				_currentStationQueue.Remove(action.Target);
			}
			else
			{
				_currentStationQueue.Insert(action.Index, action.Target);
			}
			if(_currentStationQueue.Count > 0)
			{
				_selectedStation = _currentStationQueue[_currentStationQueue.Count - 1];
			}
			else
			{
				_selectedStation = null;
			}
			updateStationGizmos();
		}
	}
	
	/// <summary>
	/// Asks PlayerFinances to buy a train only when the queue holds at least two stations;
	/// otherwise an alert is shown with the finances object as its owner.
	/// </summary>
	public void ConfirmBuildTrain()
	{
		if(_currentStationQueue.Count > 1)
		{
			_playerFinances.PurchaseTrain();
		}
		else
		{
			AlertDialog.CreateAlertDialog(string.Empty, "Select at least two stations for the train!", string.Empty, _playerFinances.GetGameObject(), 3);
		}
	}
	
	public List<StationRailNode> CurrentStationQueue
	{
		get {return _currentStationQueue;}
	}
	
	/// <summary>
	/// Creates the train, passes it the station queue, then empties the queue and the station
	/// selection.
	/// </summary>
	public void PurchaseResultTrain()
	{
		TrainController train = CreateTrain();
		train.LoadStationQueue(_currentStationQueue);
		_currentStationQueue.Clear();
		_selectedStation = null;
	}
	
	/// <summary>
	/// Reports whether the shown selection differs from the recorded one: false only when every
	/// selected gizmo is in currentPoint and the counts match. With two gizmos recorded and the
	/// same two selected, it returns false.
	/// </summary>
	public bool ManageResult () {
		int unrecordedCount = 0;
		int selectedCount = 0;
		foreach(GameObject obj in this._stationGizmos) {
			GizmoControl ctrl = obj.GetComponent<GizmoControl>();
			if (ctrl._selected) {
				selectedCount++;
				if (!currentPoint.Contains(obj)) {
					unrecordedCount ++;
				}
			}
		}
		
		return !(unrecordedCount == 0 && (currentPoint.Count == selectedCount));
		
	} 
	
	/// <summary>
	/// Needs more than one selected gizmo; then loads the queue into the selected train, which must
	/// be set, empties the queue and returns true.
	/// </summary>
	public bool ManageResultTrain()
	{
		int count = 0;
		foreach (GameObject obj in _stationGizmos)
		{
			GizmoControl ctrl = obj.GetComponent<GizmoControl>();
			if (ctrl._selected) 
			{
				count++;
			}
		}
		
		if (count > 1)
		{
			_selectedTrain.LoadStationQueue(_currentStationQueue);
			_currentStationQueue.Clear();
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public void CancelBuildTrain()
	{
		_currentStationQueue.Clear();
		_selectedStation = null;
	}
	
	/// <summary>
	/// Each UndoBuild either pops the stack or shortens a segment's length history by one, so the
	/// loop ends once every segment has been rewound and removed.
	/// </summary>
	public void UndoBuildAll()
	{
		while (_buildStack.Count > 0)
		{
			UndoBuild ();
		}
	}
	
	/// <summary>
	/// Undoes the newest committed step. A straight segment with more than one recorded length is
	/// rewound to its second-to-last length; anything else is destroyed with its Twin, dropped from
	/// the purchase list and popped. When the stack empties, the session ends as in Finalize.
	/// </summary>
	public void UndoBuild()
	{
		if (_buildStack.Count == 0)
		{
			return;
		}
		IRailNode node = this._buildStack.Peek();
		if (node.Type == "Linear")
		{
			LinearRailNode linear = (LinearRailNode)node;
			if (linear.LengthHistory.Count > 1)
			{
				// The route is stretched by the difference: from length 160 back to 100 that is
				// -60, moving the tail 60 units back.
				float lengthBack = linear.LengthHistory[linear.LengthHistory.Count - 2];
				this.ExtendRoute(linear.Route, lengthBack - linear.Length);
				linear.LengthHistory.RemoveAt(linear.LengthHistory.Count - 2);
				// Grid cells are claimed again for the shorter shape.
				this.CommitToUndergroundGrid(linear);
				if (node.Twin != null)
				{
					LinearRailNode twinLinear = (LinearRailNode)node.Twin;
					this.ExtendRoute(twinLinear.Route, lengthBack - twinLinear.Length);
					twinLinear.LengthHistory.RemoveAt(twinLinear.LengthHistory.Count - 2);
					this.CommitToUndergroundGrid(twinLinear);
				}
				// Both rails are rewound before the redraw, as the left rail draws the double piece.
				this.UpdateTrack(linear.Route);
			}
			else
			{
				this.DestroyNode (node);
				_purchasedNodes.Remove(node);
				if (node.Twin != null)
				{
					this.DestroyNode(node.Twin);
					_purchasedNodes.Remove(node.Twin);
				}
				this._buildStack.Pop ();
			}
		}
		else
		{
			_purchasedNodes.Remove(node);
			this.DestroyNode (node);
			if (node.Twin != null)
			{
				this.DestroyNode(node.Twin);
				_purchasedNodes.Remove (node.Twin);
			}
			this._buildStack.Pop ();
		}
		// An empty stack restores FirstExtend, so the next drag adds a new segment, and drops the
		// route selection.
		if (this._buildStack.Count == 0)
		{
			if (this._selectedRoute != null)
			{
				this._selectedRoute.FirstExtend = true;
				if (this._selectedRoute.Twin != null)
				{
					this._selectedRoute.Twin.FirstExtend = true;
				}
			}
			this._selectedRoute = null;
			this._starterNode = null;
		}
	}
	
	/// <summary>
	/// Picks the segment being drawn: a Turn or Curve tail is itself the segment, otherwise the
	/// tail is the zero-length placeholder and the segment is the node before it. Stations and
	/// tunnels are fixed and give null.
	/// </summary>
	private IRailNode UpdateRouteTrack (IRoute route)
	{
		if (route.LastNode.Value.Type == "Turn" || route.LastNode.Value.Type == "Curve")
		{
			this._updateNode = route.LastNode.Value;
		}
		else
		{
			this._updateNode = route.LastNode.Previous.Value;
		}
		if (_updateNode.Type == "Station" || _updateNode.Type == "Tunnel")
		{
			return null;
		}
		// The segment's track is taken down and placed again so it matches the node's new shape.
		this.RemoveTrack(_updateNode);
		this.PlaceTrack(_updateNode);
		List<IGriddable> neighbours = getNodeNeighbours(_updateNode);
		// The segment can occupy only if both point sets, from GeneratePoints(true, true) and
		// (false, true), pass the occupancy check with its neighbours from getNodeNeighbours.
		if (!_grid.AreCellsOccupied(_updateNode, _updateNode.GeneratePoints(true, true), neighbours)
		    && !_grid.AreCellsOccupied(_updateNode, _updateNode.GeneratePoints(false, true), neighbours))
		{
			_updateNode.CanOccupy = true;
		}
		else
		{
			_updateNode.CanOccupy = false;
		}
		
		// While splitting, a segment right after a turning junction node also rebuilds the
		// junction's origin piece, whose last bone PlaceTrack places on the turn.
		if (this._nowSplitting && _updateNode.GetLink().Previous.Value.Type == "Junction")
		{
			JunctionRailNode junction = (JunctionRailNode)_updateNode.GetLink().Previous.Value;
			if (junction == junction.Junction.TurningNode)
			{
				this.RemoveTrack(junction.Junction.OriginNode);
				this.PlaceTrack(junction.Junction.OriginNode);
			}
		}
		
		return _updateNode;
	}
	
	private void RemoveTrack (IRailNode node)
	{
		node.RemoveTrackToStack();
	}
	
	/// <summary>
	/// Closes a drag. With nothing laid the route is destroyed; otherwise a Turn or Curve tail gets
	/// a new zero-length straight tail, the segment before the tail is committed to the grid, the
	/// build stack and the purchase list when it can be placed, or destroyed when it cannot, and
	/// the session ends once the build stack is empty.
	/// </summary>
	private void Finalize (IRoute route)
	{
		this._nowSplitting = false;
		this._nowTurning = false;
		this._nowExtending = false;
		this._nowSplitting = false;
		this._nowDuplicating = false;
		this._junctionCreated = false;
		_selectedGriddable = null;
		
		// Example: clicking a free station and releasing without dragging leaves [station, tail of
		// length 0], which is destroyed here.
		if (route.LastNode.Value.Length == 0 && route.LastNode.Previous.Value == route.FirstNode.Value)
		{
			if (_selectedRoute.FirstNode.Value is StationRailNode) //if starting position is a station, make it default color
			{
				_selectedRoute.FirstNode.Value.SetTrackMaterial(defaultRouteMaterial);
				_selectedRoute.LastNode.Value.SetTrackMaterial(defaultRouteMaterial);
			}
			
			// DestroyRoute also clears _selectedRoute.
			this.DestroyRoute(_selectedRoute);
			if (route.Twin != null && this._actionToTake == PossibleActions.beforeDoubleExtending)
			{
				this.DestroyRoute(route.Twin);
			}
			return;
		}
		IRailNode newTail = null;
		// The new straight tail keeps the route extendable and makes the turn or curve the segment
		// before the tail.
		if (route.LastNode.Value.Type == "Turn" || route.LastNode.Value.Type == "Curve")
		{
			newTail = new LinearRailNode(route.LastNode.Value.EndPosition, route.LastNode.Value.RaisedHeight);
			route.AddNode(newTail);
		}
		
		// The segment to commit is the node before the tail.
		_updateNode = route.LastNode.Previous.Value;
		
		
		if (_selectedNode != null)
		{
			// The clicked node goes back to default when it started the session or lies on another
			// route; otherwise it is part of the pending build and keeps the occupying color.
			if (_selectedNode == _starterNode || _selectedNode.Route != _selectedRoute)
			{
				_selectedNode.SetTrackMaterial(defaultRouteMaterial);
				if (_selectedNode.Twin != null)
				{
					_selectedNode.Twin.SetTrackMaterial(defaultRouteMaterial);
				}
			}
			else 
			{
				_selectedNode.SetTrackMaterial(occupyingRouteMaterial);
				if (_selectedNode.Twin != null)
				{
					_selectedNode.Twin.SetTrackMaterial(occupyingRouteMaterial);
				}
			}
			
			if (_selectedRoute.FirstNode.Value is StationRailNode) //setting either statinon back to default
			{
				_selectedRoute.FirstNode.Value.SetTrackMaterial(defaultRouteMaterial);
				_selectedRoute.LastNode.Value.SetTrackMaterial(defaultRouteMaterial);
			}
		}
		// If the segment to commit is the session's starter node or its twin, nothing new was
		// drawn, so it is reset and the method returns before committing.
		if (_updateNode == _starterNode || (_starterNode.Twin != null && _updateNode == _starterNode.Twin))
		{		
			_updateNode.SetTrackMaterial(defaultRouteMaterial);
			this._selectedNode = null;
			return;
		}					
		// A re-selected turn, curve or tunnel is only recolored and returns; straight and junction
		// segments go on to be committed.
		if (_updateNode == _selectedNode || (_selectedNode.Twin != null && _updateNode == _selectedNode.Twin))
		{
			if (_updateNode.Type != "Linear" && _updateNode.Type != "Junction")
			{
				_updateNode.SetTrackMaterial(occupyingRouteMaterial);
				this._selectedNode = null;
				return;
			}
		}
		
		// The highlighted start node returns to default now that the drag is over.
		if (_highlightNode != null)
		{
			_highlightNode.SetTrackMaterial(defaultRouteMaterial);
			if (_highlightNode.Twin != null)
			{
				_highlightNode.Twin.SetTrackMaterial(defaultRouteMaterial);
			}
			this._highlightNode = null;
		}
		
		// In double mode both rails are committed or both destroyed; only the primary goes on the
		// build stack, since the undo and cancel code handle its Twin.
		if (_actionToTake == PossibleActions.beforeDoubleExtending && _updateNode.Twin != null)
		{
			if (route.Twin.LastNode.Value.Type == "Turn" || route.Twin.LastNode.Value.Type == "Curve")
			{
				IRailNode newTwinTail = new LinearRailNode(route.Twin.LastNode.Value.EndPosition, route.Twin.LastNode.Value.RaisedHeight);
				route.Twin.AddNode(newTwinTail);
				newTail.Twin = newTwinTail;
				newTwinTail.Twin = newTail;
			}
			
			IRailNode twin = _updateNode.Twin;
			if (_updateNode.CanOccupy && twin.CanOccupy && _updateNode.IsValid() && twin.IsValid())
			{
				CommitToUndergroundGrid(_updateNode);
				// Cells are claimed before Commit, as in the single-rail branch below.
				_updateNode.Commit();
				
				CommitToUndergroundGrid(twin);
				twin.Commit();
				AddPurchaseNode(_updateNode);
				AddPurchaseNode(twin);
				if (!this._buildStack.Contains(_updateNode))
				{
					this._buildStack.Push(_updateNode);			
				}
			}
			else 
			{
				RemovePurchaseNode(_updateNode);
				RemovePurchaseNode(twin);
				if (this._buildStack.Count > 0 && this._buildStack.Peek() == _updateNode)
				{
					this._buildStack.Pop();
				}
				DestroyNode(_updateNode);
				DestroyNode(twin);
			}
		}
		else if (_updateNode.CanOccupy && _updateNode.IsValid() && CheckBuilding(_updateNode))
		{
			// A single rail also needs no building under its points.
			CommitToUndergroundGrid(_updateNode);
			_updateNode.Commit();
			if (!this._buildStack.Contains(_updateNode))
			{
				this._buildStack.Push(_updateNode);
			}
			AddPurchaseNode(_updateNode);
		}
		else
		{
			// A re-dragged segment may be pending from an earlier step; it leaves the purchase list
			// and the build stack before it is destroyed.
			RemovePurchaseNode(_updateNode);
			if (this._buildStack.Count > 0 && this._buildStack.Peek() == _updateNode)
			{
				this._buildStack.Pop();
			}
			DestroyNode(_updateNode);
		}
		
		
		// An empty build stack ends the session and restores FirstExtend on the route pair.
		if (this._buildStack.Count == 0)
		{
			if (this._selectedRoute != null)
			{	
				this._selectedRoute.FirstExtend = true;
				if (this._selectedRoute.Twin != null)
				{
					this._selectedRoute.Twin.FirstExtend = true;
				}
			}
			this._selectedRoute = null;
			this._starterNode = null;
		}
		this._selectedNode = null;
		if (_trackSplit)
		{
			_trackSplit = false;
		}
	}
	
	/// <summary>
	/// Makes the pending build permanent: each node gives up the cells claimed during preview and
	/// occupies those of UpdatePoints(false, true), returns to the default color, and a straight
	/// segment's length history is cleared and committed so UndoBuild can no longer rewind it. The
	/// session state and the highlight are then cleared.
	/// </summary>
	public void PurchaseResult()
	{
		foreach (IRailNode node in _purchasedNodes)
		{
			if (node.IsOccupying)
			{
				// Preview cells are released first so the final footprint replaces them.
				_grid.DeoccupyCells(node, node.Points);
			}
			node.UpdatePoints(false, true);
			_grid.OccupyCells(node, node.Points);
			node.IsOccupying = true;
			node.SetTrackMaterial(defaultRouteMaterial);
			
			if (node.Type == "Linear")
			{
				LinearRailNode rail = (LinearRailNode)node;
				rail.LengthHistory.Clear();
				rail.Commit();
			}
		}
		_purchasedNodes.Clear();
		this._buildStack.Clear();
		if (this._selectedRoute != null)
		{
			this._selectedRoute.FirstExtend = true;
			if (this._selectedRoute.Twin != null)
			{
				this._selectedRoute.Twin.FirstExtend = true;
			}
		}
		this._starterNode = null;
		this._selectedRoute = null;
		this._selectedNode = null;
		this._updateNode = null;
		if (_highlightNode != null)
		{
			_highlightNode.SetTrackMaterial(defaultRouteMaterial);
			if (_highlightNode.Twin != null)
			{
				_highlightNode.Twin.SetTrackMaterial(defaultRouteMaterial);
			}
			this._highlightNode = null;
		}
	}
	
	/// <summary>
	/// Keeps _purchasedNodes free of duplicates.
	/// </summary>
	private void AddPurchaseNode(IRailNode node)
	{
		if (!_purchasedNodes.Contains(node))
		{
			_purchasedNodes.Add (node);
		}
	}
	
	private void RemovePurchaseNode(IRailNode node)
	{
		if (_purchasedNodes.Contains(node))
		{
			_purchasedNodes.Remove(node);
		}
	}
	
	/// <summary>
	/// Having a Twin decides double, a RaisedHeight above 0 decides raised; a raised rail with a
	/// Twin, for example, is doubleRaisedTrack.
	/// </summary>
	private TrackType DetermineTrackType (IRailNode node)
	{
		if (node.Twin != null)
		{
			if (node.RaisedHeight > 0f)
			{
				return TrackType.doubleRaisedTrack;
			}
			else
			{
				return TrackType.doubleTrack;
			}
		}
		else
		{
			if (node.RaisedHeight > 0f)
			{
				return TrackType.singleRaisedTrack;
			}
			else
			{
				return TrackType.singleTrack;
			}
		}
	}
	
	/// <summary>
	/// Releases the node's old cells before claiming new ones, so a reshaped segment leaves no
	/// stale cells behind; points come from UpdatePoints(true, true), unlike the (false, true) used
	/// on purchase.
	/// </summary>
	private void CommitToUndergroundGrid (IRailNode node)
	{
		if (node.IsOccupying)
		{
			_grid.DeoccupyCells(node, node.Points);
		}
		node.UpdatePoints(true, true);
		_grid.OccupyCells(node, node.Points);
		node.IsOccupying = true;
	}
	
	/// <summary>
	/// Appends the snapped station rail to the route. In double mode the pairing mirrors
	/// OnConnectingToStation: a route whose IsLeftTwin matches the station rail's takes the
	/// station's Twin, and the twin route takes the other rail.
	/// </summary>
	private void FinalizeConnectingToStation (IRoute route)
	{
		StationRailNode stationNode = (StationRailNode)_connectingNode;
		if (_actionToTake == PossibleActions.beforeDoubleExtending && route.Twin != null)
		{
			if (route.IsLeftTwin == stationNode.IsLeftTwin)
			{
				route.AddNode(stationNode.Twin);
				route.Twin.AddNode(stationNode);
			}
			else
			{
				route.AddNode(stationNode);
				route.Twin.AddNode(stationNode.Twin);
			}
		}
		else 
		{
			_selectedRoute.AddNode(_connectingNode);
		}
		_connectingNode = null;
		this._nowConnectingToStation = false;
	}
	
	/// <summary>
	/// Creates the junction now, unless JoinRouteToRoute already found a loose EndToEnd junction at
	/// the target's start (_junctionCreated). In that case the existing junction is reused. An
	/// EndToEnd twin junction is made in the EndToEnd branch below, at the twin curve's end.
	/// </summary>
	private void FinalizeConnectingToTrack (IRoute route)
	{
		// Junctions for a side connection are made at the connect point on the target, with the
		// twin junction at the matching point on the other rail; an EndToEnd twin junction is made
		// further below instead.
		Junction junction = null;
		Junction twinJunction = null;
		if (!_junctionCreated)
		{
			junction = CreateJunction(_connectingNode, _connectPoint, _currentJunctionType);
			
			if (_actionToTake == PossibleActions.beforeDoubleExtending && _currentJunctionType != JunctionType.EndToEnd)
			{
				twinJunction = CreateJunction(_twinConnectingNode, GetTwinPoint(_connectPoint, _connectingNode, false), _currentJunctionType);
			}
		}
		else
		{
			junction = ((JunctionRailNode)_connectingNode.Route.FirstNode.Value).Junction;
		}
		
		
		// End to end: the route ends on the junction's following node, and the origin side's
		// segment and the origin node are updated for the new link.
		if (junction.Type == JunctionType.EndToEnd)
		{
			route.AddNode(junction.FollowingNode);
			junction.OriginNode.GetLink().Previous.Value.Update ();
			junction.OriginNode.Update();
			if (_actionToTake == PossibleActions.beforeDoubleExtending && route.Twin != null)
			{
				// A twin junction not yet made is created at the twin target's end; an existing
				// one is read from the twin route's first node.
				if (!_junctionCreated)
				{
					twinJunction = CreateJunction (_twinConnectingNode, _twinConnectingNode.EndPosition, _currentJunctionType);
				}
				else
				{
					twinJunction = ((JunctionRailNode)_connectingNode.Twin.Route.FirstNode.Value).Junction;
				}
				route.Twin.AddNode(twinJunction.FollowingNode);
				
				twinJunction.OriginNode.GetLink().Previous.Value.Update ();
				twinJunction.OriginNode.Update();
				
				// Following and origin nodes of both junctions are linked as twins both ways, so
				// deletion and drawing treat them as pairs.
				twinJunction.FollowingNode.Twin = junction.FollowingNode;
				junction.FollowingNode.Twin = twinJunction.FollowingNode;
				twinJunction.OriginNode.Twin = junction.OriginNode;
				junction.OriginNode.Twin = twinJunction.OriginNode;
			}
		}
		else
		{
			// Side connection: the route ends on the turning node, and the following route starts
			// a fresh segment on its next drag.
			route.AddNode(junction.TurningNode);
			junction.FollowingNode.Route.FirstExtend = true;
			// CreateJunction removed the split node's track, so the segment before the origin is
			// drawn again, then the connecting curve is rebuilt to meet the turning node.
			PlaceTrack(junction.OriginNode.GetLink().Previous.Value);
			RemoveTrack(route.LastNode.Previous.Value);
			PlaceTrack(route.LastNode.Previous.Value);
			route.LastNode.Previous.Value.SetTrackMaterial(occupyingRouteMaterial);
			// Twin side: the same steps for the twin route, then every pair of junction nodes and
			// the two following routes are linked as twins and marked double track.
			if (_actionToTake == PossibleActions.beforeDoubleExtending && _connectingNode.Twin != null)
			{
				route.Twin.AddNode(twinJunction.TurningNode);
				PlaceTrack(twinJunction.OriginNode.GetLink().Previous.Value);
				RemoveTrack(route.Twin.LastNode.Previous.Value);
				PlaceTrack(route.Twin.LastNode.Previous.Value);
				route.Twin.LastNode.Previous.Value.SetTrackMaterial(occupyingRouteMaterial);
				twinJunction.FollowingNode.Twin = junction.FollowingNode;
				junction.FollowingNode.Twin = twinJunction.FollowingNode;
				twinJunction.OriginNode.Twin = junction.OriginNode;
				junction.OriginNode.Twin = twinJunction.OriginNode;
				twinJunction.TurningNode.Twin = junction.TurningNode;
				junction.TurningNode.Twin = twinJunction.TurningNode;
				junction.FollowingNode.Route.Twin = twinJunction.FollowingNode.Route;
				twinJunction.FollowingNode.Route.Twin = junction.FollowingNode.Route;
				junction.FollowingNode.Route.IsLeftTwin = junction.OriginNode.Route.IsLeftTwin;
				twinJunction.FollowingNode.Route.IsLeftTwin = twinJunction.OriginNode.Route.IsLeftTwin;
				twinJunction.FollowingNode.Route.FirstExtend = true;
				junction.OriginNode.TrackType = TrackType.doubleTrack;
				junction.FollowingNode.TrackType = TrackType.doubleTrack;
				junction.TurningNode.TrackType = TrackType.doubleTrack;
				twinJunction.OriginNode.TrackType = TrackType.doubleTrack;
				twinJunction.FollowingNode.TrackType = TrackType.doubleTrack;
				twinJunction.TurningNode.TrackType = TrackType.doubleTrack;
			}
			PlaceTrack(junction.OriginNode);
			PlaceTrack(junction.FollowingNode);
			if (_actionToTake == PossibleActions.beforeDoubleExtending && _connectingNode.Twin != null)
			{
				PlaceTrack(twinJunction.OriginNode);
				PlaceTrack(twinJunction.FollowingNode);
			}
		}
		// Connection state is cleared so the next drag starts clean.
		this._twinConnectingNode = null;
		this._connectingNode = null;
		this._nowConnectingToTrack = false;
	}
	
	/// <summary>
	/// Abandons a station or track connection in progress, turns the connecting curve back into a
	/// straight tail, and measures the drag from that tail again. Does nothing when no connection
	/// is open.
	/// </summary>
	private void CancelConnections()
	{
		bool somethingChanged = false;
		
		if (_nowConnectingToStation)
		{
			CancelConnectionToStation();
			somethingChanged = true;
		}
		
		if (_nowConnectingToTrack)
		{
			CancelConnectionToTrack();
			somethingChanged = true;
		}
		
		if (somethingChanged)
		{
			RevertToLinear(_selectedRoute);
			_selectedNode = _selectedRoute.LastNode.Previous.Value;
			_extendingFrom = _selectedRoute.LastNode.Value.Position;
		}
	}
	
	/// <summary>
	/// Drag handler while turning. A snap takes precedence; otherwise a drag that leans far enough
	/// ahead becomes an arc through the mouse, and anything else drops back to extending. Returns
	/// true when the route shape changed.
	/// </summary>
	private bool OnTurningNode ()
	{
		bool shouldUpdate;
		if (this.SnappedToNode(out shouldUpdate))
		{
			return shouldUpdate;
		}
		
		this.CancelConnections();
		
		float radius, angle;
		bool left;
		Vector3 extendingDirection;
		// The direction comes from the segment before the tail; a route of one node uses that
		// node's own.
		if (_selectedRoute.LastNode.Previous != null)
		{
			extendingDirection = _selectedRoute.LastNode.Previous.Value.Direction;
		}
		else
		{
			extendingDirection = _selectedRoute.LastNode.Value.Direction;
		}
		
		// d is how far ahead of the start the mouse lies, and the lean is measured from a point 20
		// units short of that projection. Example: direction (0,0,1), start at the origin, mouse
		// (30,0,100): d is 100, the test point (0,0,80), perp (30,0,20), leanAngle about 56
		// degrees and distance about 36.
		float d = Vector3.Dot(_worldMousePosition - this._extendingFrom, extendingDirection);
		
		Vector3 testPoint = _extendingFrom + extendingDirection * (d - 20f);
		
		Vector3 perp = _worldMousePosition - testPoint;
		float distance = perp.magnitude;
		perp.y = 0f;
		perp.Normalize();
		float leanAngle = Vector3.Angle(perp, extendingDirection);
		if (leanAngle <= 90f && d > 0f)
		{
			// A turn needs the lean to exceed angleThreshold and the mouse to be more than 30
			// units from the test point.
			if (leanAngle > this.angleThreshold && distance > 30f)
			{
				bool success = this.GetArc(this._extendingFrom, extendingDirection, this._worldMousePosition, out radius, out angle, out left);
				if (radius > 10f && success)
				{
					// The first turn of a drag first drops the straight preview back to the
					// extension start, so the turn begins where the extension began.
					if (_firstTurn)
					{
						IRailNode lastNode = RevertToLinearAt(_selectedRoute, _extensionStart); 
						if (_actionToTake == PossibleActions.beforeDoubleExtending && _selectedNode.Twin != null)
						{
							IRailNode twinLastNode = RevertToLinearAt(_selectedRoute.Twin, _twinExtensionStart);
							lastNode.Twin = twinLastNode;
							twinLastNode.Twin = lastNode;
							lastNode.TrackType = TrackType.doubleTrack;
							twinLastNode.TrackType = TrackType.doubleTrack;
						}
						if (_selectedRoute.LastNode.Previous != null)
						{
							this._selectedNode = _selectedRoute.LastNode.Previous.Value;
						}
						else
						{
							this._selectedNode = _selectedRoute.LastNode.Value;
						}
						_firstTurn = false;
					}
					
					// Double track: the twin's arc aims at the mouse point offset onto the twin
					// rail, starts at the twin tail, and must pass the same tests and bend to the
					// same side; otherwise the primary turn is undone and false returned.
					if (_actionToTake == PossibleActions.beforeDoubleExtending && _selectedRoute.Twin != null)
					{
						bool twinLeft;
						float twinRadius, twinAngle;
						IRailNode lastNode = TurnRoute(_selectedRoute, radius, angle, left);
						Vector3 twinExtendingFrom = _selectedRoute.Twin.LastNode.Value.Position;
						Vector3 twinMousePosition = GetTwinPoint(_worldMousePosition, _selectedRoute.LastNode.Value, false);
						success = this.GetArc(twinExtendingFrom, extendingDirection, twinMousePosition, out twinRadius, out twinAngle, out twinLeft);
						d = Vector3.Dot(twinMousePosition - twinExtendingFrom, extendingDirection);
						testPoint = twinExtendingFrom + extendingDirection * (d - 20f);
						perp = twinMousePosition - testPoint;
						perp.y = 0f;
						perp.Normalize();
						leanAngle = Vector3.Angle(perp, extendingDirection);
						if (success && leanAngle <= 90f && d > 0f && leanAngle >= this.angleThreshold && twinRadius > 10f && left == twinLeft)
						{
							IRailNode twinLastNode = TurnRoute(_selectedRoute.Twin, twinRadius, twinAngle, twinLeft);
							lastNode.Twin = twinLastNode;
							lastNode.TrackType = TrackType.doubleTrack;
							twinLastNode.Twin = lastNode;
							twinLastNode.TrackType = TrackType.doubleTrack;
							return true;
						}
						else
						{
							RevertToLinear(_selectedRoute);
						}
					}
					else
					{					
						TurnRoute(_selectedRoute, radius, angle, left);
						return true;
					}
				}
			}
			else
			{
				// Too little lean: back to extending from the current tail, and a turn already
				// made is replaced by a straight tail.
				this._nowTurning = false;
				if (!_firstTurn) 
				{
					RevertToLinear(_selectedRoute);
					if (_selectedRoute.LastNode.Previous != null)
					{
						this._selectedNode = _selectedRoute.LastNode.Previous.Value;
					}
				}
				this._nowExtending = true;
				this._extendingFrom = _selectedRoute.LastNode.Value.Position;
			}
		}
		return false;
	}
	
	/// <summary>
	/// A drag ahead of the clicked point and off to one side splits the clicked node there: the
	/// first fitting arc makes a SplitFromOrigin junction whose turning route takes the turn, and
	/// later drags bend that turn.
	/// </summary>
	private bool OnSplittingNode()
	{
		float radius, angle;
		bool left;
		Vector3 direction = _selectedNode.Direction;
		// The drag must lie ahead of the clicked point along the node and fit an arc of radius
		// above 10.
		if (Vector3.Dot(_worldMousePosition - _extendingFrom, direction) <= 0f
		    || !GetArc(_extendingFrom, direction, _worldMousePosition, out radius, out angle, out left) || radius <= 10f)
		{
			return false;
		}
		if (!_junctionCreated)
		{
			Junction junction = SplitRoute(_selectedNode, _extendingFrom, radius, angle, left);
			_splitRoute = junction.TurningNode.Route;
			_junctionCreated = true;
			// CreateJunction took the clicked node's pieces away; both halves are drawn again.
			PlaceTrack(junction.OriginNode.GetLink().Previous.Value);
			PlaceTrack(junction.FollowingNode);
		}
		else
		{
			TurnRoute(_splitRoute, radius, angle, left);
		}
		return true;
	}
	
	/// <summary>
	/// Offsets a point by routeSpacing along the node's right perpendicular: positive for a
	/// left-twin route, negative otherwise. With start set on a Turn, the perpendicular of the node
	/// before it is used. Example: routeSpacing 20, perpendicular (1,0,0), left twin: (0,0,50)
	/// becomes (20,0,50).
	/// </summary>
	public Vector3 GetTwinPoint(Vector3 point, IRailNode node, bool start)
	{
		Vector3 routePerp;
		if (start && node.Type == "Turn" && node.GetLink().Previous != null)
		{
			routePerp = node.GetLink().Previous.Value.RightPerpendicular;
		}
		else
		{
			routePerp = node.RightPerpendicular;
		}
		Vector3 twinPoint;
		if (node.Route.IsLeftTwin)
		{
			twinPoint = point + routeSpacing * routePerp * 1f;
		}
		else
		{
			twinPoint = point + routeSpacing * routePerp * -1f;
		}
		return twinPoint;
	}
	
	/// <summary>
	/// Replaces a Turn or Curve tail with a zero-length straight tail at the same position, and
	/// does the same for the twin in double mode. Straight and station tails are left alone.
	/// </summary>
	private void RevertToLinear (IRoute route)
	{
		if (route.LastNode.Value.Type != "Linear" && route.LastNode.Value.Type != "Station")
		{
			RemoveTrack(route.LastNode.Value);
			Vector3 position = route.LastNode.Value.Position;
			float raisedHeight = route.LastNode.Value.RaisedHeight;
			route.RemoveLast();
			IRailNode newExtension = new LinearRailNode(position, raisedHeight);
			route.AddNode(newExtension);
			if (_actionToTake == PossibleActions.beforeDoubleExtending && route.Twin != null)
			{
				RemoveTrack(route.Twin.LastNode.Value);
				Vector3 twinPosition = route.Twin.LastNode.Value.Position;
				raisedHeight = route.Twin.LastNode.Value.RaisedHeight;
				route.Twin.RemoveLast();
				IRailNode newTwinExtension = new LinearRailNode(twinPosition, raisedHeight);
				route.Twin.AddNode(newTwinExtension);
				// The two new straight tails are linked as a double pair.
				newExtension.Twin = newTwinExtension;
				newTwinExtension.Twin = newExtension;
			}
			// Back at the session's start point, FirstExtend is set so the next stretch appends a
			// new segment rather than moving the old tail.
			if (position == _buildStart)
			{
				route.FirstExtend = true;
				if (route.Twin != null)
				{
					route.Twin.FirstExtend = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Drops the tail and, unless the new tail already sits at pos, appends a straight tail there
	/// and redraws the segment before it, in the selected color when that is the selected node or
	/// its twin. A station tail leaves the route unchanged. Returns the route's tail afterwards.
	/// </summary>
	private IRailNode RevertToLinearAt(IRoute route, Vector3 pos)
	{
		if (route.LastNode.Value.Type != "Station")
		{
			// A Turn tail carries its own track; otherwise the drawn segment is the node before
			// the placeholder, unless that is a fixed station or tunnel.
			if (route.LastNode.Value.Type == "Turn")
			{
				RemoveTrack(route.LastNode.Value);
			}
			else if (route.LastNode.Previous.Value.Type != "Station" && route.LastNode.Previous.Value.Type != "Tunnel")
			{
				RemoveTrack(route.LastNode.Previous.Value);
			}
			route.RemoveLast();
			if (route.LastNode.Value.Position != pos)
			{
				// The new tail takes the raised height of the node now before it.
				IRailNode newExtension = new LinearRailNode(pos, route.LastNode.Value.RaisedHeight);
				route.AddNode(newExtension);
				PlaceTrack(route.LastNode.Previous.Value);
				if (route.LastNode.Previous.Value == _selectedNode ||
				    (_selectedNode.Twin != null && _selectedNode.Twin == route.LastNode.Previous.Value))
				{
					route.LastNode.Previous.Value.SetTrackMaterial(selectedRouteMaterial);
				}
				else
				{
					route.LastNode.Previous.Value.SetTrackMaterial(occupyingRouteMaterial);
				}
			}
		}
		
		return route.LastNode.Value;
	}
	
	/// <summary>
	/// Drag handler while extending straight. A snap takes precedence and any open connection is
	/// dropped; then a drag close to the track's line stretches the route by the mouse's
	/// projection, while one leaning too far switches to turning. Returns true when the route shape
	/// changed.
	/// </summary>
	private bool OnExtendingNode ()
	{
		bool shouldUpdate;
		if (this.SnappedToNode(out shouldUpdate))
		{
			return shouldUpdate;
		}
		
		if (this._nowConnectingToStation)
		{
			this.CancelConnectionToStation();
			
			this.RevertToLinear(this._selectedRoute);
			this._selectedNode = this._selectedRoute.LastNode.Previous.Value;
			this._extendingFrom = this._selectedRoute.LastNode.Value.Position;
		}
		if (this._nowConnectingToTrack)
		{
			this.CancelConnectionToTrack();
			
			this.RevertToLinear(this._selectedRoute);
			this._selectedNode = this._selectedRoute.LastNode.Previous.Value;
			this._extendingFrom = this._selectedRoute.LastNode.Value.Position;
		}
		Vector3 routeDirection = this._selectedRoute.LastNode.Value.Direction;

		// The angle is taken from a point 10 units behind the drag start. Example: direction
		// (0,0,1), start at the origin, mouse (5,0,50): toMouse is (5,0,60), about 4.8 degrees,
		// and the projection of 50 stretches the route to 50.
		Vector3 toMouse = this._worldMousePosition - (this._extendingFrom - routeDirection * 10f);
		Vector3 perp = toMouse;
		perp.y = 0f;
		perp.Normalize ();
		float angle = Vector3.Angle(perp, routeDirection);
		float distanceFromNode = Vector3.Dot(this._worldMousePosition - this._extendingFrom, routeDirection);
		// A mouse behind the start, with angle above 90, lands here too but projects to at most 0,
		// below the 15-unit minimum, so nothing changes.
		if (angle <= this.angleThreshold || angle > 90f || toMouse.magnitude <= 30f)
		{
			if (distanceFromNode > 15f)
			{
				bool success = this.ExtendRoute(_selectedRoute, distanceFromNode);
				// The twin rail is stretched by the same distance, and the two tails and the two
				// segments before them are linked as double-track pairs.
				if (success && this._actionToTake == PossibleActions.beforeDoubleExtending && _selectedNode.Twin != null)
				{
					success = this.ExtendRoute(_selectedRoute.Twin, distanceFromNode);
					_selectedRoute.LastNode.Value.Twin = _selectedRoute.Twin.LastNode.Value;
					_selectedRoute.Twin.LastNode.Value.Twin = _selectedRoute.LastNode.Value;
					_selectedRoute.LastNode.Previous.Value.Twin = _selectedRoute.Twin.LastNode.Previous.Value;
					_selectedRoute.Twin.LastNode.Previous.Value.Twin = _selectedRoute.LastNode.Previous.Value;
					_selectedRoute.LastNode.Value.TrackType = TrackType.doubleTrack;
					_selectedRoute.Twin.LastNode.Value.TrackType = TrackType.doubleTrack;
					_selectedRoute.LastNode.Previous.Value.TrackType = TrackType.doubleTrack;
					_selectedRoute.Twin.LastNode.Previous.Value.TrackType = TrackType.doubleTrack;
				}
				// The next stretch is measured from the new tail.
				this._extendingFrom = _selectedRoute.LastNode.Value.Position;
				return success;
			}
		}
		else
		{
			// Turning is measured from where this extension started, so the first turn replaces
			// the whole straight preview.
			this._nowExtending = false;
			this._nowTurning = true;
			this._firstTurn = true;
			this._extendingFrom = _extensionStart;
		}
		return false;
	}
	
	/// <summary>
	/// Checks the hovered object for a connection target. Returns true when the drag was handled
	/// here, with shouldUpdate telling whether to redraw; false lets normal extending or turning
	/// run. The selected route's own twin rail is never a target.
	/// </summary>
	private bool SnappedToNode(out bool shouldUpdate)
	{
		shouldUpdate = false;
		IGriddable griddable = _selectedGriddable;
		if (griddable != null && griddable.GriddableType == "RouteNode")
		{
			IRailNode snapNode = (IRailNode)griddable;
			if (_selectedNode.Twin != null && snapNode.Route == _selectedRoute.Twin)
			{
				return false;	
			}
			
			// While a station connection is open, hovering its curve keeps the connection without
			// a redraw.
			if (snapNode.Type == "Curve" && this._nowConnectingToStation)
			{
				shouldUpdate = false;
				return true;
			}
			
			// A station rail not on this route: the route's own start station is refused, and a
			// new one is tried through OnConnectingToStation, whose failure returns false here.
			if (snapNode.Type == "Station" && snapNode.Route != this._selectedRoute)
			{
				StationRailNode firstNode = _selectedRoute.FirstNode.Value as StationRailNode;
				if (firstNode != null && firstNode.Station == ((StationRailNode)snapNode).Station)
				{
					return false;
				}
				if (!this._nowConnectingToStation)
				{
					this._connectingNode = snapNode;
					shouldUpdate = this.OnConnectingToStation();
					return shouldUpdate;	
				}
				else
				{
					shouldUpdate = false;
					return true;
				}
			}
			// A tunnel on another route opens a track connection; a tunnel with no route holds the
			// drag without a redraw.
			if (snapNode.Type == "Tunnel")
			{
				if (snapNode.Route != null && snapNode.Route != this._selectedRoute)
				{
					if (!this._nowConnectingToTrack)
					{
						this._connectingNode = snapNode;
						shouldUpdate = this.OnConnectingToTrack();
						return shouldUpdate;
					}
					else
					{
						shouldUpdate = false;
						return true;
					}
				}
				else if (snapNode.Route == null)
				{
					shouldUpdate = false;
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Curves the route into a free station rail at the same raised height. In double mode the
	/// station's Twin must be free too; each curve goes to the rail on its route's side and lists
	/// the other rail among its neighbours for the occupancy check. Returns false when the station
	/// cannot be joined.
	/// </summary>
	private bool OnConnectingToStation ()
	{
		if (this._connectingNode.Route == null)
		{
			if (this._connectingNode.RaisedHeight != this._selectedRoute.LastNode.Value.RaisedHeight)
			{
				return false;
			}
			
			if (_actionToTake == PossibleActions.beforeDoubleExtending && _selectedRoute.Twin != null)
			{
				StationRailNode stationNode = (StationRailNode)_connectingNode;
				if (stationNode.Twin != null && stationNode.Twin.Route == null)
				{
					this.CancelConnections();
					// CancelConnections runs first so any earlier connection is undone before this
					// one is flagged open.
					this._nowConnectingToStation = true;
					IRailNode twinCurve = null;
					IRailNode curve = null;
					if (_selectedRoute.IsLeftTwin != stationNode.IsLeftTwin)
					{
						curve = CurveRouteTowardsStation(this._selectedRoute, stationNode, _extensionStart, false);
						curve.Neighbours.Add(stationNode.Twin);
						twinCurve = CurveRouteTowardsStation(this._selectedRoute.Twin, stationNode.Twin, _twinExtensionStart, true);
						twinCurve.Neighbours.Add(stationNode);
					}
					else
					{
						curve = CurveRouteTowardsStation(this._selectedRoute, stationNode.Twin, _extensionStart, false);
						curve.Neighbours.Add(stationNode);
						twinCurve = CurveRouteTowardsStation(this._selectedRoute.Twin, stationNode, _twinExtensionStart, true);
						twinCurve.Neighbours.Add(stationNode.Twin);
					}
					
					// Twin links and the double track type are set before both curves are updated.
					curve.Twin = twinCurve;
					twinCurve.Twin = curve;
					curve.TrackType = TrackType.doubleTrack;
					twinCurve.TrackType = TrackType.doubleTrack;
					
					curve.Update();
					twinCurve.Update();
					
					return true;
				}
			}
			else
			{
				this.CancelConnections();
				this._nowConnectingToStation = true;
				CurveRouteTowardsStation(this._selectedRoute, this._connectingNode, this._extensionStart, false);
				return true;
			}
		}
		return false;
	}
	
	private void CancelConnectionToStation()
	{
		this._nowConnectingToStation = false;
	}
	
	/// <summary>
	/// Curves the route into another track at the same raised height. Within splitDistance of a
	/// free end (the far end of a route's final segment, a tunnel at a route's end, or the start of
	/// a route hanging from a loose EndToEnd junction) the join is end to end; farther along a
	/// junction's following node it is a side connection. Returns true when a connection was
	/// opened.
	/// </summary>
	private bool OnConnectingToTrack ()
	{
		if (this._connectingNode.RaisedHeight != this._selectedRoute.LastNode.Value.RaisedHeight)
		{
			return false;
		}
		// Distances are measured from the target's far end, which is Position when the segment
		// runs flipped.
		Vector3 connectPoint = this._connectingNode.GetPointClosestTo(this._worldMousePosition);
		bool closeEnough = false;
		bool isEndToEnd = false;
		float distanceFromConnective = 0f;
		
		if (this._connectingNode.IsFlipped)
		{
			distanceFromConnective = Vector3.Distance (this._connectingNode.Position, connectPoint);
		}
		else 
		{
			distanceFromConnective = Vector3.Distance (this._connectingNode.EndPosition, connectPoint);
		}
		
		//if connecting to connecting node's following and connecting node is the last extension of the route
		if (this._connectingNode == this._connectingNode.Route.LastNode.Previous.Value
		    && _connectingNode.Route.LastNode.Value.Type != "Junction"
		    || _connectingNode.Type == "Tunnel" && _connectingNode == _connectingNode.Route.LastNode.Value)
		{
			// Example: with splitDistance 70, a mouse point 50 from the far end of the route's
			// final segment counts as close.
			if (distanceFromConnective <= splitDistance)
			{
				closeEnough = true;
			}
		}
		
		//for connecting to Tunnel at its end OR the begin of a route with a junction
		if (closeEnough == false && _connectingNode == _connectingNode.Route.FirstNode.Next.Value && _connectingNode.Route.FirstNode.Value.Type == "Junction" 
		    && ((JunctionRailNode)_connectingNode.Route.FirstNode.Value).Junction.Type == JunctionType.EndToEnd 
		    && ((JunctionRailNode)_connectingNode.Route.FirstNode.Value).Junction.FollowingNode.Route == null)
		{
			// For a route hanging from a loose EndToEnd junction the distance is measured from the
			// segment's start, and a close hit is an end-to-end join at that start.
			if (_connectingNode.IsFlipped) 
			{
				distanceFromConnective = Vector3.Distance (_connectingNode.EndPosition, connectPoint);
			}
			else 
			{
				distanceFromConnective = Vector3.Distance(_connectingNode.Position, connectPoint);
			}
			
			if (distanceFromConnective <= splitDistance)
			{
				closeEnough = true;
				isEndToEnd = true;
			}
		}
		
		if (closeEnough)
		{
			// A double target needs a double selected rail on a route with a twin; a single target
			// is joined only by single selected track.
			if (_connectingNode.TrackType == TrackType.doubleTrack)
			{
				//if it is snapping to a twin route and we're allowed to do double extentions
				if (_selectedNode.TrackType == TrackType.doubleTrack && _selectedRoute.Twin != null)
				{
					this.CancelConnections();
					this._nowConnectingToTrack = true;
					// Picks which rail of the target pair the selected route meets, from the
					// routes' IsLeftTwin sides and whether the join is at a route start; the twin
					// route takes the other rail.
					if (_selectedRoute.IsLeftTwin != this._connectingNode.Route.IsLeftTwin)
					{
						if (isEndToEnd)
						{
							_twinConnectingNode = _connectingNode;
							_connectingNode = _connectingNode.Twin;
						}
						else
						{
							_twinConnectingNode = _connectingNode.Twin;
						}
					}
					else if (isEndToEnd)
					{
						_twinConnectingNode = _connectingNode.Twin;
					}
					else
					{
						_twinConnectingNode = this._connectingNode;
						this._connectingNode = _connectingNode.Twin;
					}
					
					// Each curve passes both target rails as neighbours to the occupancy check.
					IRailNode curve = JoinRouteToRoute(_selectedRoute, _connectingNode, false);
					
					curve.Neighbours.Add(this._twinConnectingNode);
					curve.Neighbours.Add(this._connectingNode);
					
					IRailNode twinCurve = JoinRouteToRoute(_selectedRoute.Twin, _twinConnectingNode, true);
					
					twinCurve.Neighbours.Add(this._connectingNode);
					twinCurve.Neighbours.Add(this._twinConnectingNode);
					
					curve.Twin = twinCurve;
					twinCurve.Twin = curve;
					curve.TrackType = TrackType.doubleTrack;
					twinCurve.TrackType = TrackType.doubleTrack;
					
					curve.Update();
					twinCurve.Update();
					
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (_selectedNode.TrackType != TrackType.doubleTrack)
			{
				this.CancelConnections();
				this._nowConnectingToTrack = true;
				JoinRouteToRoute(_selectedRoute, _connectingNode, false);
				return true;
			}
		}
		else if (distanceFromConnective > splitDistance && this._connectingNode.Type == "Junction" && ((JunctionRailNode)this._connectingNode).Junction.FollowingNode == (JunctionRailNode)this._connectingNode)
		{
			// Side connection onto a junction's following node, farther than splitDistance from
			// its end.
			if (_connectingNode.TrackType == TrackType.doubleTrack && _connectingNode.Twin != null)
			{
				if (_selectedNode.TrackType == TrackType.doubleTrack && _selectedNode.Twin != null && _actionToTake == PossibleActions.beforeDoubleExtending)
				{
					this.CancelConnections();
					this._nowConnectingToTrack = true;
					
					IRailNode twinCurve;
					IRailNode curve;
					
					Vector3 twinPoint;
					
					// ShouldConnectToFollowing decides from the tail's direction whether the curve
					// arrives along the target or against it; with the route sides it fixes which
					// rail each curve meets, and connectPoint and twinPoint are swapped to match.
					bool shouldConnectToFollowing = ShouldConnectToFollowing(_selectedRoute, _connectingNode);
					
					if (shouldConnectToFollowing)
					{
						if (_selectedRoute.IsLeftTwin == _connectingNode.Route.IsLeftTwin)
						{
							twinPoint = GetTwinPoint(connectPoint, _connectingNode, false);
							_twinConnectingNode = _connectingNode.Twin;
						}
						else
						{
							twinPoint = connectPoint;
							connectPoint = GetTwinPoint(twinPoint, _connectingNode, false);
							_twinConnectingNode = _connectingNode;
							_connectingNode = _twinConnectingNode.Twin;
						}
					}
					else 
					{
						if (_selectedRoute.IsLeftTwin != _connectingNode.Route.IsLeftTwin)
						{
							twinPoint = GetTwinPoint(connectPoint, _connectingNode, false);
							_twinConnectingNode = _connectingNode.Twin;
						}
						else
						{
							twinPoint = connectPoint;
							connectPoint = GetTwinPoint(twinPoint, _connectingNode, false);
							_twinConnectingNode = _connectingNode;
							_connectingNode = _twinConnectingNode.Twin;
						}
					}
					
					_connectPoint = connectPoint;
					
					// Both tails are straightened back to their extension starts before curving
					// toward their connect points.
					RevertToLinearAt(_selectedRoute, _extensionStart);
					curve = CurveRouteTowardsRoute(_selectedRoute, _connectingNode, connectPoint, shouldConnectToFollowing, false);
					curve.Neighbours.Add(_connectingNode.Twin);
					// Reset after any swap so the twin joins the rail beside _connectingNode.
					_twinConnectingNode = _connectingNode.Twin;
					
					RevertToLinearAt(_selectedRoute.Twin, _twinExtensionStart);
					twinCurve = CurveRouteTowardsRoute(_selectedRoute.Twin, _twinConnectingNode, twinPoint, shouldConnectToFollowing, true);
					twinCurve.Neighbours.Add(_connectingNode);
					
					curve.Twin = twinCurve;
					twinCurve.Twin = curve;
					curve.TrackType = TrackType.doubleTrack;
					twinCurve.TrackType = TrackType.doubleTrack;
					
					curve.Update();
					twinCurve.Update();
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (_selectedNode.TrackType == TrackType.doubleTrack && _selectedNode.Twin != null)
			{
				return false;
			}
			else
			{
				
				// Single route onto single track: one curve, arriving along or against the target.
				this.CancelConnections();
				this._nowConnectingToTrack = true;
				bool shouldConnectToFollowing = ShouldConnectToFollowing(_selectedRoute, _connectingNode);
				
				_connectPoint = connectPoint;
				RevertToLinearAt(_selectedRoute, _extensionStart);
				CurveRouteTowardsRoute(_selectedRoute, this._connectingNode, connectPoint, shouldConnectToFollowing, false);

				return true;
			}
		}
		return false;
	}
	
	private void CancelConnectionToTrack()
	{
		this._nowConnectingToTrack = false;
	}
	
	/// <summary>
	/// Handles a click on a rail node according to the mode. Build modes hand the node to
	/// ExtendNode after route checks, deletion mode marks or unmarks it after safety checks, and
	/// scheduling toggles a station. Returns false when the click was not used, so the caller may
	/// pass it on.
	/// </summary>
	public bool OnNodeSelected(IRailNode node)
	{
		this._selectedNode = node;
		if (this._actionToTake == PossibleActions.beforeExtending 
		    || this._actionToTake == PossibleActions.beforeDoubleExtending 
		    || this._actionToTake == PossibleActions.beforeCrossJunction)
		{
			if (_selectedRoute != null)
			{
				if (node.Route != _selectedRoute)
				{
					// While a build is pending, another route's node is refused with an alert
					// unless it is the double-track twin of a rail on the selected route.
					if (node.Twin == null || node.TrackType == TrackType.singleTrack || node.Twin.Route != _selectedRoute)
					{
						Alert("Cannot select", "Cannot select a different route until confirming the current build", string.Empty);
						return false;
					}
				}
				// A twin of the selected route returns false here, and AcceptClickStart then
				// retries with its Twin, which lies on the selected route.
				if (node.Twin != null && node.Twin.Route == _selectedRoute)
				{
					return false;
				}
			}
			return this.ExtendNode();
		}
		else if (_actionToTake == PossibleActions.beforeDestroying)
		{
			// Deletion is refused for a route in any train's path data, a route with riders, and a
			// segment right before a junction of a type other than Nothing, ConnectToFollowing,
			// EndToEnd or CrossConnectFollowing.
			this._selectedRoute = node.Route;
			
			foreach (TrainController train in _trains)
			{
				foreach (KeyValuePair<StationRailNode, PathData> item in train.TrainPathData)
				{
					if (item.Value.Routes.Contains(_selectedRoute))
					{
						_selectedRoute = null;
						_selectedNode = null;
						Alert("Cannot delete", "Cannot destroy a route a train is scheduled to pass on", string.Empty);
						return false;
					}
				}
			}
			
			// A node without a route cannot be marked.
			if (_selectedRoute == null)
			{
				return false;
			}
			
			if (_selectedRoute.Riders.Count > 0)
			{
				_selectedRoute = null;
				_selectedNode = null;
				Alert("Cannot delete", "Cannot destroy a route a train is currently on", string.Empty);
				return false;
			}
			
			//check before deleting
			if (_selectedNode.GetLink().Next != null && _selectedNode.GetLink().Next.Value.Type == "Junction")
			{
				JunctionRailNode junction = (JunctionRailNode)_selectedNode.GetLink().Next.Value;
				
				if (junction.Junction.Type != JunctionType.Nothing
				    && junction.Junction.Type != JunctionType.ConnectToFollowing
				    	&& junction.Junction.Type != JunctionType.EndToEnd					
				    && junction.Junction.Type != JunctionType.CrossConnectFollowing)
				{
					Alert("Cannot delete", "Cannot destroy a route before a junction", string.Empty);
					
					_selectedRoute = null;
					_selectedNode = null;
					return false;
				}
			}
			//set the rail to be deleted to the node's 
			// topmost node
			if (_selectedNode.GetLink().Previous != null && _selectedNode.GetLink().Previous.Value.Type == "Junction")
			{
				JunctionRailNode junction = (JunctionRailNode)_selectedNode.GetLink().Previous.Value;
				
				if (junction.Junction.Type == JunctionType.DuplicateFromOrigin)
				{
					if (_selectedNode.Twin != null)
					{
						_selectedNode = _selectedNode.Twin;
					}
				}
			}
			// A junction's following node is not marked itself: for DuplicateFromOrigin as the
			// last segment, and for CrossConnectOrigin, the origin is marked instead; other cases
			// are refused.
			if (_selectedNode.Type == "Junction")
			{
				JunctionRailNode junction = (JunctionRailNode)_selectedNode;
				if (junction == junction.Junction.FollowingNode)
				{
					if (junction.Junction.Type == JunctionType.DuplicateFromOrigin)
					{
						if (_selectedNode == _selectedNode.Route.LastNode.Previous.Value)
						{
							_selectedNode = junction.Junction.OriginNode;
						}
						else
						{
							_selectedRoute = null;
							_selectedNode = null;
							Alert("Cannot delete", "Cannot delete this double track junction", string.Empty);
							return false;
						}
					}
					else if (junction.Junction.Type == JunctionType.CrossConnectOrigin)
					{
						_selectedNode = junction.Junction.OriginNode;
					}
					else
					{
						_selectedRoute = null;
						_selectedNode = null;
						Alert("Cannot delete", "Cannot delete this cross junction", string.Empty);
						return false;
					}
				}
			}
			
			//mark the rails for deletion if the node selected is not a tunnel or a station
			//also set the color of the selected rails to be deleted to a particular color
			//to show that that is what will be destroyed after the user clicks "delete"
			if (_selectedNode.Type != "Tunnel" && _selectedNode.Type != "Station")
			{
				// Clicking a marked node again unmarks it and its twin through UndoDelete.
				if (!_deleteStacks.Contains(_selectedNode))
				{
					_deleteStacks.Add(_selectedNode);
					_selectedNode.SetTrackMaterial(nonOccupyingRouteMaterial);
				}
				else
				{
					UndoDelete(_selectedNode);
					return true;
				}
				
				// Double track marks both rails.
				if (_selectedNode.TrackType == TrackType.doubleTrack || _selectedNode.TrackType == TrackType.doubleRaisedTrack)
				{
					if (_selectedNode.Twin != null && !_deleteStacks.Contains(_selectedNode.Twin))
					{
						_deleteStacks.Add(_selectedNode.Twin);
						_selectedNode.Twin.SetTrackMaterial(nonOccupyingRouteMaterial);
					}
				}
				
				// The selection is cleared after marking so the next click starts fresh.
				this._selectedRoute = null;
				this._selectedNode = null;
				
				return true;
			}
			
			this._selectedRoute = null;
			this._selectedNode = null;
			
			return false;
		}
		else if (_actionToTake == PossibleActions.beforeScheduling && node.Type == "Station")
		{
			OnStationSelected((StationRailNode)node);
			return true;
		}
		else
		{
			// Other clicks only refresh the gizmos.
			this.updateStationGizmos();
			return false; //i.e. pass off message to GUI
		}
	}
	
	/// <summary>
	/// Both rails' track is removed before the type changes and placed again after it, so they are
	/// rebuilt as double pieces; PlaceTrack draws the pair from the left-twin route only.
	/// </summary>
	private void JoinTrack(IRailNode node)
	{
		RemoveTrack(node);
		RemoveTrack(node.Twin);
		node.TrackType = TrackType.doubleTrack;
		node.Twin.TrackType = TrackType.doubleTrack;
		PlaceTrack(node);
		PlaceTrack(node.Twin);
	}
	
	/// <summary>
	/// Same rebuild as JoinTrack with single pieces; _trackSplit stays set until the next Finalize.
	/// </summary>
	private void SplitTrack(IRailNode node)
	{
		RemoveTrack(node);
		RemoveTrack(node.Twin);
		
		node.TrackType = TrackType.singleTrack;
		node.Twin.TrackType = TrackType.singleTrack;
		
		PlaceTrack(node);
		PlaceTrack(node.Twin);
		
		_trackSplit = true;
	}

	
	/// <summary>
	/// Routes removal by type: junctions and curves have their own helpers, a station is left
	/// alone, and every other type goes through DestroyExtensionNode.
	/// </summary>
	private void DestroyNode (IRailNode destroyNode)
	{
		if (destroyNode.Type == "Junction")
		{
			DestroyJunction(destroyNode);
		}
		else if (destroyNode.Type == "Curve")
		{
			DestroyCurveNode(destroyNode.Route);
		}
		else if (destroyNode.Type != "Station" && destroyNode.Type != "Junction")
		{
			DestroyExtensionNode( destroyNode);
		}
	}
	
	/// <summary>
	/// A station rail on a route is removed like an extension; one without a route only has its
	/// track taken down and its cells freed.
	/// </summary>
	private void DestroyStationNode(StationRailNode iNode)
	{
		IRoute route = iNode.Route;
		
		if(route!=null)
		{
			DestroyExtensionNode(iNode);
		}
		else 
		{
			//station with no routes
			RemoveTrack(iNode);
			// Cells are released only if the rail holds them.
			if (iNode.IsOccupying)
			{
				_grid.DeoccupyCells(iNode, iNode.Points);
			}
		}
	}
	
	/// <summary>
	/// Removes a segment from its route. The tail or the segment before it is unlinked and its
	/// cells freed, and a zero-length straight tail is put back at its Position; a segment further
	/// in first splits the route there, registers the new route, and the call repeats for the same
	/// node. Afterwards a route left with nothing to run on is destroyed.
	/// </summary>
	private void DestroyExtensionNode(IRailNode destroyNode)
	{
		IRoute route = destroyNode.Route;

		if (destroyNode == route.LastNode.Value || destroyNode == route.LastNode.Previous.Value)
		{
			RemoveTrack(destroyNode);
			if (destroyNode.IsOccupying)
			{
				_grid.DeoccupyCells(destroyNode, destroyNode.Points);
			}
			route.RemoveNode(destroyNode.GetLink());
			if (route.LastNode != null)
			{
				IRailNode nextDestroyNode = route.LastNode.Value;
				// A junction at the end: an EndToEnd junction is undone, and a following node gets
				// a straight tail after it.
				if (nextDestroyNode.Type == "Junction")
				{
					JunctionRailNode junction = (JunctionRailNode)nextDestroyNode;
					if (junction.Junction.Type == JunctionType.EndToEnd)
					{
						DestroyJunction(junction);//this will also remove the last node!
					} 
					if (junction == junction.Junction.FollowingNode)
					{
						IRailNode newNode = new LinearRailNode(destroyNode.Position, destroyNode.RaisedHeight);
						route.AddNode(newNode);
					}
				}
				else if (nextDestroyNode.Type == "Linear")
				{
					// A straight placeholder tail is replaced by one at the removed segment's
					// start.
					route.RemoveLast();
					IRailNode newNode = new LinearRailNode(destroyNode.Position, destroyNode.RaisedHeight);
					route.AddNode(newNode);
				}
				else
				{
					IRailNode newNode = new LinearRailNode(destroyNode.Position, destroyNode.RaisedHeight);
					route.AddNode(newNode);
				}
			}
		}
		else 
		{
			IRoute newRoute = destroyNode.Route.SplitAtNode(destroyNode);
			
			AddRoute(newRoute);
			DestroyExtensionNode(destroyNode);
			return;
		}
		
		// Turns and stations keep no length history; every other type reaching here is treated as
		// a straight segment.
		if(destroyNode.Type != "Turn" && destroyNode.Type != "Station")
		{
			LinearRailNode rail = (LinearRailNode)destroyNode;
			rail.LengthHistory.Clear();
		}
		
		// Clean-up of what is left: a turning node before the tail takes its junction down, and
		// the route goes too if its tail is empty; an empty route hanging from an EndToEnd
		// junction, or one reaching back to a station, is destroyed; a tunnel keeps no placeholder
		// after it; a lone empty node or no node at all also destroys the route.
		if (route.LastNode != null)
		{
			if (route.LastNode.Previous != null)
			{
				IRailNode nextDestroyNode = route.LastNode.Previous.Value;
				IRailNode lastNode = route.LastNode.Value;
				if (nextDestroyNode.Type == "Junction")
				{
					JunctionRailNode junction = (JunctionRailNode)nextDestroyNode;
					if (junction == junction.Junction.TurningNode)
					{
						// The tail after a turning node is removed before its junction is undone.
						route.RemoveLast(); // remove turning
						DestroyJunction(junction);
						if (lastNode.Length == 0)
						{
							DestroyRoute(route);
							return;
						}
					}
					else if (junction == junction.Route.FirstNode.Value && lastNode.Length == 0 && junction.Junction.Type == JunctionType.EndToEnd)
					{
						DestroyRoute(route);
						return;
					}
				}
				else if (nextDestroyNode.Type == "Station")
				{
					route.RemoveLast();
					DestroyRoute(route);
				}
				else if (nextDestroyNode.Type == "Tunnel")
				{
					route.RemoveLast();
				}
			}
			else if (route.LastNode.Value.Length == 0)
			{
				DestroyRoute(route);
			}
		}
		else
		{	
			DestroyRoute(route);
		}
	}
	
	/// <summary>
	/// Removes the connecting curve at a route's end: any junction it ended in is undone, the end
	/// node is unlinked (stations and tunnels keep their track and cells), the curve's track and
	/// cells go, and a zero-length straight tail is added at the curve's start. A route then empty
	/// back to its first node is destroyed, and a tail right after a tunnel is dropped.
	/// </summary>
	private void DestroyCurveNode (IRoute route)
	{
		IRailNode probableJunction = route.LastNode.Value;
		
		if (probableJunction.Type == "Station")
		{
		}
		else if (probableJunction.Type == "Junction")
		{
			DestroyJunction(probableJunction);
		}
		
		probableJunction = route.LastNode.Value;
		if (probableJunction.Type != "Station" && probableJunction.Type != "Tunnel")
		{
			RemoveTrack(probableJunction);
			if (probableJunction.IsOccupying)
			{
				_grid.DeoccupyCells(probableJunction, probableJunction.Points);
			}
		}
		route.RemoveLast();
		IRailNode lastNode = route.LastNode.Value;
		RemoveTrack(lastNode);
		if (lastNode.IsOccupying)
		{
			_grid.DeoccupyCells(lastNode, lastNode.Points);
		}
		route.RemoveLast();
		probableJunction = route.LastNode.Value;
		IRailNode newTail = new LinearRailNode(lastNode.Position, lastNode.RaisedHeight);
		route.AddNode(newTail);
		if (route.LastNode.Value.Length == 0 && route.LastNode.Previous.Value == route.FirstNode.Value)
		{
			DestroyRoute(route);
		}
		else if (route.LastNode.Value.Length == 0 && route.LastNode.Previous != null && route.LastNode.Previous.Value.Type == "Tunnel")
		{
			route.RemoveLast();
		}
	}
	
	/// <summary>
	/// Unlinks every node from the tail, unregisters the route, and always clears _selectedRoute,
	/// even when a different route was selected.
	/// </summary>
	private void DestroyRoute(IRoute route)
	{
		while (route.LastNode != null)
		{
			route.RemoveLast();
		}
		RemoveRoute(route);
		_selectedRoute = null;
	}
	
	/// <summary>
	/// Decides what a build click starts from the node type and where on the node the mouse is. It
	/// sets _nowExtending, _nowSplitting or _nowDuplicating, or builds a cross junction at once,
	/// and returns true only in those cases. The first successful click of a session records the
	/// starter node and build start.
	/// </summary>
	private bool ExtendNode()
	{
		bool probableStation = false;
		bool probableRoute = false;
		if (_selectedNode.Type == "Station")
		{
			StationRailNode stationNode = (StationRailNode)_selectedNode;
			// Only the single-track modes start a route from a free station: [station, zero-length
			// tail].
			if (_selectedNode.Route == null && _actionToTake == PossibleActions.beforeExtending)
			{
				IRoute startRoute = StartRouteFromStationNode(_selectedNode);
				AddRoute(startRoute);
				_selectedRoute = startRoute;
				this._extendingFrom = this._selectedRoute.LastNode.Value.Position;
				this._nowExtending = true;
				_selectedNode.SetTrackMaterial(selectedRouteMaterial);
				if (_selectedNode.Twin != null)
				{
					_selectedNode.Twin.SetTrackMaterial(selectedRouteMaterial);
				}
			}
		}
		else if (this._selectedNode.Type == "Tunnel" && this._selectedNode.Route != null)
		{
			// A double tunnel at its route's tail gets a straight tail pair at its exit,
			// EndPosition or Position when flipped, before extending from there.
			if (_actionToTake == PossibleActions.beforeDoubleExtending && _selectedNode.TrackType == TrackType.doubleTrack)
			{
				_selectedRoute = _selectedNode.Route;
				Vector3 position = _selectedNode.EndPosition;
				Vector3 twinPosition = _selectedNode.Twin.EndPosition;
				if (_selectedNode.IsFlipped)
				{
					position = _selectedNode.Position;
					twinPosition = _selectedNode.Twin.Position;
				}
				if (_selectedRoute.LastNode.Value.Type == "Tunnel")
				{
					// The new straight pair starts at height 0 and is linked as twins.
					IRailNode newNode = new LinearRailNode(position, 0);
					_selectedRoute.AddNode(newNode);
					IRailNode twinNewNode = new LinearRailNode(twinPosition, 0);
					_selectedRoute.Twin.AddNode(twinNewNode);
					newNode.Twin = twinNewNode;
					twinNewNode.Twin = newNode;
				}
				
				this._highlightNode = this._selectedNode;
				this._extendingFrom = position;
				this._nowExtending = true;
			}
		}
		else if (this._selectedNode.Type == "Linear" || this._selectedNode.Type == "Junction")
		{
			// probableRoute: the node is its route's final segment. probableStation: the route
			// hangs from a loose EndToEnd junction. When both hold, whichever end the mouse is
			// nearer wins.
			Vector3 closestEnd = this._selectedNode.GetPointClosestTo(this._worldMousePosition);
			float distanceFromEnd = Vector3.Distance(this._selectedNode.EndPosition, closestEnd);
			
			if (this._selectedNode == this._selectedNode.Route.LastNode.Previous.Value)
			{
				probableRoute = true;
			}

			if (this._selectedNode.Route.FirstNode.Value.Type == "Junction" && ((JunctionRailNode)_selectedNode.Route.FirstNode.Value).Junction.Type == JunctionType.EndToEnd 
			    && ((JunctionRailNode)_selectedNode.Route.FirstNode.Value).Junction.FollowingNode.Route == null)
			{
				probableStation = true;
			}
			
			if (probableRoute && probableStation)
			{
				float distanceFromStart = Vector3.Distance(this._selectedNode.Position, closestEnd);
				if (distanceFromStart > distanceFromEnd)
				{
					
					probableStation = false;
				}
				else
				{
					
					probableRoute = false;
				}
			}
			
			//if it is the tail of "this" node's parent route, then we want to
			//switch from the parent route to "this" node's route.
			if (probableStation)
			{
				// The sticky start grows a new route from the junction's following node.
				IRoute fromStartRoute = StartRouteFromStickyEnd(this._selectedNode);
				AddRoute(fromStartRoute);
				this._selectedRoute = fromStartRoute;
				this._selectedRoute.FirstExtend = true;
				if (this._selectedRoute.Twin != null)
				{
					this._selectedRoute.Twin.FirstExtend = true;
				}
				
				this._extendingFrom = this._selectedRoute.LastNode.Value.Position;
				this._nowExtending = true;
			}
			else if (probableRoute)
			{
				// On the final segment, in double mode, on single track without a twin and at
				// least duplicateDistance from the end, the click starts a duplicate; it refuses
				// when the route's FirstExtend is false or the click is on water.
				if (distanceFromEnd >= this.duplicateDistance && this._actionToTake == PossibleActions.beforeDoubleExtending 
				    && this._selectedNode.TrackType == TrackType.singleTrack && this._selectedNode.Twin == null )
				{
					if (!_selectedNode.Route.FirstExtend)
					{
						return false;
					}
					if (InWater(this._worldMousePosition))
					{
						Alert("Cannot build", "Cannot create a junction on water", string.Empty);
						return false;
					}
					this._extendingFrom = closestEnd;
					this.DuplicateRoute();
					this._nowDuplicating = true;
				}
				else if (distanceFromEnd >= this.splitDistance && ! InWater (this._worldMousePosition))
				{
					// At least splitDistance from the end and off water: extend from the tail when
					// the track kind matches the mode, or build a cross junction on double track;
					// again FirstExtend must be set.
					if (!_selectedNode.Route.FirstExtend)
					{
						return false;
					}
					if ((_selectedNode.Twin != null && _selectedNode.TrackType == TrackType.doubleTrack && _actionToTake == PossibleActions.beforeDoubleExtending)
					    || (_selectedNode.Twin == null && _selectedNode.TrackType == TrackType.singleTrack && _actionToTake == PossibleActions.beforeExtending))
					{
						this._selectedRoute = _selectedNode.Route;
						this._extendingFrom = this._selectedRoute.LastNode.Value.Position;
						this._nowExtending = true;
					}
					else if (this._selectedNode.TrackType == TrackType.doubleTrack && this._actionToTake == PossibleActions.beforeCrossJunction)
					{
						this._extendingFrom = closestEnd;
						this._selectedRoute = this._selectedNode.Route;
						CrossJunction();
						return true;
					}
				}
				else if(this._selectedNode.Route.LastNode.Value.Type != "Junction")
				{
					// Near the end: extend from the tail unless the route ends in a junction.
					this._selectedRoute = _selectedNode.Route;
					this._extendingFrom = this._selectedRoute.LastNode.Value.Position;
					this._nowExtending = true;
				}
			}
			else
			{
				// Any other segment is split at the click, or crossed in cross-junction mode,
				// which again needs FirstExtend and dry ground.
				if (!_selectedNode.Route.FirstExtend)
				{
					return false;
				}
				
				if (InWater(this._worldMousePosition))
				{
					Alert("Cannot build", "Cannot create a junction on water", string.Empty);
					return false;
				}
				
				if (_selectedNode.Twin != null && _selectedNode.TrackType == TrackType.doubleTrack && _actionToTake == PossibleActions.beforeDoubleExtending
				    || _selectedNode.Twin == null && _selectedNode.TrackType == TrackType.singleTrack && _actionToTake == PossibleActions.beforeExtending)
				{
					this._nowSplitting = true;
					this._extendingFrom = closestEnd;
					this._selectedRoute = _selectedNode.Route;
				}
				else if (this._selectedNode.TrackType == TrackType.doubleTrack && this._selectedNode.Twin.Type != "Curve" && this._actionToTake == PossibleActions.beforeCrossJunction)
				{
					this._extendingFrom = closestEnd;
					this._selectedRoute = this._selectedNode.Route;
					CrossJunction();
					return true;
				}
			}
		}
		else if (this._selectedNode.Type == "Turn" || (this._selectedNode.Type == "Curve" && this._selectedNode.Route.FirstExtend))
		{
			// Turns, and curves on a route with FirstExtend set, extend only from within
			// splitDistance of the end of a final segment whose route does not end at a station,
			// or start from a sticky end as above.
			Vector3 closestEnd = this._selectedNode.GetPointClosestTo(this._worldMousePosition);
			float distanceFromEnd = Vector3.Distance(this._selectedNode.EndPosition, closestEnd);
			
			if (this._selectedNode == this._selectedNode.Route.LastNode.Previous.Value)
			{
				probableRoute = true;
			}

			if (this._selectedNode.Route.FirstNode.Value.Type == "Junction" && ((JunctionRailNode)_selectedNode.Route.FirstNode.Value).Junction.Type == JunctionType.EndToEnd 
			    && ((JunctionRailNode)_selectedNode.Route.FirstNode.Value).Junction.FollowingNode.Route == null)
			{
				probableStation = true;
			}
			
			if (probableRoute && probableStation)
			{
				float distanceFromStart = Vector3.Distance(this._selectedNode.Position, closestEnd);
				if (distanceFromStart > distanceFromEnd)
				{
					
					probableStation = false;
				}
				else
				{
					
					probableRoute = false;
				}
			}

			if (probableRoute)
			{	
				if (distanceFromEnd < this.splitDistance)
				{
					StationRailNode lastStation = _selectedNode.Route.LastNode.Value as StationRailNode;
					
					if ( lastStation == null)
					{
						this._selectedRoute = _selectedNode.Route;
						this._extendingFrom = this._selectedRoute.LastNode.Value.Position;
						this._nowExtending = true;
					}
				}
			}
			else if (probableStation)
			{
				IRoute startRoute = StartRouteFromStickyEnd(this._selectedNode);
				AddRoute(startRoute);
				this._selectedRoute = startRoute;
				this._selectedRoute.FirstExtend = true;
				if (this._selectedRoute.Twin != null)
				{
					this._selectedRoute.Twin.FirstExtend = true;
				}
				this._extendingFrom = this._selectedRoute.LastNode.Value.Position;
				this._nowExtending = true;
			}
		}
		// An extension records its start; double mode needs a twin and cancels the extension
		// without one.
		if (this._nowExtending)
		{
			this._extensionStart = this._extendingFrom;
			if (_actionToTake == PossibleActions.beforeDoubleExtending)
			{
				if (_selectedNode.Twin != null)
				{
					_twinExtensionStart = _selectedRoute.Twin.LastNode.Value.Position;
				}
				else
				{
					_nowExtending = false;
					return false;
				}
			}
			this._selectedNode.SetTrackMaterial(selectedRouteMaterial);
			if (_selectedNode.Twin != null)
			{
				_selectedNode.Twin.SetTrackMaterial(selectedRouteMaterial);
			}
		}
		updateStationGizmos();
		
		// The first node of a session fixes _starterNode and _buildStart, which Finalize and
		// RevertToLinear compare against.
		if (_nowExtending || _nowSplitting || _nowDuplicating)
		{
			if (_starterNode == null)
			{
				_starterNode = this._selectedNode;
				_buildStart = _extensionStart;
			}
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Marks the station as a route start and builds [station, zero-length straight tail at the
	/// station's Position].
	/// </summary>
	private IRoute StartRouteFromStationNode(IRailNode node)
	{
		StationRailNode stationNode = (StationRailNode) node;
		stationNode.SetAsStartOfRoute();
		Vector3 routeDirection = stationNode.Direction;
		IRoute fromStartRoute = new RailRoute();
		fromStartRoute.AddNode(node);
		IRailNode newExtensionNode = new LinearRailNode(stationNode.Position , stationNode.RaisedHeight);
		fromStartRoute.AddNode( newExtensionNode);
		return fromStartRoute;
	}
	
	/// <summary>
	/// Starts a route at the loose following node of the junction heading this node's route, with a
	/// zero-length tail there, and highlights the clicked node. The route's first node must be that
	/// junction.
	/// </summary>
	private IRoute StartRouteFromStickyEnd(IRailNode node)
	{
		JunctionRailNode firstNode = (JunctionRailNode)node.Route.FirstNode.Value;
		
		JunctionRailNode followingNode = firstNode.Junction.FollowingNode;
		
		IRoute newStartRoute = new RailRoute();
		newStartRoute.AddNode(followingNode);
		_highlightNode = node;
		IRailNode newExtensionNode = new LinearRailNode(followingNode.Position , followingNode.RaisedHeight);
		newStartRoute.AddNode(newExtensionNode);
		
		return newStartRoute;
	}
	
	/// <summary>
	/// Toggles the station in the queue and pushes an undo record with its index. Example: queue
	/// [A, B, C], clicking B removes index 1, and undo puts it back at 1; an added station records
	/// index Count - 1.
	/// </summary>
	private void OnStationSelected (StationRailNode station)
	{	
		ScheduleAction action = new ScheduleAction();
		action.Target = station;
		
		if (_currentStationQueue.Contains(station))
		{
			action.Index = _currentStationQueue.IndexOf(station);
			action.Added = false;
			_currentStationQueue.Remove(station);
		}
		else
		{
			_currentStationQueue.Add(station);
			action.Index = _currentStationQueue.LastIndexOf(station);
			action.Added = true;

		}
		
		if(_currentStationQueue.Count > 0)
		{
			_selectedStation = _currentStationQueue[_currentStationQueue.Count - 1];
		}
		else
		{
			_selectedStation = null;
		}
		
		_scheduleStack.Push(action);
		
		this.updateStationGizmos();
	}
	
	/// <summary>
	/// Loads the train's queue for editing and switches to scheduling. The queue must not be empty,
	/// since its last entry becomes the selected station.
	/// </summary>
	public void OnTrainSelected (TrainController train)
	{
		_selectedTrain = train;
		_currentStationQueue.Clear();
		// The shared queue is emptied before the train's stations are added.
		_currentStationQueue.AddRange(_selectedTrain.StationQueue);
		_selectedStation = _currentStationQueue[_currentStationQueue.Count - 1];
		SetActionToTake("beforeScheduling");
	}
	
	/// <summary>
	/// Gets a new train from the TrainGenerator object for the chosen type and length, names it
	/// from the counter, selects it, registers it here and with TrainHandler, and calls Init.
	/// </summary>
	public TrainController CreateTrain()
	{
		_trainId++;
		
		TrainGenerator trainGen = GameObject.Find ("TrainGenerator").GetComponent <TrainGenerator>();
		GameObject train = trainGen.GetNewTrain (_currentCreateTrainType, _currentCreatTrainLength);
		train.name = "Train " + (_trainId);
		_selectedTrain = train.GetComponent <TrainController> ();
		
		_trains.Add (_selectedTrain);
		_selectedTrain.Init ();
		TrainHandler.AddToList (_selectedTrain);
		return _selectedTrain;
	}
	
	/// <summary>
	/// Doubles a single track from the click point: a DuplicateFromOrigin junction is made there
	/// and its turning route curves to a point routeSpacing right of the node's end, ending
	/// parallel to the node. The following route becomes the left twin and the turning route the
	/// right. Example: routeSpacing 20, end (0,0,100), right perpendicular (1,0,0): the curve ends
	/// at (20,0,100).
	/// </summary>
	private void DuplicateRoute()
	{
		Vector3 snapToPoint = this._selectedNode.EndPosition + this.routeSpacing * this._selectedNode.RightPerpendicular;

		Junction junction = CreateJunction(_selectedNode, _extendingFrom, JunctionType.DuplicateFromOrigin);
		
		IRoute turningRoute = junction.TurningNode.Route;
		CurveRoute (turningRoute, _selectedNode, snapToPoint, _selectedNode.Direction, false);
		IRailNode endOfTurningRoute = turningRoute.LastNode.Value;
		IRailNode newExtendingNode = new LinearRailNode (endOfTurningRoute.EndPosition, endOfTurningRoute.RaisedHeight);
		junction.TurningNode.Route.AddNode (newExtendingNode);
		junction.FollowingNode.Route.Twin = junction.TurningNode.Route;
		junction.FollowingNode.Route.IsLeftTwin = true;
		junction.TurningNode.Route.Twin = junction.FollowingNode.Route;
		junction.TurningNode.Route.IsLeftTwin = false;
		junction.FollowingNode.Twin = endOfTurningRoute;
		endOfTurningRoute.Twin = junction.FollowingNode;
		junction.FollowingNode.Update ();
		endOfTurningRoute.Update ();
		
		junction.FollowingNode.TrackType = TrackType.doubleTrack;
		endOfTurningRoute.TrackType = TrackType.doubleTrack;
		
		// The junction took the node's track away, so the segment before the origin, the origin
		// and the following node are drawn again.
		PlaceTrack(junction.OriginNode.GetLink().Previous.Value);
		PlaceTrack(junction.OriginNode);

		PlaceTrack(junction.FollowingNode);
		
		// Further drags stretch the new pair, and the origin goes on the build stack for undo.
		_splitRoute = junction.TurningNode.Route;
		_selectedRoute = junction.FollowingNode.Route;
		_selectedRoute.FirstExtend = true;
		_selectedRoute.Twin.FirstExtend = true;
		_highlightNode = junction.FollowingNode;
		_buildStack.Push (junction.OriginNode);
	}
	
	/// <summary>
	/// Builds a crossover on a double track: each rail gets a CrossConnectOrigin junction at the
	/// click and a CrossConnectFollowing junction trackSectionLength further on, and each first
	/// turning route curves to the second junction on the other rail. Example: trackSectionLength
	/// 60, click (0,0,0), direction (0,0,1): the second junction sits at (0,0,60) and its twin at
	/// the matching point.
	/// </summary>
	private void CrossJunction()
	{
		Vector3 snapToPoint = GetTwinPoint(_extendingFrom, _selectedNode, false);
		Vector3 secondJunctionPoint = _extendingFrom + trackSectionLength * _selectedNode.Direction;
		Vector3 secondTwinJunctionPoint = GetTwinPoint(secondJunctionPoint, _selectedNode, false);
		// Read before the junctions are made so the new following routes can copy the click rail's
		// side.
		bool isLeftTwin = _selectedRoute.IsLeftTwin;
		Junction firstJunction = CreateJunction(_selectedNode, _extendingFrom, JunctionType.CrossConnectOrigin);
		Junction firstTwinJunction = CreateJunction(_selectedNode.Twin, snapToPoint, JunctionType.CrossConnectOrigin);
		// Following routes and nodes are twin-linked both ways; the click rail's routes keep its
		// IsLeftTwin and the other rail's get the opposite.
		firstJunction.FollowingNode.Route.Twin = firstTwinJunction.FollowingNode.Route;
		firstJunction.FollowingNode.Route.IsLeftTwin = isLeftTwin;
		firstJunction.FollowingNode.Twin = firstTwinJunction.FollowingNode;
		firstJunction.FollowingNode.TrackType = TrackType.doubleTrack;
		firstJunction.OriginNode.Twin = firstTwinJunction.OriginNode;
		firstJunction.OriginNode.TrackType = TrackType.doubleTrack;
		firstTwinJunction.FollowingNode.Route.Twin = firstJunction.FollowingNode.Route;
		firstTwinJunction.FollowingNode.Route.IsLeftTwin = !isLeftTwin;
		firstTwinJunction.FollowingNode.Twin = firstJunction.FollowingNode;
		firstTwinJunction.FollowingNode.TrackType = TrackType.doubleTrack;
		firstTwinJunction.OriginNode.Twin = firstJunction.OriginNode;
		firstTwinJunction.OriginNode.TrackType = TrackType.doubleTrack;
		
		// The second junctions split the following routes made by the first pair.
		Junction secondJunction = CreateJunction(firstJunction.FollowingNode, secondJunctionPoint, JunctionType.CrossConnectFollowing);
		Junction secondTwinJunction = CreateJunction(firstTwinJunction.FollowingNode, secondTwinJunctionPoint, JunctionType.CrossConnectFollowing);
		secondJunction.FollowingNode.Route.Twin = secondTwinJunction.FollowingNode.Route;
		secondJunction.FollowingNode.Route.IsLeftTwin = isLeftTwin;
		secondJunction.FollowingNode.Twin = secondTwinJunction.FollowingNode;
		secondJunction.FollowingNode.TrackType = TrackType.doubleTrack;
		secondJunction.OriginNode.Twin = secondTwinJunction.OriginNode;
		secondJunction.OriginNode.TrackType = TrackType.doubleTrack;
		secondTwinJunction.FollowingNode.Route.Twin = secondJunction.FollowingNode.Route;
		secondTwinJunction.FollowingNode.Route.IsLeftTwin = !isLeftTwin;
		secondTwinJunction.FollowingNode.Twin = secondJunction.FollowingNode;
		secondTwinJunction.FollowingNode.TrackType = TrackType.doubleTrack;
		secondTwinJunction.OriginNode.Twin = secondJunction.OriginNode;
		secondTwinJunction.OriginNode.TrackType = TrackType.doubleTrack;
		
		// The routes after the crossover start fresh segments on their next drag.
		secondJunction.FollowingNode.Route.FirstExtend = true;
		secondTwinJunction.FollowingNode.Route.FirstExtend = true;
		
		PlaceTrack(firstJunction.OriginNode.GetLink().Previous.Value);
		PlaceTrack(firstJunction.OriginNode);
		PlaceTrack(firstTwinJunction.OriginNode.GetLink().Previous.Value);
		PlaceTrack(firstTwinJunction.OriginNode);
		PlaceTrack(secondJunction.FollowingNode);
		PlaceTrack(secondTwinJunction.FollowingNode);

		IRoute firstRoute = firstJunction.TurningNode.Route;
		// Each crossing curve ends on the other rail's second origin and takes the height of the
		// rail it leaves.
		CurveRoute(firstRoute, secondTwinJunction.OriginNode, secondTwinJunction.OriginNode.Position, secondTwinJunction.OriginNode.Direction, false);
		IRailNode firstlastNode = firstRoute.LastNode.Value;
		firstlastNode.RaisedHeight = firstJunction.FollowingNode.RaisedHeight;
		IRoute secondRoute = firstTwinJunction.TurningNode.Route;
		CurveRoute(secondRoute, secondJunction.OriginNode, secondJunction.OriginNode.Position, secondJunction.OriginNode.Direction, false);
		IRailNode secondlastNode = secondRoute.LastNode.Value;
		secondlastNode.RaisedHeight = firstTwinJunction.FollowingNode.RaisedHeight;
		
		firstlastNode.Route.AddNode(secondTwinJunction.TurningNode);
		secondlastNode.Route.AddNode(secondJunction.TurningNode);
		
		// Only the first origin goes on the build stack, and only the first following node is
		// added for purchase.
		this._buildStack.Push (firstJunction.OriginNode);
		
		AddPurchaseNode(firstJunction.FollowingNode);
	}
	
	/// <summary>
	/// Undoes a junction. EndToEnd: unless the origin heads its route, the last node of both joined
	/// routes is removed and each gets a straight tail if it now ends on a turn or curve. Other
	/// types: a crossover or duplicate curve goes first, then the origin, the following node and
	/// the segment before the origin release their track and cells, the routes merge back, that
	/// segment is drawn and occupies its cells again, and the split-off routes are unregistered.
	/// </summary>
	private void DestroyJunction (IRailNode node)
	{
		JunctionRailNode junctionNode = (JunctionRailNode)node;
		JunctionRailNode origin = junctionNode.Junction.OriginNode;
		JunctionRailNode following = junctionNode.Junction.FollowingNode;
		if (junctionNode.Junction.Type == JunctionType.EndToEnd)
		{
			if (origin == origin.Route.FirstNode.Value)
			{
			}
			else
			{
				IRoute originExtension = origin.Route;
				originExtension.RemoveLast();
				if (originExtension.LastNode.Value.Type != "Linear" && originExtension.LastNode.Value.Type != "Junction")
				{
					IRailNode newOriginExtension = new LinearRailNode(originExtension.LastNode.Value.EndPosition, originExtension.LastNode.Value.RaisedHeight);
					originExtension.AddNode(newOriginExtension);
				}
				
				IRoute followingExtension = following.Route;
				followingExtension.RemoveLast();
				if (followingExtension.LastNode.Value.Type != "Linear" && followingExtension.LastNode.Value.Type != "Junction")
				{
					IRailNode newFollowingExtension = new LinearRailNode(followingExtension.LastNode.Value.EndPosition, followingExtension.LastNode.Value.RaisedHeight);
					followingExtension.AddNode(newFollowingExtension);
				}
			}
		}
		else
		{
			if (junctionNode.Junction.Type == JunctionType.CrossConnectOrigin)
			{
				DestroyCurveNode(junctionNode.Junction.TurningNode.Route);
			}
			else if (junctionNode.Junction.Type == JunctionType.DuplicateFromOrigin && junctionNode == junctionNode.Junction.OriginNode)
			{
				IRailNode test = junctionNode.Junction.TurningNode.GetLink().Next.Value.Twin;
				
				// A duplicate at its origin removes the turning curve, then the following node's
				// junction, and ends duplicate mode.
				DestroyCurveNode(junctionNode.Junction.TurningNode.Route);
				DestroyJunction(junctionNode.Junction.FollowingNode);
				_nowDuplicating = false;		
				return;
			}
			IRailNode onlyRailNode = origin.GetLink().Previous.Value;
			if (origin.IsOccupying)
			{
				this._grid.DeoccupyCells(origin, origin.Points);
			}
			RemoveTrack(origin);
			if (following.IsOccupying)
			{
				this._grid.DeoccupyCells(following, following.Points);
			}
			RemoveTrack(following);
			if (onlyRailNode.IsOccupying)
			{
				this._grid.DeoccupyCells(onlyRailNode, onlyRailNode.Points);
			}
			RemoveTrack(onlyRailNode);
			
			// RemoveJunction rejoins the split, and the segment before the origin is redrawn for
			// the merged shape.
			origin.Route.RemoveJunction(origin);
			PlaceTrack(onlyRailNode);

			onlyRailNode.UpdatePoints(false, true);
			_grid.OccupyCells(onlyRailNode, onlyRailNode.Points);
			onlyRailNode.IsOccupying = true;
			
			RemoveRoute(junctionNode.Junction.FollowingNode.Route);
			if (junctionNode.Junction.Type == JunctionType.SplitFromOrigin)
			{
				RemoveRoute(junctionNode.Junction.TurningNode.Route);
			}
		}
	}
	
	public void AddRoute(IRoute route)
	{
		this._routes[route.Guid] = route;
	}
	
	/// <summary>
	/// Clears the selection if it is this route.
	/// </summary>
	public void RemoveRoute(IRoute route)
	{
		if (this._selectedRoute == route)
		{
			this._selectedRoute = null;
		}
		this._routes.Remove(route.Guid);
	}
	
	/// <summary>
	/// Throws KeyNotFoundException for an unknown guid.
	/// </summary>
	public IRoute GetRoute(int guid)
	{
		return this._routes[guid];
	}
	
	/// <summary>
	/// Registers the station by name and draws its exit rails; a double rail pair is drawn once,
	/// from its left-twin rail.
	/// </summary>
	public void AddStation(Station station)
	{
		_stations[station.Name] = station;
		foreach (StationRailNode rail in station.ExitNodes)
		{
			if (rail.TrackType == TrackType.singleTrack || rail.TrackType == TrackType.singleRaisedTrack)
			{
				PlaceTrack(rail);
			}
			else if (rail.IsLeftTwin)
			{
				PlaceTrack(rail);
			}
		}
	}
	
	/// <summary>
	/// Removes each exit rail before unregistering the station name.
	/// </summary>
	public void DeleteStation(Station station)
	{
		foreach (StationRailNode rail in station.ExitNodes)
		{
			DestroyStationNode(rail);
		}
		_stations.Remove(station.Name);
	}
	
	/// <summary>
	/// An existing turn to the same side is updated in place so its twin links hold; otherwise a
	/// trailing linear preview, or a turn to the other side, is replaced by a new turn starting at
	/// the same position.
	/// </summary>
	private IRailNode TurnRoute(IRoute route, float radius, float angle, bool left)
	{
		Vector3 extendingFrom = route.LastNode.Value.Position;
		TurnRailNode newTurn;
		if (route.LastNode.Value.Type == "Turn" && ((TurnRailNode)route.LastNode.Value).Left == left)
		{
			newTurn = (TurnRailNode)route.LastNode.Value;
			// The height is reset to _currentHeight on every reshape.
			newTurn.RaisedHeight = _currentHeight;
			newTurn.Radius = radius;
			newTurn.Angle = angle;
			newTurn.Update();
		}
		else 
		{
			// A straight placeholder has no track to take down; a turn to the other side does.
			if (route.LastNode.Value.Type == "Linear")
			{
				route.RemoveLast();
			}
			else if (route.LastNode.Value.Type == "Turn")
			{
				RemoveTrack(route.LastNode.Value);
				route.RemoveLast();
			}
			newTurn = new TurnRailNode(extendingFrom, _currentHeight, radius, angle, left);
			route.AddNode(newTurn);
		}
		return newTurn;
	}
	
	/// <summary>
	/// Replaces a straight or turn tail with a curve from the same start to destinationPosition,
	/// ending along destinationDirection; other tails stay and the curve follows them. The
	/// destination node becomes the curve's neighbour.
	/// </summary>
	private IRailNode CurveRoute(IRoute route, IRailNode destinationNode, Vector3 destinationPosition, Vector3 destinationDirection, bool isTwin)
	{
		Vector3 extendingFrom = route.LastNode.Value.Position;
		if (route.LastNode.Value.Type == "Linear" || route.LastNode.Value.Type == "Turn")
		{
			route.RemoveLast();
		}
		IRailNode newCurve = new CurveRailNode(extendingFrom, _currentHeight, destinationPosition, destinationDirection, isTwin);
		newCurve.Neighbours.Add(destinationNode);
		route.AddNode(newCurve);
		return newCurve;
	}
	
	/// <summary>
	/// Stretches the route straight along the tail's direction by distance. While FirstExtend is
	/// set a new tail is appended at the end point, so the old tail becomes the segment
	/// UpdateRouteTrack draws; otherwise the existing tail is moved there. The stretch is refused
	/// when the end point would fall behind the segment's start.
	/// </summary>
	private bool ExtendRoute (IRoute route, float distance)
	{
		Vector3 extendingFrom = route.LastNode.Value.Position;
		Vector3 extendingDirection = route.LastNode.Value.Direction;
		
		IRailNode fromLine = route.LastNode.Previous.Value;
		Vector3 startPosition;
		bool midDrag = false;
		
		// Mid-drag the segment's own start is the reference; on a first stretch it is the previous
		// segment's far end, Position when flipped.
		if (!route.FirstExtend && (fromLine.Type == "Linear" || fromLine.Type == "Junction"))
		{
			startPosition = fromLine.Position;
			midDrag = true;
		}
		else 
		{
			route.FirstExtend = true;
			if (fromLine.IsFlipped)
			{
				startPosition = fromLine.Position;
			}
			else
			{
				startPosition = fromLine.EndPosition;
			}
		}
		Vector3 endPosition = extendingFrom + extendingDirection * distance;
		Vector3 actualDirection =  endPosition - startPosition;
		
		// Example: start (0,0,0), direction (0,0,1), tail (0,0,100), distance -120: the end
		// (0,0,-20) lies behind the start, the dot product is -20, and the call returns false.
		if (Vector3.Dot(actualDirection, extendingDirection) >= 0)
		{
			if (route.FirstExtend)
			{
				route.LastNode.Value.RaisedHeight = _currentHeight;
				if (_selectedNode == route.LastNode.Previous.Value && midDrag)
				{
					_highlightNode = _selectedNode;
					_selectedNode = route.LastNode.Value;
					_extendingFrom = _selectedNode.Position;
					_extensionStart = _extendingFrom;
				}
				
				IRailNode newExtension = new LinearRailNode(endPosition, _currentHeight);
				route.AddNode(newExtension);
				route.FirstExtend = false;
			}
			else
			{
				IRailNode currentExtending = route.LastNode.Value;
				currentExtending.RaisedHeight = _currentHeight;
				currentExtending.Position = endPosition;
				route.LastNode.Previous.Value.Update();
				currentExtending.Update();
			}
			return true;
		}
		else 
		{
			return false;
		}
	}
	
	/// <summary>
	/// Makes a SplitFromOrigin junction at splitPoint and bends its turning route at once.
	/// </summary>
	private Junction SplitRoute(IRailNode node, Vector3 splitPoint, float radius, float angle, bool left)
	{
		Junction junction = CreateJunction(node, splitPoint, JunctionType.SplitFromOrigin);
		TurnRoute(junction.TurningNode.Route, radius, angle, left);
		return junction;
	}
	
	/// <summary>
	/// Asks the route to split at position. EndToEnd first drops a non-tunnel route's tail. For the
	/// other types the split node's track and cells are released, the new routes registered, and
	/// the following node and the segment before the origin occupy their cells; the caller draws
	/// them.
	/// </summary>
	private Junction CreateJunction(IRailNode node, Vector3 position, JunctionType type)
	{
		if (type == JunctionType.EndToEnd && node.Type != "Tunnel")
		{
			node.Route.RemoveLast();
		}
		Junction junction = node.Route.JunctionSplit(node, position, type);
		if (type != JunctionType.EndToEnd)
		{
			RemoveTrack(node);
			if (node.IsOccupying)
			{
				_grid.DeoccupyCells(node, node.Points);
			}
			this.AddRoute(junction.FollowingNode.Route);
			if (type == JunctionType.SplitFromOrigin 
			    || type == JunctionType.DuplicateFromOrigin
			    || type == JunctionType.CrossConnectOrigin)
			{
				this.AddRoute(junction.TurningNode.Route);
			}
			
			junction.FollowingNode.UpdatePoints(false, true);
			_grid.OccupyCells(junction.FollowingNode, junction.FollowingNode.Points);
			junction.FollowingNode.IsOccupying = true;
			
			junction.OriginNode.GetLink().Previous.Value.UpdatePoints(false, true);
			_grid.OccupyCells(junction.OriginNode.GetLink().Previous.Value, junction.OriginNode.GetLink().Previous.Value.Points);
			junction.OriginNode.GetLink().Previous.Value.IsOccupying = true;
		}
		
		return junction;
	}
	
	/// <summary>
	/// Throws when the station rail already has a route. Marks it as a route end, straightens the
	/// tail back to curveStart, and curves to the station's Position along its Direction.
	/// </summary>
	private IRailNode CurveRouteTowardsStation (IRoute route, IRailNode node, Vector3 curveStart, bool isTwin)
	{
		if (node.Route != null)
		{
			throw new ArgumentException("Station node already belongs to a route!");
		}
		StationRailNode stationNode = (StationRailNode)node;
		stationNode.SetAsEndOfRoute();
		RevertToLinearAt(route, curveStart);
		Vector3 destinationPosition = stationNode.Position; // do not need to flip when it connects to a station
		return CurveRoute(route, node, destinationPosition, node.Direction, isTwin);
	}
	
	/// <summary>
	/// Curves to whichever end of the target is nearer position.
	/// </summary>
	private IRailNode CurveRouteTowardsTunnel (IRoute route, IRailNode node, Vector3 position, Vector3 curveStart, bool isTwin)
	{
		RevertToLinearAt(route, curveStart);
		float distanceToPosition = Vector3.Distance(position, node.Position);
		float distanceToEndPosition = Vector3.Distance(position, node.EndPosition);
		Vector3 destinationPosition = node.Position;
		if (distanceToEndPosition < distanceToPosition)
		{
			destinationPosition = node.EndPosition;
		}
		return CurveRoute(route, node, destinationPosition, node.Direction, isTwin);
	}
	
	/// <summary>
	/// Records the junction type for FinalizeConnectingToTrack and curves to connectPoint, arriving
	/// along the target for ConnectToFollowing and against it for ConnectToOrigin; the curve is
	/// forced valid.
	/// </summary>
	private IRailNode CurveRouteTowardsRoute(IRoute route, IRailNode destinationNode, Vector3 connectPoint, bool shouldConnectToFollowing, bool isTwin)
	{
		if (shouldConnectToFollowing)
		{
			_currentJunctionType = JunctionType.ConnectToFollowing;
			IRailNode newCurve = CurveRoute(route, destinationNode, connectPoint, destinationNode.Direction, isTwin);
			newCurve.ForceValid = true;
			return newCurve;
		}
		else
		{
			_currentJunctionType = JunctionType.ConnectToOrigin;
			IRailNode newCurve = CurveRoute(route, destinationNode, connectPoint, destinationNode.Direction * -1f, isTwin);
			newCurve.ForceValid = true;
			return newCurve;
		}
	}
	
	/// <summary>
	/// True when the tail's direction is closer to the target's than to its reverse, ties included.
	/// Example: tail (0,0,1) and target (0,0,1): 0 against 180 degrees gives true.
	/// </summary>
	private bool ShouldConnectToFollowing(IRoute route, IRailNode destinationNode)
	{
		float angleFromFollowing = Vector3.Angle(route.LastNode.Value.Direction, destinationNode.Direction);
		float angleFromOrigin = Vector3.Angle(route.LastNode.Value.Direction, destinationNode.Direction * -1f);
		if (angleFromFollowing > angleFromOrigin)
		{
			return false;
		}
		else 
		{
			return true;
		}
	}
	
	/// <summary>
	/// Straightens the route back to its extension start, the twin's start for the twin route, and
	/// curves it end to end onto destinationNode. A target route hanging from a loose EndToEnd
	/// junction is joined at its start along that junction's direction, with _junctionCreated set
	/// so FinalizeConnectingToTrack reuses it; any other target is joined at its far end, arriving
	/// against its direction.
	/// </summary>
	private IRailNode JoinRouteToRoute(IRoute route, IRailNode destinationNode, bool isTwin)
	{
		if (route != this._selectedRoute)
		{
			RevertToLinearAt(route, _twinExtensionStart);
		}
		else 
		{
			RevertToLinearAt(route, _extensionStart);
		}
		Vector3 direction;
		if (destinationNode.Route.FirstNode.Value.Type == "Junction" && ((JunctionRailNode)destinationNode.Route.FirstNode.Value).Junction.Type == JunctionType.EndToEnd 
		    && ((JunctionRailNode)destinationNode.Route.FirstNode.Value).Junction.FollowingNode.Route == null)
		{
			_junctionCreated = true;
			if (destinationNode.IsFlipped)
			{
				_connectPoint = destinationNode.EndPosition;
			}
			else
			{
				_connectPoint = destinationNode.Position;
			}
			direction = destinationNode.Route.FirstNode.Value.Direction;
		}
		else 
		{
			if (destinationNode.IsFlipped)
			{
				_connectPoint = destinationNode.Position;
			}
			else
			{
				_connectPoint = destinationNode.EndPosition;
			}
			direction = destinationNode.Direction * -1f;
		}
		this._currentJunctionType = JunctionType.EndToEnd;
		return CurveRoute (route, destinationNode, _connectPoint, direction, isTwin);
	}
	
	private void Start ()
	{
	}
	
	/// <summary>
	/// Editor debug drawing: each route draws itself, and each held station rail gets a white
	/// sphere of radius 3.
	/// </summary>
	private void OnDrawGizmos ()
	{
		foreach (KeyValuePair<int, IRoute> pair in this._routes)
		{
			pair.Value.Draw();
		}
		
		if (_UsingStationRails != null)
		{
			foreach (StationRailNode node in _UsingStationRails.Keys)
			{
				Gizmos.color = new Color(1,1,1,1);
				Gizmos.DrawSphere(node.Position, 3);
			}
		}
	}
	
	/// <summary>
	/// Searches from fromStation to toStation, leaving backwards when the platform is its route's
	/// tail. On success path maps each junction passed to the branch node taken, routes holds the
	/// routes with the departure route on top, directions marks which run backwards, and firstNode
	/// is the departure rail. Returns null when the station has no route or toStation is not
	/// reached.
	/// </summary>
	public Dictionary<Junction, IRailNode> GetPathFromTo(StationRailNode fromStation, StationRailNode toStation, out IRailNode firstNode, 
	                                                     out Stack<IRoute> routes, out Dictionary<IRoute, bool> directions)
	{
		Dictionary<Junction, IRailNode> path = new Dictionary<Junction, IRailNode>();
		directions = new Dictionary<IRoute, bool>();
		firstNode = null;
		routes = new Stack<IRoute>();
		IRailNode next;
		List<StationRailNode> dummy = new List<StationRailNode>();
		List<IRoute> visited = new List<IRoute>();
		if (fromStation.Route != null)
		{
			IRoute route = fromStation.Route;
			bool backwards;
			if (route.LastNode.Value == fromStation)
			{
				backwards = true;
				firstNode = route.LastNode.Value;
				next = route.LastNode.Previous.Value;
			}
			else
			{
				backwards = false;
				firstNode = route.FirstNode.Value;
				next = route.FirstNode.Next.Value;
			}
			// Scan mode is off here; dummy only fills the scan list parameter.
			if (doesNodeReachStation(next.GetLink(), toStation, backwards, ref path, ref routes, ref visited, false, ref dummy, true, ref directions
			                         , 0, null))
			{
				// Routes are pushed as the recursion unwinds, deepest first, so the departure
				// route goes on last and pops first.
				routes.Push(route);
				directions[route] = backwards;
				return path;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Lists the platforms reachable from fromStation in scan mode, leaving out ones this train may
	/// not use. The held-station count starts at 1 when fromStation or its Opposite is held by
	/// another train. Also advances tutorial sequence 1 at step 15.
	/// </summary>
	public List<StationRailNode> GetConnectedPlatforms(StationRailNode fromStation,bool resourceTrain, string iTrainName)
	{
		if (GUIPanelManager.GetTutorialSequence() == 1
			&& GUIPanelManager.GetTutorialStep()==15)
		{
			GUIPanelManager.sInstance.TutorialPanel.Next();		
		}
		
		
		Dictionary<IRoute, bool> directions = new Dictionary<IRoute, bool>();
		Dictionary<Junction, IRailNode> path = new Dictionary<Junction, IRailNode>();
		IRailNode next;
		Stack<IRoute> routes = new Stack<IRoute>();
		List<StationRailNode> result = new List<StationRailNode> ();
		List<IRoute> visited = new List<IRoute>();

		int iUsingStationCount = 0;
	    if(IsOtherTrainUsingStation(fromStation,iTrainName))
			iUsingStationCount++;

		if (fromStation.Route != null)
		{
			IRoute route = fromStation.Route;
			bool backwards;
			if (route.LastNode.Value == fromStation)
			{
				backwards = true;
				next = route.LastNode.Previous.Value;
			}
			else
			{
				backwards = false;
				next = route.FirstNode.Next.Value;
			}

			this.doesNodeReachStation(next.GetLink(), null, backwards, ref path, ref routes, ref visited, true, ref result, resourceTrain, ref directions, iUsingStationCount, iTrainName);
		}
		return result;
	}
			
	/// <summary>
	/// Depth-first walk over routes from node in one direction. Junctions at the far end of the
	/// walk branch into their other routes, and a station continues from its Opposite rail. In
	/// search mode it returns true on reaching station and the callers record the branches taken;
	/// in scan mode nothing returns true, so every branch is explored and reached platforms collect
	/// in scanResult.
	/// </summary>
	private bool doesNodeReachStation (LinkedListNode<IRailNode> node, StationRailNode station, bool goBackwards, 
	                                   ref Dictionary<Junction, IRailNode> dict, ref Stack<IRoute> routes, ref List<IRoute> visitedRoutes,
	                                   bool scanMode, ref List<StationRailNode> scanResult, bool resourceTrain, ref Dictionary<IRoute, bool> directions
	                                   , int iUsingStationCount,string iTrainName)
	{
		LinkedListNode<IRailNode> iterator = node;
		// visitedRoutes is shared by all branches, so each route is walked once in the whole
		// search, from whichever side reaches it first.
		if (visitedRoutes.Contains(node.Value.Route))
		{
			return false;
		}
		visitedRoutes.Add(node.Value.Route);
		while (iterator != null)
		{
			IRailNode current = iterator.Value;
			// A junction counts only at the route end the walk is heading for.
			if ((current.Type == "Junction" && current.Route.LastNode == iterator && !goBackwards) || 
			    (current.Type == "Junction" && current.Route.FirstNode == iterator && goBackwards))
			{
				JunctionRailNode junction = (JunctionRailNode)current;
				// At a branching origin the following route is tried first, then the turning
				// route; a Nothing junction's turning route is walked backwards.
				if (junction == junction.Junction.OriginNode
				    && junction.Junction.Type != JunctionType.ConnectToFollowing
				    && junction.Junction.Type != JunctionType.CrossConnectFollowing
				    && junction.Junction.Type != JunctionType.EndToEnd)
				{
					bool backwards = false;
					
					if (junction.Junction.Type == JunctionType.Nothing)
					{
						backwards = true;
					}
					
					if (this.doesNodeReachStation(junction.Junction.FollowingNode.GetLink(), station, false, ref dict, ref routes, ref visitedRoutes, scanMode, ref scanResult, resourceTrain, ref directions, iUsingStationCount, iTrainName))
					{
						dict[junction.Junction] = junction.Junction.FollowingNode;
						routes.Push(junction.Junction.FollowingNode.Route);
						directions[junction.Junction.FollowingNode.Route] = false;
						return true;
					}
					if (this.doesNodeReachStation (junction.Junction.TurningNode.GetLink(), station, backwards, ref dict, ref routes, ref visitedRoutes, scanMode, ref scanResult, resourceTrain, ref directions, iUsingStationCount, iTrainName))
					{
						routes.Push(junction.Junction.TurningNode.Route);
						dict[junction.Junction] = junction.Junction.TurningNode;
						directions[junction.Junction.TurningNode.Route] =  backwards;
						return true;
					}
					return false;
				}
				// Arriving on the origin or turning side of a merging junction continues on its
				// following route, backwards when an EndToEnd following node is its route's tail.
				if (junction != junction.Junction.FollowingNode)
				{
					if ((junction.Junction.Type == JunctionType.ConnectToFollowing
					     || junction.Junction.Type == JunctionType.EndToEnd
					     || junction.Junction.Type == JunctionType.CrossConnectFollowing))
					{
						//EndToEnd
						if (junction.Junction.Type == JunctionType.EndToEnd && junction.Junction.FollowingNode == junction.Junction.FollowingNode.Route.LastNode.Value)
						{
							goBackwards = true;
						}
						else 
						{
							goBackwards = false;
						}
						
						if (this.doesNodeReachStation(junction.Junction.FollowingNode.GetLink(), station, goBackwards, ref dict, ref routes, ref visitedRoutes, scanMode, ref scanResult, resourceTrain, ref directions, iUsingStationCount, iTrainName))
						{
							routes.Push(junction.Junction.FollowingNode.Route);
							directions[junction.Junction.FollowingNode.Route] = goBackwards;
							return true;
						}
						return false;
					}
				}
				// Arriving backwards at a merge's following node, the walk tries the origin route
				// and then the turning route, both backwards.
				if (junction == junction.Junction.FollowingNode && goBackwards)
				{
					if ((junction.Junction.Type == JunctionType.ConnectToFollowing
					     || junction.Junction.Type == JunctionType.CrossConnectFollowing))
					{
						if (this.doesNodeReachStation(junction.Junction.OriginNode.GetLink(), station, true, ref dict, ref routes, ref visitedRoutes, scanMode, ref scanResult, resourceTrain, ref directions, iUsingStationCount, iTrainName))
						{
							routes.Push(junction.Junction.OriginNode.Route);
							dict[junction.Junction] = junction.Junction.OriginNode;
							directions[junction.Junction.OriginNode.Route] = true;
							return true;
						}
						if (this.doesNodeReachStation (junction.Junction.TurningNode.GetLink(), station, true, ref dict, ref routes, ref visitedRoutes, scanMode, ref scanResult, resourceTrain, ref directions, iUsingStationCount, iTrainName))
						{
							routes.Push(junction.Junction.TurningNode.Route);
							dict[junction.Junction] = junction.Junction.TurningNode;
							directions[junction.Junction.TurningNode.Route] =  true;
							return true;
						}
						return false;
					}
				}
				// Otherwise the walk moves to the origin's route, forward when the origin heads it
				// and backwards when it does not.
				if (goBackwards || junction.Junction.Type == JunctionType.EndToEnd || junction.Junction.Type == JunctionType.Nothing)
				{
					if (junction.Junction.OriginNode == junction.Junction.OriginNode.Route.FirstNode.Value)
					{
						goBackwards = false;
					}
					else
					{
						goBackwards = true;
					}
					
					if (this.doesNodeReachStation(junction.Junction.OriginNode.GetLink(), station, goBackwards, ref dict, ref routes, ref visitedRoutes, scanMode, ref scanResult, resourceTrain, ref directions, iUsingStationCount, iTrainName))
					{
						routes.Push(junction.Junction.OriginNode.Route);
						directions[junction.Junction.OriginNode.Route] = goBackwards;
						return true;
					}
					return false;
				}
			}
			else if (current.Type == "Station")
			{
				StationRailNode st = (StationRailNode)current;
				
				// The count is passed by value, so each branch counts only the held stations on
				// its own path, and a second one ends that branch. Example: a held start gives 1,
				// the next held platform makes 2 and the branch stops.
				if (scanMode && IsOtherTrainUsingStation(st, iTrainName))
				{
					iUsingStationCount++;
					if (iUsingStationCount > 1)
						return false;
				}
				
				// A platform is listed once per pair: skipped when its Opposite is already listed,
				// and resource stations only for resource trains.
				if (scanMode && !scanResult.Contains(st.Opposite))
				{
					if (resourceTrain || !st.Station.IsResourceStation())
					{
						scanResult.Add(st);
					}
				}
				
				// Search mode stops when the walk reaches the target rail itself.
				if (!scanMode && st == station)
				{
					return true;
				}
				
				// The walk passes through the station and goes on from its Opposite rail, away
				// from it along that rail's route.
				StationRailNode opposite = st.Opposite;
				if (opposite.Route != null)
				{
					if (opposite.Route.LastNode.Value == opposite)
					{
						bool result = this.doesNodeReachStation(opposite.GetLink().Previous, station, true, ref dict, ref routes, ref visitedRoutes, scanMode, ref scanResult, resourceTrain, ref directions,iUsingStationCount, iTrainName);
						if (result)
						{
							routes.Push(opposite.Route);
							directions[opposite.Route] = true;
						}
						return result;
					}
					else
					{
						bool result = this.doesNodeReachStation(opposite.GetLink().Next, station, false, ref dict, ref routes, ref visitedRoutes, scanMode, ref scanResult, resourceTrain, ref directions, iUsingStationCount, iTrainName);
						if (result)
						{
							routes.Push(opposite.Route);
							directions[opposite.Route] = false;
						}
						return result;
					}
				}
			}
			// Steps the way the walk heads; reaching the route's end without a branch or station
			// returns false.
			if (goBackwards)
			{
				iterator = iterator.Previous;
			}
			else 
			{
				iterator = iterator.Next;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Lays the visible track for a node from pooled prefab sections. The drawn length is cut into
	/// whole sections of about trackSectionLength, each section's bones are spread evenly along the
	/// node at ground or raised height, and each bone is aimed at the next. Some nodes draw
	/// nothing: double rails off the left-twin route, empty non-junction nodes, EndToEnd junctions
	/// and some junction neighbours.
	/// </summary>
	public void PlaceTrack (IRailNode node)
	{
		if (node.TrackType == TrackType.doubleTrack || node.TrackType == TrackType.doubleRaisedTrack)
		{
			if (node.GetRoute() != null && !node.GetRoute().IsLeftTwin) {
				return;
			}
		}
		if (node.Length == 0 && node.Type != "Junction")
		{
			return;
		}
		if (node.Type == "Junction" && ((JunctionRailNode)node).Junction.Type == JunctionType.EndToEnd)
		{
			return;
		}
		GameObject firstBone = null;
		GameObject lastBone = null;
		GameObject secondLastBone = null;
		float distance = 0f;
		bool isJunction = false;
		float length = node.Length;
		float distanceModifier = 0f;
		// Before a Nothing or ConnectToFollowing turning node the segment stops 60 short, where
		// the junction piece lies.
		if (node.GetLink () != null && node.GetLink ().Next != null && node.GetLink ().Next.Value.Type == "Junction")
		{
			JunctionRailNode nextnode = (JunctionRailNode)node.GetLink ().Next.Value;
			if (nextnode == nextnode.Junction.TurningNode) 
			{
				if (nextnode.Junction.Type == JunctionType.Nothing || nextnode.Junction.Type == JunctionType.ConnectToFollowing)
				{
					length = node.Length - 60;
				}
			}
		}
		// After a turning node of a CrossConnectFollowing or DuplicateFromOrigin junction nothing
		// is drawn; after a SplitFromOrigin one the track starts 60 in.
		if (node.GetLink () != null && node.GetLink ().Previous != null && node.GetLink ().Previous.Value.Type == "Junction")
		{
			JunctionRailNode prevnode = (JunctionRailNode)node.GetLink ().Previous.Value;
			if (prevnode == prevnode.Junction.TurningNode) 
			{
				if (prevnode.Junction.Type == JunctionType.CrossConnectFollowing || prevnode.Junction.Type == JunctionType.DuplicateFromOrigin)
				{
					return;
				}
				else if (prevnode.Junction.Type == JunctionType.SplitFromOrigin)
				{
					distanceModifier = 60;
				}
			}
		}
		// A junction origin is one junction piece of trackSectionLength, or none for
		// CrossConnectFollowing; a following node starts 60 in except for cross connections; a
		// turning node is not drawn.
		if (node.Type == "Junction")
		{
			JunctionRailNode jnode = (JunctionRailNode)node;
			if (jnode == jnode.Junction.OriginNode)
			{
				if (jnode.Junction.Type != JunctionType.CrossConnectFollowing)
				{
					length = trackSectionLength;
					isJunction = true;
				}
				else 
				{
					return;
				}
			}
			else if (jnode == jnode.Junction.FollowingNode && jnode.Junction.Type != JunctionType.CrossConnectOrigin)
			{
				if (jnode.Junction.Type != JunctionType.CrossConnectFollowing)
				{
					distanceModifier = 60;
				}
			}
			else 
			{
				return;
			}
		}
		// A station rail draws half its length.
		if (node.Type == "Station" )
		{
			length = node.Length / 2;
		}
		length -= distanceModifier;
		// Example: length 250, trackSectionLength 60, 5 bones: round(4.17) gives 4 sections and
		// bones 250 / (4 * 4) = 15.625 apart. A length of 20 rounds to 0 sections and is raised to
		// 1.
		int sectionCount = (int)Mathf.Round(length / trackSectionLength);
		if (sectionCount == 0 && length > 0)
		{
			sectionCount = 1;
		}
		int boneCount = trackSectionBoneCount;
		float boneDistance = length / (sectionCount * (trackSectionBoneCount - 1));
		Vector3 lateral = new Vector3(0f, 0f, 0f);
		
		// When the previous segment is plain track of the same type, drawn from this route, its
		// final bone is later aimed at this node's second bone so the two pieces meet.
		if (!isJunction && node.GetRoute() != null && node.GetLink().Previous != null && node.GetLink().Previous.Value.Type != "Junction"
		    && node.GetLink().Previous.Value.Type != "Tunnel" && node.GetLink().Previous.Value.Type != "Station")
		{
			IRailNode prevnode = node.GetLink().Previous.Value;
			if (prevnode.TrackType == node.TrackType)
			{
				if (prevnode.TrackType == TrackType.singleTrack
				    || prevnode.TrackType == TrackType.singleRaisedTrack
				    || prevnode.GetRoute() != null && prevnode.GetRoute().IsLeftTwin)
				{
					secondLastBone = prevnode.GetFinalTrackBone();
				}
			}
		}
		GameObject sectionPrefab;
		Stack<GameObject> trackCache; 
		if (isJunction)
		{
			sectionPrefab = this.GetJunctionTrackSection(node, ref boneCount, ref boneDistance);
			trackCache = this.GetTrackStack(sectionPrefab.name);
		}
		else if (node.TrackType == TrackType.singleTrack 
		         || node.TrackType == TrackType.singleRaisedTrack)
		{
			// A raised node, or one following a raised segment, uses the raised prefab.
			if (node.RaisedHeight > 0f || node.GetRoute() != null && node.GetLink().Previous != null && node.GetLink().Previous.Value.RaisedHeight > 0f)
			{
				sectionPrefab = this.raisedTrackSection;
				trackCache = _raisedTrackCache;
			}
			else
			{
				sectionPrefab = this.trackSection;
				trackCache = _trackCache;
			}
		}
		else
		{
			if (node.RaisedHeight > 0f || node.GetRoute() != null && node.GetLink().Previous != null && node.GetLink().Previous.Value.RaisedHeight > 0f)
			{
				sectionPrefab = this.raisedDoubleTrackSection;
				trackCache = _doubleRaisedTrackCache;
			}
			else
			{
				sectionPrefab = this.doubleTrackSection;
				trackCache = _doubleTrackCache;
			}
		}
		// The chosen prefab is kept so sections after a bridge go back to it.
		GameObject rawSectionPrefab = sectionPrefab;
		Stack<GameObject> rawTrackCache = trackCache;
		for (int i = 0; i < sectionCount; i++) 
		{
			// Each section checks the ground at its start point; below surfaceHeight it uses the
			// bridge prefab of its width.
			if (InWater(node.PointInNode(distance)))
			{
				if (node.TrackType == TrackType.singleTrack || node.TrackType == TrackType.singleRaisedTrack)
				{
					trackCache = _bridgeTrackCache;
					sectionPrefab = bridgeTrackSection;
				}
				else 
				{
					trackCache = _doubleBridgeTrackCache;
					sectionPrefab = doubleBridgeTrackSection;
				}
			}
			else 
			{
				trackCache = rawTrackCache;
				sectionPrefab = rawSectionPrefab;
			}
			GameObject section;
			TrackSectionNode sectionNode;
			// A pooled section is reused if one is free and shifted down 1000 before its bones are
			// placed again; a new one is named after its prefab, the key of its pool.
			if (trackCache.Count > 0)
			{
				section = trackCache.Pop();
				section.transform.Translate(0, -1000, 0);
				sectionNode = section.GetComponent<TrackSectionNode>();
			}
			else
			{
				section = (GameObject)GameObject.Instantiate(sectionPrefab, node.PointInNode(distance), Quaternion.identity);
				section.name = sectionPrefab.name;
				sectionNode = section.GetComponent<TrackSectionNode>();
				sectionNode.Init();
			}
			sectionNode.Node = node;
			for (int j = 0; j < boneCount; j ++)
			{
				lastBone = sectionNode.Bones[j];
				if (j == 0)
				{
					// Only a section's first bone is registered with the node.
					node.AddTrackSection(lastBone);
				}
				if (isJunction)
				{
					// Last bone of a junction piece: the bone before it is aimed along the
					// straight route, then the last bone is moved onto the branch and aimed along
					// it. A duplicate piece stops after the first aim.
					if (j == boneCount - 1 && boneCount > 2)
					{
						JunctionRailNode junc = (JunctionRailNode)node;
						Vector3 pointToLookAt;
						IRailNode lastNode;
						float modifier;
						if (junc.Junction.Type == JunctionType.ConnectToFollowing)
						{
							lastNode = junc.Junction.OriginNode.GetLink().Previous.Value;
							modifier = lastNode.Length - 10f;
						}
						else 
						{
							lastNode = junc.Junction.FollowingNode;
							modifier = distance + 10f;	
						}
						// Double pieces are placed offset by half of routeSpacing.
						float lateralDistance = routeSpacing / 2;
						if (node.TrackType == TrackType.singleTrack 
						    || node.TrackType == TrackType.singleRaisedTrack)
						{
							pointToLookAt = lastNode.PointInNode(modifier);
						}
						else 
						{
							pointToLookAt = lastNode.PointInNodeWithOffset(modifier, lateralDistance);
						}
						
						pointToLookAt = GridArithmetic.GetMapHeightAtLocation(pointToLookAt);
						pointToLookAt.y += node.GetRaisedHeightAt (modifier);
						
						if (pointToLookAt.y < surfaceHeight)
						{
							pointToLookAt.y = surfaceHeight;
						}
						firstBone.transform.LookAt(pointToLookAt, Vector3.up);
						firstBone.transform.Rotate(-90, 90, 0);
						if (junc.Junction.Type == JunctionType.DuplicateFromOrigin)
						{
							break;
						}
						
						IRailNode turnNode;
						float followModifier;
						// For a split the branch is read from the turn after the turning node,
						// near its start; for the other types from the segment before the turning
						// node, near its end.
						if (junc.Junction.Type == JunctionType.SplitFromOrigin)
						{
							turnNode = junc.Junction.TurningNode.GetLink().Next.Value;
							followModifier = boneDistance;
							modifier = boneDistance + 10f;
							
						}
						else 
						{
							if (junc.Junction.Type == JunctionType.Nothing)
							{
								if (junc.Junction.TurningNode.Twin != null)
								{
									turnNode = junc.Junction.TurningNode.Twin.GetLink().Previous.Value;
								}
								else
								{
									turnNode = junc.Junction.TurningNode.GetLink().Previous.Value;
								}
							}
							else
							{
								turnNode = junc.Junction.TurningNode.GetLink().Previous.Value;
							}
							followModifier = turnNode.Length - boneDistance;
							modifier = turnNode.Length - boneDistance - 10;
							
						}
						
						lateralDistance = routeSpacing / 2;
						if (node.TrackType == TrackType.singleTrack 
						    || node.TrackType == TrackType.singleRaisedTrack
						    || junc.Junction.Type == JunctionType.DuplicateFromOrigin)
						{
							lateral = turnNode.PointInNode(followModifier);
							pointToLookAt = turnNode.PointInNode(modifier);
						}
						else 
						{
							lateral = turnNode.PointInNodeWithOffset(followModifier, lateralDistance);
							pointToLookAt = turnNode.PointInNodeWithOffset(modifier, lateralDistance);
						}
						lateral = GridArithmetic.GetMapHeightAtLocation(lateral);
						float lateralModifier = node.GetRaisedHeightAt(boneDistance);
						lateral.y += lateralModifier;
						
						pointToLookAt = GridArithmetic.GetMapHeightAtLocation(pointToLookAt);
						float pointToLookAtModifier = node.GetRaisedHeightAt(modifier);
						pointToLookAt.y += pointToLookAtModifier;
						lastBone.transform.position = lateral;
						lastBone.transform.LookAt (pointToLookAt, Vector3.up);
						lastBone.transform.Rotate (-90, 90, 0);
						break;
					}
					// Junction bones follow the following node; ConnectToFollowing pieces count
					// the distance from the other end.
					JunctionRailNode junctionNode = (JunctionRailNode)node;
					float newDistance;
					if (junctionNode.Junction.Type == JunctionType.ConnectToFollowing)
					{
						newDistance = boneDistance - distance;
					}
					else 
					{
						newDistance = distance;
					}
					if (node.TrackType == TrackType.singleTrack 
					    || node.TrackType == TrackType.singleRaisedTrack)
					{
						lateral = junctionNode.Junction.FollowingNode.PointInNode(newDistance);
					}
					else
					{
						lateral = junctionNode.Junction.FollowingNode.PointInNodeWithOffset(newDistance, routeSpacing / 2);
					}
				}
				else if (node.TrackType == TrackType.singleTrack 
				         || node.TrackType == TrackType.singleRaisedTrack)
				{
					lateral = node.PointInNode(distance + distanceModifier);
				}
				else
				{
					lateral = node.PointInNodeWithOffset(distance + distanceModifier, routeSpacing / 2);
				}
				// Bones sit on the ground plus the node's raised height, never below
				// surfaceHeight.
				lateral = GridArithmetic.GetMapHeightAtLocation(lateral);
				
				lateral.y += node.GetRaisedHeightAt(distance);
				if (lateral.y < surfaceHeight)
				{
					lateral.y = surfaceHeight;
				}
				// Each placed bone turns the previous one toward it, with Rotate(-90, 90, 0)
				// matching the prefab's axes.
				if (firstBone != null && j != 0)
				{
					firstBone.transform.LookAt(lateral, Vector3.up);
					firstBone.transform.Rotate(-90, 90, 0);
				}
				if (secondLastBone != null && j == 1)
				{	
					secondLastBone.transform.LookAt(lateral, Vector3.up);
					secondLastBone.transform.Rotate(-90, 90, 0);
				}
				lastBone.transform.position = lateral;
				distance += boneDistance;
				firstBone = lastBone;
			}
			// The next section starts on this section's last bone, since the loop stepped one
			// boneDistance past it.
			secondLastBone = lastBone;
			distance -= boneDistance;	
			// Each section is lifted 0.63 after its bones are placed.
			section.transform.position += new Vector3(0f, 0.63f, 0f);
		}
	}
	
	/// <summary>
	/// Water is wherever the ground height at the point is below surfaceHeight.
	/// </summary>
	private bool InWater (Vector3 position)
	{
		position = GridArithmetic.GetMapHeightAtLocation(position);
		return position.y < surfaceHeight;
	}
	
	/// <summary>
	/// Fits a circular arc that leaves fromPosition along fromDirection and passes through toPoint.
	/// If the chord makes angle theta with the direction, the arc turns 2 theta with radius chord /
	/// (2 sin theta); the code writes this with alpha = 90 - theta. Arcs turning less than
	/// angleThreshold are refused; others are clamped to at most 180 degrees and a radius of 10 to
	/// 500, rounded to 0.01.
	/// </summary>
	private bool GetArc(Vector3 fromPosition, Vector3 fromDirection, Vector3 toPoint, out float radius, out float angle, out bool left)
	{
		Vector3 toPointVector = toPoint - fromPosition;
		Vector3 fromPerpendicular = new Vector3(fromDirection.z, 0f, fromDirection.x * -1f);
		fromPerpendicular.Normalize();
		// The side comes from the chord against the right-hand perpendicular (z, 0, -x): within 90
		// degrees is a right turn.
		if (Vector3.Angle(toPointVector, fromPerpendicular) <= 90f)
		{
			left = false;
		}
		else
		{
			left = true;
		}
		float alpha = 90 - Vector3.Angle(toPointVector, fromDirection);
		float altAlpha = Mathf.Deg2Rad * alpha;
		float distance = toPointVector.magnitude;
		// Example: direction (0,0,1), chord (30,0,30): theta 45, alpha 45, chord 42.43, radius
		// 42.43 / (2 * 0.707) = 30, turn 90 degrees to the right.
		radius = distance / (2f * Mathf.Cos(altAlpha));
		angle = 180 - (2 * alpha);
		if (angle < this.angleThreshold) 
		{
			return false;
		}
		angle = Mathf.Clamp(angle, (float)this.angleThreshold, 180f);
		radius = Mathf.Clamp(radius, 10f, 500f);
		angle = Mathf.Round(angle * 100f) / 100f;
		radius = Mathf.Round(radius * 100f) / 100f;
		return true;
	}
	
	/// <summary>
	/// Collects the nodes passed to the occupancy check as a segment's neighbours: its previous and
	/// next nodes and their twins, every part of any junction among them, a station's Opposite, and
	/// the node's own Neighbours. The list may hold the same node more than once.
	/// </summary>
	public List<IGriddable> getNodeNeighbours(IRailNode node)
	{
		List<IGriddable> neighbours = new List<IGriddable>();
		LinkedListNode<IRailNode> link = node.GetLink();
		if (link.Previous != null)
		{
			AddNeighbour(ref neighbours, link.Previous.Value, false);
			// A single rail leaving double track also lists the previous segment's twin, added
			// without following its links.
			if ((node.TrackType == TrackType.singleTrack 
			    || node.TrackType == TrackType.singleRaisedTrack)
			    && (link.Previous.Value.TrackType == TrackType.doubleTrack 
			    || link.Previous.Value.TrackType == TrackType.doubleRaisedTrack))
			{
				if (link.Previous.Value.Twin != null)
				{
					neighbours.Add(link.Previous.Value.Twin);
				}
			}
			else if (link.Previous.Value.Twin != null)
			{
				AddNeighbour(ref neighbours, link.Previous.Value.Twin, false);
				if (link.Previous.Value.Twin.GetLink() != null 
				    && link.Previous.Value.Twin.GetLink().Next != null)
				{
					AddNeighbour(ref neighbours, link.Previous.Value.Twin.GetLink().Next.Value, true);
				}
			}
		}
		if (link.Next != null)
		{
			AddNeighbour(ref neighbours, link.Next.Value, true);
			if (link.Next.Value.Twin != null)
			{
				AddNeighbour(ref neighbours, link.Next.Value.Twin, true);
			}
		}
		//treat node's junction as neighbours and Junction's neighbours as junction's neighbours
		if (node.Type=="Junction")
		{
			JunctionRailNode junctionNode = (JunctionRailNode)node;
			if(junctionNode.Junction!=null)
			{
				neighbours.Add(junctionNode.Junction.FollowingNode);
				neighbours.Add(junctionNode.Junction.FollowingNode.GetLink().Next.Value);
				neighbours.Add(junctionNode.Junction.TurningNode);
				if (junctionNode.Junction.Type == JunctionType.SplitFromOrigin
				    || junctionNode.Junction.Type == JunctionType.DuplicateFromOrigin)
				{
					neighbours.Add(junctionNode.Junction.TurningNode.GetLink().Next.Value);
				} 
				else if (junctionNode.Junction.Type != JunctionType.EndToEnd)
				{
					neighbours.Add(junctionNode.Junction.TurningNode.GetLink().Previous.Value);
				}
				neighbours.Add(junctionNode.Junction.OriginNode);
				if (junctionNode.Junction.OriginNode.GetLink().Previous != null)
				{
					neighbours.Add(junctionNode.Junction.OriginNode.GetLink().Previous.Value);
				}
				if (junctionNode.Junction.OriginNode.GetLink().Next != null 
				    && junctionNode.Junction.OriginNode == junctionNode.Junction.OriginNode.Route.FirstNode.Value)
				{
					neighbours.Add(junctionNode.Junction.OriginNode.GetLink().Next.Value);
				}
			}
		}
		if (node.Type == "Station")
		{
			StationRailNode stationNode = (StationRailNode)node;
			neighbours.Add(stationNode.Opposite);
		}
		neighbours.AddRange(node.Neighbours);
		return neighbours;
	}
	
	/// <summary>
	/// Adds the node, every part of its junction if it is one, and, for a zero-length node, the
	/// next node further on in the same direction, so an empty placeholder does not hide the
	/// segment behind it.
	/// </summary>
	private void AddNeighbour(ref List<IGriddable> neighbours, IRailNode node, bool next)
	{
		neighbours.Add(node);
		//treat node's junction as neighbours and Junction's neighbours as junction's neighbours
		if (node.Type == "Junction")
		{
			JunctionRailNode junctionNode = (JunctionRailNode)node;
			if (junctionNode.Junction != null)
			{
				neighbours.Add(junctionNode.Junction.FollowingNode);
				neighbours.Add(junctionNode.Junction.FollowingNode.GetLink().Next.Value);
				neighbours.Add(junctionNode.Junction.TurningNode);
				if (junctionNode.Junction.Type == JunctionType.SplitFromOrigin
				    || junctionNode.Junction.Type == JunctionType.DuplicateFromOrigin)
				{
					neighbours.Add(junctionNode.Junction.TurningNode.GetLink().Next.Value);
				} 
				else if (junctionNode.Junction.Type != JunctionType.EndToEnd)
				{
					neighbours.Add(junctionNode.Junction.TurningNode.GetLink().Previous.Value);
				}
				neighbours.Add(junctionNode.Junction.OriginNode);
				if (junctionNode.Junction.OriginNode.GetLink().Previous != null)
				{
					neighbours.Add(junctionNode.Junction.OriginNode.GetLink().Previous.Value);
				}
				if (junctionNode.Junction.OriginNode.GetLink().Next != null 
				    && junctionNode.Junction.OriginNode == junctionNode.Junction.OriginNode.Route.FirstNode.Value)
				{
					neighbours.Add(junctionNode.Junction.OriginNode.GetLink().Next.Value);
				}
			}
		}
		if (node.Length == 0)
		{
			if (next && node.GetLink().Next != null)
			{
				AddNeighbour(ref neighbours, node.GetLink().Next.Value, true);
			}
			else if (node.GetLink().Previous != null)
			{
				AddNeighbour(ref neighbours, node.GetLink().Previous.Value, false);

			}
		}
	}
	
	/// <summary>
	/// Throws KeyNotFoundException for a name with no registered pool.
	/// </summary>
	public Stack<GameObject> GetTrackStack(string sectionName)
	{
		return _trackStacks[sectionName];
	}
		
	/// <summary>
	/// Overrides boneCount and boneDistance for junction pieces and picks the left or right prefab.
	/// Nothing and ConnectToOrigin (whose curve arrives against the target, as Nothing's does) and
	/// ConnectToFollowing use opposite sign tests on the same vector. Returns null for any other
	/// junction type.
	/// </summary>
	private GameObject GetJunctionTrackSection(IRailNode node, ref int boneCount, ref float boneDistance)
	{
		JunctionRailNode junction = (JunctionRailNode)node;
		if (junction.Junction.Type == JunctionType.CrossConnectOrigin)
		{
			// Cross pieces use two bones 30 apart; the other junction pieces use three bones 60
			// apart.
			boneCount = 2;
			boneDistance = 30f;
			if (node.RaisedHeight > 0f)
			{
				return this.raisedCrossJunctionTrackSection;
			}
			else
			{
				return this.crossJunctionTrackSection;
			}
		}
		// Duplicate pieces always use the ground-level single right prefab.
		if (junction.Junction.Type == JunctionType.DuplicateFromOrigin)
		{
			boneCount = 3;
			boneDistance = 60f;
			return this.junctionRightTrackSection;
		}
		if (junction.Junction.Type == JunctionType.SplitFromOrigin)
		{
			boneCount = 3;
			boneDistance = 60f;
			// A split takes its side from the turn on its turning route.
			TurnRailNode turn = (TurnRailNode)junction.Junction.TurningNode.GetLink().Next.Value;
			if (turn.Left)
			{
				if (node.Twin != null)
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedDoubleJunctionLeftTrackSection;
					}
					else
					{
						return this.doubleJunctionLeftTrackSection;
					}
				}
				else
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedJunctionLeftTrackSection;
					}
					else
					{
						return this.junctionLeftTrackSection;
					}
				}
			}
			else
			{
				if (node.Twin != null)
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedDoubleJunctionRightTrackSection;
					}
					else
					{
						return this.doubleJunctionRightTrackSection;
					}
				}
				else
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedJunctionRightTrackSection;
					}
					else
					{
						return this.junctionRightTrackSection;
					}
				}
			}
		}
		if (junction.Junction.Type == JunctionType.Nothing || junction.Junction.Type == JunctionType.ConnectToOrigin)
		{
			boneCount = 3;
			boneDistance = 60f;
			// The side comes from where the turning route's segment lies against the origin
			// segment's right perpendicular. Example: perpendicular (1,0,0), offset (-40,0,10):
			// the dot product is -40, so the left piece.
			Vector3 turnOffset = junction.Junction.TurningNode.GetLink().Previous.Value.Position - junction.Junction.OriginNode.GetLink().Previous.Value.Position;
			if (Vector3.Dot(junction.Junction.OriginNode.GetLink().Previous.Value.RightPerpendicular, turnOffset) < 0)
			{
				if (node.Twin != null)
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedDoubleJunctionLeftTrackSection;
					}
					else
					{
						return this.doubleJunctionLeftTrackSection;
					}
				}
				else
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedJunctionLeftTrackSection;
					}
					else
					{
						return this.junctionLeftTrackSection;
					}
				}
			}
			else
			{
				if (node.Twin != null)
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedDoubleJunctionRightTrackSection;
					}
					else
					{
						return this.doubleJunctionRightTrackSection;
					}
				}
				else
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedJunctionRightTrackSection;
					}
					else
					{
						return this.junctionRightTrackSection;
					}
				}
			}
		}
		// The same vector with the test reversed, so the offset (-40,0,10) above gives the right
		// piece here.
		if (junction.Junction.Type == JunctionType.ConnectToFollowing)
		{
			boneCount = 3;
			boneDistance = 60f;
			Vector3 turnOffset = junction.Junction.TurningNode.GetLink().Previous.Value.Position - junction.Junction.OriginNode.GetLink().Previous.Value.Position;
			if (Vector3.Dot(junction.Junction.OriginNode.GetLink().Previous.Value.RightPerpendicular, turnOffset) >= 0)
			{
				if (node.Twin != null)
				{
					if (node.RaisedHeight > 0)
					{
						return this.raisedDoubleJunctionLeftTrackSection;
					}
					else
					{
						return this.doubleJunctionLeftTrackSection;
					}
				}
				else
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedJunctionLeftTrackSection;
					}
					else
					{
						return this.junctionLeftTrackSection;
					}
				}
			}
			else
			{
				if (node.Twin != null)
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedDoubleJunctionRightTrackSection;
					}
					else
					{
						return this.doubleJunctionRightTrackSection;
					}
				}
				else
				{
					if (node.RaisedHeight > 0f)
					{
						return this.raisedJunctionRightTrackSection;
					}
					else
					{
						return this.junctionRightTrackSection;
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Destroys the marked nodes only when any are marked.
	/// </summary>
	public void ConfirmDelete()
	{
		if(_deleteStacks.Count>0)
		{
			DeleteResult ();
		}
	}
	
	/// <summary>
	/// Unmarks a node and, for double track, its twin, restoring the default color; does nothing
	/// when no node is marked.
	/// </summary>
	public void UndoDelete(IRailNode undoNode)
	{
		if (_deleteStacks.Count == 0)
		{
			return;
		}
		
		undoNode.SetTrackMaterial(defaultRouteMaterial);
		if (undoNode.TrackType == TrackType.doubleTrack || undoNode.TrackType == TrackType.doubleRaisedTrack)
		{
			if (undoNode.Twin != null)
			{
				IRailNode twin = undoNode.Twin;
				twin.SetTrackMaterial(defaultRouteMaterial);
				_deleteStacks.Remove(twin);
			}
		}
		_deleteStacks.Remove(undoNode);
	}
	
	/// <summary>
	/// Restores the color of every marked node and clears the marks without destroying anything.
	/// </summary>
	public void CancelDelete()
	{
		foreach(IRailNode node in _deleteStacks)
		{
			node.SetTrackMaterial(defaultRouteMaterial);
		}
		_deleteStacks.Clear();
	}
	
	/// <summary>
	/// Destroys marked nodes in the order they were marked, then clears the list.
	/// </summary>
	public void DeleteResult()
	{
		foreach (IRailNode node in _deleteStacks)
		{
			DestroyNode(node);
		}
		_deleteStacks.Clear();
	}
	
	/// <summary>
	/// Tool modes; raised building has no values of its own and is carried by _currentHeight.
	/// </summary>
	private enum PossibleActions : int
	{
		beforeExtending,
		beforeDoubleExtending,
		beforeDestroying,
		beforeScheduling,
		beforeCrossJunction,
		doNothing,
		clickTest
	}
}
