using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class TutorialTests
{
    // A step shows a frame after the tap that asks for it, as a player sees it.
    static void Taps(Player p, params string[] paths)
    {
        foreach (string path in paths) { p.Run("tap " + path); p.Run("wait 0.2"); }
    }

    static Player WithDebug(string name)
    {
        Game.Start(name, saved: Game.Returning);
        Game.Screen.Clear();
        var p = new Player(Game.Folder(name, false), debug: true, output: s => Game.Screen.Add(s));
        p.Run("wait 0.5");
        return p;
    }

    [Fact]
    public void ANewGamePlaysTheOpeningAndTheTutorialThenTheNextStartGoesStraightToPlay()
    {
        var p = Game.Start("first-run");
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
        Taps(p, Enumerable.Range(6, 10).Select(i => T + "Step" + i.ToString("00") + "/NextStep").ToArray());
        Assert.Contains("[label TutorialPanel(Clone)/Step13/MessageBox/Message] Select First Point", Game.Screen);
        Taps(p, T + "Step16/EndTutorial");

        Assert.Null(GameObject.Find("TutorialPanel(Clone)"));
        Assert.Single(StationManager.sInstance.StationList);
        Assert.Equal(3, BuildingsManager.sInstance.Buildings.Count);
        Assert.Equal(-1, GUIPanelManager.GetTutorialSequence());
        Assert.Equal(0, QuestManager.GetInstance().CurrentQuestID);
        Assert.Equal(0, PlayerPrefs.GetInt("1_Tutorial"));
        Assert.True(GUIGameFace.sInstance.gameObject.active);
        Assert.Empty(UnityEngine.Debug.Errors);
        // With the tutorial over, quitting saves again.
        p.Run("quit");
        Assert.Contains("\"CurrentQuestID\":0", AccountManagerCS.getKeyString("1_QuestsHashtable", ""));

        Game.Start("first-run", fresh: false);
        Assert.Null(GameObject.Find("Opening(Clone)"));
        Assert.Null(GUITutorialPanel.sInstance);
        Assert.True(GUIGameFace.sInstance.gameObject.active);
        Assert.Equal(0, QuestManager.GetInstance().CurrentQuestID);
    }

    [Fact]
    public void QuestTutorialFourStartsAtItsQuestAndWaitsForTheHudButton()
    {
        var p = Game.Start("quest-tutorial", saved: Game.Returning);
        QuestManager.GetInstance().CurrentQuestID = 3;
        QuestManager.GetInstance().NextQuest();
        p.Run("wait 0.1");
        Assert.Equal(4, GUIPanelManager.GetTutorialSequence());
        Assert.False(QuestManager.GetInstance().enabled);
        Taps(p, "QuestTutorial4(Clone)/Step1/NextStep", "QuestTutorial4(Clone)/Step2/NextStep");
        Assert.Equal(3, GUIPanelManager.GetTutorialStep());
        Taps(p, "GUI/GameFace/Menu/Build");
        Assert.Equal(4, GUIPanelManager.GetTutorialStep());
        Assert.True(GameObject.Find("QuestTutorial4(Clone)/Step4") != null);
        Assert.True(GUIPanelManager.GetPanel("Build").gameObject.active);
        Assert.Empty(UnityEngine.Debug.Errors);
    }

    [Fact]
    public void ANewPlayerLevelShowsItsTutorialDialogUntilBuildIsTapped()
    {
        var p = Game.Start("dialog-level", saved: Game.Returning);
        QuestManager.GetInstance().CurrentQuestID = 1;
        QuestManager.GetInstance().NextQuest();
        p.Run("wait 0.1");
        Assert.True(GameObject.Find("TutorialDialogPanel(Clone)/TutorialDialogBusiness(Clone)/Message") != null);
        Taps(p, "GUI/GameFace/Menu/Build");
        Assert.Equal(0, GUITutorialDialogPanel.sInstance.transform.childCount);
        Assert.True(GUIPanelManager.GetPanel("Build").gameObject.active);
    }

    [Fact]
    public void AQuestWithoutATutorialOnTheSameLevelStartsNothing()
    {
        var p = Game.Start("no-tutorial", saved: Game.Returning);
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
        Assert.False(GUIPanelManager.GetPanel("Debug").gameObject.active);

        var p = WithDebug("debug");
        Assert.True(GUIPanelManager.GetPanel("Debug").gameObject.active);
        Taps(p, "GUI/Debug/AddMoney");
        Assert.Equal(100050000, PlayerFinances.sInstance.PlayerFunds);
        Assert.Contains("[label GUI/GameFace/Top/MoneyLabel] 100,050,000", Game.Screen);
    }

    [Fact]
    public void TheEndingShowsItsMessagesThenGivesTheGameBack()
    {
        var p = WithDebug("ending");
        Taps(p, "GUI/Debug/StartEnding");
        Assert.False(GUIGameFace.sInstance.gameObject.active);
        p.Run("wait 5.5");
        Assert.Contains("[label Ending(Clone)/MessageDialog/Message] End 1", Game.Screen);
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
        var p = Game.Start("intro", saved: Game.Returning);
        QuestManager quests = QuestManager.GetInstance();
        GameObject level = GameObject.Find("Level01");
        Taps(p, "IntroGUI/IntroScreenButton");
        Assert.True(level == null);
        Assert.True(GameObject.Find("StartMenuGUI") != null);
        Assert.Null(GameObject.Find("IntroGUI"));
        Assert.Same(quests, QuestManager.GetInstance());
        Assert.Single(Object.FindObjectsOfType(typeof(QuestManager)));
        Assert.Equal("IntroStart", AccountManagerCS.getKeyString("StartType", ""));
    }
}
