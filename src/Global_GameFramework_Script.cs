using System;
using UnityEngine;

/// <summary>
/// Pairs a transform with a flag. The empty constructor leaves the transform null and the flag
/// false.
/// </summary>
public class TransfNBool
{
    public Transform _transform;
    public bool _isTrue;
    
    public TransfNBool() {}
    public TransfNBool( Transform transform, bool flag )
    {
    	_transform = transform;
        _isTrue = flag;
    }
}

#region  GridSquare
public class GridSquare
{
    private bool squarePassable;    // can mobile units pass through this square?
    private Transform squareContains;    // is there anything in this square?  a wall, a resource, etc.
    private int squareValue;   // used for things like amount of resources left, walls may be able to be broken down
    private UnityEngine.Object griddable;

    public GridSquare(bool sqPassable, Transform sqContains, int sqValue)
    {
        squarePassable = sqPassable;
        squareContains = sqContains;
        squareValue = sqValue;
    }

    // this constructor allows you to quickly set an object with MakeGriddable() as the thing that is taking
    //   up this square.  It just passes it back as the squareContains value.
    public GridSquare(UnityEngine.Object griddableObject)
    {
        // Only griddable is set here. squarePassable stays false, squareContains null and
        // squareValue 0.
        griddable = griddableObject;
    }   
}
#endregion
