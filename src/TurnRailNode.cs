using UnityEngine;
using System.Collections;

/// <summary>
/// Circular arc of a given radius and angle turning left or right off the previous node.
/// </summary>
public class TurnRailNode : BaseRailNode
{
	// turn variables
	protected float			_radius;
	protected Vector3		_center;
	protected Vector3		_perpendicular;
	protected float			_derivationAngle;
	protected bool			_left;
	protected float			_angleRad;	
	
	public TurnRailNode(Vector3 position, float raisedHeight, float radius, float angle, bool left) : base(position, raisedHeight, "Turn")
	{
		_radius 		= radius;
		_angle 			= angle;
		_left			= left;
		Init();
	}

	/// <summary>
	/// This constructor skips Init; Deserialize calls it once data is loaded.
	/// </summary>
	public TurnRailNode() : base("Turn")
	{
	}
	
	public override Hashtable Serialize()
	{
		Hashtable info 				= base.Serialize();
		info["Radius"] 				= _radius.ToString();
		
		// adjust angle to know direction
		float angle 					= _angle;
		// Left turns are saved with a negated angle while "Left" is also stored.
		if (_left)
		{
			angle 						*= -1;	
		}
		
		info["Angle"] 					= angle.ToString();
		info["Left"]					= _left.ToString();
		return info;
	}
	
	public override void Deserialize(Hashtable data)
	{
		base.Deserialize(data);
		_radius 						= float.Parse((string)data["Radius"]);
		_angle 							= float.Parse((string)data["Angle"]);
		_left							= bool.Parse((string)data["Left"]);
		Init();
	}
	
	protected override void Init()
	{
		base.Init();
		// The radians are taken before the left negation, so length stays positive.
		_angleRad 						= _angle * Mathf.Deg2Rad;
		
		// adjust angle for negative direction
		if (_left) 
		{
			_angle *= -1;	
		}
	}
	
	#region node implementation
	// check if valid
	public override bool IsValid()
	{
		if (base.IsValid())
		{
			// length of angle in radians of circular length is equivalent to the radius, capped at 20*57.29578 (20 degrees turn)
			// radius increases for larger circle sizes
			float x				= 20 / _radius * (180 / Mathf.PI);
			
			// check if angle is below max
			return x <= _routeManager.maximumCurveAngle;
		}
		
		return false;
	}
	
	// return point in node at specified distance
	public override Vector3 PointInNode(float distance)
	{
		// Sweeps from derivation + angle at distance 0 to derivation at the end; the left sign
		// sets the direction.
		float rotateDegrees = (((_length - distance) / _length) * _angle) + _derivationAngle;
		
		float rot				= rotateDegrees * Mathf.Deg2Rad;
		return new Vector3(_center.x + (_radius * Mathf.Cos(rot)), _center.y, _center.z + (_radius * Mathf.Sin(rot)));
	}

	public override void Update()
	{
		base.Update();
		
		if (_link.Previous != null)
		{
			_length 						= _radius * _angleRad;
			
			IRailNode previous 				= _link.Previous.Value;	
			if (_left)
			{
				_perpendicular 					= previous.RightPerpendicular * -1;
			}
			else
			{
				_perpendicular 					= previous.RightPerpendicular;
			}
			
			// return correct angle
			float angleA 						= Mathf.Atan2(_perpendicular.x, _perpendicular.z) * Mathf.Rad2Deg;
			float angleB 						= Vector3.Angle(_perpendicular, new Vector3(-1,0,0));
	
			// This test holds for any angle from -90 to 90, flipping the measure onto the other
			// half circle.
			if ((angleA >= -90f && angleA <= 0) || (angleA >= 0f && angleA <= 90f)) 
			{
				angleB 							= 360f - angleB;
			}
			
			// derivation angle is the current angle minus the turn degree of the node
			_derivationAngle					= angleB - _angle;
			
			// calculate circle center
			_center 							= _position + (_perpendicular * _radius);
			
			// calculate and set new endposition
			_endPosition 						= PointInNode(_length);
			
			// calculate node direction
			Vector3 fromCenter					= _endPosition - _center;
			// Tangent at the end is the radius vector turned by 90 degrees, reversed for left
			// turns.
			Vector3 tangent						= new Vector3(fromCenter.z,0,fromCenter.x * -1);
			
			if (_left)
			{
				tangent							*= -1;	
			}
			
			tangent.Normalize();
			
			_direction							= tangent;
			_rightPerpendicular 				= new Vector3(_direction.z,0,_direction.x * -1);
			_rightPerpendicular.Normalize();		
		}
	}
	
	// nothing to draw for turns
	public override void Draw()
	{
	}
	#endregion
	#region accessors
	public bool Left
	{
		get
		{
			return _left;	
		}
	}
	
	public float Radius
	{
		get
		{
			return _radius;
		}
		set
		{
			_radius = value;	
		}
	}
	
	public float Angle
	{
		get
		{
			return _angle;
		}
		// The setter works like Init, so a left turn stores the angle negated.
		set
		{
			_angle 					= value;
			_angleRad 				= _angle * Mathf.Deg2Rad;
		
			// adjust angle for negative direction
			if (_left) 
			{
				_angle *= -1;	
			}	
		}
	}
	#endregion
}
