/*
 * Stores a Bezier control point: a fixed side and a position that can be read and changed later,
 * with no other logic.
 */
using UnityEngine;

public class SimpleBezierControlPoint : IBezierControlPoint
{
    private BezierControlPointSide _side;
    private Vector3 _position;

    public SimpleBezierControlPoint(BezierControlPointSide side, Vector3 position)
    {
        _side = side;
        _position = position;
    }

    #region  IBezierControlPoint Members

    public BezierControlPointSide Side
    {
        get { return _side; }
    }

    public Vector3 CurrentPosition
    {
        get { return _position; }
        set { _position = value; }
    }

    #endregion
}
