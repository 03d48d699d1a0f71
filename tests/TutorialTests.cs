/*
 * Plays the opening, the first-run tutorial and the per-quest tutorials as a player would, then
 * checks the game state each leaves behind. Taps pauses briefly after each tap so that a step
 * appears before the next one is tapped. FirstRun can stop partway to test a single step.
 * StartQuest jumps to a quest, and BuildingTutorial serves the two building quests. The train
 * tutorial reuses TrainTests' rail and train helpers. Each finished tutorial is judged by
 * AssertEndedAndCleared. Other tests cover the level dialog, the debug panel, the ending and the
 * intro.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class TutorialTests
{
    // A step shows a frame after the tap that asks for it, as a player sees it.
    static void Taps(Player p, params string[] paths)
    {
        // Each tap is followed by 0.2 s of game time, so five taps advance the game by a full
        // second.
        foreach (string path in paths) { p.Run("tap " + path); p.Run("wait 0.2"); }
    }

    static Player WithDebug(string name)
    {
        // Game.Start prepares the save; its own player is discarded in favour of the debug one.
        Game.Start(name, saved: Game.Returning);
        // Lines logged by the discarded player are dropped, so Game.Screen holds only what the
        // debug player shows.
        Game.Screen.Clear();
        // Every output line of the debug player is appended to Game.Screen, where the asserts look
        // for it.
        var p = new Player(Game.Folder(name, false), debug: true, output: s => Game.Screen.Add(s));
        // Lets the first frames run before any test taps.
        p.Run("wait 0.5");
        return p;
    }

    /// <summary>A new game played through the opening and the first-run tutorial (or up to the step after lastStep).</summary>
    static Player FirstRun(string name, int lastStep = 15)
    {
        var p = Game.Start(name);
        // Before the opening finishes, the game face is hidden and input is off until StartButton
        // is tapped.
        Assert.False(GUIGameFace.sInstance.gameObject.active);
        Assert.False(GameInputManager2.sInstance.enabled);
        p.Run("wait 10");
        Taps(p, "Opening(Clone)/StartButton");
        Assert.True(GameInputManager2.sInstance.enabled);
        p.Run("wait 1.5");
        const string T = "TutorialPanel(Clone)/";
        Taps(p, T + "Step00/NextMessage", T + "Step00/NextMessage", T + "Step01/Inner0/InnerNext", T + "Step01/Inner1/InnerNext");
        p.Run("wait 5");
        Taps(p, T + "Step01/Inner3/InnerNext");
        p.Run("wait 5");
        Taps(p, T + "Step01/Inner5/NextStep", T + "Step02/NextStep", T + "Step03/NextStep", T + "Step04/NextStep");
        p.Run("wait 4");
        // Range(6, lastStep - 5) covers steps 06 up to lastStep, zero-padded: 06–15 (ten taps) by
        // default, 06–12 for 12, and only 06 for 6.
        Taps(p, Enumerable.Range(6, lastStep - 5).Select(i => T + "Step" + i.ToString("00") + "/NextStep").ToArray());
        // A partial run returns with the tutorial still open.
        if (lastStep < 15) return p;
        // Screen is a log, so the Step13 message shown earlier is still found here.
        Assert.Contains("[label TutorialPanel(Clone)/Step13/MessageBox/Message] Select First Point", Game.Screen);
        Taps(p, T + "Step16/EndTutorial");
        return p;
    }

    [Fact]
    public void ANewGamePlaysTheOpeningAndTheTutorialThenTheNextStartGoesStraightToPlay()
    {
        var p = FirstRun("first-run");
        // The tutorial leaves one station and three buildings.
        Assert.Null(GameObject.Find("TutorialPanel(Clone)"));
        Assert.Single(StationManager.sInstance.StationList);
        Assert.Equal(3, BuildingsManager.sInstance.Buildings.Count);
        // The first quest's tutorial follows.
        Assert.Equal(2, GUIPanelManager.GetTutorialSequence());
        Assert.Equal(0, QuestManager.GetInstance().CurrentQuestID);
        Assert.Equal(0, PlayerPrefs.GetInt("1_Tutorial"));
        Assert.True(GUIGameFace.sInstance.gameObject.active);
        Assert.Empty(UnityEngine.Debug.Errors);
        // With the tutorial over, quitting saves again.
        p.Run("quit");
        Assert.Contains("\"CurrentQuestID\":0", AccountManagerCS.getKeyString("1_QuestsHashtable", ""));

        // fresh: false restarts from the save just written, which skips the opening and the
        // tutorial.
        Game.Start("first-run", fresh: false);
        Assert.Null(GameObject.Find("Opening(Clone)"));
        Assert.Null(GUITutorialPanel.sInstance);
        Assert.True(GUIGameFace.sInstance.gameObject.active);
        Assert.Equal(0, QuestManager.GetInstance().CurrentQuestID);
    }

    /// <summary>
    /// FirstRun stops at 12, so step 13 is showing. Selecting its two points by direct calls must
    /// show the OK button and its finger after one frame.
    /// </summary>
    [Fact]
    public void TheTrainStepShowsItsOkButtonWithItsFingerOnceBothPointsAreSelected()
    {
        var p = FirstRun("tutorial-points", 12);
        var step = GameObject.Find("TutorialPanel(Clone)/Step13").GetComponent<TutorialStep13>();
        // The first and the last point: two platforms of the station, on a route.
        var gizmos = RouteManager.sInstance._stationGizmos.Take(2).Select(g => g.GetComponent<GizmoControl>()).ToArray();
        for (int i = 0; i < 2; i++)
        {
            ((IRailNode)gizmos[i].GetTarget()).Route = new RailRoute();
            // The points are numbered 1 and 2, and only the second is marked as the last.
            gizmos[i].SetSelected(i + 1, i == 1);
        }
        p.Run("wait 0.1");
        Assert.True(step.FingerOK.active);
        Assert.True(step.ButtonOK.active);
    }

    [Fact]
    public void AStationRefusedDuringTheTutorialKeepsItsStep()
    {
        var p = FirstRun("tutorial-refused", 6);
        GUIPanelManager.Show("Build");
        Game.Play(p, "tap GUI/Build/Station", "tap " + Cards + "CardStation/StatusButton/ButtonBuilding");
        // Stored before placing so it can be compared after the refusal.
        int step = GUITutorialPanel.sInstance.CurrentStep;
        // The map is dragged until the tutorial's station is at the centre, where a second one is too near.
        Vector3 d = (new Vector3(480, 320, 0) - Camera.main.WorldToScreenPoint(StationManager.sInstance.StationList[0].transform.position)) / 2;
        Game.Play(p, string.Format("drag {0:0} {1:0} {2:0} {3:0}", 480 - d.x, 320 - d.y, 480 + d.x, 320 + d.y), "wait 2", "tap GUI/Cloud/Cloud/CloudConfirm");
        Assert.Single(StationManager.sInstance.StationList);
        Assert.Contains("[label Dialog(Clone)/Message] Dialog Close Station", Game.Screen);
        Assert.Equal(step, GUITutorialPanel.sInstance.CurrentStep);
    }

    /// <summary>
    /// Same card-button prefix as in TrainTests.
    /// </summary>
    const string Cards = "GUI/Build/ScrollView/ScrollViewContents/";

    /// <summary>The quest before, cleared: the next quest starts with its tutorial (after the rank-up, where the level changes).</summary>
    static void StartQuest(Player p, int quest)
    {
        // Setting the quest before and calling NextQuest starts the requested quest the way
        // clearing the previous one would.
        QuestManager.GetInstance().CurrentQuestID = quest - 1;
        QuestManager.GetInstance().NextQuest();
        // Leaves time for the rank-up before the tutorial appears.
        p.Run("wait 3");
    }

    static void AssertEndedAndCleared(int quest)
    {
        // -1 means no tutorial sequence is running, and the ClearedMessage panel shows the quest
        // was cleared.
        Assert.Equal(-1, GUIPanelManager.GetTutorialSequence());
        Assert.Equal(quest, QuestManager.GetInstance().CurrentQuestID);
        Assert.True(GUIPanelManager.GetPanel("ClearedMessage").gameObject.active);
        Assert.Empty(UnityEngine.Debug.Errors);
    }

    [Fact]
    public void QuestTutorialTwoFollowsTheFirstRunAndItsHouseClearsTheFirstQuest()
    {
        var p = FirstRun("quest-tutorial-2");
        const string Q = "tap QuestTutorial2(Clone)/";
        Game.Play(p, Q + "Step1/NextStep", Q + "Step2/NextStep", "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Building", "tap " + Cards + "CardBuilding/StatusButton/ButtonBuilding");
        // Tapping the building card advances the tutorial to step 6.
        Assert.Equal(6, GUIPanelManager.GetTutorialStep());
        // The map is dragged back to the city, then the house is confirmed.
        Game.Play(p, "drag 200 300 600 300", "wait 3", "tap GUI/Cloud/Cloud/CloudConfirm", "wait 35");
        // Three buildings from the first run plus the new house make four.
        Assert.Equal(4, BuildingsManager.sInstance.GetEstablishedCount());
        AssertEndedAndCleared(0);
    }

    /// <summary>Tutorials 3 and 4: a building of the category is placed beside a house, tapped while it is built and finished with a gold ticket.</summary>
    static void BuildingTutorial(int sequence, int quest, string category)
    {
        // A station and a house are built first; the house is the one the new building goes
        // beside.
        var p = Game.Start("quest-tutorial-" + sequence, saved: Game.Returning);
        Game.Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Station", "tap " + Cards + "CardStation/StatusButton/ButtonBuilding", "tap GUI/Cloud/Cloud/CloudConfirm",
            "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Building", "tap " + Cards + "CardBuilding/StatusButton/ButtonBuilding", "drag 480 200 480 230", "wait 2", "tap GUI/Cloud/Cloud/CloudConfirm");
        StartQuest(p, quest);
        string Q = "tap QuestTutorial" + sequence + "(Clone)/";
        Game.Play(p, Q + "Step1/NextStep", Q + "Step2/NextStep", "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Building", "tap GUI/Build/Categories/Category_" + category,
            "tap " + Cards + "CardBuilding/StatusButton/ButtonBuilding", "drag 480 200 460 140", "wait 2", "tap GUI/Cloud/Cloud/CloudConfirm");
        var building = BuildingsManager.sInstance.Buildings.Last().GetComponent<PlayerBuildingControl>();
        // The earlier house and the new building.
        Assert.Equal(2, BuildingsManager.sInstance.Buildings.Count);
        // The building is tapped while still under construction, which brings the tutorial to its
        // gold-ticket step 9.
        Game.Play(p, Game.TapAt(building.transform.position));
        Assert.Equal(9, GUIPanelManager.GetTutorialStep());
        Game.Play(p, "tap GUI/GoldTicketDialog/ButtonYes", Q + "Step10/NextStep");
        Assert.True(building.IsEstablished);
        // BuildingSetupIndex picks the building's setup entry, whose Category name must match the
        // requested category.
        Assert.Equal(category, BuildingSetups.sBuildingsToSetup[building.BuildingSetupIndex].Category.ToString());
        AssertEndedAndCleared(quest);
    }

    [Fact]
    public void QuestTutorialThreeAtTheBusinessQuestPlacesAnOfficeAndFinishesItWithAGoldTicket()
    {
        BuildingTutorial(3, 2, "Office");
    }

    [Fact]
    public void QuestTutorialFourAtTheProductionQuestPlacesAFactoryAndFinishesItWithAGoldTicket()
    {
        BuildingTutorial(4, 4, "Production");
    }

    [Fact]
    public void QuestTutorialFiveAtTheResearchQuestPagesToTheSecondHouseAndResearchesIt()
    {
        var p = Game.Start("quest-tutorial-5", saved: Game.Returning);
        StartQuest(p, 6);
        const string Q = "tap QuestTutorial5(Clone)/";
        Game.Play(p, Q + "Step1/NextStep", Q + "Step2/NextStep", "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Building", "tap GUI/Build/Categories/Category_House",
            "tap GUI/Build/ArrowRight", Q + "Step7/NextStep", Q + "Step8/NextStep");
        Assert.Equal(9, GUIPanelManager.GetTutorialStep());
        // Unlock ends the tutorial; the research it starts clears the quest when it is done.
        Game.Play(p, "tap " + Cards + "CardBuilding/StatusButton/ButtonUnlock", "tap GUI/GUI Camera/Dialog(Clone)/ButtonYes", "tap GUI/Build/Close", "wait 60");
        // The research started by Unlock has completed within the 60 s wait.
        Assert.Equal((int)eUnlockLevel.Complete, UnlockManager.GetInstance().BuildingUnlock[1]);
        AssertEndedAndCleared(6);
    }

    [Fact]
    public void QuestTutorialSixAtTheUpgradeQuestWalksThroughTheTrainPanel()
    {
        var p = TrainTests.Joined("quest-tutorial-6");
        TrainTests.PickTrain(p);
        Game.Play(p, "tap GUI/GUI Camera/Dialog(Clone)/ButtonYes", "wait 5");
        StartQuest(p, 5);
        const string Q = "tap QuestTutorial6(Clone)/";
        Game.Play(p, Q + "Step1/NextStep", "tap GUI/GameFace/IconPool/TrainIcon(Clone)", Q + "Step3/NextStep", "tap GUI/Train/BottomGroup/Upgrade",
            "tap GUI/Train/TrainUpgrade_4", "tap GUI/GUI Camera/Dialog(Clone)/ButtonYes", "tap GUI/Train/ChangeView/ChangeViewClose");
        Assert.Equal(7, GUIPanelManager.GetTutorialStep());
        Game.Play(p, "tap GUI/Train/SwitchView", "tap GUI/Train/ViewModeGroup/SwitchViewBack", "tap GUI/Train/Close");
        // The total already counts the fourth carriage even though no wait for the next leg is
        // run.
        Assert.Equal(4, RouteManager.sInstance.Trains.Single().getNumberCarriagesTotal());
        AssertEndedAndCleared(5);
    }

    [Fact]
    public void ANewPlayerLevelShowsItsTutorialDialogUntilBuildIsTapped()
    {
        var p = Game.Start("dialog-level", saved: Game.Returning);
        // NextQuest from quest 1 brings the new level that shows its dialog.
        QuestManager.GetInstance().CurrentQuestID = 1;
        QuestManager.GetInstance().NextQuest();
        p.Run("wait 0.1");
        // Unity's != null check confirms the business dialog's message exists.
        Assert.True(GameObject.Find("TutorialDialogPanel(Clone)/TutorialDialogBusiness(Clone)/Message") != null);
        Taps(p, "GUI/GameFace/Menu/Build");
        // Tapping Build removes the dialog entirely, leaving the dialog panel with no children.
        Assert.Equal(0, GUITutorialDialogPanel.sInstance.transform.childCount);
        Assert.True(GUIPanelManager.GetPanel("Build").gameObject.active);
    }

    [Fact]
    public void AQuestWithoutATutorialOnTheSameLevelStartsNothing()
    {
        var p = Game.Start("no-tutorial", saved: Game.Returning);
        // Quest 3 carries no tutorial and no level dialog.
        QuestManager.GetInstance().CurrentQuestID = 2;
        QuestManager.GetInstance().NextQuest();
        p.Run("wait 0.1");
        Assert.Equal(-1, GUIPanelManager.GetTutorialSequence());
        Assert.Equal(0, GUITutorialDialogPanel.sInstance.transform.childCount);
    }

    [Fact]
    public void TheDebugPanelShowsOnlyWithDebugAndItsMoneyButtonAddsMoney()
    {
        Game.Start("no-debug", saved: Game.Returning);
        // A normal player never gets the debug panel.
        Assert.False(GUIPanelManager.GetPanel("Debug").gameObject.active);

        var p = WithDebug("debug");
        Assert.True(GUIPanelManager.GetPanel("Debug").gameObject.active);
        Taps(p, "GUI/Debug/AddMoney");
        // The label shows the same amount with group separators.
        Assert.Equal(100050000, PlayerFinances.sInstance.PlayerFunds);
        Assert.Contains("[label GUI/GameFace/Top/MoneyLabel] 100,050,000", Game.Screen);
    }

    [Fact]
    public void TheEndingShowsItsMessagesThenGivesTheGameBack()
    {
        var p = WithDebug("ending");
        Taps(p, "GUI/Debug/StartEnding");
        // The ending hides the game face until it finishes.
        Assert.False(GUIGameFace.sInstance.gameObject.active);
        p.Run("wait 5.5");
        Assert.Contains("[label Ending(Clone)/MessageDialog/Message] End 1", Game.Screen);
        // Two NextMessage taps move from message 1 to message 3, and a third tap leaves the
        // messages for the ending's remaining 21 s.
        Taps(p, "Ending(Clone)/MessageDialog/NextMessage", "Ending(Clone)/MessageDialog/NextMessage");
        Assert.Contains("[label Ending(Clone)/MessageDialog/Message] End 3", Game.Screen);
        Taps(p, "Ending(Clone)/MessageDialog/NextMessage");
        p.Run("wait 21");
        Assert.Null(GameObject.Find("Ending(Clone)"));
        Assert.True(GUIGameFace.sInstance.gameObject.active);
    }

    [Fact]
    public void TappingTheIntroReloadsTheLevelIntoTheMenu()
    {
        // The intro screen is up when the game starts.
        var p = Game.Start("intro", saved: Game.Returning);
        QuestManager quests = QuestManager.GetInstance();
        GameObject level = GameObject.Find("Level01");
        Taps(p, "IntroGUI/IntroScreenButton");
        // Unity's == reports the old level object as destroyed after the reload.
        Assert.True(level == null);
        Assert.True(GameObject.Find("StartMenuGUI") != null);
        Assert.Null(GameObject.Find("IntroGUI"));
        // The quest manager survives the reload as the same and only instance.
        Assert.Same(quests, QuestManager.GetInstance());
        Assert.Single(Object.FindObjectsOfType(typeof(QuestManager)));
        // The reload records "IntroStart" as its StartType.
        Assert.Equal("IntroStart", AccountManagerCS.getKeyString("StartType", ""));
    }
}
