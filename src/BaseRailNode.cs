using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Base for every track piece: holds its place in the route's linked list, its geometry and its
/// built track objects; subclasses supply PointInNode and Draw.
/// </summary>
public abstract class BaseRailNode : IGriddable, IRailNode
{
	protected bool 					_isOccupying;
	protected bool 					_flipped;

	protected float 				_angle;
	protected TrackType				_trackType;
	protected bool					_canOccupy;
	protected float					_gridStep			= 5.0f;
	protected float					_raisedHeight;
	protected bool					_forceValid;
	
	protected LinkedListNode<IRailNode> _link;

	protected Vector3				_position;
	protected Vector3 				_direction;
	protected Vector3				_rightPerpendicular;
	protected IRoute			    _route;
	protected string				_type				= "None";
	protected float					_distance;
	protected float					_length;
	protected Vector3				_endPosition;
	protected List<Vector3>			_points;
	protected List<GameObject> 		_trackSections;
	protected RouteManager			_routeManager;
	protected IGrid					_grid;
	protected List<IGriddable>		_neighbours;
	protected IRailNode				_twin;
	protected bool					_badTerrain;
	
	public BaseRailNode(Vector3 position, float raisedHeight, string type)
	{	
		_position 	= position;
		_type 		= type;
		_raisedHeight = raisedHeight;
	}
	
	public BaseRailNode(string type)
	{	
		_type 		= type;
		// (-1,-1,-1) marks a node built for loading; Deserialize sets the real position
		// afterwards.
		_position = new Vector3(-1f, -1f, -1f);
	}
	
	string IGriddable.GriddableType { get { return "RouteNode"; } }
	
	#region public methods
	
	// initialise variables
	protected virtual void Init()
	{
		_link				= null;
		_route				= null;
		_twin				= null;
		_trackSections		= new List<GameObject>();
		_neighbours 		= new List<IGriddable>();

		// Init looks up the RouteManager in the scene, so nodes must be created while one exists
		// or later reads of its settings fail.
		_routeManager 		= UnityEngine.Object.FindObjectOfType(typeof(RouteManager)) as RouteManager;
        _grid               = CityGrid.GetInstance();
		_badTerrain			= false;
	}
			
	// update variables
	public virtual void Update()
	{
		// Distance is cumulative along the route: previous node's Distance plus its Length, so
		// nodes must be updated front to back.
		if (_link != null && _link.Previous != null)
		{
			IRailNode previous 	= _link.Previous.Value;
			_direction 			= previous.Direction;
			_distance 			= previous.Distance + previous.Length;
			
			// calculate right perpendicular of node (used for points and nonlinear node types)
			_rightPerpendicular 	= new Vector3(_direction.z,0,_direction.x * -1);
			_rightPerpendicular.Normalize();
		}
		else
		{
			_distance 			= 0;	
		}
	}
	
	// used when saving to file
	// serialize necessary variables
	public virtual Hashtable Serialize()
	{
		Hashtable info 				= new Hashtable();
		info["Type"] 				= _type;
		// "G6" keeps six significant digits, so a reloaded position can differ slightly from the
		// saved one.
		info["Position"] 			= _position.ToString("G6");
		info["RaisedHeight"] 		= _raisedHeight.ToString();
		info["TrackType"] 			= ((int)_trackType).ToString();
		return info;
	}
	
	// used when loading from file
	// deserialize necessary variables
	public virtual void Deserialize(Hashtable data)
	{
		_position = StringParser.ParseVector3((string)data["Position"]);
		_raisedHeight = float.Parse((string)data["RaisedHeight"]);
		_trackType = (TrackType)int.Parse((string)data["TrackType"]);
	}
	
	// used by track building controls
	// whether the route can be connected with the rest of the track
	public bool CanConnectTrack()
	{
		// cannot connect if it's not the last node in the track	
		if (this != Route.LastNode.Previous.Value)
		{
			return false;	
		}
		
		// final check
		if (Route.LastNode.Value.Type == "Junction")
		{
			return false;	
		}
		
		return true;
	}
	
