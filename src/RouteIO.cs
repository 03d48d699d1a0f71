/*
 * Converts the route manager's routes and trains to and from Hashtable and ArrayList data. Saving
 * writes one entry per route, with twin pairs written once, and one entry per train. Loading
 * routes takes two passes: every route is deserialized and added first, then track nodes are
 * pointed, marked on the grid and placed. Loading trains sets the manager's creation type and
 * length before each CreateTrain call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RouteIO
{
    protected RouteManager _routeManager;
    protected IGrid _grid;

    public RouteIO()
    {
        _routeManager = Object.FindObjectOfType(typeof(RouteManager)) as RouteManager;
        _grid = CityGrid.GetInstance();
    }

    public ArrayList SaveRoutes()
    {
        ArrayList routesTrainsList = new ArrayList();
        foreach (KeyValuePair<int, IRoute> routeKeyValue in _routeManager.Routes)
        {
            IRoute iRoute = routeKeyValue.Value;
            // A route with no twin is always saved; of a twin pair only the left twin is written.
            if(iRoute.Twin == null || iRoute.IsLeftTwin)
            {
                Hashtable routeTrainData = iRoute.Serialize();
                routesTrainsList.Add(routeTrainData);
            }
        }
        return routesTrainsList;
    }

    public void LoadRoutes(ArrayList routesData)
    {
        // This one dictionary is passed by ref to every route's Deserialize call.
        Dictionary<int, Junction> junctionDic = new Dictionary<int, Junction>();
        foreach(Hashtable route in routesData)
        {
            // Guid is stored as a string; a non-numeric value makes int.Parse throw.
            IRoute iRoute = new RailRoute(int.Parse((string)route["Guid"]));
            iRoute.Deserialize(route, ref junctionDic, false);
            iRoute.FirstExtend = true;
            _routeManager.AddRoute(iRoute);
        }

        // This loop starts only after all loaded routes are added, and it walks every route in the
        // manager.
        foreach(KeyValuePair<int, IRoute> routeKeyValue in _routeManager.Routes)
        {
            IRoute iRoute = routeKeyValue.Value;
            for(LinkedListNode<IRailNode> railNodeNode = iRoute.Nodes.First; railNodeNode != null; railNodeNode = railNodeNode.Next)
            {
                IRailNode iRailNode = railNodeNode.Value;
                // Station and tunnel nodes get no point update, grid occupation or track
                // placement.
                if(iRailNode.Type != "Station" && iRailNode.Type != "Tunnel")
                {
                    // Points are recomputed here because OccupyCells reads them on the next line.
                    iRailNode.UpdatePoints(false, true);
                    _grid.OccupyCells(iRailNode, iRailNode.Points);
                    iRailNode.IsOccupying = true;
                    _routeManager.PlaceTrack(iRailNode);
                }
            }
        }
    }

    public ArrayList SaveTrains()
    {
        ArrayList trains = new ArrayList();
        foreach (TrainController train in _routeManager.Trains)
        {
            Hashtable trainData = train.Serialize();
            trains.Add(trainData);
        }
        return trains;
    }

    public void LoadTrains(ArrayList trainsData)
    {
        foreach(Hashtable train in trainsData)
        {
            // A missing key leaves the manager's current setting as it is.
            if(train["TrainType"] != null)
            {
                _routeManager._currentCreateTrainType = int.Parse((string)train["TrainType"]);
            }

            if(train["CurrentTrainLength"] != null)
            {
                int trainLength = int.Parse((string)train["CurrentTrainLength"]);
                // A stored length of 0 falls back to ChangeCarriagesTo.
                if(trainLength == 0)
                {
                    trainLength = int.Parse((string)train["ChangeCarriagesTo"]);
                }
                _routeManager.SetTrainCreateLength(trainLength);
            }

            TrainController createdTrain = _routeManager.CreateTrain();
            createdTrain.Deserialize(train);
            // Length returns to 3 after each train, but TrainType does not, so an entry without
            // TrainType reuses the previous entry's type.
            _routeManager.SetTrainCreateLength(3);
        }
    }
}
