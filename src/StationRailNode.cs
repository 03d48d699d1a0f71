/*
 * Models a station platform track as a straight segment running back from the platform position
 * against the stored direction. The constructor sets station, platform, direction and extension
 * before Init, which derives the perpendicular, end point and length from them. SetAsStartOfRoute
 * and SetAsEndOfRoute turn the node relative to its original direction, and PointInNode walks the
 * segment in the matching order.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class StationRailNode : BaseRailNode
{
	private Station				_station;
	private float				_extension;
	/// <summary>
	/// Direction given at construction; start and end switching is always computed from this value,
	/// so repeated calls never compound the flip.
	/// </summary>
	private Vector3				_originalDirection;
	
	private StationRailNode		_opposite;
	private bool 				_isLeftTwin;
	private bool				_isStartOfRoute;
	
	private GameObject			_GizmoObject;
	
	private int					_platform;
	
	private bool				_reserved;
	private TrainController		_reserver;
	
	public StationRailNode(Station station, int platform, Vector3 position, float raisedHeight, Vector3 direction, float extension) : base(position, raisedHeight, "Station")
	{
		_station 		= station;
		_direction 		= direction;
		_extension		= extension;
		_platform		= platform;
		
		Init();
	}
	
	public override bool IsValid()
	{
		// always valid
		return true;
	}
	
	#region public functions that override BaseRailNode
	public override Hashtable Serialize()
	{
		Hashtable info 				= base.Serialize();
		info["StationName"] 		= _station.Name;
		info["Platform"] 			= _platform.ToString();
		info["IsStartOfRoute"]		= _isStartOfRoute.ToString();
		return info;
	}
	
	public override void Deserialize(Hashtable data)
	{
		// Only the start/end flag is read back, without base.Deserialize; position, height and
		// station stay as constructed, and the direction is rebuilt from the original one.
		_isStartOfRoute	= bool.Parse((string)data["IsStartOfRoute"]);
		if (_isStartOfRoute)
		{
			SetAsStartOfRoute();
		}
		else
		{
			SetAsEndOfRoute();
		}
	}
	
	protected override void Init()
	{
		base.Init();
				
		_originalDirection = _direction;
		// fake surrounding members in order to mimick other Nodes + polymorphism
		_rightPerpendicular = new Vector3(_direction.z,0,_direction.x * -1);
		_rightPerpendicular.Normalize();
		// For example, direction (0,0,1) and extension 40 put the end at the position minus
		// (0,0,40), giving length 40.
		_endPosition 		= _position - (_direction * _extension);
		_length				= (_endPosition - _position).magnitude;
		_opposite			= null;
		_isLeftTwin			= false;
		_isStartOfRoute		= false;
		_angle				= 0;
		_reserved           = false;
		_reserver           = null;
	}
	
	// used by RouteManager to change direction of the node depending on whether it's the start or end of route
	public void SetAsStartOfRoute()
	{
		_direction = _originalDirection;
		_isStartOfRoute = true;
	}
	
	public void SetAsEndOfRoute()
	{
		_isStartOfRoute = false;
		_direction = _originalDirection * -1;
	}
	
	public Station Station
	{
		get
		{
			return _station;
		}
	}
	
	public int Platform
	{
		get
		{
			return _platform;
		}
	}
	
	public bool IsLeftTwin
	{
		get
		{
			return _isLeftTwin;
		}
		set
		{
			_isLeftTwin = value;
		}
	}
	
	public StationRailNode Opposite
	{
		get
		{
			return _opposite;	
		}
		set
		{
			_opposite = value;
		}	
	}
	
	public GameObject GizmoObject
	{
		get
		{	
			return _GizmoObject;
		}
		set
		{
			_GizmoObject = value;	
		}
	}
	#endregion

	#region inherited node methods
	public override void Draw()
	{
		Debug.DrawLine(_position, _endPosition, Color.yellow, 0, false);
	}
		
	// return the point in the node at the specified distance
	public override Vector3 PointInNode(float distance)
	{
		Vector3[] path 		= {_position, _endPosition};
		float pathPercent;
		// A start-of-route node is walked from the end point back to the platform position: with
		// length 40, distance 10 gives 0.75 of the path, against 0.25 for an end node.
		if (_isStartOfRoute)
		{
			pathPercent 	= (_length - distance) / _length;
		}
		else
		{
			pathPercent 	= distance / _length;
		}
		return iTween.PointOnPath(path, pathPercent);
	}
	#endregion
	
	#region occupation methods
	// reservation methods
	public bool Reserve(TrainController reserver)
	{
		// The first caller wins; later calls return false until Free, even for the same train.
		if (_reserved)
		{
			return false;	
		}
		
		_reserved = true;
		_reserver = reserver;
		return true;
	}
	
	public void Free(TrainController reserver)
	{
		// Freeing an unreserved node does nothing, and the argument is not compared with the
		// current reserver.
		if (!_reserved)
        {
            return;
        }
		
		_reserved = false;
		_reserver = null;			
	}
	
	public TrainController Reserver
	{
		get
		{
			return _reserver;	
		}
	}
	
	public bool IsFree
	{
		get
		{
			return !_reserved;	
		}
	}
	#endregion
}
