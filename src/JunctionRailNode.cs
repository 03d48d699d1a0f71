/*
 * A linear node that acts as one member of a Junction (origin, following or turning), told apart
 * by reference comparison with the junction's members. Serialize needs the junction assigned, and
 * Deserialize needs it too when the data holds a stored direction. Update first runs the linear
 * update, then non-origin members of junctions that are not end-to-end copy the origin node's
 * heading.
 */
using System.Collections;
using UnityEngine;

public class JunctionRailNode : LinearRailNode
{
	protected 	Junction			_junction;
	
	public JunctionRailNode(Vector3 position, float raisedHeight) : base(position, raisedHeight)
	{
		_type = "Junction";
	}
	
	public JunctionRailNode() : base()
	{
		_type = "Junction";
	}
	
	public override Hashtable Serialize()
	{
		Hashtable info 				= base.Serialize();
		info["JunctionGUID"] 		= _junction.Guid.ToString();
		
		// If the node matches no member, the JunctionNodeType key is left out of the saved data.
		if (this == _junction.OriginNode)
		{
			info["JunctionNodeType"] 	= "Origin";	
		}
		else if (this == _junction.FollowingNode)
		{
			info["JunctionNodeType"] 	= "Following";	
		}
		else if (this == _junction.TurningNode)
		{
			info["JunctionNodeType"] 	= "Turning";	
		}
		
		info["JunctionType"] 		= ((int)_junction.Type).ToString();
		
		// if first node, save stored direction
		if (_route != null && this == _route.FirstNode.Value)
		{
			info["Direction"]		= _direction.ToString("G6");	
		}
		
		return info;
	}
	
	public override void Deserialize(Hashtable data)
	{
		base.Deserialize(data);
		if (data.ContainsKey("Direction"))
		{
			_direction = StringParser.ParseVector3((string)data["Direction"]);
			_rightPerpendicular 	= new Vector3(_direction.z,0,_direction.x * -1);
			_rightPerpendicular.Normalize();
			
			// Only the route's first node stores a direction: an end-to-end junction that lacks a
			// following node gets one at the same spot, facing the opposite way.
			if (_junction.Type == JunctionType.EndToEnd && _junction.FollowingNode == null)
			{
				// manually create and attach following node
				JunctionRailNode followingNode = new JunctionRailNode(_position, _raisedHeight);
				followingNode.Direction = _direction * (-1);
				followingNode.RightPerpendicular = _rightPerpendicular * (-1);
				
				_junction.FollowingNode	= followingNode;
				followingNode.Junction 	= _junction;
			}
		}
	}

	public Junction Junction
	{
		get
		{
			return _junction;
		}
		set
		{
			_junction = value;	
		}
	}
	
	#region node update helper methods
	public override void Update()
	{
		// Update direction to originating node first, then use LinearRailNode's Update to finish the job
		base.Update();
		
		// End-to-end junctions keep the direction from the linear update.
		if (_junction != null && _junction.Type != JunctionType.EndToEnd)
		{
			if (_junction.OriginNode != null && this != _junction.OriginNode)
			{
				_direction				= _junction.OriginNode.Direction;
				_rightPerpendicular 	= new Vector3(_direction.z,0,_direction.x * -1);
			}
		}
	}
	
	public override void Draw()
	{
		base.Draw();
	}
	#endregion
}
