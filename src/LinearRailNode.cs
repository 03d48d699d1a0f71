using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Straight piece running from its position to the next node's position; the last node has zero
/// length.
/// </summary>
public class LinearRailNode : BaseRailNode
{
	private List<float> 		_lengthHistory;
	private Color				_debugColor;

	public LinearRailNode(Vector3 position, float raisedHeight) : base(position, raisedHeight, "Linear")
	{
		Init();
	}
	
	public LinearRailNode() : base("Linear")
	{
		Init();
	}
	
	protected override void Init()
	{
		base.Init();
		
		_length 					= 0;
		_lengthHistory 				= new List<float>();
		_debugColor 				= new Color(Random.Range(0f,1f),Random.Range(0f,1f),Random.Range(0f,1f));
	} 
	
	#region inherited functions
	// draw debuggin line in editor - unused in game
	public override void Draw()
	{
		if (_link.Next != null)
		{
			IRailNode next 		= _link.Next.Value;
			Debug.DrawLine(Position, next.Position, _debugColor, 0, false);
		}
		
		Gizmos.color = _debugColor;
		Gizmos.DrawSphere(Position, 2);
	}

	// get point from specified distance relative to the node
	public override Vector3 PointInNode(float distance)
	{
		// A next node at this node's own position gives zero length, and the point is Position.
		if (_link.Next != null && _length > 0)
		{
			IRailNode next		= _link.Next.Value;
			Vector3[] path 		= {Position, next.Position};
			float pathPercent 	= distance / _length;
			return iTween.PointOnPath(path, pathPercent);
		}
		
		return Position;
	}
	
	// update variables (mainly directional)
	public override void Update()
	{
		base.Update();
		
		if (_link.Next != null)
		{	
			IRailNode next		= _link.Next.Value;
			Vector3[] path		= { Position, next.Position };
			_length 			= iTween.PathLength(path);
			_endPosition 		= next.Position;
		}
		else
		{
			_length 			= 0;	
		}
	}
	
	// add length to length history - used by extension tools
	public override void Commit()
	{
		base.Commit();
		
		// Keeps at most linearHistoryLength distinct lengths, dropping the oldest; an unchanged
		// length is not added again.
		if (_routeManager.linearHistoryLength > 0)
		{
			if (_lengthHistory.Count == 0)
			{
				_lengthHistory.Add(_length);
			}
			else
			{
				float lastLength		= _lengthHistory[_lengthHistory.Count - 1];
				if (_length != lastLength)
				{
					while (_lengthHistory.Count >= _routeManager.linearHistoryLength)
					{
						_lengthHistory.RemoveAt(0);
					}
					_lengthHistory.Add(_length);
				}
			}
		}
	}
	
	// clear commit history
	public override void ClearHistory()
	{
		base.ClearHistory();
		_lengthHistory.Clear();
	}
	#endregion
	
	public List<float> LengthHistory
	{
		get
		{
			return _lengthHistory;	
		}
	}
}
