using System.Collections;
using UnityEngine;

/// <summary>
/// Bezier curve from position to destination; a twin reuses its partner's bezier and is drawn
/// offset beside it.
/// </summary>
public class CurveRailNode : BaseRailNode
{
	// used to generate a displayable path
	protected Vector3[] 		_path;
	protected Vector3			_destination;
	protected Vector3			_destinationDirection;
	protected bool				_isTwin;
	
	protected bool				_isLeft;
	
	protected MyBezier			_bezier;

	public CurveRailNode(Vector3 position, float raisedHeight, Vector3 destination, Vector3 destinationDirection, bool isTwin) : base(position, raisedHeight, "Curve")
	{
		_destination = destination;
		_destinationDirection = destinationDirection;
		_isTwin = isTwin;
		Init();
	}
	
	public CurveRailNode(bool isTwin) : base("Curve")
	{	
		_isTwin = isTwin;
		Init();
	}
			
	public override Hashtable Serialize()
	{
		Hashtable info 				= base.Serialize();
		info["Destination"] 			= _destination.ToString("G6");
		info["DestinationDirection"] 	= _destinationDirection.ToString("G6");
		return info;
	}
	
	public override void Deserialize(Hashtable data)
	{
		base.Deserialize(data);
		_destination 			= StringParser.ParseVector3((string)data["Destination"]);
		_destinationDirection 	= StringParser.ParseVector3((string)data["DestinationDirection"]);
	}	
	
	protected override void Init()
	{
		base.Init();
		_path 					= new Vector3[4];
	}
	
	// check if valid
	public override bool IsValid()
	{
		if (base.IsValid())
		{
			// use forceValid for end tracking
			if (_forceValid)
			{
				return true;
			}
			
			// in case of 360+ curve
			if (_angle == 180)
			{
				return true;
			}
			
			// check if angle is below max
			return _angle <= _routeManager.maximumCurveAngle;
		}
		return false;
	}

	// get bezier from primary node or twin node
	private MyBezier GetBezier()
	{
		// A twin with no partner gets null, and callers that then use the bezier fail.
		return _isTwin ? Twin != null ? ((CurveRailNode)Twin)._bezier : null : _bezier;
	}
	
	// get point from time in bezier within the node
	private Vector3 GetPointFromTime(float iTime, bool iLoop)
	{
		MyBezier bezier			= GetBezier();
		
		Vector3 p 				= bezier.GetPointAtTime(iTime, iLoop);
        // The twin is pushed 4 units sideways; _isLeft flips the sign so both sides offset the
        // same way.
        Vector2 offset          = new Vector2(-4, 4);
		// otherwise inconsistencies between left and right
		if (_isLeft)
		{
			offset *= -1;
		}
		
		if (_isTwin)
		{
			Vector3 dir 		= Vector3.zero;

			// near the end of the spline, use node direction as point instead
			if ((.999f - iTime) < .02f)
			{
				dir				= _destinationDirection;
			}
			else
			{
				Vector3 nextPos = bezier.GetPointAtTime(iTime + .02f,iLoop);
				dir 			= (nextPos - p);
			}
			
			dir.y				= 0;
			dir.Normalize();
			
			p.x 				+= dir.z * offset.x;
	        p.z 				+= dir.x * offset.y;
		}
		
		return p;
	}
	
	// get point from distance in bezier within the node, and correct it if it's twin
	public Vector3 GetPointFromDistance(float iDistance)
	{
		MyBezier bezier = GetBezier();
		
		// find appropriate time for the distance and get point
		float t = bezier.FindTimePointAlongSplineAtDistance(iDistance);
		return GetPointFromTime(t, false);
	}

	public override void Draw()
	{
		// no need to display children nodes
		return;
	}
	
