/*
 * Data holder for a rail junction: an origin node plus a following and a turning node, a
 * JunctionType, and an integer id.
 */
using UnityEngine;

public class Junction
{
    protected JunctionRailNode _originNode;
    protected JunctionRailNode _followingNode;
    protected JunctionRailNode _turningNode;

    protected JunctionType _type;

    protected int _guid;

    /// <summary>
    /// Takes a new id from Utils.GetInstance().NewID(); the int overload keeps a given id instead.
    /// </summary>
    public Junction()
    {
        _guid = Utils.GetInstance().NewID();
    }

    public Junction(int guid)
    {
        _guid = guid;
    }

    public JunctionType Type
    {
        get { return _type; }
        set { _type = value; }
    }

    public JunctionRailNode OriginNode
    {
        get { return _originNode; }
        set { _originNode = value; }
    }

    public JunctionRailNode FollowingNode
    {
        get { return _followingNode; }
        set { _followingNode = value; }
    }

    public JunctionRailNode TurningNode
    {
        get { return _turningNode; }
        set { _turningNode = value; }
    }

    public int Guid
    {
        get { return _guid; }
    }
}
