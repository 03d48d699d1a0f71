/*
 * Keeps one shared map from integer grid cells to the objects occupying them, plus a second index
 * from each X-Z column to the occupied cells in that column. World positions are turned into cells
 * by RealV3ToGrid, so the occupy, free and lookup methods accept raw positions, while
 * GetOccupierFromGrid and the IsGrid... checks take cell coordinates directly. Occupiers are told
 * apart only by their GriddableType string, which drives the filtered lookups, the route-node
 * overlap rules, debug colours and cleanup. Both maps have to change together, which OccupyCells,
 * both DeoccupyCells overloads and TransformAndGridDelete each do.
 */
using UnityEngine;
using System.Collections.Generic;

using Planning;

public class CityGrid : IGrid
{
    /// <summary>
    /// Created lazily by GetInstance and dropped by ClearGrid.
    /// </summary>
    private static CityGrid Instance;
	/// <summary>
	/// Keys are floored cell coordinates; one occupier can hold many keys, one per cell it covers.
	/// </summary>
	private Dictionary<Vector3, IGriddable> _gridDict;
    /// <summary>
    /// Key is a cell with y set to 0; the value holds every full cell key in that column. Sets that
    /// become empty are kept, not removed.
    /// </summary>
    private Dictionary<Vector3, HashSet<Vector3> > _gridKeyDictXZ;


	/// <summary>
	/// World units per cell on each axis; RealV3ToGrid divides by these and DrawGrid multiplies by
	/// them.
	/// </summary>
	private int _cellSizeX = 10;
	private int _cellSizeY = 5;
	private int _cellSizeZ = 10;
	
	/* Specifics for this grid independant class */
    private GameObject _rulesTargetGameObject;

    private CityGrid()
    {
		_gridDict = new Dictionary<Vector3, IGriddable>();
        _gridKeyDictXZ = new Dictionary<Vector3, HashSet<Vector3>>();
    	_rulesTargetGameObject = GameObject.Find("Level01");
    }

    /// <summary>
    /// The first call builds the grid; after ClearGrid, the next call builds a new empty one.
    /// </summary>
    public static CityGrid GetInstance()
    {
        if (Instance == null)
        {
            Instance = new CityGrid();
        }
        return Instance;
    }

    public Dictionary<Vector3, IGriddable> Dictionary()
    {
        return _gridDict;
    }

    /// <summary>
    /// Files a full cell key under its column, creating the column's set on first use; the HashSet
    /// absorbs duplicates.
    /// </summary>
    void AddKeyDictXZ( Vector3 iValue )
    {
        Vector3 _Key = iValue;
        _Key.y = 0;
        HashSet<Vector3> _Value;
        if (_gridKeyDictXZ.ContainsKey(_Key))
        {
            _Value = _gridKeyDictXZ[_Key];
        }
        else
        {
            _Value = new HashSet<Vector3>();
            _gridKeyDictXZ.Add(_Key, _Value);
        }
        _Value.Add(iValue);
    }

    /// <summary>
    /// Removes the key from its column's set but leaves the set in the index, even when it is
    /// empty; a column that was never added is ignored.
    /// </summary>
    void RemoveKeyDictXZ(Vector3 iValue)
    {
        Vector3 _Key = iValue;
        _Key.y = 0;
        if (!_gridKeyDictXZ.ContainsKey(_Key)) { return; }

        HashSet<Vector3> _Value = _gridKeyDictXZ[_Key];
        _Value.Remove(iValue);
    }


    public int CellSizeX { get { return _cellSizeX; } }
    public int CellSizeY { get { return _cellSizeY; } }
    public int CellSizeZ { get { return _cellSizeZ; } }

    /// <summary>
    /// Takes a world position; IsGridCellOccupied below takes a cell coordinate as is.
    /// </summary>
    public bool IsCellOccupied(Vector3 vect3)
    {
		Vector3 gridLocation = RealV3ToGrid(vect3);
        return _gridDict.ContainsKey(gridLocation);
    }

	public bool IsGridCellOccupied(Vector3 gridLocation)
	{
		return _gridDict.ContainsKey(gridLocation);
	}

