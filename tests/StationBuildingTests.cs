/*
 * Drives station and building placement, city growth, delete mode and the build panel's card strip
 * through taps and drags. It checks funds, city counts, HUD labels and grid state. Most tests
 * first place a station at the screen centre, since buildings join the city that station creates.
 * ChooseBuilding then picks the Building tab's first card, and a short drag plus a two-second wait
 * moves the map before Confirm. Some tests change entries of the static BuildingSetups table
 * before choosing a card, so the preview uses the new grid size.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

[Collection("game")]
public class StationBuildingTests
{
    const string Cards = "GUI/Build/ScrollView/ScrollViewContents/";
    const string Confirm = "GUI/Cloud/Cloud/CloudConfirm";


    // From the HUD: Build, the Station tab, the first card; the preview follows the screen centre.
    static void ChooseStation(Player p)
    {
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Station", "tap " + Cards + "CardStation/StatusButton/ButtonBuilding");
    }

    static void ChooseBuilding(Player p)
    {
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Building", "tap " + Cards + "CardBuilding/StatusButton/ButtonBuilding");
    }

    /// <summary>Delete mode, the map dragged to show the first station; the first map tap after a HUD
    /// button is swallowed (GUIGameFace sets IgnoreInput), so a short drag takes it.</summary>
    static void EnterDeleteMode(Player p)
    {
        Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Break", "drag 480 170 480 630", "wait 2", "drag 480 400 480 400");
    }

    /// <summary>
    /// Both properties read the live singletons on each access, so a value checked after a step
    /// reflects that step.
    /// </summary>
    static int Funds { get { return PlayerFinances.sInstance.PlayerFunds; } }
    static int Cities { get { return Level01GlobalRules.sInstance.cityControllerArr.Count; } }

    [Fact]
    public void TwoStationsAndABuildingNearTheFirstGrowTheCityAndTheHud()
    {
        var p = Game.Start("stations", saved: Game.Returning);
        ChooseStation(p);
        Transform preview = Level01GlobalRules.sInstance.tempFeedbackTrainStation;
        // Before any drag the station preview follows the screen centre, so its z matches the
        // centre's map coordinates.
        Assert.Equal(GridArithmetic.CentreScreenMapCoords().z, preview.position.z, 5f);
        Play(p, "tap " + Confirm);
        Assert.Equal(1, Cities);
        // The first station makes one city and leaves 40000.
        Assert.Equal(40000, Funds);
        Assert.Equal(1, GlobalObjects.GetInstance().TotalCityCount);

        // In build view each city shows its range beacon and its "buildings/capacity" label.
        ChooseBuilding(p);
        GameObject city = Level01GlobalRules.sInstance.cityControllerArr[0];
        Assert.True(city.GetComponent<CityControllerRules>().rangeBeacon.active);
        // While the city has no buildings, its label reads 0 of a capacity of 5.
        Assert.Contains("[label GUI/GameFace/IconPool/BuildingLimit(Clone)] 0/5", Game.Screen);
        Play(p, "drag 480 200 480 230", "wait 2", "tap " + Confirm);
        // The house costs 2000. A GeneralGauge is in the scene while the house is under
        // construction, and it is gone once the house is established after 35 seconds.
        Assert.Equal(38000, Funds);
        var building = BuildingsManager.sInstance.Buildings.Single().GetComponent<PlayerBuildingControl>();
        Assert.False(building.IsEstablished);
        Assert.NotNull(Object.FindObjectOfType(typeof(GeneralGauge)));

        p.Run("wait 35");
        Assert.True(building.IsEstablished);
        Assert.Null(Object.FindObjectOfType(typeof(GeneralGauge)));
        Assert.Equal(10, city.GetComponent<CityControllerRules>().cityPopulation);
        Assert.Contains("[label GUI/GameFace/Top/PopulationLabel] 10", Game.Screen);

        // Population 10 passes level 2's need: capacity 8 and range 100 (its beacon 200 wide).
        p.Run("wait 3");
        var rules = city.GetComponent<CityControllerRules>();
        Assert.Equal((2, 8, 100f, 200f), (rules.citySize, rules.cityCapacity, rules.cityBuildingRange, rules.rangeBeacon.transform.localScale.x));

        ChooseStation(p);
        // The drag moves the map far enough that the second station is not refused as too near the
        // first, so it makes a second city. Funds fall to 28000, checked on the last money label
        // because Game.Screen keeps earlier ones.
        Play(p, "drag 480 600 480 100", "wait 2", "tap " + Confirm);
        Assert.Equal(2, Cities);
        Assert.Equal(2, StationManager.sInstance.StationList.Count);
        Assert.Equal("[label GUI/GameFace/Top/MoneyLabel] 28,000", Game.Screen.Last(s => s.Contains("Top/MoneyLabel")));
        ChooseBuilding(p);
        // The first city's label now reads its one building against the level 2 capacity of 8.
        Assert.Contains("[label GUI/GameFace/IconPool/BuildingLimit(Clone)] 1/8", Game.Screen);
        Assert.Empty(UnityEngine.Debug.Errors);
    }

    [Fact]
    public void EachBuildingCategoryOpensOnTheFirstCardOfItsUnlockChainAndPlacesIt()
    {
        // UnlockManager starts one chain per category at building 0, 17, 27 and 44.
        string[] categories = { "House", "Shop", "Office", "Production" };
        // first[i] is the building index whose card the category should show first. Each category
        // runs in its own game, so the single placed building can be found with Single.
        int[] first = { 0, 17, 27, 44 };
        for (int i = 0; i < 4; i++)
        {
            var p = Game.Start("category-" + i, saved: Game.Returning);
            ChooseStation(p);
            Play(p, "tap " + Confirm, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Building", "tap GUI/Build/Categories/Category_" + categories[i]);
            Assert.Equal(0, GUIPanelManager.GetPanel("Build").GetComponent<GUIBuildPanel>().CurrentPage);
            Play(p, "tap " + Cards + "CardBuilding/StatusButton/ButtonBuilding", "drag 480 200 480 230", "wait 2", "tap " + Confirm);
            var building = BuildingsManager.sInstance.Buildings.Single().GetComponent<PlayerBuildingControl>();
            // The placed building's setup index leads back to its setup, whose name and category
            // must match the chosen tab.
            BuildingSetup setup = BuildingSetups.sBuildingsToSetup[building.BuildingSetupIndex];
            Assert.Equal("BUILDING_" + first[i], setup.Name);
            Assert.Equal(categories[i], setup.Category.ToString());
        }
    }

    [Fact]
    public void AStationTooNearTheFirstIsRefusedWithItsDialog()
    {
        var p = Game.Start("too-near", saved: Game.Returning);
        ChooseStation(p);
        Play(p, "tap " + Confirm);
        ChooseStation(p);
        Play(p, "tap " + Confirm);
        // A second station confirmed at the same centre, with no drag in between, brings up the
        // close-station dialog and leaves the city count and funds as they were.
        Assert.Contains("[label Dialog(Clone)/Message] Dialog Close Station", Game.Screen);
        Assert.Equal(1, Cities);
        Assert.Equal(40000, Funds);
        Play(p, "tap GUI/GUI Camera/Dialog(Clone)/ButtonOk", "tap GUI/Cloud/Cloud/CloudClose");
        // The test uses == null rather than Assert.Null because a destroyed Unity object compares
        // equal to null only through Unity's own operator. Closing the cloud destroys the preview.
        Assert.True(Level01GlobalRules.sInstance.tempFeedbackTrainStation == null);
        Assert.Single(StationManager.sInstance.StationList);
    }

    [Fact]
    public void ARotatedStationChargesAndClearsOnlyTheCellsItTakes()
    {
        var p = Game.Start("rotated-station", saved: Game.Returning);
        // Three cells wide and one deep: turned 90 degrees it takes one cell across and three deep.
        BuildingSetups.sBuildingsToSetup[0].buildingGridSize = new Vector3(3, 1, 1);
        // The table entry is changed before the card is chosen, so the preview and its cells use
        // the new size. CloudRotation then turns the preview.
        ChooseStation(p);
        Play(p, "tap GUI/Cloud/Cloud/CloudRotation");
        // A house beside the turned station, in a cell it would take unturned.
        Vector3 centre = GridArithmetic.GetGridFromLocation(GridArithmetic.CentreScreenMapCoords());
        // The house is created directly, one grid cell east of the centre cell. The station's
        // confirm must still succeed, keep the house and leave the same 40000 an unturned station
        // leaves.
        Level01GlobalRules.sInstance.CreateBuilding(BuildingSetups.sBuildingsToSetup[4], centre + Vector3.right, null);
        Play(p, "tap " + Confirm);
        Assert.Equal(1, Cities);
        Assert.Single(BuildingsManager.sInstance.Buildings);
        Assert.Equal(40000, Funds);
        Assert.Empty(UnityEngine.Debug.Errors);
    }

    [Fact]
    public void ALockedStripShowsNoArrowAndEachTabCentresItsOwnCard()
    {
        var p = Game.Start("strip", saved: Game.Returning);
        Play(p, "tap GUI/GameFace/Menu/Build");
        GUIBuildPanel panel = GUIBuildPanel.sInstance;
        // Checked on the frame of the tab's tap (its new cards start a frame later): before quest 4
        // the strip stays on its page.
        p.Run("tap GUI/Build/Building");
        Assert.False(panel.ArrowRight.active);
        Assert.IsType<GUICardBuilding>(panel.CurrentCard);
        // From quest 4 the strip pages, but the rail strip never does.
        p.Run("wait 1");
        // The quest id is set only after a frame has passed, so the Building tab's new cards have
        // started before the Rail tab is tapped.
        QuestManager.GetInstance().CurrentQuestID = 4;
        p.Run("tap GUI/Build/Rail");
        Assert.False(panel.ArrowRight.active);
        Assert.IsType<GUICardRail>(panel.CurrentCard);
    }

    [Fact]
    public void ABuildingPreviewRotatesAndCancelsWithoutBuilding()
    {
        var p = Game.Start("rotate", saved: Game.Returning);
        ChooseStation(p);
        Play(p, "tap " + Confirm);
        ChooseBuilding(p);
        Play(p, "tap GUI/Cloud/Cloud/CloudRotation");
        // One tap of CloudRotation sets the intended rotation to 90. CloudClose then removes the
        // preview, and funds stay at the 40000 left after the station.
        Assert.Equal(90, Level01GlobalRules.sInstance.intendedBuildingRotation);
        Play(p, "tap GUI/Cloud/Cloud/CloudClose");
        Assert.True(Level01GlobalRules.sInstance.tempFeedbackPlayerBuilding == null);
        Assert.Empty(BuildingsManager.sInstance.Buildings);
        Assert.Equal(40000, Funds);
    }

    [Fact]
    public void ABuildingUnderConstructionTappedAnywhereInItsCellOffersTheGoldTicket()
    {
        var p = Game.Start("tap-building", saved: Game.Returning);
        ChooseStation(p);
        Play(p, "tap " + Confirm);
        ChooseBuilding(p);
        Play(p, "drag 480 200 480 230", "wait 2", "tap " + Confirm);
        Vector3 at = BuildingsManager.sInstance.Buildings.Single().transform.position;
        // Nine taps on a 3 by 3 pattern, 3 units apart around the building's position, must each
        // open the gold ticket dialog. No closes it before the next tap, and the assert message
        // names the offset that failed.
        foreach (float dx in new[] { -3f, 0, 3f })
            foreach (float dz in new[] { -3f, 0, 3f })
            {
                Play(p, TapAt(at + new Vector3(dx, 0, dz)), "wait 1");
                Assert.True(GameObject.Find("GUI/GoldTicketDialog").active, "no dialog at " + dx + ", " + dz);
                Play(p, "tap GUI/GoldTicketDialog/ButtonNo");
            }
        Assert.Empty(UnityEngine.Debug.Errors);
    }

    /// <summary>Drags the map until the screen centre, where the preview stands, is over a point of the map.</summary>
    static void CentreOn(Player p, Vector3 target)
    {
        for (int i = 0; i < 10; i++)
        {
            // d is the distance still to travel on the map. The loop gives up after 10 drags and
            // stops as soon as both x and z are within 2 units. A zero d therefore never reaches
            // the division below.
            Vector3 d = target - GridArithmetic.CentreScreenMapCoords();
            if (Mathf.Abs(d.x) < 2 && Mathf.Abs(d.z) < 2) return;
            // Map x and z become screen x and y, divided by 2.3, and the drag runs from the centre
            // against that vector so the target moves toward the centre. Longer moves are cut to
            // 250 pixels. For d = (0, 0, -115), move is (0, -50), under the cap, so the drag runs
            // from 480 320 to 480 370.
            Vector3 move = new Vector3(d.x, d.z) / 2.3f;
            Vector3 to = new Vector3(480, 320) - move * Mathf.Min(1, 250 / move.magnitude);
            Play(p, string.Format("drag 480 320 {0:0} {1:0}", to.x, to.y), "wait 2");
        }
    }

    [Fact]
    public void ACityAtLevelThreeTakesAHouseWithinItsWiderRangeAndRefusesOneBeyond()
    {
        // Extra funds are appended to the returning save so that six houses can be paid for.
        var p = Game.Start("city-range", saved: Game.Returning.Append(("1_playerFunds", 100000)).ToArray());
        ChooseStation(p);
        Play(p, "tap " + Confirm);
        var city = Level01GlobalRules.sInstance.cityControllerArr[0].GetComponent<CityControllerRules>();
        Vector3 at = city.transform.position;
        // Five houses stand 50 south of the city, 20 apart. After 38 seconds they are built, the
        // city has 50 people, and it is at level 3 with range 120.
        foreach (float x in new[] { -40f, -20, 0, 20, 40 })
        {
            ChooseBuilding(p);
            CentreOn(p, at + new Vector3(x, 0, -50));
            Play(p, "tap " + Confirm);
        }
        p.Run("wait 38");
        Assert.Equal((50, 3, 120f), (city.cityPopulation, city.citySize, city.cityBuildingRange));

        // 107 from the city: beyond level 2's range of 100, within level 3's.
        ChooseBuilding(p);
        CentreOn(p, at + new Vector3(0, 0, -107));
        Play(p, "tap " + Confirm, "wait 38");
        Assert.Equal(6, BuildingsManager.sInstance.Buildings.Count);
        Assert.Equal(60, city.cityPopulation);
        Assert.DoesNotContain("[label Dialog(Clone)/Message] Dialog Bad Position", Game.Screen);

        // 127 is beyond level 3's range of 120, so the confirm is refused with the Bad Position
        // dialog and the count stays at six.
        ChooseBuilding(p);
        CentreOn(p, at + new Vector3(0, 0, -127));
        Play(p, "tap " + Confirm);
        Assert.Contains("[label Dialog(Clone)/Message] Dialog Bad Position", Game.Screen);
        Assert.Equal(6, BuildingsManager.sInstance.Buildings.Count);
    }

    [Fact]
    public void DeleteModeRemovesTheBuildingThenTheSecondStationWithItsCity()
    {
        var p = Game.Start("delete", saved: Game.Returning);
        ChooseStation(p);
        Play(p, "tap " + Confirm);
        ChooseBuilding(p);
        Play(p, "drag 480 200 480 230", "wait 2", "tap " + Confirm, "wait 35");
        ChooseStation(p);
        Play(p, "drag 480 600 480 100", "wait 2", "tap " + Confirm);
        // The second station's name is kept so it can be tapped by path and checked as gone after
        // deletion.
        string second = StationManager.sInstance.StationList[1].name;

        EnterDeleteMode(p);
        Play(p, "tap Level01/Building(Clone)", "tap GUI/GUI Camera/Dialog(Clone)/ButtonYes");
        Assert.Contains("[label Dialog(Clone)/Message] Delete Confirm: Building", Game.Screen);
        Assert.Empty(BuildingsManager.sInstance.Buildings);
        // Deleting the house takes 200 off the 28000 left after two stations and the house, and
        // its 10 people leave the population label.
        Assert.Equal(28000 - 200, Funds);
        Assert.Contains("[label GUI/GameFace/Top/PopulationLabel] 0", Game.Screen);

        Play(p, "tap " + second + "/SelectableObject", "tap GUI/GUI Camera/Dialog(Clone)/ButtonYes");
        Assert.Equal(1, Cities);
        Assert.Single(StationManager.sInstance.StationList);
        Assert.Null(GameObject.Find(second));
        Play(p, "tap GUI/Cloud/Back/CloudClose");
        // Once delete mode is closed, the remaining station's selection collider is back to 50 by
        // 20 by 20.
        var size = ((BoxCollider)StationManager.sInstance.StationList[0].GetComponentInChildren<SelectableObject>().collider).size;
        Assert.Equal(new Vector3(50, 20, 20), size);
        Assert.Empty(UnityEngine.Debug.Errors);
    }

    [Fact]
    public void DeletingAllBuildingsOfACityTakesBackWhatItsCompletedHouseAdded()
    {
        var p = Game.Start("delete-all", saved: Game.Returning);
        ChooseStation(p);
        Play(p, "tap " + Confirm);
        ChooseBuilding(p);
        Play(p, "drag 480 200 480 230", "wait 2", "tap " + Confirm, "wait 38");
        var city = Level01GlobalRules.sInstance.cityControllerArr[0].GetComponent<CityControllerRules>();
        Assert.Equal((10, 2), (city.cityPopulation, city.citySize));

        // DestroyStation calls this before the city goes with its station.
        city.DeleteAllBuildings();
        p.Run("wait 3");
        // Three seconds later the city is back to level 1 with no population, and its station's
        // population count is 0 too.
        Assert.Equal((0, 1, 0), (city.cityPopulation, city.citySize, city.station.CityPop));
    }

    [Fact]
    public void InDeleteModeATapOnAnotherSquareOfAMarkedBuildingUnmarksIt()
    {
        var p = Game.Start("delete-unmark", saved: Game.Returning);
        ChooseStation(p);
        Play(p, "tap " + Confirm);
        // A building two cells by two.
        BuildingSetups.sBuildingsToSetup[4].buildingGridSize = new Vector3(2, 1, 2);
        ChooseBuilding(p);
        Play(p, "drag 480 200 480 230", "wait 2", "tap " + Confirm);
        GameObject building = BuildingsManager.sInstance.Buildings.Single();

        EnterDeleteMode(p);
        Vector3 at = building.transform.position;
        // The taps hit opposite corners of the 2 by 2 building, 5 units either side of its
        // position. The first marks it for deletion; the second, on another of its cells, unmarks
        // it and leaves no grid cells to clear.
        Play(p, TapAt(at + new Vector3(-5, 0, -5)), "wait 1", TapAt(at + new Vector3(5, 0, 5)), "wait 1");
        Assert.Empty(DeleteHandler.sInstance.gridLocationsToBeCleared);
        // The first tap's dialog is still open; its Yes deletes nothing now.
        Play(p, "tap GUI/GUI Camera/Dialog(Clone)/ButtonYes");
        Assert.Same(building, BuildingsManager.sInstance.Buildings.Single());
        // The building and the 38000 left after the station and the building are untouched.
        Assert.Equal(38000, Funds);
    }
}
