/*
 * Lays, buys, undoes, cancels and deletes tracks between two stations, checking routes, grid
 * cells, drawn pieces, funds and dialogs. TwoStations sets up the world and ChooseRail opens the
 * Rail tab on a chosen page. Drag turns two world points into a screen drag for each track step,
 * and Rail picks a station platform by index. A pending track sits in RouteManager's routes and
 * cells until Confirm and Yes buy it, after which _purchasedNodes is empty; Close or an invalid
 * drag drops it. A few tests call route methods directly to reach states the drags do not.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

[Collection("game")]
public class TrackTests
{
    const string Cards = "GUI/Build/ScrollView/ScrollViewContents/";
    /// <summary>
    /// Track placement confirms through the Box cloud, unlike stations, whose Cloud confirm
    /// TwoStations uses.
    /// </summary>
    const string Confirm = "GUI/Cloud/Box/CloudConfirm";
    const string Yes = "GUI/GUI Camera/Dialog(Clone)/ButtonYes";
    static readonly Color Green = new Color(0, 1, 0);


    /// <summary>Two stations, the second placed east of the first (the README's track example).</summary>
    static Player TwoStations(string name, int funds = 0)
    {
        // A funds value of 0 keeps the returning save as it is, and anything above is appended as
        // the stored funds. With the default, the two stations leave 30000.
        var p = Game.Start(name, saved: funds > 0 ? Game.Returning.Append(("1_playerFunds", funds)).ToArray() : Game.Returning);
        string card = "tap " + Cards + "CardStation/StatusButton/ButtonBuilding";
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Station", card, "tap GUI/Cloud/Cloud/CloudConfirm");
        // Dragging the map from 700 to 380 before the second station shifts the view, so the new
        // station stands east of the first.
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Station", card, "drag 700 400 380 400", "wait 2", "tap GUI/Cloud/Cloud/CloudConfirm");
        return p;
    }

    /// <summary>
    /// Build, a tap on open ground (the first map release after a HUD button is ignored), the Rail
    /// tab and its card. The rail strip never scrolls, so another rail type is picked by its page.
    /// </summary>
    static void ChooseRail(Player p, int page = 0)
    {
        Play(p, "tap GUI/GameFace/Menu/Build", "drag 480 620 480 620", "tap GUI/Build/Rail");
        // The unlock for the wanted page is set and the page chosen before the card is tapped,
        // because the strip itself cannot be scrolled to that page.
        UnlockManager.GetInstance().RouteUnlock[page] = 3;
        GUIBuildPanel.sInstance.CurrentPage = page;
        Play(p, "tap " + Cards + "CardRail/StatusButton/ButtonBuilding");
    }

    static Vector3 Screen(Vector3 world)
    {
        // Height is dropped so that every point is projected at ground level, whatever its y.
        world.y = 0;
        return Camera.main.WorldToScreenPoint(world);
    }

    /// <summary>Press on a world point and drag to another; the track end is drawn 70 pixels above the finger.</summary>
    static void Drag(Player p, Vector3 from, Vector3 to)
    {
        Vector3 a = Screen(from), b = Screen(to);
        // InvariantCulture keeps a dot as the decimal separator in the coordinates under any
        // system locale.
        p.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", a.x, a.y, b.x, b.y - 70));
    }

    static void Tap(Player p, Vector3 world)
    {
        p.Run(Game.TapAt(world));
        p.Run("wait 1");
    }

    static StationRailNode Rail(int station, int platform)
    {
        // station is an index into the order of the station dictionary's values, and platform is
        // the number passed to that station's GetPlatform.
        return RouteManager.sInstance._stations.Values.ElementAt(station).GetPlatform(platform);
    }

    /// <summary>The drawn pieces of a node (pooled pieces are parked far below the map).</summary>
    static TrackSectionNode[] Pieces(IRailNode node)
    {
        return Object.FindObjectsOfType(typeof(TrackSectionNode)).Cast<TrackSectionNode>()
            .Where(t => t.Node == node && t.Bones[0].transform.position.y > -1000).ToArray();
    }

    static int Funds { get { return PlayerFinances.sInstance.PlayerFunds; } }
    static IRoute[] Routes { get { return RouteManager.sInstance.Routes.Values.ToArray(); } }

    /// <summary>Whether the ground cell (or the cell a pending track holds) at a point is taken.</summary>
    static bool Taken(Vector3 at)
    {
        var grid = CityGrid.GetInstance();
        // Returns true when either layer, at y 1 or y -1, holds an occupier; only the point's x
        // and z are used.
        return grid.GetOccupier(new Vector3(at.x, 1, at.z)) != null || grid.GetOccupier(new Vector3(at.x, -1, at.z)) != null;
    }

    [Fact]
    public void ASingleTrackBetweenTwoStationsIsPreviewedBoughtAndJoinsThem()
    {
        var p = TwoStations("track-single");
        ChooseRail(p);
        // Drags from the first station's platform 1 to the second's platform 3. A valid preview
        // draws its pieces green.
        Drag(p, Rail(0, 1).Position, Rail(1, 3).Position);
        Assert.True(RouteManager.sInstance.LastIsValid);
        IRoute route = Routes.Single();
        IRailNode curve = route.FirstNode.Next.Value;
        var piece = Pieces(curve).First();
        Assert.Equal(Green, piece.Bones[0].GetComponent<Renderer>().material.color);

        // The price is the curve's length times the route setup's cost per unit, truncated to
        // whole money. The dialog shows the length truncated the same way.
        int cost = (int)(curve.Length * RouteManager.sInstance.RouteSetups[0].CostToPlace);
        Play(p, "tap " + Confirm);
        Assert.Contains("[label Dialog(Clone)/Message] Dialog Build Track: length " + (int)curve.Length + ", price " + cost, Game.Screen);
        Play(p, "tap " + Yes);
        // Yes charges the price from 30000, and the route's ends are the two platforms it joins.
        Assert.Equal(30000 - cost, Funds);
        Assert.Equal("[label GUI/GameFace/Top/MoneyLabel] " + Utils.MoneyFormat(30000 - cost), Game.Screen.Last(s => s.Contains("Top/MoneyLabel")));
        Assert.Same(Rail(0, 1), route.FirstNode.Value);
        Assert.Same(Rail(1, 3), route.LastNode.Value);
        Assert.Empty(RouteManager.sInstance._purchasedNodes);
        Assert.Empty(Debug.Errors);

        // The train card sends this (its train data belongs to the trains' issue); the station
        // gizmos then show only the two joined platforms.
        RouteManager.sInstance.SetActionToTake2("beforeScheduling");
        Assert.Equal(new[] { Rail(0, 1), Rail(1, 3) }, RouteManager.sInstance._stationGizmos.Where(g => g.active)
            .Select(g => g.GetComponent<GizmoControl>().GetTarget()));
    }

    [Fact]
    public void EachPlatformOfAStationLaysItsOwnTrackToTheNextStationAndBothAreSaved()
    {
        // From the second station's two west platforms to the first station's two east ones: two
        // curves side by side.
        var p = TwoStations("track-platforms", 200000);
        // Each pass lays one track from the second station's platform 3 + k to the first station's
        // platform 1 + k; the 200000 funds pay for both.
        for (int k = 0; k < 2; k++)
        {
            ChooseRail(p);
            Drag(p, Rail(1, 3 + k).Position, Rail(0, 1 + k).Position);
            Assert.True(RouteManager.sInstance.LastIsValid);
            Play(p, "tap " + Confirm, "tap " + Yes);
        }
        // Routes list their first and last nodes in laying order. After the quit, the saved track
        // strings must come back unchanged from the reload.
        Assert.Equal(new IRailNode[] { Rail(1, 3), Rail(0, 1), Rail(1, 4), Rail(0, 2) }, Routes.SelectMany(r => new[] { r.FirstNode.Value, r.LastNode.Value }));
        string[] saved = Routes.Select(r => string.Join("-", r.Nodes.Select(n => n.Type + n.Position))).ToArray();
        p.Run("quit");

        Game.Start("track-platforms", fresh: false);
        Assert.Equal(saved, Routes.Select(r => string.Join("-", r.Nodes.Select(n => n.Type + n.Position))));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void UndoTakesBackOneDragStepAndFreesItsCellsAndCancelDropsTheRest()
    {
        var p = TwoStations("track-undo");
        ChooseRail(p);
        Vector3 a = Rail(1, 1).Position;
        // Each drag starts 2 units back from the previous end, so it continues the same track. The
        // two straight steps merge into one linear of 130, and the third, ending 40 south, adds a
        // turn and a straight.
        Drag(p, a, a + new Vector3(80, 0, 0));
        Drag(p, a + new Vector3(78, 0, 0), a + new Vector3(130, 0, 0));
        Drag(p, a + new Vector3(128, 0, 0), a + new Vector3(190, 0, -40));
        IRoute route = Routes.Single();
        Assert.Equal(new[] { "Station", "Linear", "Turn", "Linear" }, route.Nodes.Select(n => n.Type));
        Assert.Equal(130, route.FirstNode.Next.Value.Length, 1);

        // The first undo drops the last step, freeing the cell at 170, -20. The second undo
        // shortens the linear back to 80, keeping the cell at 70 and freeing the one at 110.
        Play(p, "tap GUI/Cloud/Box/CloudUndo");
        Assert.Equal(new[] { "Station", "Linear", "Linear" }, route.Nodes.Select(n => n.Type));
        Assert.False(Taken(a + new Vector3(170, 0, -20)));
        Play(p, "tap GUI/Cloud/Box/CloudUndo");
        Assert.Equal(80, route.FirstNode.Next.Value.Length, 1);
        Assert.True(Taken(a + new Vector3(70, 0, 0)));
        Assert.False(Taken(a + new Vector3(110, 0, 0)));

        // Close cancels the pending track entirely: no routes remain, the cell at 70 is free and
        // funds are still 30000, since nothing was bought.
        Play(p, "tap GUI/Cloud/Box/CloudClose");
        Assert.Empty(Routes);
        Assert.False(Taken(a + new Vector3(70, 0, 0)));
        Assert.Equal(30000, Funds);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void ADoubleTrackIsLaidBesideASingleOneAndCrossedWithACrossJunction()
    {
        var p = TwoStations("track-double");
        ChooseRail(p);
        Vector3 a = Rail(1, 1).Position;
        // A single track of 200 is bought first. Page 1's rail then starts beside its middle and
        // runs past its end to 300.
        Drag(p, a, a + new Vector3(200, 0, 0));
        Play(p, "tap " + Confirm, "tap " + Yes);

        ChooseRail(p, 1);
        Drag(p, a + new Vector3(100, 0, 0), a + new Vector3(110, 0, 0));
        Drag(p, a + new Vector3(195, 0, 0), a + new Vector3(300, 0, 0));
        Play(p, "tap " + Confirm, "tap " + Yes);
        // The double part beyond the single track's end is 100 long and is laid as a pair of twin
        // routes whose ends stand 20 apart.
        var doubles = Routes.Where(r => r.Twin != null && r.LastNode.Previous.Value.Length == 100).ToArray();
        Assert.Equal(2, doubles.Length);
        Assert.All(doubles, r => Assert.Equal(TrackType.doubleTrack, r.LastNode.Previous.Value.TrackType));
        Assert.Equal(20, Vector3.Distance(doubles[0].LastNode.Value.Position, doubles[1].LastNode.Value.Position), 1);

        // Extended again from the right rail and undone, the left rail (which draws the double
        // pieces) is drawn at its rewound length.
        ChooseRail(p, 1);
        // Two more steps extend the pair from 295 to 390, and one undo rewinds it to 340. The left
        // twin's drawn bones must then reach exactly its end, no farther.
        Drag(p, a + new Vector3(295, 0, -27), a + new Vector3(340, 0, -20));
        Drag(p, a + new Vector3(338, 0, -27), a + new Vector3(390, 0, -20));
        Play(p, "tap GUI/Cloud/Box/CloudUndo");
        IRailNode left = doubles.Single(r => r.IsLeftTwin).LastNode.Previous.Value;
        Assert.Equal(a.x + 340, left.EndPosition.x, 1);
        Assert.Equal(left.EndPosition.x, Pieces(left).SelectMany(t => t.Bones).Max(b => b.transform.position.x), 1);
        Play(p, "tap " + Confirm, "tap " + Yes);

        // Page 4's rail is placed by a single tap at 215, 0, 8 from the platform. Buying it gives
        // two routes that start at the turning node of a CrossConnectOrigin junction, each with a
        // curve.
        ChooseRail(p, 4);
        Tap(p, a + new Vector3(215, 0, 8));
        Play(p, "tap " + Confirm, "tap " + Yes);
        Assert.Equal(2, Routes.Count(r => r.FirstNode.Value is JunctionRailNode j && j.Junction.Type == JunctionType.CrossConnectOrigin
            && j == j.Junction.TurningNode && r.Nodes.Any(n => n.Type == "Curve")));
        Assert.Empty(RouteManager.sInstance._purchasedNodes);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void ARaisedTrackIsLaidFromAStation()
    {
        var p = TwoStations("track-raised");
        // Page 2 gives a raised rail: its height matches RouteManager's raisedHeight and its drawn
        // piece is a raisedTrackSection. Once bought it reports IsOccupying.
        ChooseRail(p, 2);
        Vector3 a = Rail(1, 1).Position;
        Drag(p, a, a + new Vector3(100, 0, 0));
        IRailNode rail = Routes.Single().FirstNode.Next.Value;
        Assert.Equal(RouteManager.sInstance.raisedHeight, rail.RaisedHeight);
        Assert.True(RouteManager.sInstance.LastIsValid);
        var piece = Pieces(rail).First();
        Assert.Equal("raisedTrackSection", piece.name);
        Play(p, "tap " + Confirm, "tap " + Yes);
        Assert.Empty(RouteManager.sInstance._purchasedNodes);
        Assert.True(rail.IsOccupying);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void ADragIntoCellsOfAnotherTrackShowsBadAndConfirmChargesNothing()
    {
        var p = TwoStations("track-occupied");
        ChooseRail(p);
        // A track from the second station that bends north across the first station's path east.
        Vector3 a = Rail(1, 4).Position;
        // This track is bought first, so its cells are taken before the second track is drawn.
        Drag(p, a, a - new Vector3(40, 0, 0));
        Drag(p, a - new Vector3(40, 0, 0), a + new Vector3(-90, 0, 50));
        Play(p, "tap " + Confirm, "tap " + Yes);
        int funds = Funds;

        ChooseRail(p);
        Vector3 b = Rail(0, 2).Position;
        Drag(p, b, b + new Vector3(50, 0, 0));
        Assert.True(RouteManager.sInstance.LastIsValid);
        // The continuing drag runs into the first track's cells and makes the whole pending track
        // invalid. Platform 2 keeps no route and nothing waits to be bought.
        Drag(p, b + new Vector3(48, 0, 0), b + new Vector3(115, 0, 0));
        Assert.False(RouteManager.sInstance.LastIsValid);
        Assert.Null(Rail(0, 2).Route);
        Assert.Empty(RouteManager.sInstance._purchasedNodes);

        // Confirm on an invalid track opens no dialog, charges nothing and leaves free even the
        // cell at 30 from the first 50-unit step.
        Play(p, "tap " + Confirm);
        Assert.Null(GameObject.Find("Dialog(Clone)"));
        Assert.Equal(funds, Funds);
        Assert.False(Taken(b + new Vector3(30, 0, 0)));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void DeletingAnUnusedTrackRemovesItAndFreesItsCells()
    {
        var p = TwoStations("track-delete");
        ChooseRail(p);
        Vector3 a = Rail(1, 1).Position;
        Drag(p, a, a + new Vector3(160, 0, 0));
        Play(p, "tap " + Confirm, "tap " + Yes);
        // The bought track takes the cell 125 along; deleting it must free that cell again.
        Assert.True(Taken(a + new Vector3(125, 0, 0)));

        Play(p, "tap GUI/GameFace/Menu/Build", "drag 480 620 480 620", "tap GUI/Build/Break");
        // Stations are widened for deleting, so the tap is well clear of the second station.
        Tap(p, a + new Vector3(125, 0, 0));
        // Yes confirms the delete and CloudClose leaves delete mode; afterwards platform 1 has no
        // route.
        Play(p, "tap " + Yes, "tap GUI/Cloud/Back/CloudClose");
        Assert.Empty(Routes);
        Assert.Null(Rail(1, 1).Route);
        Assert.False(Taken(a + new Vector3(125, 0, 0)));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void DraggingAsideFromTheMiddleOfATrackBranchesItWithAJunction()
    {
        var p = TwoStations("track-split");
        ChooseRail(p);
        Vector3 a = Rail(1, 1).Position;
        Drag(p, a, a + new Vector3(100, 0, 0));
        // The first track is 100 straight, then turns toward 160, 40. The second drag starts 40
        // along it and swings south to 130, -50.
        Drag(p, a + new Vector3(100, 0, 0), a + new Vector3(160, 0, 40));
        Play(p, "tap " + Confirm, "tap " + Yes);

        ChooseRail(p);
        Drag(p, a + new Vector3(40, 0, 0), a + new Vector3(130, 0, -50));
        // Branching ends the platform's route at a junction node of type SplitFromOrigin and
        // leaves three routes.
        var junction = ((JunctionRailNode)Rail(1, 1).Route.LastNode.Value).Junction;
        Assert.Equal(JunctionType.SplitFromOrigin, junction.Type);
        Assert.Equal(3, Routes.Length);
        // The branch's first node after the junction's turning link is a turn; it bends right and
        // ends more than 40 south of the start.
        var turn = (TurnRailNode)junction.TurningNode.GetLink().Next.Value;
        // The finger crossed the track on its way south; the branch bends south with it.
        Assert.False(turn.Left);
        Assert.True(turn.EndPosition.z < a.z - 40);
        // Only the branch is still pending. One undo removes it and restores the single route with
        // its original node types.
        Assert.Single(RouteManager.sInstance._purchasedNodes);

        Play(p, "tap GUI/Cloud/Box/CloudUndo");
        Assert.Equal(new[] { "Station", "Linear", "Turn", "Linear" }, Routes.Single().Nodes.Select(n => n.Type));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void DeleteModeRefusesATrackThatATrainUses()
    {
        var p = TrainTests.Joined("track-delete-used");
        TrainTests.PickTrain(p);
        Play(p, "tap " + Yes, "wait 5");
        IRoute route = Routes.Single();
        // The midpoint of the route's two ends lies on the track the train uses.
        Vector3 middle = (route.FirstNode.Value.Position + route.LastNode.Value.Position) / 2;

        Play(p, "tap GUI/GameFace/Menu/Build", "drag 480 620 480 620", "tap GUI/Build/Break");
        Tap(p, middle);
        // Delete mode answers with the occupied dialog alone, with no Yes button, and records
        // nothing to delete. OK, confirm and close then leave the route and its occupancy as they
        // were.
        Assert.Equal("[label Dialog(Clone)/Message] Dialog Station Occupied", Game.Screen.Last());
        Assert.Null(GameObject.Find(Yes));
        Assert.Empty(RouteManager.sInstance._deleteStacks);
        Play(p, "tap GUI/GUI Camera/Dialog(Clone)/ButtonOk", "tap GUI/Cloud/Back/CloudConfirm", "tap GUI/Cloud/Back/CloudClose");
        Assert.Same(route, Routes.Single());
        Assert.True(route.FirstNode.Next.Value.IsOccupying);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void SplittingATrackRightAfterATurnEndsItWhereTheTurnEnds()
    {
        var p = TwoStations("track-split-turn");
        ChooseRail(p);
        Vector3 a = Rail(1, 1).Position;
        Drag(p, a, a + new Vector3(80, 0, 0));
        Drag(p, a + new Vector3(78, 0, 0), a + new Vector3(140, 0, -40));
        Play(p, "tap " + Confirm, "tap " + Yes);
        IRoute route = Routes.Single();
        IRailNode turn = route.LastNode.Previous.Value;
        Assert.Equal("Turn", turn.Type);

        // As deleting does for a node with track after it.
        route.SplitAtNode(turn);
        // The split keeps the turn as the second-to-last node and closes the route with a
        // zero-length node at the turn's end.
        Assert.Same(turn, route.LastNode.Previous.Value);
        Assert.Equal(turn.EndPosition, route.LastNode.Value.Position);
        Assert.Equal(0, route.LastNode.Value.Length);
    }

    [Fact]
    public void AJunctionWhereATrackJoinsAnotherAgainstItsDirectionIsDrawn()
    {
        var p = TwoStations("track-connect-origin", 200000);
        Vector3 a = Rail(1, 1).Position, b = Rail(1, 2).Position;
        ChooseRail(p);
        Drag(p, a, a + new Vector3(200, 0, 0));
        Play(p, "tap " + Confirm, "tap " + Yes);
        ChooseRail(p);
        Drag(p, b, b + new Vector3(100, 0, 0));
        Play(p, "tap " + Confirm, "tap " + Yes);

        // The calls that finish a drag joining a track from ahead (FinalizeConnectingToTrack).
        IRailNode target = Rail(1, 1).Route.FirstNode.Next.Value;
        // JunctionSplit at 150 along the first track yields the junction. Its turning node is
        // appended to the second track's route and its origin node is drawn, which must produce
        // visible pieces.
        Junction junction = target.Route.JunctionSplit(target, a + new Vector3(150, 0, 0), JunctionType.ConnectToOrigin);
        Rail(1, 2).Route.AddNode(junction.TurningNode);
        RouteManager.sInstance.PlaceTrack(junction.OriginNode);
        Assert.NotEmpty(Pieces(junction.OriginNode));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void TheLaidLineCountsEachTrackOnceHoweverManyCellsItCovers()
    {
        var p = TwoStations("track-length", 200000);
        for (int k = 1; k <= 2; k++)
        {
            ChooseRail(p);
            Vector3 a = Rail(1, k).Position;
            // Each pass lays a 400-unit straight from a different platform of the second station.
            Drag(p, a, a + new Vector3(400, 0, 0));
            Play(p, "tap " + Confirm, "tap " + Yes);
        }
        // Two tracks of 400 and the eight platforms of 40: 1120, one whole thousand.
        Assert.Equal(1, CityGrid.GetInstance().CalculateRouteNodeDistance());
    }
}
