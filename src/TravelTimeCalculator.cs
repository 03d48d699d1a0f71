using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Times a train along a path using a constant-acceleration model, with the top speed capped per
/// node by how sharply that node bends.
/// </summary>
public class TravelTimeCalculator
{
	private PathData _currentPath;
	private float _slowDownFactor;
	private float _arrivalSlowDownDistance;
	
	private float _totalTime;
	
	private float _currentVelocity;
	private float _maxVelocity;
	private float _maxAcceleration;
	
	private List<StationRailNode> _stationQueue;
	private Dictionary<StationRailNode,PathData> _pathData;
	
	public TravelTimeCalculator (float slowDownFactor, float arrivalSlowDownDistance, float maxVelocity, float maxAcceleration,
									List<StationRailNode> stationQueue, Dictionary<StationRailNode,PathData> pathData)
	{
		_slowDownFactor = slowDownFactor;
		_stationQueue = stationQueue;
		_pathData = pathData;
		_arrivalSlowDownDistance = arrivalSlowDownDistance;
		_maxVelocity = maxVelocity;
		_maxAcceleration = maxAcceleration;
	}

	public float CalculateTravelTime()
	{
		_totalTime = 0;
		return _totalTime;
	}
	
	/// <summary>
	/// Resets the path's travelTime and sums it again over every route, starting from rest, so
	/// calling it twice gives the same result.
	/// </summary>
	public float CalculatePathTime(PathData path)
	{
		this._currentPath = path;
		this._currentVelocity = 0;
		
		this._currentPath.travelTime = 0;
		
		bool backwards = false;
		//use a stack to flip the iteration of the list, we want to order it first, then flip it
		Stack<IRoute> reversed = new Stack<IRoute>(path.Routes.Reverse<IRoute>());
		while(reversed.Count > 0)
		{
			this._currentPath.travelTime += CalculateRouteTime(reversed.Pop(),backwards);
		}
		return path.travelTime;
	}
		
	private float CalculateRouteTime(IRoute route,bool backwards)
	{
		float sectionTime = 0f;
		LinkedListNode<IRailNode> node;
		if (backwards) {
			node = route.LastNode;
		} else {
			node = route.FirstNode;
		}
		
		while (node != null)
		{
			sectionTime += CalculateNodeTime(node.Value,backwards);
			
			if (backwards) {
				node = node.Previous;
			} else {
				node = node.Next;
			}
		}
		return sectionTime;
	}
	
	/// <summary>
	/// Returns seconds spent on one node and carries the exit speed forward in _currentVelocity for
	/// the next node.
	/// </summary>
	private float CalculateNodeTime(IRailNode node,bool backwards)
	{
		// Zero-length nodes add no time and also avoid dividing by Length in GetNodeMaxVelocity.
		if (node.Length == 0)
		{
			return 0;
		}
		
		bool slowDown = false;
		float slowDownDistance;
		float distanceAlreadyTravelled;
		float timeOnNode = 0f;
		
		if (backwards)
		{
			distanceAlreadyTravelled = node.Length;
			
			if (node.Distance <= this._arrivalSlowDownDistance)
			{
				slowDown = true;
				slowDownDistance = this._arrivalSlowDownDistance;
			}
			else
			{
				slowDownDistance = 0;
			}
		}
		else
		{
			// A train at rest does not brake (TrainController.CheckArrival brakes only at speed), so
			// a node it starts at rest is timed as outside the slowdown zone.
			if (node.Distance + node.Length >= node.Route.Length - this._arrivalSlowDownDistance && this._currentVelocity > 0)
			{
				slowDown = true;
				// The part of the node before the zone; none when the node lies wholly in it.
				slowDownDistance = Mathf.Max(0, node.Route.Length - this._arrivalSlowDownDistance - node.Distance);
			}
			else
			{
				slowDownDistance = node.Length;
			}
			
			distanceAlreadyTravelled = 0;
		}
		
		float distanceToTravel = Mathf.Abs(slowDownDistance - distanceAlreadyTravelled);
		
		float maxVelocity = this.GetNodeMaxVelocity(node);
		if (this._currentVelocity > maxVelocity)
		{
			this._currentVelocity = maxVelocity;
		}
		else
		{
			float timeToReachMax = (maxVelocity - this._currentVelocity) / this._maxAcceleration;
			float distanceTravelledAtMaxAcceleration = this._currentVelocity * timeToReachMax + 0.5f * this._maxAcceleration * timeToReachMax * timeToReachMax;
			
			if (distanceTravelledAtMaxAcceleration > distanceToTravel)
			{
				//find the point on the curve where the area under the curve is equal to the 
				//end point
				//using ut + 1/2at^2 = s
				//try to find t
				QuadraticEquation q = new QuadraticEquation(0.5f * this._maxAcceleration,this._currentVelocity,-1f * distanceToTravel);
				float timeToCover = Mathf.Max(q.Root1RealPart,q.Root2RealPart);
				
				distanceAlreadyTravelled = distanceToTravel;
				timeOnNode += timeToCover;
				this._currentVelocity += timeToCover * this._maxAcceleration;
			}
			else
			{
				timeOnNode += timeToReachMax;
				distanceAlreadyTravelled = distanceTravelledAtMaxAcceleration;
				this._currentVelocity = maxVelocity;
			}
		}
		
		float distanceRemaining = (distanceToTravel - distanceAlreadyTravelled);
		float timeToFinish = distanceRemaining / this._currentVelocity;
		
		timeOnNode += timeToFinish;
		
		if (!slowDown)
		{
			return timeOnNode;
		}
		
		// The rest of the node lies in the zone, where the train brakes evenly to a stop at the
		// route's end: its speed falls with the root of the distance left.
		float brakeDistance = node.Route.Length - node.Distance - distanceToTravel;
		float exitVelocity = this._currentVelocity * Mathf.Sqrt(Mathf.Max(0, 1 - (node.Length - distanceToTravel) / brakeDistance));
		timeOnNode += 2 * (node.Length - distanceToTravel) / (this._currentVelocity + exitVelocity);
		this._currentVelocity = exitVelocity;
		return timeOnNode;
	}
	
	/// <summary>
	/// Bends cost speed in proportion to angle per unit length. For example, max 20, Angle 30,
	/// Length 10 and factor 2 give 20 - 3*2 = 14.
	/// </summary>
	private float GetNodeMaxVelocity(IRailNode node)
	{
		return this._maxVelocity - ((node.Angle/node.Length) * this._slowDownFactor);
	}
}