	// get point from specified distance relative to the node
	public override Vector3 PointInNode(float distance)
	{  
		MyBezier bezier 				= GetBezier();
		
		float timeAtDistance;

		if (distance == 0)
		{
			return _position;
		}
		// near the end of the curve, use time = 1 (end of curve)
		else if ((distance == _length) || (distance >= _length && distance <= _length + 0.001f))
		{	
			timeAtDistance 				= 0.9999f;
		}
		// else find the time for the distance
		else if (distance < _length)
		{
			timeAtDistance 				= bezier.FindTimePointAlongSplineAtDistance(distance);
		}
		else
		{
			// Beyond the curve returns Vector3.zero rather than extrapolating.
			return Vector3.zero;
		}
		
		return GetPointFromTime(timeAtDistance,false);
	}
	#region node updating helper methods
	// update variables (mainly directional)
	public override void Update()
	{
		base.Update();
		
		if (_link.Previous != null)
		{
			IRailNode previous 	= _link.Previous.Value;	
			Vector3 direction 	= previous.Direction;
			
			// check if this curve is twin to another
			if (_isTwin && Twin != null && Twin.Type != "Curve")
			{
				_isTwin = false;
			}
			
			if (!_isTwin)
			{
				// create destination for cubic bezier node - equal to Unity's default bezier
				float distance 				= Vector3.Distance(_position, _destination);
				// Both handles sit half the chord length along the in and out directions, giving a
				// symmetric curve.
				IBezierControlPoint controlPoint1 	= new SimpleBezierControlPoint(BezierControlPointSide.Right, _position + (direction * distance / 2));
				IBezierControlPoint controlPoint2 	= new SimpleBezierControlPoint(BezierControlPointSide.Right, _position + (direction * distance / 2));
				IBezierControlPoint controlPoint3 	= new SimpleBezierControlPoint(BezierControlPointSide.Right, _destination - (_destinationDirection * distance / 2));
				IBezierControlPoint controlPoint4 	= new SimpleBezierControlPoint(BezierControlPointSide.Right, _destination - (_destinationDirection * distance / 2));
				
				IBezierWaypoint waypoint1 			= new SimpleBezierWaypoint(_position, controlPoint2, controlPoint1);
				IBezierWaypoint waypoint2 			= new SimpleBezierWaypoint(_destination, controlPoint4, controlPoint3);
				
				IBezierWaypoint[] waypoints 		= {waypoint1, waypoint2};
				_bezier 							= new MyBezier(waypoints);	
				_bezier.SetUpDistanceLists(false);
				
				// set length from bezier length
				_length 							= _bezier.MaxDistance;
				
				// set end position from length
				_endPosition 						= PointInNode(_length);
				
				
				// calculate turn angle
				Vector3 start						= direction;
				start.Normalize();
				Vector3 end							= _position - start;
				_angle 								= 0;
				
				bool checkedDestination						= false;
				// Walks the curve in steps of 0.01 and keeps the largest turn between steps,
				// finishing with the destination direction.
				for (float d = 0; !checkedDestination; d += .01f)
				{
					Vector3 v = Vector3.zero, p;
					if (d >= _bezier.MaxDistance)
					{
						p 						= _destinationDirection;
						checkedDestination 		= true;
					}
					else
					{
						Vector3? np				= PointInNode(d);
						// A Vector3 is never null, so this branch never runs.
						if (np == null)
						{
							continue;	
						}
						v 						= (Vector3)np;
						p 						= v - end;
					}
					p.Normalize();
					
					float a			= Vector3.Angle(start, p);
					if (a > _angle)
					{
						_angle 		= a;	
					}
					
					start			= p;
					end				= v;
				}
				
				// Rounds to two decimals, so the 180 check in IsValid can match.
				_angle = Mathf.Round(_angle * 100) / 100;
			}
			else if (Twin != null)
			{	
				CurveRailNode curveNode = (CurveRailNode)Twin;
				_bezier 				= null;
				_length 				= curveNode._length;
				_endPosition 			= GetPointFromDistance(_length);
				_angle					= curveNode._angle;
				_isLeft = Vector3.Cross(direction, curveNode._position - _position).y < 0;
			}
			
			// calculate statistics
			_direction 					= _destinationDirection;
			_rightPerpendicular 		= new Vector3(_direction.z,0,_direction.x * -1);
			_rightPerpendicular.Normalize();	
			
			// The primary updates its twin afterwards, so the twin reads fresh length and angle.
			if (!_isTwin && Twin != null)
			{
				Twin.Update();
			}
		}
	}
	#endregion
}
