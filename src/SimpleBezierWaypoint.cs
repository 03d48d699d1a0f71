/*
 * Holds a Bezier waypoint as a fixed position with a left and a right control point. The control
 * points can be replaced after construction, but the position cannot.
 */
using UnityEngine;

public class SimpleBezierWaypoint : IBezierWaypoint
{
    private IBezierControlPoint _leftPoint;
    private IBezierControlPoint _rightPoint;
    private Vector3 _position;

    /// <summary>
    /// The constructor stores the control points as given and does not check them, so either may be
    /// null.
    /// </summary>
    public SimpleBezierWaypoint(Vector3 position, IBezierControlPoint leftPoint, IBezierControlPoint rightPoint)
    {
        _leftPoint = leftPoint;
        _rightPoint = rightPoint;
        _position = position;
    }
    #region  IBezierWaypoint Members

    public IBezierControlPoint LeftPoint
    {
        get
        {
            return _leftPoint;
        }
        set
        {
            _leftPoint = value;
        }
    }

    public IBezierControlPoint RightPoint
    {
        get { return _rightPoint; }
        set { _rightPoint = value; }
    }

    public Vector3 CurrentPosition
    {
        get { return _position; }
    }

    #endregion
}