	/// <summary>
	/// rootPos and gridSize are in cells, and gridSize.z is the depth. For a size of 4 the offsets
	/// run -2..1 around rootPos, for a size of 3 -1..1.
	/// </summary>
	public bool IsGridCellRangeOccupied(Vector3 rootPos, Vector3 gridSize)
	{
		List<Vector3> posList = new List<Vector3>();
        int xSize = (int)gridSize.x;
        int zSize = (int)gridSize.z;

        // A 1x1 footprint checks only rootPos; gridSize.y is never read.
        if (xSize == 1 && zSize == 1)
			posList.Add(rootPos);
		else
		{
			// -1 * xSize / 2 is integer division that truncates toward zero, so the loop covers
			// exactly xSize columns, and likewise zSize rows.
			for (int _x = Mathf.FloorToInt(-1 * xSize / 2); _x < xSize - xSize / 2; _x++)
			{
                Vector3 columnPos = rootPos; 
                columnPos.x += _x;

                for (int _z = Mathf.FloorToInt(-1 * zSize / 2); _z < zSize - zSize / 2; _z++)
                {
                    Vector3 cellPos = columnPos;
                    cellPos.z += _z;

                    posList.Add(cellPos);
                }
			}
		}

        // A cell blocks if its terrain is anything other than inland, or if it already has an
        // occupier; the first blocking cell ends the check. Terrain is looked up by the cell's x
        // and z cast to int.
        foreach (Vector3 objectVect3 in posList)
		{
            TerrainGrid.TerrainType ttype = TerrainGrid.GetTerrainZone((int)objectVect3.x, (int)objectVect3.z);
            if (ttype != TerrainGrid.TerrainType.ZONE_INLAND)
			{
				return true;
			}
			if (_gridDict.ContainsKey(objectVect3))
			{
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Converts each world position in turn and returns true at the first occupied cell; an empty
    /// list gives false.
    /// </summary>
    public bool AreCellsOccupied(List<Vector3> vector3List)
    {
        foreach (Vector3 vect3 in vector3List)
        {
			Vector3 gridLocation = RealV3ToGrid(vect3);
			if(_gridDict.ContainsKey(gridLocation))
			{
                return true;
			}
        }
		return false;
    }

    /// <summary>
    /// Occupiers listed in filter are ignored, so a caller can pass itself or its neighbours and
    /// test a placement without hitting them.
    /// </summary>
    public bool AreCellsOccupied(List<Vector3> vector3List, List<IGriddable> filter)
    {
        foreach (Vector3 vect3 in vector3List)
        {
            Vector3 gridLocation = RealV3ToGrid(vect3);
            if (_gridDict.ContainsKey(gridLocation))
            {
                if(!filter.Contains(_gridDict[gridLocation]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// For a caller that is not a RouteNode, this behaves like the filtered overload. A route-node
    /// caller is blocked only by another route node, and only if that overlap fails the checks
    /// below; other occupier types never block it.
    /// </summary>
    public bool AreCellsOccupied(IGriddable caller, List<Vector3> vector3List, List<IGriddable> filter)
    {
        foreach (Vector3 vect3 in vector3List)
        {
            Vector3 gridLocation = RealV3ToGrid(vect3);
            if (_gridDict.ContainsKey(gridLocation))
            {
                if (!filter.Contains(_gridDict[gridLocation]))
                {
                    if (caller.GriddableType != "RouteNode")
                        return true;

                    if (_gridDict[gridLocation].GriddableType == "RouteNode")
                    {
                        {
                            // Overlap is allowed only when the occupant's predecessor in its
                            // linked list is the Twin of the caller's predecessor; a missing link
                            // or predecessor on either side blocks.
                            bool bContinue = false;
                            IRailNode _cNode = caller as IRailNode;
                            IRailNode _gNode = _gridDict[gridLocation] as IRailNode;

                            LinkedListNode<IRailNode> _cLink = _cNode.GetLink();
                            LinkedListNode<IRailNode> _gLink = _gNode.GetLink();
                            if (_cLink != null && _cLink.Previous != null)
                            {
                                IRailNode _cPrevious = _cLink.Previous.Value;

                                if (_gLink != null && _gLink.Previous != null && _gLink.Previous.Value == _cPrevious.Twin)
                                {
                                    bContinue = true;
                                }
                            }

                            if (bContinue == false)
                            {
                                return true;
                            }

                            // With d running from caller to occupant, the overlap blocks if d
                            // points along the caller's direction (dot > 0) or against the
                            // occupant's direction (dot < 0). For example, a caller from (0,0,0)
                            // to (10,0,0) and an occupant from (-5,0,0) to (-15,0,0) give d =
                            // (-5,0,0), with dots -50 and 50, so the overlap is allowed.
                            Vector3 _cPreview = _gNode.Position - _cNode.Position;
                            Vector3 _cCurrent = _cNode.EndPosition - _cNode.Position;
                            Vector3 _gCurrent = _gNode.EndPosition - _gNode.Position;
                            float _dotPreview = Vector3.Dot(_cPreview, _cCurrent);
                            float _dotNext = Vector3.Dot(_cPreview, _gCurrent);

                            if (_dotPreview > 0.0f)
                                return true;

                            if (_dotNext < 0.0f)
                                return true;
                        }
                    }         
                }                
            }
        }
        return false;
    }

    /// <summary>
    /// Converts each position to its cell and drops duplicates first. A cell already held by
    /// another occupier is overwritten, and that occupier's other cells keep pointing at it.
    /// </summary>
    public void OccupyCells(IGriddable griddable, List<Vector3> vector3List)
    {
        //get the rounded cell positions
        List<Vector3> finalList = new List<Vector3>();
        foreach (Vector3 vect3 in vector3List)
        {
            Vector3 roundedCellPos = RealV3ToGrid(vect3);
            if (!finalList.Contains(roundedCellPos))
                finalList.Add(roundedCellPos);
        }

        foreach (Vector3 rndCellPos in finalList)
        {
            _gridDict[rndCellPos] = griddable;
            AddKeyDictXZ(rndCellPos);
        }
    }

    /// <summary>
    /// Frees the cells whatever occupies them; the overload below frees only one object's cells.
    /// </summary>
    public void DeoccupyCells(List<Vector3> vector3List)
    {
		foreach (Vector3 vect3 in vector3List)
		{
			Vector3 gridLoc = RealV3ToGrid(vect3);
			_gridDict.Remove(gridLoc);
            RemoveKeyDictXZ(gridLoc);
		}
    }

    /// <summary>
    /// Cells now held by a different occupier are left alone, so freeing one object never clears a
    /// neighbour that has overwritten one of its cells.
    /// </summary>
    public void DeoccupyCells(IGriddable griddable, List<Vector3> vector3List)
    {
        foreach (Vector3 vect3 in vector3List)
        {
            Vector3 gridLoc = RealV3ToGrid(vect3);
            if (_gridDict.ContainsKey(gridLoc))
            {
                if (_gridDict[gridLoc] == griddable)
                {
                    _gridDict.Remove(gridLoc);
                    RemoveKeyDictXZ(gridLoc);
                }
            }               
        }
    }

    /// <summary>
    /// World-position lookup; returns null when the cell is empty.
    /// </summary>
    public IGriddable GetOccupier(Vector3 vect3)
    {
		Vector3 gridLocation = RealV3ToGrid(vect3);
        if (_gridDict.ContainsKey(gridLocation))
        {
            return _gridDict[gridLocation];
        }
        return null;
    }

	/// <summary>
	/// Same lookup, but the argument is already a cell coordinate.
	/// </summary>
	public IGriddable GetOccupierFromGrid(Vector3 vect3)
	{
		if (_gridDict.ContainsKey(vect3))
		{
			return _gridDict[vect3];
		}
		return null;
	}

	/// <summary>
	/// Floors each axis after dividing by the cell size, so negatives round down: (25, 7, -3) gives
	/// (2, 1, -1). Any negative y cell becomes 1; for example, y = -2 gives floor(-0.4) = -1, which
	/// is then replaced by 1.
	/// </summary>
	private Vector3 RealV3ToGrid(Vector3 vect3)
	{
		Vector3 newVect3;
		newVect3.x = Mathf.Floor(vect3.x / _cellSizeX);
		newVect3.y = Mathf.Floor(vect3.y / _cellSizeY);
		newVect3.z = Mathf.Floor(vect3.z / _cellSizeZ);

		if (newVect3.y < 0) newVect3.y = 1;
		return newVect3;
	}

    /// <summary>
    /// Ignores height and searches every layer of the location's column, matching on the type
    /// string chosen by desiredSelection. The nothing option and any unlisted value take the first
    /// entry found. When several entries match, the one returned depends on the HashSet's order.
    /// </summary>
    public IGriddable GetOccupierXZ(Vector3 location, DesiredSelections desiredSelection)
    {
        Vector3 gridLocation = RealV3ToGrid(location);
        gridLocation.y = 0;
        if (!_gridKeyDictXZ.ContainsKey(gridLocation)) { return null; }

        foreach (Vector3 key in _gridKeyDictXZ[gridLocation])
        {
            switch (desiredSelection)
            {
                case DesiredSelections.nothing:
                    return _gridDict[key];
                case DesiredSelections.track:
                    if (_gridDict[key].GriddableType == "RouteNode")
                    {
                        return _gridDict[key];
                    }
                    break;
                case DesiredSelections.station:
                    if (_gridDict[key].GriddableType == "Station")
                    {
                        return _gridDict[key];
                    }
                    break;
                case DesiredSelections.playerBuilding:
                    if (_gridDict[key].GriddableType == "PlayerBuilding")
                    {
                        return _gridDict[key];
                    }
                    break;
                default:
                    return _gridDict[key];
            }
        }
        return null;
    }

    /// <summary>
    /// Works like GetOccupierXZ, but skips keys missing from the main map and can split route nodes
    /// by RaisedHeight: trackGround takes nodes at zero or below, trackRaised those above zero.
    /// </summary>
    public IGriddable GetOccupierYSensitive(Vector3 location, DesiredSelections desiredSelection)
    {
        Vector3 gridLocation = RealV3ToGrid(location);
        gridLocation.y = 0;
        if (!_gridKeyDictXZ.ContainsKey(gridLocation))
        { 
            return null;
        }

        foreach (Vector3 key in _gridKeyDictXZ[gridLocation])
        {
            // Column sets can still hold keys whose main entry is gone; these are logged and
            // skipped instead of being indexed.
            if (!_gridDict.ContainsKey(key))
            {
                Debug.LogError("CityGridKey:" + key);
                continue;
            }
            IGriddable _cGrid = _gridDict[key];

            switch (desiredSelection)
            {
                case DesiredSelections.nothing:
                    return _cGrid;
                case DesiredSelections.track:
                    if (_cGrid.GriddableType == "RouteNode")
                    {
                        return _cGrid;
                    }
                    break;
                case DesiredSelections.station:
                    if (_cGrid.GriddableType == "Station")
                    {
                        return _cGrid;
                    }
                    break;
                case DesiredSelections.playerBuilding:
                    if (_cGrid.GriddableType == "PlayerBuilding")
                    {
                        return _cGrid;
                    }
                    break;
                case DesiredSelections.trackGround:
                    if (_cGrid.GriddableType == "RouteNode")
                    {
                        IRailNode _cNode = (_cGrid as IRailNode);
                        if (0.0f >= _cNode.RaisedHeight)
                        {
                            return _cGrid;
                        }
                    }
                    break;
                case DesiredSelections.trackRaised:
                    if (_cGrid.GriddableType == "RouteNode")
                    {
                        IRailNode _cNode = (_cGrid as IRailNode);
                        if (0.0f < _cNode.RaisedHeight)
                        {
                           return _cGrid;
                        }
                    }
                    break;
                default:
                    return _gridDict[key];
            }
        }
        return null;
    }

    /// <summary>
    /// World units per screen pixel at the given camera depth: the world length of the bottom
    /// screen edge divided by Screen.width.
    /// </summary>
    private float PixelToWorldRatio(float distFromCam)
    {
        // get screen pixel<->world ratio for current distance from camera
        Vector3 v1 = Camera.main.gameObject.camera.ScreenToWorldPoint(new Vector3(0, 0, distFromCam));
        Vector3 v2 = Camera.main.gameObject.camera.ScreenToWorldPoint(new Vector3(Screen.width, 0, distFromCam));
        Vector3 distance = v2 - v1;

        return distance.magnitude / Screen.width;
    }

    /// <summary>
    /// Only drops the static reference. Anything still holding the old instance keeps seeing its
    /// data, and GetInstance then builds a new empty grid.
    /// </summary>
    public void ClearGrid()
    {
        Instance = null;
    }

    /// <summary>
    /// Draws with Gizmos, so it only shows when called from a gizmo-drawing callback. Each cube is
    /// centred in its cell: key (2,1,-1) is drawn at (25, 7.5, -5) with size (10, 5, 10).
    /// </summary>
    public void DrawGrid()
    {
        //draw the grid markers
        Vector3 size = new Vector3(_cellSizeX, _cellSizeY, _cellSizeZ);

        foreach (KeyValuePair<Vector3, IGriddable> item in _gridDict)
        {
            Vector3 position = Vector3.zero;
            position.x = (item.Key.x * size.x) + (size.x * 0.5f);
            position.y = (item.Key.y * size.y) + (size.y * 0.5f);
            position.z = (item.Key.z * size.z) + (size.z * 0.5f);

            // Red is the fallback for every other type; route nodes are coloured by their node
            // Type string, and every colour is drawn at half alpha.
            Color _color = Color.red;
            switch (item.Value.GriddableType)
            {
                case "Station":
                    _color = Color.yellow;
                    break;
                case "RouteNode":
                    IRailNode _node1 = (IRailNode)item.Value;                        
                    if(_node1.Type == "Station") _color = Color.magenta;
                    else if(_node1.Type == "Junction") _color = Color.red;
                    else if(_node1.Type == "Curve") _color = Color.yellow;
                    else if(_node1.Type == "Turn") _color = Color.cyan;
                    else _color = Color.blue;
                    break;
                default: 
                    break;
            }
            _color.a = 0.5f;



            Gizmos.color = _color;

            Gizmos.DrawCube(position, size);
        }
    }

    /// <summary>
    /// Removes building entries that have no transform. Keys are collected first because a
    /// Dictionary cannot be changed while it is being enumerated.
    /// </summary>
    public void TransformAndGridDelete()
    {

        List<Vector3> _buildingkeyList = new List<Vector3>();

        foreach( KeyValuePair<Vector3, IGriddable> _cPair in _gridDict )
        {
            if (_cPair.Value.GriddableType == "Building")
            {
                BuildingGriddable _cBuild = _cPair.Value as BuildingGriddable;
                if (_cBuild.BuildTransform == null)
                {
                    _buildingkeyList.Add(_cPair.Key);
                }
            }
        }

        foreach (Vector3 _cKey in _buildingkeyList)
        {
            _gridDict.Remove(_cKey);
            RemoveKeyDictXZ(_cKey);
        }
    }

    /// <summary>
    /// Sums the Length of each distinct route node once, then divides by 1000 and truncates: nodes
    /// of length 600 and 1900 give 2500, which returns 2.
    /// </summary>
    public int CalculateRouteNodeDistance()
    {
        float _distance = 0.0f;
        // A node holds one key per cell it occupies; its length is counted once.
        HashSet<IGriddable> _countedNodes = new HashSet<IGriddable>();

        foreach (KeyValuePair<Vector3, IGriddable> _cPair in _gridDict)
        {
            if (_cPair.Value.GriddableType == "RouteNode" && _countedNodes.Add(_cPair.Value))
            {
                IRailNode _Node = _cPair.Value as IRailNode;
                _distance += _Node.Length;
                continue;
            }
        }

        return (int)(_distance/1000.0f);
    }
}
