/*
 * A minimal grid occupant that reports the type name TestBlock and keeps its given Transform.
 */
using UnityEngine;

public class TestBlock : IGriddable{
	
	Transform _transform;
	
	public TestBlock(Transform transform) //called before the Init, basic constructor
	{
		_transform = transform;
	}
	
	#region IGriddable
	string IGriddable.GriddableType{
		get{
			return "TestBlock";
		}
	}
	
	Transform Transform{
		get{
			return _transform;
		}
	}
	#endregion
}
