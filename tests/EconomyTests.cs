/*
 * Exercises money, research, items, quests, the shop, the daily bonus and the Town panel through
 * GUI taps, then reads the singletons that hold each piece of state. AtOpenStationCard brings a
 * returning player to the point where research on a station card has been paid for. Station places
 * a station whose city figures are derived from one population number. UseSpecialTrain taps
 * through the shop's flow for placing a train. The expected results are read from PlayerFinances,
 * UnlockManager, ItemController, QuestManager and the label lines collected in Game.Screen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class EconomyTests
{
    /// <summary>
    /// This is the path prefix of the station card's status buttons; button names are appended to
    /// it.
    /// </summary>
    const string Cards = "GUI/Build/ScrollView/ScrollViewContents/CardStation/StatusButton/";

    /// <summary>A returning player past quest 4 (the card strip scrolls), at the station card that is open to research.</summary>
    static Player AtOpenStationCard(string name)
    {
        var p = Game.Start(name, saved: Game.Returning);
        QuestManager.GetInstance().CurrentQuestID = 4;
        p.Run("tap GUI/GameFace/Menu/Build");
        // The arrow moves the card strip along, and the half-second wait lets the slide finish
        // before the card's unlock button is tapped.
        p.Run("tap GUI/Build/ArrowRight");
        p.Run("wait 0.5");
        p.Run("tap " + Cards + "ButtonUnlock");
        // Confirming the dialog pays for the research, which is the state the helper's callers
        // start from.
        p.Run("tap GUI/GUI Camera/Dialog(Clone)/ButtonYes");
        return p;
    }

    /// <summary>A placed station as the station path leaves it: the station prefab, in StationManager, with its own city.</summary>
    static GameObject Station(Vector3 at, int population)
    {
        var station = (GameObject)Object.Instantiate(Resources.Load("Prefab/Station"), at, Quaternion.identity);
        var city = new GameObject("City").AddComponent<CityControllerRules>();
        city.enabled = false;
        city.transform.position = at;
        // Business and production are derived by integer division: a population of 60 gives 30 and
        // 15, and a population of 30 gives 15 and 7.
        city.cityPopulation = population;
        city.cityBusiness = population / 2;
        city.cityProduction = population / 4;
        station.GetComponent<StationRules>().connectedCity = city;
        StationManager.sInstance.Append(station);
        Level01GlobalRules.sInstance.cityControllerArr.Add(city.gameObject);
        return station;
    }

    [Fact]
    public void ResearchIsPaidCountsDownAndOpensTheNextCard()
    {
        var p = AtOpenStationCard("research");
        var unlocks = UnlockManager.GetInstance();
        // These are the funds and station card statuses expected right after paying.
        Assert.Equal(40000, PlayerFinances.sInstance.PlayerFunds);
        Assert.Equal(new[] { 3, 2, 0, 0 }, unlocks.StationUnlock);
        // A running research shows a progress bar under the station card.
        Assert.NotNull(GameObject.Find("GUI/Build/ScrollView/ScrollViewContents/CardStation/ProgressBar(Clone)"));
        p.Run("tap GUI/Build/Close");
        // Sixty-one seconds lets the countdown finish: the second entry moves from 2 to 3, and the
        // third opens from 0 to 1.
        p.Run("wait 61");
        Assert.Equal(new[] { 3, 3, 1, 0 }, unlocks.StationUnlock);
        Assert.Contains("[label GUI/UnlockComplete/TextMessage] Station 1", Game.Screen);
        p.Run("wait 3");
        // Three seconds later the unlock message is gone and the panels are back in their default
        // state.
        Assert.True(GUIPanelManager.IsDefaultPanelState());
        p.Run("tap GUI/GameFace/Menu/Build");
        p.Run("wait 0.1");
        // The reopened Build panel's cards must show the same statuses as UnlockManager.
        Assert.Equal(new[] { 3, 3, 1, 0 }, GUIBuildPanel.sInstance.GetComponentsInChildren<GUICard>().Select(c => c.Status));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void AGoldTicketSkipsTheResearch()
    {
        var p = AtOpenStationCard("ticket");
        p.Run("tap " + Cards + "ButtonGoldTicket");
        p.Run("tap GUI/GoldTicketDialog/ButtonYes");
        p.Run("wait 0.2");
        // The shop test shows the start holds 3 tickets, so exactly one was spent.
        Assert.Equal(2, ItemController.GetInstance().GetItemCount("GoldTicket"));
        Assert.Equal(new[] { 3, 3, 1, 0 }, UnlockManager.GetInstance().StationUnlock);
        Assert.False(GUIPanelManager.sInstance.GoldTicketDialog.gameObject.active);
        // The strip lock must be released once the dialog closes.
        Assert.False(GUIBuildPanel.sInstance.LockScreen);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void WithNoTicketGetOpensTheShopAndFreesTheStrip()
    {
        var p = AtOpenStationCard("no-ticket");
        // All three tickets are removed, so the dialog has no Yes button, only Get.
        ItemController.GetInstance().RemoveItem("GoldTicket", 3);
        p.Run("tap " + Cards + "ButtonGoldTicket");
        Assert.Null(GameObject.Find("GUI/GoldTicketDialog/ButtonYes"));
        p.Run("tap GUI/GoldTicketDialog/ButtonGet");
        Assert.True(GUIPanelManager.GetPanel("Item").gameObject.active);
        Assert.False(GUIBuildPanel.sInstance.gameObject.active);
        Assert.False(GUIBuildPanel.sInstance.LockScreen);
        // Going to the shop leaves the research untouched, so the second card is still at 2.
        Assert.Equal(2, UnlockManager.GetInstance().StationUnlock[1]);
    }

    [Fact]
    public void TheFirstQuestIsMetAndItsRewardLands()
    {
        var p = Game.Start("quest", saved: Game.Returning);
        var quests = QuestManager.GetInstance();
        Assert.Equal("Quest: reach 4 Buildings", MessageArea.sInstance.AlwaysMessageList[0]);
        // With quest 1 current, placing a single station is enough for the test to see the cleared
        // message.
        quests.CurrentQuestID = 1;
        Station(GridArithmetic.CentreScreenMapCoords(), 100);
        p.Run("wait 0.5");
        Assert.True(GUIPanelManager.GetPanel("ClearedMessage").gameObject.active);
        Assert.Contains("[label GUI/ClearedMessage/RewardText] x10,000", Game.Screen);
        p.Run("tap GUI/ClearedMessage");
        // The first tap on the message does not advance the quest yet.
        Assert.Equal(1, quests.CurrentQuestID);
        p.Run("wait 2");
        p.Run("tap GUI/ClearedMessage");
        Assert.Equal(60000, PlayerFinances.sInstance.PlayerFunds);
        // The second tap, two seconds later, pays the reward and moves to quest 2.
        Assert.Equal(2, quests.CurrentQuestID);
        Assert.False(GUIPanelManager.GetPanel("ClearedMessage").gameObject.active);
        p.Run("wait 3");
        // The ticker's always-on message then switches to the quest 2 string.
        Assert.Equal(GameString.GetString("QUEST_2"), MessageArea.sInstance.AlwaysMessageList[0]);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void ANewPlayerLevelShowsTheRankUpUntilItsAnimationEnds()
    {
        var p = Game.Start("rankup", saved: Game.Returning);
        var quests = QuestManager.GetInstance();
        quests.CurrentQuestID = 1;
        // Moving on from quest 1 triggers the rank-up panel, and QuestManager stays disabled while
        // it is shown.
        quests.NextQuest();
        p.Run("wait 0.5");
        Assert.True(GUIPanelManager.GetPanel("RankupMessage").gameObject.active);
        Assert.False(quests.enabled);
        p.Run("wait 2");
        Assert.False(GUIPanelManager.GetPanel("RankupMessage").gameObject.active);
        // Once the panel hides, QuestManager is enabled again.
        Assert.True(quests.enabled);
        Assert.Equal(GameString.GetString("QUEST_2"), MessageArea.sInstance.AlwaysMessageList[0]);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void AShopTicketPurchaseIsNotPaidSoNothingIsGranted()
    {
        var p = Game.Start("shop", saved: Game.Returning);
        p.Run("tap GUI/GameFace/Menu/Item");
        p.Run("tap GUI/Item/ButtonTicket1");
        // The purchase reports that it was not paid, so the ticket count stays at 3, both in
        // ItemController and on the shop's label.
        Assert.Equal(3, ItemController.GetInstance().GetItemCount("GoldTicket"));
        Assert.Contains(Game.Screen, s => s.StartsWith("Store: item 0 was not paid for"));
        Assert.EndsWith(":3", GameObject.Find("GUI/Item/TicketCount").GetComponent<exSpriteFont>().text);
    }

    [Fact]
    public void AnOwnedSpecialTrainIsTakenFromTheShopToPickStations()
    {
        var p = Game.Start("use-train", saved: Game.Returning);
        // The special train must be owned before its use button accepts a tap.
        ItemController.GetInstance().AddItem("Train05_A", 1);
        p.Run("tap GUI/GameFace/Menu/Item");
        p.Run("tap GUI/Item/ButtonUseTrain1");
        Assert.Equal((int)TrainTypes.resourceTrain1, RouteManager.sInstance._currentCreateTrainType);
        Assert.Equal(InputRecievers.routeManager, GameInputManager2.sInstance.inputReciever);
        // Using the train hands input to the route manager in train-creating mode and hides the
        // shop's ticket buttons.
        Assert.Equal(GameInputManager2State.creatingTrains, GameInputManager2.sInstance.state);
        Assert.Null(GameObject.Find("GUI/Item/ButtonTicket1"));
        p.Run("tap GUI/Item/DialogBox/CloudClose");
        Assert.NotNull(GameObject.Find("GUI/Item/ButtonTicket1"));
        // Cancelling through CloudClose brings the buttons back and keeps the train item, since
        // nothing was placed.
        Assert.Equal(1, ItemController.GetInstance().GetItemCount("Train05_A"));
        Assert.Empty(Debug.Errors);
    }

    /// <summary>From the shop, the first special train's use button, the two stations' platforms, confirm.</summary>
    static void UseSpecialTrain(Player p)
    {
        // TapGizmo is asked for one platform on each of two stations; every command is followed by
        // a one-second wait, and the wait after confirming gives the train time to start.
        foreach (string c in new[] { "tap GUI/GameFace/Menu/Item", "tap GUI/Item/ButtonUseTrain1", TrainTests.TapGizmo(0, 3), TrainTests.TapGizmo(1, 1), "tap GUI/Item/DialogBox/CloudConfirm", "wait 5" })
        {
            p.Run(c);
            p.Run("wait 1");
        }
    }

    [Fact]
    public void AnOwnedSpecialTrainIsPlacedFromTheShopWithSixCarriages()
    {
        var p = TrainTests.Joined("use-train-placed");
        ItemController.GetInstance().AddItem("Train05_A", 1);
        int funds = PlayerFinances.sInstance.PlayerFunds;
        UseSpecialTrain(p);
        // Single requires that exactly one train exists after the flow.
        TrainController train = RouteManager.sInstance.Trains.Single();
        Assert.Equal("Train05_A", train.TrainName);
        Assert.Equal(6, train.getNumberCarriagesCurrent());
        Assert.True(train._started);
        Assert.Equal(0, ItemController.GetInstance().GetItemCount("Train05_A"));
        // The train comes from the item, so the funds are unchanged while the item count drops to
        // 0.
        Assert.Equal(funds, PlayerFinances.sInstance.PlayerFunds);
        Assert.True(GUIGameFace.sInstance.gameObject.active);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void WithNoSpecialTrainOwnedTheUseButtonTakesNoTap()
    {
        var p = TrainTests.Joined("use-train-none");
        UseSpecialTrain(p);
        // Without the item, the use button's collider is off, so the tap reaches nothing, no train
        // mode starts and no train is made.
        Assert.Contains("Error: tap: reached nothing, the collider is off at GUI/Item/ButtonUseTrain1", Game.Screen);
        Assert.NotEqual(GameInputManager2State.creatingTrains, GameInputManager2.sInstance.state);
        Assert.Empty(RouteManager.sInstance.Trains);
        Assert.Equal(0, ItemController.GetInstance().GetItemCount("Train05_A"));
    }

    [Fact]
    public void TheTickerScrollsItsMessagesInTurn()
    {
        var p = Game.Start("ticker", saved: Game.Returning);
        Transform text = MessageArea.sInstance.MessageText.transform;
        float x = text.localPosition.x;
        p.Run("wait 1");
        // The ticker text moves 10 units left in one second.
        Assert.Equal(x - 10, text.localPosition.x, 1);
        p.Run("wait 120");
        // After 120 seconds, the ticker has rotated round to the daily bonus message.
        Assert.Contains("[label GUI/MessageArea/MessageText] Msg Daily Bonus", Game.Screen);
    }

    [Fact]
    public void TheDailyBonusPaysOnceADay()
    {
        // The device's regional format changes between the two starts of the day.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        // The culture is restored in finally, so the tests that run after this one see the
        // original culture even if an assertion fails.
        try { PaysOnceADay(); } finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    static void PaysOnceADay()
    {
        var p = Game.Start("daily", saved: Game.Returning);
        // Worth adds funds and gold tickets together, so the bonus is detected whichever of the
        // two it pays in.
        int Worth() => PlayerFinances.sInstance.PlayerFunds + ItemController.GetInstance().GetItemCount("GoldTicket");
        int before = Worth();
        p.Run("tap GUI/GameFace/Menu/Item");
        p.Run("tap GUI/Item/EnableBonus");
        Assert.True(GUIPanelManager.GetPanel("DailyBounsDialog").gameObject.active);
        Assert.True(Worth() > before);
        p.Run("tap GUI/DailyBounsDialog/Close");
        // After the bonus is taken, the enable button is gone and the disable button is shown
        // instead.
        Assert.Null(GameObject.Find("GUI/Item/EnableBonus"));
        Assert.NotNull(GameObject.Find("GUI/Item/DisableBonus"));

        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
        // The restart keeps the data folder (fresh: false) but uses a different culture, and the
        // bonus must still count as already taken that day.
        p = Game.Start("daily", fresh: false, saved: Game.Returning);
        p.Run("tap GUI/GameFace/Menu/Item");
        Assert.Null(GameObject.Find("GUI/Item/EnableBonus"));
        // The DailyPresent value is expected to read 0 after the restart.
        Assert.Equal(0, PlayerPrefs.GetInt("DailyPresent"));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void TheTownPanelShowsTheTappedStationsCityAndPages()
    {
        var p = Game.Start("town", saved: Game.Returning);
        Vector3 centre = GridArithmetic.CentreScreenMapCoords();
        Station(centre, 60);
        // The second station is 200 units to the right, so the tap at the screen centre reaches
        // the first one.
        Station(centre + new Vector3(200, 0, 0), 30);
        p.Run("tap Station(Clone)/SelectableObject");
        Assert.True(GUIPanelManager.GetPanel("Town").gameObject.active);
        p.Run("wait 0.1");
        Assert.Contains("[label GUI/Town/LabelCityPopulation] 60", Game.Screen);
        Assert.Contains("[label GUI/Town/LabelBusiness] 30", Game.Screen);
        // The labels show the first city's values: 60, then 60 / 2 = 30, then 60 / 4 = 15.
        Assert.Contains("[label GUI/Town/LabelProduction] 15", Game.Screen);
        p.Run("tap GUI/Town/Arrow01");
        p.Run("wait 0.1");
        // Arrow01 pages to the second station's city, whose population is 30.
        Assert.Contains("[label GUI/Town/LabelCityPopulation] 30", Game.Screen);
        // The town name label must end with "City Town"; the city object is named "City".
        Assert.EndsWith("City Town", Game.Screen.Last(s => s.StartsWith("[label GUI/Town/LabelTownName]")));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void TheTownPanelOpensWithNoStation()
    {
        var p = Game.Start("no-town", saved: Game.Returning);
        // The Town panel opens from the menu even when there is no station, and no error is
        // logged.
        p.Run("tap GUI/GameFace/Menu/Town");
        Assert.True(GUIPanelManager.GetPanel("Town").gameObject.active);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void SellingATrainReachesTheTweenPlayerWithoutAnError()
    {
        Game.Start("sell-train", saved: Game.Returning);
        // Record.Exception returns null only when SellTrain throws nothing.
        Assert.Null(Record.Exception(() => PlayerFinances.sInstance.SellTrain()));
    }
}