	// caches generated points on the node
	// includes the sides surrounding the actual track, and makes sure the track is not submerged
	public List<Vector3> GeneratePoints(bool underground, bool withSides)
	{
		List<Vector3> points 	= new List<Vector3>();	
		_badTerrain 			= false;
		float i 				= 0;
		
		Vector3 previousPoint;
		
		// Without a route the previous point is faked one unit behind the start, so the first side
		// offset still has a direction.
		if (_route != null && _link.Previous != null)
		{
			IRailNode previous 	= _link.Previous.Value;
			previousPoint	= previous.EndPosition;
			
		}
		else
		{
			previousPoint = Position + (Direction * -1);
		}
					
		// loop through grid
		float applicableLength = _length;
		// Stations sample only half their length and get one extra point ahead of the start,
		// trackSideExpansion along Direction.
		if (_type == "Station")
		{
			applicableLength = _length / 2f;
			points.Add(Position + Direction * _routeManager.trackSideExpansion);
		}
		
		// Sampling stops at the first bad terrain point, so the list can be shorter than the node.
		while (i < applicableLength && !_badTerrain)
        {
			Vector3 point = PointInNode(i);
			
			// make sure node does not go underneath the ground
			point = GridArithmetic.GetMapHeightAtLocation(point);		
			if (point.y < _routeManager.surfaceHeight)
			{
				point.y = _routeManager.surfaceHeight;	
			}
			
			// Samples on a multiple of pillarDistance stay at ground height; the rest are raised.
			// With a 5 step and pillarDistance 20, i = 0, 20, 40 stay low.
			if (i % _routeManager.pillarDistance != 0)
			{
				point.y += _raisedHeight;
			}
			TerrainGrid.TerrainType type = TerrainGrid.GetTerrainZone(point);
			if (type == TerrainGrid.TerrainType.UNBUILDABLE || type == TerrainGrid.TerrainType.CAMERA_ONLY)
			{
				_badTerrain = true;
			}
			
			if (underground)
			{
				// Underground points are stored with negated height rather than a separate flag.
				point.y = -point.y;	
			}
			
			points.Add(point);
			
			// generate sides of track for collision detection
			if (withSides)
			{
				// The side offset uses the step from the previous sample, so it follows curves
				// instead of the node direction.
				Vector3 v = point - previousPoint;
				Vector3 p = new Vector3(v.z,0,v.x * -1);
				p.Normalize();
			
				// generate correct amount of points on both sides of track
				for (int j = 0; j < _routeManager.trackSideExpansionCount; j++)
				{
					float multiplier 	= _routeManager.trackSideExpansion * (j + 1);	
					Vector3 sidePoint1 	= point + (p * multiplier);
					Vector3 sidePoint2 	= point + (p * -1 * multiplier);
					sidePoint1 			= GridArithmetic.GetMapHeightAtLocation(sidePoint1);
					if (sidePoint1.y < _routeManager.surfaceHeight)
					{
						sidePoint1.y = _routeManager.surfaceHeight;	
					}
					sidePoint2 			= GridArithmetic.GetMapHeightAtLocation(sidePoint2);
					if (sidePoint2.y < _routeManager.surfaceHeight)
					{
						sidePoint2.y = _routeManager.surfaceHeight;	
					}
					sidePoint1.y		+= _raisedHeight;
					sidePoint2.y 		+= _raisedHeight;
					
					if (underground)
					{
						sidePoint1.y = -sidePoint1.y;	
						sidePoint2.y = -sidePoint2.y;	
					}
					
					points.Add(sidePoint1);
					points.Add(sidePoint2);
				}	
			}
			
			i 						+= _gridStep;
			previousPoint 			= point;
		}
		
		return points;
	}
	
