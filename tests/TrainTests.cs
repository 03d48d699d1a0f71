/*
 * Drives a running game through scripted player commands ("tap path", "drag x1 y1 x2 y2", "wait
 * seconds") and checks the outcome on the game's singletons and on Game.Screen, a log of shown
 * labels written as "[label path] text". Joined builds two stations with rail between them, and
 * PickTrain then selects one track's platforms for a train. The caller still has to send Yes to
 * buy, so most tests run Joined, PickTrain and Yes in that order before they test the train.
 * Joined and PickTrain are internal so that the tutorial tests can reuse them. Every game test
 * ends by checking that no error was logged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which matters because every helper reads
/// static singletons of the one running game.
/// </summary>
[Collection("game")]
public class TrainTests
{
    /// <summary>
    /// Prefix of the build menu's card buttons; a card name and "StatusButton/ButtonBuilding" or
    /// "ButtonUnlock" are appended to it.
    /// </summary>
    const string Cards = "GUI/Build/ScrollView/ScrollViewContents/";
    /// <summary>
    /// Accepts the cloned dialog, such as a price or delete question.
    /// </summary>
    const string Yes = "tap GUI/GUI Camera/Dialog(Clone)/ButtonYes";
    /// <summary>
    /// The confirm button shown after platforms are picked or a rail is drawn.
    /// </summary>
    const string Confirm = "tap GUI/Cloud/Box/CloudConfirm";


    /// <summary>
    /// Read live on each access, so tests copy it into a local before acting and compare
    /// afterwards.
    /// </summary>
    static int Funds { get { return PlayerFinances.sInstance.PlayerFunds; } }
    /// <summary>
    /// Index i follows StationManager's list, so 0 is the first station Joined placed and 1 the
    /// second.
    /// </summary>
    static Station StationAt(int i) { return StationManager.sInstance.StationList[i].GetComponent<StationRules>().connectedStation; }
    /// <summary>
    /// Screen pixels depend on the current camera, so results are stale after any map drag and must
    /// be recomputed.
    /// </summary>
    static Vector3 OnScreen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    /// <summary>A press and release on the map where the platform's gizmo shows.</summary>
    internal static string TapGizmo(int station, int platform)
    {
        // Returns a command string instead of tapping, so it can be passed to Play alongside other
        // commands in one call.
        return Game.TapAt(StationAt(station).GetPlatform(platform).GizmoObject.transform.position);
    }

    /// <summary>
    /// A returning player places two stations 320 apart (the first turned a quarter, the second
    /// keeps the turn, so their platforms face each other) and lays rail between them: from
    /// platform 3 of the first to platform 1 of the second (and 4 to 2 for a second track).
    /// </summary>
    internal static Player Joined(string name, int funds = 200000, int tracks = 1)
    {
        // Adds a ("1_playerFunds", funds) entry to the returning-player save, so each test chooses
        // its starting money.
        var p = Game.Start(name, saved: Game.Returning.Append(("1_playerFunds", funds)).ToArray());
        string station = "tap " + Cards + "CardStation/StatusButton/ButtonBuilding";
        // The first station is turned with CloudRotation and confirmed where it first appears.
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Station", station, "tap GUI/Cloud/Cloud/CloudRotation", "tap GUI/Cloud/Cloud/CloudConfirm");
        // The second station is placed only after a 500 px upward map drag and a 2 s settle, which
        // puts it away from the first.
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Station", station, "drag 480 600 480 100", "wait 2", "tap GUI/Cloud/Cloud/CloudConfirm");
        // With one track k is 3; with two tracks k is 3 and then 4, and k - 2 pairs these with
        // platforms 1 and 2.
        for (int k = 3; k < 3 + tracks; k++)
        {
            // The map is dragged until both stations show; a rail is drawn 70 px above the finger.
            Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Rail", "tap " + Cards + "CardRail/StatusButton/ButtonBuilding");
            // move is how far the first station must shift to sit at screen y 200, and from picks
            // a start that keeps the drag on screen. Station at y 120: move 80, drag 250→330.
            // Station at y 350: move -150, drag 550→400.
            float move = 200 - OnScreen(StationAt(0).Transform.position).y, from = move > 0 ? 250 : 550;
            Play(p, string.Format("drag 300 {0:0} 300 {1:0}", from, from + move), "wait 1");
            // Both endpoints are measured after the drag, since the drag changed every screen
            // position.
            Vector3 a = OnScreen(StationAt(0).GetPlatform(k).Position), b = OnScreen(StationAt(1).GetPlatform(k - 2).Position);
            // Confirm and Yes accept the drawn rail; for two tracks the loop then lays the second
            // one.
            Play(p, string.Format("drag {0:0} {1:0} {2:0} {3:0}", a.x, a.y, b.x, b.y - 70), Confirm, Yes);
        }
        return p;
    }

    /// <summary>The first train card, then the two stations' platforms on one track, then confirm.</summary>
    internal static void PickTrain(Player p, int platform = 3)
    {
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Train", "tap " + Cards + "CardTrain/StatusButton/ButtonBuilding");
        // Platform - 2 picks the second station's end of the track Joined laid from this platform.
        // The price dialog is left open.
        Play(p, TapGizmo(0, platform), TapGizmo(1, platform - 2), Confirm);
    }

    /// <summary>
    /// One fewer than the transforms anywhere under the train whose names start with "Bone": four
    /// such bones count as 3 carriages.
    /// </summary>
    static int Carriages(TrainController train) { return train.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("Bone")) - 1; }

    /// <summary>
    /// The purchase costs 20000 and creates one train, known to both managers. After 5 s the train
    /// is running and its front bone is within z 60–300 and not below the surface. After 120 s both
    /// stations hold profit, and tapping a money icon moves that station's profit into funds.
    /// </summary>
    [Fact]
    public void ABoughtTrainLeavesArrivesAndPaysTheStationWhoseIconIsCollected()
    {
        var p = Joined("train-run");
        int funds = Funds;
        PickTrain(p);
        Assert.Contains("[label Dialog(Clone)/Message] Dialog Build Train: price 20000", Game.Screen);
        Play(p, Yes);
        Assert.Equal(funds - 20000, Funds);
        TrainController train = RouteManager.sInstance.Trains.Single();
        // The route manager and the train generator must hold the same object, not two copies.
        Assert.Same(train, TrainGenerator.GetInstance().GeneratedTrainList.Single());
        Assert.Equal("Train01_A", train.TrainName);

        p.Run("wait 5");
        Assert.True(train._started);
        Assert.InRange(train.transform.Find("Bone01").position.z, 60f, 300f);
        Assert.True(train.transform.Find("Bone01").position.y >= RouteManager.sInstance.surfaceHeight);
        p.Run("wait 120");
        // Each arrival pays at least the carriages' profit and effect: 3 * (100 + 10).
        Assert.True(StationAt(0).Profits >= 330 && StationAt(1).Profits >= 330);
        // The icon's traceObject tells which station it belongs to, so the test does not assume
        // which station got paid.
        var icon = GameObject.Find("GUI/GameFace/IconPool/IconStation(Clone)").GetComponent<IconStationMoney>();
        Station paid = icon.traceObject.GetComponent<StationRules>().connectedStation;
        // Read before the tap, because collecting resets the station's profit to 0.
        int profit = paid.Profits;

        funds = Funds;
        Play(p, "tap GUI/GameFace/IconPool/IconStation(Clone)", "wait 1");
        Assert.Equal(funds + profit, Funds);
        Assert.Equal(0, paid.Profits);
        Assert.Contains("[label IconStationMoneyLabel(Clone)] +" + profit, Game.Screen);
        // Game.Screen.Last picks the newest money label. "#,0" adds group separators, so 185000
        // compares as "185,000" under an English culture.
        Assert.Equal("[label GUI/GameFace/Top/MoneyLabel] " + Funds.ToString("#,0"), Game.Screen.Last(s => s.Contains("Top/MoneyLabel")));
        Assert.Empty(Debug.Errors);
    }

    /// <summary>
    /// The upgrade to four carriages is charged at once but takes effect only after 60 s of
    /// running. Returning to three is free. The button for the current length gets its collider
    /// disabled and the other is enabled.
    /// </summary>
    [Fact]
    public void TheTrainPanelShowsTheTrainAndItsUpgradeToFourCarriagesComesAtTheNextLeg()
    {
        var p = Joined("train-panel");
        PickTrain(p);
        Play(p, Yes, "wait 5", "tap GUI/GameFace/Menu/Train");
        TrainController train = RouteManager.sInstance.Trains.Single();
        Assert.Contains("[label GUI/Train/TranNameLabel] No1.Train01 A", Game.Screen);
        Assert.Contains("[label GUI/Train/BonusValue] x1", Game.Screen);
        Assert.Contains("[label GUI/Train/TrainUpgrade_4/Price] 5000", Game.Screen);
        // With a single train no page arrows are shown.
        Assert.Null(GameObject.Find("ArrowDialog"));

        int funds = Funds;
        Play(p, "tap GUI/Train/TrainUpgrade_4", Yes);
        Assert.Equal(funds - 5000, Funds);
        // Still three right after paying: the extra carriage is not attached yet.
        Assert.Equal(3, Carriages(train));
        // ButtonOk dismisses the notice dialog, and the 60 s wait lets the train reach the leg
        // where the change applies.
        Play(p, "tap GUI/GUI Camera/Dialog(Clone)/ButtonOk", "tap GUI/Train/Close", "wait 60");
        Assert.Equal(4, Carriages(train));
        Assert.Equal(4, train.getNumberCarriagesCurrent());
        // The icon traces the rebuilt front piece.
        Assert.Same(train.selectableObject.transform.parent, train.TrainIcon.GetComponent<IconStationMoney>().traceObject);

        // Back to three costs nothing, and the panel shows three at once.
        Play(p, "tap GUI/GameFace/Menu/Train", "tap GUI/Train/TrainUpgrade_3", Yes);
        Assert.Equal(funds - 5000, Funds);
        Assert.False(GameObject.Find("GUI/Train/TrainUpgrade_3").collider.enabled);
        Assert.True(GameObject.Find("GUI/Train/TrainUpgrade_4").collider.enabled);
        Assert.Empty(Debug.Errors);
    }

    /// <summary>
    /// Two tracks let two trains run. The panel starts on the first train in the generator's list.
    /// Arrow01 pages forward and Arrow02 back, and the main camera is re-parented under the shown
    /// train each time.
    /// </summary>
    [Fact]
    public void TheArrowsPageBetweenTwoTrainsAndTheCameraFollowsEach()
    {
        var p = Joined("train-pages", tracks: 2);
        PickTrain(p, 3);
        Play(p, Yes);
        PickTrain(p, 4);
        Play(p, Yes, "wait 5", "tap GUI/GameFace/Menu/Train");
        var trains = TrainGenerator.GetInstance().GeneratedTrainList;
        Assert.Equal(2, trains.Count);
        GUITrainPanel panel = GUITrainPanel.sInstance;
        Assert.Same(trains[0].gameObject, panel.TargetTrain);

        Play(p, "tap GUI/Train/ArrowDialog/Arrow01");
        Assert.Same(trains[1].gameObject, panel.TargetTrain);
        // Both trains carry the same name; only the "No" prefix follows the train's position in
        // the list.
        Assert.Contains("[label GUI/Train/TranNameLabel] No2.Train01 A", Game.Screen);
        Assert.True(Camera.main.transform.IsChildOf(trains[1].transform));
        Play(p, "tap GUI/Train/ArrowDialog/Arrow02");
        Assert.Same(trains[0].gameObject, panel.TargetTrain);
        Assert.True(Camera.main.transform.IsChildOf(trains[0].transform));
        Assert.Empty(Debug.Errors);
    }

    /// <summary>
    /// Quest 5 is set directly, without frames. Before that, Upgrade leaves ChangeView hidden;
    /// after it, Upgrade swaps ChangeView for BottomGroup, and ChangeViewClose swaps them back.
    /// </summary>
    [Fact]
    public void FromQuestFiveUpgradeOpensTheChangeViewAndChangeViewCloseClosesIt()
    {
        var p = Joined("train-change");
        PickTrain(p);
        Play(p, Yes, "wait 5", "tap GUI/GameFace/Menu/Train", "tap GUI/Train/BottomGroup/Upgrade");
        GUITrainPanel panel = GUITrainPanel.sInstance;
        Assert.False(panel.ChangeView.active);

        QuestManager.GetInstance().CurrentQuestID = 5;
        Play(p, "tap GUI/Train/BottomGroup/Upgrade");
        Assert.True(panel.ChangeView.active);
        Assert.False(panel.BottomGroup.active);
        Play(p, "tap GUI/Train/ChangeView/ChangeViewClose");
        Assert.False(panel.ChangeView.active);
        Assert.True(panel.BottomGroup.active);
        Play(p, "tap GUI/Train/Close");
        Assert.False(panel.gameObject.active);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void DeleteTrainDeletesTheShownTrainAfterItsDialog()
    {
        var p = Joined("train-delete");
        PickTrain(p);
        Play(p, Yes, "wait 5", "tap GUI/GameFace/Menu/Train", "tap GUI/Train/BottomGroup/DeleteTrain");
        Assert.Contains("[label Dialog(Clone)/Message] Dialog Train Delete", Game.Screen);
        // The train still exists while the delete dialog waits for an answer.
        Assert.Single(RouteManager.sInstance.Trains);
        Play(p, Yes);
        Assert.Empty(RouteManager.sInstance.Trains);
        Assert.Empty(TrainGenerator.GetInstance().GeneratedTrainList);
        Assert.False(GUITrainPanel.sInstance.gameObject.active);
        Assert.True(GUIGameFace.sInstance.gameObject.active);
        // The train view is left as Close leaves it: effects heard again, the light camera off.
        Assert.False(GUIPanelManager.IsTrainView);
        Assert.DoesNotContain(SoundController.sInstance.GetComponents<AudioSource>(), s => s.mute);
        Assert.False(CameraControl.sInstance.DirectionalLight.enabled);
        // The next train's icon shows again on the map.
        PickTrain(p);
        Play(p, Yes, "wait 5");
        Assert.True(RouteManager.sInstance.Trains.Single().TrainIcon.active);
        Assert.Empty(Debug.Errors);
    }

    /// <summary>
    /// Inside the train panel the camera hangs under FollowCameraPos. SwitchView shows the
    /// view-mode buttons and moves the camera to SideCameraPos. SwitchViewDirection toggles between
    /// the two, and SwitchViewBack hides the buttons and returns to follow under the shown train.
    /// </summary>
    [Fact]
    public void TheViewModeButtonsSwitchAndCycleTheFollowCamera()
    {
        var p = Joined("train-view");
        PickTrain(p);
        Play(p, Yes, "wait 5", "tap GUI/GameFace/Menu/Train");
        GUITrainPanel panel = GUITrainPanel.sInstance;
        Transform cam = Camera.main.transform;
        Assert.Equal("FollowCameraPos", cam.parent.name);
        Play(p, "tap GUI/Train/SwitchView");
        Assert.True(panel.ViewModeGroup.active);
        Assert.Equal("SideCameraPos", cam.parent.name);
        Play(p, "tap GUI/Train/ViewModeGroup/SwitchViewDirection");
        Assert.Equal("FollowCameraPos", cam.parent.name);
        Play(p, "tap GUI/Train/ViewModeGroup/SwitchViewDirection");
        Assert.Equal("SideCameraPos", cam.parent.name);
        Play(p, "tap GUI/Train/ViewModeGroup/SwitchViewBack");
        Assert.False(panel.ViewModeGroup.active);
        Assert.Equal("FollowCameraPos", cam.parent.name);
        Assert.True(cam.IsChildOf(panel.TargetTrain.transform));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void TheTrainStatePanelListsEachTrainWithItsRunState()
    {
        var p = Joined("train-state");
        PickTrain(p);
        Play(p, Yes, "wait 5", "tap GUI/GameFace/Menu/TrainState");
        var plate = (GUITrainStatePlate)Object.FindObjectOfType(typeof(GUITrainStatePlate));
        Assert.Contains("[label TrainStatePlate(Clone)/TrainName] Train01 A", Game.Screen);
        Assert.True(plate.SpriteRun.gameObject.active);
        Assert.False(plate.SpriteWait.gameObject.active);
        Play(p, "tap GUI/TrainState/Close");
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null on the
        // still-existing C# reference would not, so this checks that closing destroys the plate.
        Assert.True(plate == null);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void RemovingATrainRefundsItsCarriagesAndItIsPlacedAgainFreeWithTheItem()
    {
        var p = Joined("train-remove");
        PickTrain(p);
        // The train is upgraded to four carriages for 5000 before being removed, so the refund can
        // be seen.
        Play(p, Yes, "wait 5", "tap GUI/GameFace/Menu/Train", "tap GUI/Train/TrainUpgrade_4", Yes, "tap GUI/GUI Camera/Dialog(Clone)/ButtonOk");
        int funds = Funds;
        Play(p, "tap GUI/Train/RouteChange");
        Assert.Contains("[label Dialog(Clone)/Message] Stop Train", Game.Screen);
        Play(p, Yes);
        // The refund equals the 5000 paid for the upgrade, while the train itself goes into the
        // items.
        Assert.Equal(funds + 5000, Funds);
        Assert.Equal(1, ItemController.GetInstance().GetItemCount("Train01_A"));
        Assert.Empty(RouteManager.sInstance.Trains);
        Assert.Empty(TrainGenerator.GetInstance().GeneratedTrainList);
        // No station rails are reserved any more, so the same platforms can take a train again.
        Assert.Empty(RouteManager.sInstance._UsingStationRails);
        Assert.Null(GameObject.Find("TrainIcon(Clone)"));

        // The freed platforms take the train again, for the item instead of money.
        PickTrain(p);
        Assert.Equal(funds + 5000, Funds);
        Assert.Equal(0, ItemController.GetInstance().GetItemCount("Train01_A"));
        Assert.Single(RouteManager.sInstance.Trains);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void ATrainCostingMoreThanTheFundsIsRefused()
    {
        // 50,000 to start: the stations and the rail leave 2,000 for a 20,000 train.
        var p = Joined("train-poor", funds: 50000);
        Assert.Equal(2000, Funds);
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Train", "tap " + Cards + "CardTrain/StatusButton/ButtonBuilding");
        Assert.Contains("[label Dialog(Clone)/Message] Not Enough Money", Game.Screen);
        // Refusal happens at the card tap, so input never enters train-creation mode.
        Assert.NotEqual(GameInputManager2State.creatingTrains, GameInputManager2.sInstance.state);
        Assert.Empty(RouteManager.sInstance.Trains);
        Assert.Equal(2000, Funds);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void AConfirmAfterTheMoneyRanOutIsRefusedAndBuysNothing()
    {
        var p = Joined("train-stale", tracks: 2);
        PickTrain(p);
        Play(p, Yes);
        // A second order, with the money spent between the card and the confirm: the first
        // order's cost is still stored.
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Train", "tap " + Cards + "CardTrain/StatusButton/ButtonBuilding");
        // Deducting Funds - 1000 leaves exactly 1000 whatever the balance was, which is below the
        // stored train price.
        PlayerFinances.sInstance.DeductFunds(Funds - 1000);
        Play(p, TapGizmo(0, 4), TapGizmo(1, 2), Confirm);
        Assert.Contains("[label Dialog(Clone)/Message] Dialog Lack Money", Game.Screen);
        // The lack-money dialog offers no Yes button, only Ok.
        Assert.Null(GameObject.Find("GUI/GUI Camera/Dialog(Clone)/ButtonYes"));
        Play(p, "tap GUI/GUI Camera/Dialog(Clone)/ButtonOk", "tap GUI/Cloud/Box/CloudClose");
        Assert.Equal(1000, Funds);
        Assert.Single(RouteManager.sInstance.Trains);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void TappingATrainsIconOpensItsPanelAndTheCameraRidesAlong()
    {
        var p = Joined("train-follow");
        PickTrain(p);
        Play(p, Yes, "wait 3", "tap GUI/GameFace/IconPool/TrainIcon(Clone)");
        TrainController train = RouteManager.sInstance.Trains.Single();
        Assert.Same(train.gameObject, GUITrainPanel.sInstance.TargetTrain);
        Transform cam = Camera.main.transform;
        Assert.Equal("FollowCameraPos", cam.parent.name);
        Assert.True(cam.IsChildOf(train.transform));
        Vector3 before = cam.position;
        p.Run("wait 1");
        // After 1 s the camera sits within 0.01 of its follow point and has moved over 5 units, so
        // it rides with the train.
        Assert.True(Vector3.Distance(cam.parent.position, cam.position) < 0.01f);
        Assert.True(Vector3.Distance(before, cam.position) > 5);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void ARebuiltTrainKeepsNoOldPieceAndTheStatePanelScrollsAsFarAtEachOpening()
    {
        // No frames run between these calls.
        Game.Start("train-rebuild", saved: Game.Returning);
        // Direct calls, no frames: four trains that are not placed on a route.
        var trains = Enumerable.Range(0, 4).Select(i => TrainGenerator.GetInstance().GetNewTrain(0, 3)).ToList();
        // A base object with a second piece besides the front car.
        new GameObject("Shadow").transform.parent = trains[0].transform;
        // The train is lengthened to 4 with the extra Shadow child already in place.
        TrainGenerator.GetInstance().ModifyTrainLength(trains[0], 4);
        // Enumerating a Transform yields only its direct children, so after the rebuild Bone01 is
        // the one child left and Shadow is gone.
        Assert.Equal(new[] { "Bone01" }, trains[0].transform.Cast<Transform>().Select(t => t.name));
        Assert.Equal(4, Carriages(trains[0].GetComponent<TrainController>()));

        // Four plates, one beyond the three that fit: the second opening scrolls no further.
        var panel = GameObject.Find("GUI").GetComponentsInChildren<GUITrainStatePanel>(true).Single();
        // The panel is shown, closed and shown again; scrollMaxY must not grow between openings.
        panel.OnPreShow();
        float max = panel.scrollMaxY;
        panel.OnClose();
        panel.OnPreShow();
        Assert.Equal(max, panel.scrollMaxY);
    }

    /// <summary>
    /// Puts the nodes into one RailRoute, wraps it as the only route of a PathData, and asks a
    /// TravelTimeCalculator for the total time. slowDownFactor and arrivalDistance are passed
    /// straight through.
    /// </summary>
    static float PathTime(float arrivalDistance, float slowDownFactor, params IRailNode[] nodes)
    {
        var route = new RailRoute();
        foreach (IRailNode node in nodes) route.AddNode(node);
        var path = new PathData { Routes = new Stack<IRoute>(new IRoute[] { route }) };
        // Top speed 10, acceleration 1.
        return new TravelTimeCalculator(slowDownFactor, arrivalDistance, 10, 1, null, null).CalculatePathTime(path);
    }

    /// <summary>
    /// The expected times follow from motion with acceleration 1 and top speed 10.
    /// </summary>
    [Fact]
    public void TravelTimeReachesEachBendsCapAndBrakesToAStopOverTheArrivalDistance()
    {
        Game.Start("train-time", saved: Game.Returning);
        // A quarter bend of radius 200 capped at 5: 5 s to reach 5 over 12.5, the rest at 5.
        float bend = 100 * Mathf.PI;
        // The bend is 2π·200/4 = 100π ≈ 314.16 long. Reaching 5 takes 5 s over 12.5, and the
        // remaining 301.66 at 5 takes 60.33 s, for about 65.33 s in all, checked to 3 decimals.
        Assert.Equal(5 + (bend - 12.5f) / 5, PathTime(0, 5 * bend / 90, new LinearRailNode(Vector3.zero, 0),
            new TurnRailNode(Vector3.zero, 0, 200, 90, false), new LinearRailNode(Vector3.one, 0)), 3);
        // 450 straight, the last 200 braking from 10 to a stop (40 s), across two nodes: 15 s for the
        // first 100, 15 s for the next 150 at 10.
        Assert.Equal(70, PathTime(200, 0, new LinearRailNode(Vector3.zero, 0), new LinearRailNode(Vector3.forward * 100, 0),
            new LinearRailNode(Vector3.forward * 400, 0), new LinearRailNode(Vector3.forward * 450, 0)), 3);
    }

    [Fact]
    public void AFinishedTrainResearchLeavesTheCardsSpeedRowInPlace()
    {
        var p = Game.Start("train-research", saved: Game.Returning);
        // Past quest 4 the card strip scrolls to the card open to research.
        QuestManager.GetInstance().CurrentQuestID = 4;
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Train", "tap GUI/Build/ArrowRight", "tap " + Cards + "CardTrain/StatusButton/ButtonUnlock", Yes);
        // Research on train card 1 is under way, not finished.
        Assert.Equal(GUICard.StatusProcessing, UnlockManager.GetInstance().TrainUnlock[1]);
        // The cards are captured before the research ends, so the same objects are checked
        // afterwards.
        var cards = Object.FindObjectsOfType(typeof(GUICardTrain)).Cast<GUICardTrain>().Where(c => c.Index <= 2).ToList();
        p.Run("wait 125");
        Assert.Equal(GUICard.StatusUnlocked, UnlockManager.GetInstance().TrainUnlock[1]);
        // Once research is done, each of the first three cards keeps its speed row at y -8.
        Assert.All(cards, c => Assert.Equal(-8f, c.Speed.transform.localPosition.y));
        Assert.Empty(Debug.Errors);
    }
}
