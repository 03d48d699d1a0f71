/*
 * Holds one rail route as an ordered linked list of rail nodes and moves riders (game objects)
 * along it by distance. Nodes join through AddNode or AddListNode, which set the node's route and
 * refresh it and its predecessor; RemoveNode reverses this. JunctionSplit, SplitAtNode and
 * RemoveJunction cut or rejoin routes by moving LinkedListNode objects between lists. Serialize
 * and Deserialize turn the route, and for a left twin its paired twin route, into Hashtables;
 * Deserialize uses a shared junction dictionary so that junction nodes on different routes meet at
 * one Junction. Each rider's current node is tracked, and PointOnRoute moves it one node at a
 * time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;

public class RailRoute : IRoute
{
    /// <summary>
    /// Node order is travel order. Each node also keeps its own LinkedListNode (SetLink/GetLink),
    /// so nodes are moved between routes as list nodes rather than re-added by value.
    /// </summary>
    private LinkedList<IRailNode> _nodes;
    private float _length;
    /// <summary>
    /// Per-rider state keyed by the game object; entering again replaces the earlier Rider entry.
    /// </summary>
    private Dictionary<GameObject, Rider> _riders;
    /// <summary>
    /// The paired route of a double track. Only the route with _isLeftTwin set writes its twin into
    /// Serialize's output, so the pair is saved once.
    /// </summary>
    private IRoute _twin;
    private bool _isLeftTwin;
    protected RouteManager _routeManager;
    protected int _guid;
    protected bool _firstExtend;

    LinkedList<IRailNode> IRoute.Nodes { get { return _nodes; } }
    LinkedListNode<IRailNode> IRoute.FirstNode { get { return _nodes.First; } }
    LinkedListNode<IRailNode> IRoute.LastNode { get { return _nodes.Last; } }
    IRoute IRoute.Twin { get { return _twin; } set { _twin = value; } }
    bool IRoute.IsLeftTwin { get { return _isLeftTwin; } set { _isLeftTwin = value; } }
    
    /// <summary>
    /// A fresh route takes a new id from Utils; the int overload keeps a saved id when Deserialize
    /// rebuilds a route.
    /// </summary>
    public RailRoute()
    {
        _guid = Utils.GetInstance().NewID();
        Init();
    }

    public RailRoute(int guid)
    {
        _guid = guid;
        Init();
    }

    public int Guid
    {
        get { return _guid; }
    }

    public bool FirstExtend
    {
        get { return _firstExtend; }
        set { _firstExtend = value; }
    }

    private void Init()
    {
        _nodes = new LinkedList<IRailNode>();
        _riders = new Dictionary<GameObject, Rider>();
        // FindObjectOfType looks up a RouteManager in the loaded scene. Station lookup, twin
        // points and twin registration all go through it.
        _routeManager = (RouteManager)GameObject.FindObjectOfType(typeof(RouteManager));
        _twin = null;
        _isLeftTwin = false;
        _firstExtend = false;
    }

    public void Draw()
    {
        for (LinkedListNode<IRailNode> listNode = _nodes.First; listNode != null; listNode = listNode.Next)
        {
            listNode.Value.Draw();
        }
    }

    private static Dictionary<string, int> dt;
    /// <summary>
    /// Values are written as strings (bools and ints through ToString), which Deserialize reads
    /// back with bool.Parse and int.Parse.
    /// </summary>
    public Hashtable Serialize()
    {
        Hashtable data = new Hashtable();
        data["IsLeftTwin"] = _isLeftTwin.ToString();
        data["Guid"] = _guid.ToString();
        // Writing the twin only from the left side stops the two routes from nesting each other
        // endlessly, since each one points at the other.
        if (_twin != null && _isLeftTwin)
        {
            data["Twin"] = _twin.Serialize();
        }
        ArrayList nodeList = new ArrayList();
        for (LinkedListNode<IRailNode> listNode = _nodes.First; listNode != null; listNode = listNode.Next)
        {
            //If previous node is turning and this node is a linear node of length zero, don't serialize it.
            if (!(listNode.Previous != null && listNode.Previous.Value.Type == "Turn" && listNode.Value.Type == "Linear" && listNode.Value.Length == 0))
            {
                // Dropping zero-length linear nodes after a turn pairs with Deserialize, which
                // appends a linear node at a trailing turn's end position when loading.
                nodeList.Add(listNode.Value.Serialize());
            }
        }
        data["Nodes"] = nodeList;
        return data;
    }

    /// <summary>
    /// Rebuilds nodes from data in saved order and appends each one with AddNode. The junctions
    /// dictionary is shared by every route being loaded: the first junction node seen with a given
    /// JunctionGUID creates the Junction, and later ones reuse it. Each junction node registers
    /// itself as origin, following or turning by its JunctionNodeType. isTwin is passed to curve
    /// nodes and is true when this route is being loaded as another route's twin.
    /// </summary>
    public void Deserialize(Hashtable data, ref Dictionary<int,Junction> junctions , bool isTwin)
    {
        ArrayList nodeList = (ArrayList)data["Nodes"];
        foreach (Hashtable nodeHash in nodeList)
        {
            IRailNode node = null;
            switch ((string)nodeHash["Type"])
            {
                case "Station" :
                    // Station nodes are not created. An existing platform is fetched from the
                    // station that the RouteManager returns for StationName.
                    node = _routeManager.GetStation((string)nodeHash["StationName"]).GetPlatform( int.Parse((string)nodeHash["Platform"]));
                    break;

                case "Linear" :
                    node = new LinearRailNode();
                    break;
                
                case "Turn" :
                    node = new TurnRailNode();
                    break;

                case "Curve":
                    node = new CurveRailNode(isTwin);
                    break;

                case "Junction" :
                    node = new JunctionRailNode();
                    int junctionGuid = int.Parse((string)nodeHash["JunctionGUID"]);
                    Junction junction = null;
                    if (junctions.ContainsKey(junctionGuid))
                    {
                        junction = junctions[junctionGuid];
                    }
                    else
                    {
                        junction = new Junction(junctionGuid);
                        // JunctionType is read only from the first node of a junction; later nodes
                        // with the same GUID keep that type.
                        junction.Type = (JunctionType)int.Parse((string)nodeHash["JunctionType"]);
                        junctions[junctionGuid] = junction;
                    }
                    JunctionRailNode jNode = (JunctionRailNode)node;
                    jNode.Junction = junction;
                    string jNodeType = (string)nodeHash["JunctionNodeType"];
                    if (jNodeType == "Origin")
                    {
                        junction.OriginNode = jNode;
                    }
                    else if (jNodeType == "Following")
                    {
                        junction.FollowingNode = jNode;
                    }
                    else if (jNodeType == "Turning")
                    {
                        junction.TurningNode = jNode;
                    }
                    break;

                default :
                    // Unrecognised node types produce no node and are skipped.
                    break;
            }
            if (node != null)
            {
                node.Deserialize(nodeHash);
                AddNode(node);
            }
        }

        //Workaround because turning cannot connect to an endpoint 
        if (_nodes.Last.Value.Type == "Turn")
        {
            IRailNode linear = new LinearRailNode(_nodes.Last.Value.EndPosition, _nodes.Last.Value.RaisedHeight);
            AddNode(linear);
        }

        // Deserialize twin, also iterate through both of them to update their twin lists
        if (data.Contains("Twin"))
        {
            // Only a left twin holds its twin's data, so only then is the twin route built, linked
            // both ways and registered with the RouteManager. When IsLeftTwin is false, nothing
            // more happens here.
            _isLeftTwin = bool.Parse((string)data["IsLeftTwin"]);
            if (_isLeftTwin)
            {
                Hashtable twinHash = (Hashtable)data["Twin"];
                IRoute newTwin = new RailRoute(int.Parse((string)twinHash["Guid"]));
                // Passing true marks the nested route's curve nodes as twin curves. The same
                // junction dictionary lets the twin join junctions this route already created.
                newTwin.Deserialize(twinHash, ref junctions, true);
                newTwin.FirstExtend = true;
                _twin = newTwin;
                newTwin.Twin = this;
                _twin.IsLeftTwin = !_isLeftTwin;
                _routeManager.AddRoute(newTwin);

                // go through both twins to update twin nodes
                LinkedListNode<IRailNode> original = _nodes.First;
                // Both lists are walked in step from the front.
                LinkedListNode<IRailNode> twinNode = newTwin.Nodes.First;

                //Skip junction as origin
                if (original.Value.Type == "Junction")
                {
                    JunctionRailNode jNode = (JunctionRailNode)original.Value;
                    // A leading junction node that is its junction's turning node is stepped over
                    // on that side only, so the comparison starts at the node after it.
                    if (ReferenceEquals(jNode, jNode.Junction.TurningNode))
                    {
                        original = original.Next;
                    }
                }

                //Skip junction as origin
                if (twinNode.Value.Type == "Junction")
                {
                    JunctionRailNode jNode = (JunctionRailNode)twinNode.Value;
                    if (ReferenceEquals(jNode, jNode.Junction.TurningNode))
                    {
                        twinNode = twinNode.Next;
                    }
                }

                // Nodes are compared strictly by their place in the two lists, and the walk stops
                // when either list ends. Two nodes become twins if both are double track, or if
                // this node's twin point from the RouteManager rounds to the other node's position
                // and their types match. Both nodes are then refreshed with Update.
                while (original != null && twinNode != null)
                {
                    if ((original.Value.TrackType == TrackType.doubleTrack && twinNode.Value.TrackType == TrackType.doubleTrack) ||
                        (Utils.RoundVector(_routeManager.GetTwinPoint(original.Value.Position, original.Value, true)) == Utils.RoundVector(twinNode.Value.Position)
                         && original.Value.Type == twinNode.Value.Type))
                    {
                        original.Value.Twin = twinNode.Value;
                        twinNode.Value.Twin = original.Value;
                        original.Value.Update();
                        twinNode.Value.Update();
                    }

                    original = original.Next;
                    twinNode = twinNode.Next;
                }                
            }
        }
    }

    public void SetTrackMaterial(Color col)
    {
        foreach (IRailNode node in _nodes)
        {
            node.SetTrackMaterial(col);
        }
    }

    /// <summary>
    /// Inserts a junction origin node right after node, at splitPoint. Unless the type is EndToEnd,
    /// every node after the origin moves, in order, into a new route headed by the following
    /// junction node, so this route now ends at the origin. The three origin-based types also get a
    /// turning node that starts its own new route. Each junction node created here shares
    /// splitPoint, node's raised height and the origin's direction, and points back to the returned
    /// Junction.
    /// </summary>
    public Junction JunctionSplit(IRailNode node, Vector3 splitPoint, JunctionType junctionType)
    {
        Junction newJunction = new Junction();
        newJunction.Type = junctionType;
        JunctionRailNode originNode = new JunctionRailNode(splitPoint, node.RaisedHeight);
        JunctionRailNode followingNode;
        JunctionRailNode turningNode;

        //Add junction to this route
        LinkedListNode<IRailNode> addedNode = _nodes.AddAfter(node.GetLink(), originNode);
        // The node keeps its own list node so that later splits and removals can find its place
        // through GetLink.
        originNode.SetLink(addedNode);
        originNode.Update();
        originNode.Route = this;
        // node is refreshed after the insert because its successor is now the origin.
        node.Update();

        //Add single- or doubletrack twin to origin node
        followingNode = new JunctionRailNode(splitPoint, node.RaisedHeight);
        followingNode.Direction = originNode.Direction;
        followingNode.RightPerpendicular = originNode.RightPerpendicular;

        if (junctionType != JunctionType.EndToEnd)
        {
            IRoute followingRoute = new RailRoute();
            followingRoute.AddNode(followingNode);
            LinkedListNode<IRailNode> currentNode = addedNode.Next;
            while (currentNode != null)
            {
                // Next is read before RemoveNode because removal detaches the list node and clears
                // its links.
                LinkedListNode<IRailNode> nextNode = currentNode.Next;
                RemoveNode(currentNode);
                // The same LinkedListNode is moved, so each node's stored link stays valid in its
                // new route.
                followingRoute.AddListNode(currentNode);
                currentNode = nextNode;
            }            

            originNode.Update();

            //Add turning node if junctionType is split from flow
            turningNode = new JunctionRailNode(splitPoint, node.RaisedHeight);
            turningNode.Direction = originNode.Direction;
            turningNode.RightPerpendicular = originNode.RightPerpendicular;
            if (junctionType == JunctionType.SplitFromOrigin || junctionType == JunctionType.DuplicateFromOrigin || junctionType == JunctionType.CrossConnectOrigin)
            {
                IRoute turningRoute = new RailRoute();
                turningRoute.AddNode(turningNode);
            }
        }
        else
        {
            // For EndToEnd the following node is created but not placed in any route, and there is
            // no turning node.
            turningNode = null;
        }

        newJunction.FollowingNode = followingNode;
        newJunction.OriginNode = originNode;
        newJunction.TurningNode = turningNode;
        originNode.Junction = newJunction;
        if (turningNode != null)
        {
            turningNode.Junction = newJunction;
        }
        followingNode.Junction = newJunction;

        return newJunction;
    }

    /// <summary>
    /// Split the route at node and return split part
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    public IRoute SplitAtNode(IRailNode node)
    {
        // node must not be the last node, since the split starts at its successor. The new route
        // begins with an EndToEnd junction origin at that successor's position, facing node's
        // direction, and then takes the successor and everything after it. The following node
        // faces the opposite way and is not added to a route here.
        IRoute newRoute = new RailRoute();
        LinkedListNode<IRailNode> currentNode = node.GetLink().Next;

        //Add new junction
        Junction newJunction = new Junction();
        newJunction.Type = JunctionType.EndToEnd;
        JunctionRailNode originNode = new JunctionRailNode(currentNode.Value.Position, currentNode.Value.RaisedHeight);
        originNode.Direction = node.Direction;
        originNode.RightPerpendicular = node.RightPerpendicular;
        originNode.Junction = newJunction;

        //Add single- or doubletrack twin to origin node        
        JunctionRailNode followingNode = new JunctionRailNode(currentNode.Value.Position, currentNode.Value.RaisedHeight);
        followingNode.Direction = -node.Direction;
        followingNode.RightPerpendicular = -node.RightPerpendicular;
        followingNode.Junction = newJunction;
        
        newJunction.FollowingNode = followingNode;
        newJunction.OriginNode = originNode;
        newJunction.TurningNode = null;

        newRoute.AddNode(originNode);
        // The split-off part keeps this route's twin side flag.
        newRoute.IsLeftTwin = _isLeftTwin;

        while (currentNode != null)
        {
            LinkedListNode<IRailNode> nextNode = currentNode.Next;
            RemoveNode(currentNode);
            newRoute.AddListNode(currentNode);
            currentNode = nextNode;
        }

        // The route now ends at node. A turn, curve or tunnel end is capped with a linear node at
        // node's end position.
        if (_nodes.Last.Value.Type == "Turn" || _nodes.Last.Value.Type == "Curve" || _nodes.Last.Value.Type == "Tunnel")
        {
            IRailNode linear = new LinearRailNode(node.EndPosition, node.RaisedHeight);
            AddNode(linear);
        }

        return newRoute;
    }
    
    /// <summary>
    /// Undoes a split: removes the origin junction node from this route, then moves every node
    /// after the following junction node out of the following route and appends them here. The
    /// following junction node itself stays in its route.
    /// </summary>
    public void RemoveJunction(JunctionRailNode originNode)
    {
        IRoute followingRoute = originNode.Junction.FollowingNode.Route;
        RemoveNode(originNode.GetLink());

        LinkedListNode<IRailNode> currentNode = originNode.Junction.FollowingNode.GetLink().Next;
        while (currentNode != null)
        {
            LinkedListNode<IRailNode> nextNode = currentNode.Next;
            followingRoute.RemoveNode(currentNode);
            AddListNode(currentNode);
            currentNode = nextNode;
        }
    }

    /// <summary>
    /// Appends an existing list node, as when moving nodes between routes. Unlike AddNode it does
    /// not call SetLink, because the node's link already is this list node.
    /// </summary>
    public void AddListNode(LinkedListNode<IRailNode> listNode)
    {
        _nodes.AddLast(listNode);
        UpdateListNode(listNode);
    }

    public void AddNode(IRailNode node)
    {
        // Wraps node in a new list node and records that list node on the node with SetLink.
        LinkedListNode<IRailNode> listNode = _nodes.AddLast(node);
        node.SetLink(listNode);
        UpdateListNode(listNode);
    }

    /// <summary>
    /// Shared tail of both add paths. The former last node is refreshed first because it now has a
    /// successor, then the new node, and only then is the new node's Route set to this route.
    /// </summary>
    protected void UpdateListNode(LinkedListNode<IRailNode> listNode)
    {
        IRailNode node = listNode.Value;

        if (listNode.Previous != null)
        {
            IRailNode previousNode = listNode.Previous.Value;
            previousNode.Update();
        }
        node.Update();

        node.Route = this;
    }

    public void RemoveNode(LinkedListNode<IRailNode> listNode)
    {
        IRailNode node = listNode.Value;
        // Previous is captured before Remove because removal clears the list node's links. The
        // predecessor is refreshed because it lost its successor.
        LinkedListNode<IRailNode> previousNode = listNode.Previous;
        _nodes.Remove(listNode);

        if (previousNode != null)
        {
            previousNode.Value.Update();
        }

        // The node has no route until AddNode or AddListNode sets one.
        node.Route = null;
    }

    public void RemoveLast()
    {
        // Throws on an empty route, since Last is then null.
        RemoveNode(_nodes.Last);
    }

    /// <summary>
    /// Returns the world point at distance along the route for a rider, with its raised height in
    /// pointHeight. Returns null when the distance lies beyond the current node and its immediate
    /// neighbours. Each node's Distance is treated as its start offset along the route. With look
    /// false, the rider's current node moves by at most one node per call; with look true, nothing
    /// changes. pointHeight stays 0 whenever null is returned. The game object must be a rider, or
    /// the indexer throws KeyNotFoundException.
    /// </summary>
    public Vector3? PointOnRoute(GameObject gameObject, float distance, bool look, out float pointHeight)
    {
        Rider rider = _riders[gameObject];
        LinkedListNode<IRailNode> currentNode = rider.CurrentNode;
        IRailNode node = currentNode.Value;
        IRailNode nextNode = null, previousNode = null;
        pointHeight = 0f;

        if (currentNode.Next != null)
        {
            nextNode = currentNode.Next.Value;
        }
        if (currentNode.Previous != null)
        {
            previousNode = currentNode.Previous.Value;
        }

        if (rider.GoingBackwards)
        {
            // A backwards rider's distance is mirrored from the route end: on a route 100 long, 30
            // travelled backwards becomes 70 from the start.
            distance = _nodes.Last.Value.Distance + _nodes.Last.Value.Length - distance;
        }

        //If distance is more than the current node's distance, but less than the next nodes distance.
        if (distance >= node.Distance && nextNode != null && distance < nextNode.Distance)
        {
            // Ordinary case: the point lies inside the current node, measured from the node's
            // start.
            pointHeight = node.GetRaisedHeightAt(distance - node.Distance);
            return node.PointInNode(distance - node.Distance);
        }
        //If this node is the last node, and distance is < the route's length return this node's point.
        else if (distance >= node.Distance && nextNode == null && distance - node.Distance <= node.Length)
        {
            pointHeight = node.GetRaisedHeightAt(distance - node.Distance);
            return node.PointInNode(distance - node.Distance);
        }
        //If distance is more or equal to next nodes distance, but less than next + 1s distance
        else if (nextNode != null && distance >= nextNode.Distance)
        {
            // The rider moves to the next node even when the point lies past that node's end and
            // null is returned.
            if (!look)
            {
                _riders[gameObject].CurrentNode = currentNode.Next;
            }

            if (distance - nextNode.Distance <= nextNode.Length)
            {
                pointHeight = nextNode.GetRaisedHeightAt(distance - nextNode.Distance);
                return nextNode.PointInNode(distance - nextNode.Distance);
            }
            else
            {
                return null;
            }
        }
        //If distance is less than the current nodes distance but more than the previous nodes distance + its length.
        else if (previousNode != null && distance < node.Distance)
        {
            // Any earlier distance moves the rider back one node. The point is returned only if it
            // falls inside the previous node.
            if (!look)
            {
                _riders[gameObject].CurrentNode = currentNode.Previous;
            }

            if (distance >= previousNode.Distance)
            {
                pointHeight = previousNode.GetRaisedHeightAt(distance - previousNode.Distance);
                return previousNode.PointInNode(distance - previousNode.Distance);                
            }
            else
            {
                return null;
            }
        }
        
        //None of the above cases were true, return null
        return null;
    }

    //Adds the gameObject to the route as a rider starting at the given node
    public void EnterRoute(GameObject gameObject, LinkedListNode<IRailNode> node)
    {
        Rider rider = new Rider();
        rider.CurrentNode = node;
        // On a one-node route First equals Last, and the rider counts as going forward.
        if (node == _nodes.First)
        {
            rider.GoingBackwards = false;
        }
        else if (node == _nodes.Last)
        {
            rider.GoingBackwards = true;
        }
        else
        {
            throw new System.ArgumentException("A rider may only enter a route at the first node or last node!");
        }
        _riders[gameObject] = rider;
    }

    //Adds the gameObject to the route as a rider
    public void EnterRoute(GameObject gameObject, float distance, bool backwards)
    {
        Rider rider = new Rider();
        rider.GoingBackwards = backwards;

        if (backwards)
        {
            // This is the same mirroring as in PointOnRoute, so the stored direction and the
            // search below agree.
            distance = _nodes.Last.Value.Distance + _nodes.Last.Value.Length - distance;
        }

        LinkedListNode<IRailNode> currentNode = _nodes.First;
        // Finds the first node whose end is at or past distance. A node whose end equals distance
        // keeps the rider: with nodes 10 long starting at 0 and 10, distance 10 stays on the first
        // node.
        while (currentNode != null && distance > currentNode.Value.Distance + currentNode.Value.Length)
        {
            currentNode = currentNode.Next;
        }

        // If distance is past the route's length, no node matches and the game object is not added
        // as a rider.
        if (currentNode != null)
        {
            rider.CurrentNode = currentNode;
            _riders[gameObject] = rider;
        }    
    }

    //Removes the gameObject from the route's rider set.
    public void LeaveRoute(GameObject gameObject)
    {
        _riders.Remove(gameObject);
    }

    public IRailNode GetCurrentNode(GameObject gameObject)
    {
        Rider rider = _riders[gameObject];
        return rider.CurrentNode.Value;
    }

    public Dictionary<GameObject, Rider> Riders
    {
        get { return _riders; }
    }

    /// <summary>
    /// Refuses entry when another route asks and any rider is on this one; a query from this route
    /// itself ignores its own riders. A station at either end also blocks unless both its platform
    /// and the opposite platform are free or reserved by inquirer. In those tests &amp;&amp; binds
    /// tighter than ||, so each platform gets its own free-or-reserver check.
    /// </summary>
    public bool IsClear(IRoute fromRoute, TrainController inquirer)
    {
        if (!ReferenceEquals(fromRoute, this) && _riders.Count > 0)
        {
            foreach (GameObject go in _riders.Keys)
            {
                // Each blocking rider is written to the Unity log.
                Debug.Log(go);
            }
            return false;
        }

        if (_nodes.First.Value.Type == "Station")
        {
            StationRailNode station = (StationRailNode)_nodes.First.Value;
            if (!station.IsFree && station.Reserver != inquirer ||
                !station.Opposite.IsFree && station.Opposite.Reserver != inquirer)
            {
                return false;
            }
        }

        if (_nodes.Last.Value.Type == "Station")
        {
            StationRailNode station = (StationRailNode)_nodes.Last.Value;
            if (!station.IsFree && station.Reserver != inquirer ||
                !station.Opposite.IsFree && station.Opposite.Reserver != inquirer)
            {
                return false;
            }
        }
        return true;
    }

    public float Length
    {
        // The end of the last node, which is its start offset plus its length. Throws on an empty
        // route.
        get { return _nodes.Last.Value.Distance + _nodes.Last.Value.Length; }
    }
};