	// point in node using a distance in the node, and an offset at this distance
	// e.g. a curved node with offset 30 will be moved 30 units to the right or left following a curve, from its center
	public Vector3 PointInNodeWithOffset(float distance, float offset)
	{
		Vector3 dirOffset;
		Vector3 pos = PointInNode(distance);
		
		// find the direction offset
		if (_type == "Linear" || _type == "Station")
		{
			dirOffset = _rightPerpendicular;
		}
		else
		{
			// curves and turns offset direction changes depending on the curve/turn itself
			// will use the angle between this point and the following one (where available)
			Vector3 dest;
			// One unit ahead gives a local tangent; past the end it extends straight along the
			// node direction.
			float newDistance = distance + 1;
			
			if (newDistance > _length)
			{
				dest = _endPosition + _direction * (1);
			}
			else
			{
				dest			= PointInNode(newDistance);
			}
			
			Vector3 v 		= dest - pos;
			v.Normalize();
			dirOffset 		= new Vector3(v.z,0,v.x * -1f);
		}
			
		return pos + (dirOffset * offset);
	}
	
	// sets raised height at a specified distance
	// always check that the node is not an end, start, or independent node
	public float GetRaisedHeightAt(float distance)
	{
		// raise height is constant anywhere in station node
		if (_type == "Station")
		{
			return _raisedHeight;
		}
		float prevHeight;
		if (_link != null && _link.Previous != null)
		{
			prevHeight = _link.Previous.Value.RaisedHeight;
		}
		else
		{
			return _raisedHeight;
		}
		
		// A zero length node returns the previous height and avoids dividing by zero.
		if (_length == 0)
		{
			return prevHeight;
		}
		
		float dif = _raisedHeight - prevHeight;
		// Linear blend from the previous node's height to this one: prev 0, own 10, length 50,
		// distance 25 gives 5.
		return prevHeight + (distance / _length * dif);
	}
	
	/*
	 * return true if the node:
	 * is not in an unbuildable terrain zone
	 * is long enough when rising from ground level
	 */
	public virtual bool IsValid()
	{
		if (_badTerrain)
		{
			return false;
		}
		
		// check if height transition is ok
		if (_raisedHeight > 0 && _link != null && _link.Previous != null && _link.Previous.Value.RaisedHeight == 0 && _length < _routeManager.minimumTransitionLength)
		{
			return false;
		}
		
		return true;
	}
	
	// flip node
	public virtual void Flip()
	{
		_flipped = !_flipped;
	}
	
	// commit values (used for front-end, not back-end)
	public virtual void Commit()
	{
		// used implicitly by front-end
	}	
	
	// draw debug line in the scene
	public abstract void Draw();
	
	// retrieve a point in the node at the specified distance
	public abstract Vector3 PointInNode(float distance);
	
	// empty unused virtual functions
	public virtual void ClearHistory(){}
	#endregion
	
	#region track section object helper methods
	public void UpdatePoints(bool underground, bool withSides)
	{
		_points = GeneratePoints(underground, withSides);
	}

	public void AddTrackSection(GameObject trackSection)
	{
		_trackSections.Add(trackSection);
	}
	
	public void SetTrackMaterial(Color col)
	{
		foreach (GameObject track in _trackSections)
		{
			track.SendMessage("setMaterialColor", col);
		}
	}
	
	public void RemoveTrack()
	{
		foreach (GameObject track in _trackSections)
		{
			// Destroys the parent of each section, not the section itself.
			UnityEngine.Object.Destroy(track.transform.parent.gameObject);
		}
		
		_trackSections.Clear();
	}
	
	// returns track sections to the stack in RouteManager
	public void RemoveTrackToStack()
	{
		foreach (GameObject track in _trackSections)
		{
			Stack<GameObject> trackStack = _routeManager.GetTrackStack(track.transform.parent.gameObject.name);
			track.SendMessage("setMaterialColor", _routeManager.defaultRouteMaterial);
			// Pooled sections are parked 5000 units below the map instead of being destroyed.
			track.transform.position = track.transform.position - Vector3.up * 5000;
			trackStack.Push(track.transform.parent.gameObject);
		}
		
		_trackSections.Clear();
	}
	#endregion
	
