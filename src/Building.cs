/*
 * Wraps a Transform as a grid occupant whose IGriddable type is always "Building"; its save string
 * is a fixed text.
 */
using UnityEngine;

public class Building : IGriddable
{
	private Transform _transform;

	string IGriddable.GriddableType
	{
		get
		{
			return "Building";
		}
	}

	//constructor 1
	public Building(Transform transform)
	{
		_transform = transform;		
	}

	public Transform buildTransform
	{
		get
		{
			return _transform;
		}
	}

	public string CalculateSaveString()
	{
		return "ERROR - CalculateSaveString() function unwritten";
	}
}
