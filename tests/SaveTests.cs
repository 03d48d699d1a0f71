/*
 * Checks that a world survives a quit and restart, that the game writes its save on a timer and on
 * pause, and that time spent away is credited only once on return. Each test drives the game with
 * Play and Player.Run steps and snapshots state through World or Routes. It then quits and starts
 * again with fresh: false, so the same folder's save is loaded. Between quit and restart, Backdate
 * or Timer rewrites the stored times. SavedFunds reads the written file itself rather than going
 * through the game's loader.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

[Collection("game")]
public class SaveTests
{
    const string Cards = "GUI/Build/ScrollView/ScrollViewContents/";
    const string Confirm = "GUI/Cloud/Cloud/CloudConfirm";


    /// <summary>
    /// Opens the build menu on the Station tab and picks its first card. Any extra steps in move
    /// run before the confirm, so a drag can shift the map and place the station somewhere other
    /// than the screen centre.
    /// </summary>
    static void PlaceStation(Player p, params string[] move)
    {
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Station", "tap " + Cards + "CardStation/StatusButton/ButtonBuilding");
        Play(p, move);
        Play(p, "tap " + Confirm);
    }

    // A building of the category's first card, placed a little off the screen centre.
    static void PlaceBuilding(Player p, string category)
    {
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Building", "tap GUI/Build/Categories/Category_" + category,
            "tap " + Cards + "CardBuilding/StatusButton/ButtonBuilding", "drag 480 200 480 230", "wait 2", "tap " + Confirm);
    }

    // What the player sees of the world: cities, stations with their city and profit, buildings, money, HUD totals, camera.
    static string World()
    {
        // Cities keep the controller array's order, but stations and buildings are sorted as
        // strings. The snapshot therefore compares equal after a reload even if those lists come
        // back in another order.
        var cities = Level01GlobalRules.sInstance.cityControllerArr.Select(c => c.name + " pop " + c.GetComponent<CityControllerRules>().cityPopulation);
        var stations = StationManager.sInstance.StationList.Select(s => s.GetComponent<StationRules>())
            .Select(s => s.transform.position + " " + s.connectedCity.name + " " + s.connectedStation.Profits).OrderBy(s => s);
        var buildings = BuildingsManager.sInstance.Buildings.Select(b => b.GetComponent<PlayerBuildingControl>())
            .Select(b => b.transform.position + " " + b.IsEstablished + " " + b.cityControllerRules.name).OrderBy(b => b);
        var g = GlobalObjects.GetInstance();
        // The last line holds funds, then total population, business, production and city count,
        // then the camera position. With 10 people, no business or production and two cities, it
        // contains "10 0 0 2", the fragment the first test checks.
        return string.Join("\n", cities.Concat(stations).Concat(buildings)) + $"\n{PlayerFinances.sInstance.PlayerFunds}" +
            $" {g.TotalPopulationCount} {g.TotalBusiness} {g.TotalProduction} {g.TotalCityCount} {Camera.main.transform.position}";
    }

    // The save as if it had been made that many minutes ago.
    static void Backdate(int minutes)
    {
        // Both stored times get the same timestamp in yyyy/MM/dd HH:mm:ss form. This runs after
        // the quit, because the quit's own save would otherwise overwrite these values.
        string then = DateTime.Now.AddMinutes(-minutes).ToString("yyyy/MM/dd HH:mm:ss");
        PlayerPrefs.SetString("1_RealTime", then);
        // The unlock data is kept as a JSON hashtable inside one string. It is decoded, its
        // OffLineTime entry is replaced, and the whole table is encoded back.
        var unlocks = (Hashtable)MiniJSON.JsonDecode(PlayerPrefs.GetString("1_UnlocksHashtable"));
        unlocks["OffLineTime"] = then;
        PlayerPrefs.SetString("1_UnlocksHashtable", MiniJSON.JsonEncode(unlocks));
        PlayerPrefs.Save();
    }

    // The money as the save file in the data folder holds it.
    static string SavedFunds()
    {
        string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        // Returns null when the file is missing or has no funds line, which is how the tests tell
        // that nothing has been saved yet. Otherwise it returns the whole line: key, tab and
        // stored value, exactly as written.
        return File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.StartsWith("1_playerFunds\t")) : null;
    }

    [Fact]
    public void AQuitWorldComesBackOnTheNextStart()
    {
        // The second station is placed after the house has had 35 seconds. The snapshot therefore
        // includes an established building with its 10 people and two cities.
        var p = Game.Start("save-world", saved: Game.Returning);
        PlaceStation(p);
        PlaceBuilding(p, "House");
        p.Run("wait 35");
        PlaceStation(p, "drag 480 600 480 100", "wait 2");
        p.Run("wait 3");
        string before = World();
        Assert.Contains("10 0 0 2", before);
        p.Run("quit");

        // fresh: false keeps the folder the quit saved into, so the level loads that save. The
        // snapshot must then match line for line, camera position included.
        p = Game.Start("save-world", fresh: false);
        p.Run("wait 3");
        Assert.Equal(before, World());
        Assert.Equal(2, StationManager.sInstance.StationList.Count);
        Assert.Contains("[label GUI/GameFace/Top/PopulationLabel] 10", Game.Screen);
        Assert.Contains("[label GUI/GameFace/Top/MoneyLabel] 28,000", Game.Screen);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void TheGameSavesEveryMinute()
    {
        var p = Game.Start("autosave", saved: Game.Returning);
        PlaceStation(p);
        // Placing a station alone does not write the file. Only the save after 60 seconds does,
        // and it holds the 40000 left after the station.
        Assert.Null(SavedFunds());
        p.Run("wait 60");
        Assert.Equal("1_playerFunds\ti40000", SavedFunds());
    }

    [Fact]
    public void PauseSavesAndResumeCreditsTheTimeAwayToConstruction()
    {
        var p = Game.Start("pause", saved: Game.Returning);
        PlaceStation(p);
        PlaceBuilding(p, "Shop");
        var shop = BuildingsManager.sInstance.Buildings.Single().GetComponent<PlayerBuildingControl>();
        Assert.Null(SavedFunds());
        p.Run("pause");
        Assert.True(Level01GlobalRules.sInstance.Paused);
        // Pausing writes the save at once; 29500 is what remains after the station and the shop.
        Assert.Equal("1_playerFunds\ti29500", SavedFunds());

        // Away for 25 minutes.
        Timer.sInstance.SetLastPauesedTime(DateTime.Now.AddMinutes(-25));
        // On resume the shop's construction clock gains the time since the stored pause. 25
        // minutes is 1500 seconds, hence the bound on CurrentTime, and one more second lets the
        // shop finish.
        p.Run("resume");
        Assert.False(Level01GlobalRules.sInstance.Paused);
        Assert.True(shop.CurrentTime >= 1500);
        p.Run("wait 1");
        Assert.True(shop.IsEstablished);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void AStartFifteenMinutesAfterTheSavePaysOnceAndCountsResearchOnce()
    {
        var p = Game.Start("away", saved: Game.Returning);
        PlaceStation(p);
        PlaceBuilding(p, "Shop");
        p.Run("wait 35");
        var unlocks = UnlockManager.GetInstance();
        // Entry 1 of the station unlocks is given the value 2 and a timer of 1000 just before the
        // quit, so the save carries both.
        unlocks.StationUnlock[1] = 2;
        unlocks.StationUnlockTime[1] = 1000;
        p.Run("quit");
        Backdate(15);

        p = Game.Start("away", fresh: false);
        var station = StationManager.sInstance.StationList.Single().GetComponent<StationRules>().connectedStation;
        // The 15 minutes are credited at start. Profits stand at 27, and the unlock timer is 1000
        // less 900 seconds, which is 100; the range allows for the seconds the test itself takes.
        // A second later profits are still 27, so the away pay is counted once.
        Assert.Equal(27, station.Profits);
        Assert.InRange(UnlockManager.GetInstance().StationUnlockTime[1], 95, 100);
        p.Run("wait 1");
        Assert.Equal(27, station.Profits);
        Assert.Empty(Debug.Errors);
    }

    static string Routes()
    {
        // Each route becomes its node types and positions joined by dashes, with routes separated
        // by spaces, in the order RouteManager.Routes yields them. Comparing the strings checks
        // that a reload rebuilds the same track.
        return string.Join(" ", RouteManager.sInstance.Routes.Values.Select(r => string.Join("-", r.Nodes.Select(n => n.Type + n.Position))));
    }

    [Fact]
    public void ATrainOnItsTrackRunsAgainAfterARestart()
    {
        var p = TrainTests.Joined("save-train");
        TrainTests.PickTrain(p);
        // Yes answers the dialog that follows picking the train. Five seconds then pass before the
        // routes and funds are recorded.
        Play(p, "tap GUI/GUI Camera/Dialog(Clone)/ButtonYes", "wait 5");
        string routes = Routes();
        Assert.StartsWith("Station(", routes);
        int funds = PlayerFinances.sInstance.PlayerFunds;
        p.Run("quit");

        p = Game.Start("save-train", fresh: false);
        Assert.Equal(routes, Routes());
        Assert.Equal(funds, PlayerFinances.sInstance.PlayerFunds);
        // After the restart exactly one train exists, with its name and route restored, and
        // station profits start again from zero.
        TrainController train = RouteManager.sInstance.Trains.Single();
        Assert.Equal("Train01_A", train.TrainName);
        var stations = StationManager.sInstance.StationList.Select(s => s.GetComponent<StationRules>().connectedStation).ToArray();
        Assert.All(stations, s => Assert.Equal(0, s.Profits));
        // The Bone01 child's position stands for the train's place. A move of more than 5 units in
        // 120 seconds shows that the train runs again.
        Vector3 at = train.transform.Find("Bone01").position;
        p.Run("wait 120");
        Assert.True(Vector3.Distance(at, train.transform.Find("Bone01").position) > 5);
        // Each arrival pays at least the carriages' profit and effect: 3 * (100 + 10).
        Assert.All(stations, s => Assert.True(s.Profits >= 330));
        Assert.Empty(Debug.Errors);
    }
}