	#region public helper methods
	// gets the closest point within this Node to the passed in point
	public Vector3 GetPointClosestTo(Vector3 point)
	{
		float i = 0;
		float distance, closest;
		Vector3 closestPoint;
		
		// set initial distance
		Vector3 p = PointInNode(i);
		distance = Vector3.Distance(p, point);
		closest = distance;
		closestPoint = p;
		i = 1;
		
		// loop through distances to find closest one
		for (; i <= _length; i++)
		{
			p = PointInNode(i);
			distance = Vector3.Distance(p, point);
			if (distance < closest)
			{
				closest = distance;
				closestPoint = p;
			}
		}
		
		return closestPoint;
	}
	
	public GameObject GetFinalTrackBone()
	{
		// Throws if no track sections have been added.
		GameObject trackSection = _trackSections[_trackSections.Count - 1];
		TrackSectionNode trackSectionNode = trackSection.transform.root.GetComponent<TrackSectionNode>();
		return trackSectionNode.Bones[trackSectionNode.Bones.Count - 1];
	}
	#endregion 
	
	#region accessors
	// IRailNode
	public string Type
	{
		get
		{
			return _type;
		}
	}
	
	public Vector3 Position
	{
		get
		{
			return _position;
		}
		set
		{
			_position = value;	
		}
	}
	
	public LinkedListNode<IRailNode> GetLink()
	{
		return _link;
	}
	
	public void SetLink(LinkedListNode<IRailNode> link)
	{
		_link = link;
	}
	
	public void ClearLink()
	{
		_link = null;
	}

	public float Distance
	{
		get
		{
			return _distance;
		}
		set
		{
			_distance = value;	
		}
	}
	
	public float Length
	{
		get
		{
			return _length;
		}
		set
		{
			_length = value;	
		}
	}
	
	public Vector3 Direction
	{
		get
		{
			return _direction;
		}
		set
		{
			_direction = value;	
		}
	}
	
	public Vector3 RightPerpendicular
	{
		get
		{
			return _rightPerpendicular;
		}
		set
		{
			_rightPerpendicular = value;
		}
	}
		
	public List<Vector3> Points
	{
		get
		{
			return _points;
		}
	}

	public Vector3 EndPosition
	{
		get
		{
			return _endPosition;
		}
	}
	
	public IRoute Route
	{
		get
		{
			return _route;
		}
		set
		{
			_route = value;
		}
	}
	
	public IRoute GetRoute()
	{
		return _route;
	}
	
	public bool IsOccupying
	{	
		get
		{
			return _isOccupying;
		}
		set
		{
			_isOccupying = value;
		}
	}
	
	public bool CanOccupy
	{
		get
		{
			return _canOccupy;
		}
		set
		{
			_canOccupy = value;
		}
	}
	
	// IGriddable
	public List<IGriddable> Neighbours
	{
		get
		{
			return _neighbours;
		}
	}

	public float RaisedHeight
	{
		get
		{
			return _raisedHeight;
		}
		set
		{
			_raisedHeight = value;	
		}
	}

	public IRailNode Twin
	{
		get
		{
			return _twin;
		}
		set
		{
			_twin = value;	
		}
	}
	
	public float Angle
	{
		get
		{
			// Returns the magnitude only; left and right turns give the same value.
			return Mathf.Abs(_angle);	
		}
	}
	public bool IsFlipped
	{
		get
		{
			return _flipped;
		}
	}
	
	public TrackType TrackType
	{
		get
		{
			return _trackType;
		}
		set
		{
			_trackType = value;	
		}
	}
	
	/* Controlling */
	public bool ForceValid
	{
		set
		{
			_forceValid = value;
		}
	}
	#endregion
}
