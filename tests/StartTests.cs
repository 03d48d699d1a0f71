/*
 * Checks how the level starts for a new player, for a returning one, and for the start types a
 * restart stores. It also checks that the HUD and System buttons open, close and toggle their
 * panels and sound settings. Each test starts a named game and inspects the scene through
 * GameObject paths, Game.Screen labels and singleton state.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class StartTests
{
    [Fact]
    public void ANewGameStartsOnTheTutorialPathAndAReturningPlayerOnTheFirstQuest()
    {
        // With nothing saved, the player starts with 50,000 and quest -1. In the second start, the
        // two saved keys are enough to put a returning player on quest 0.
        Game.Start("new-game");
        Assert.Contains("[label GUI/GameFace/Top/MoneyLabel] 50,000", Game.Screen);
        Assert.Equal(-1, QuestManager.GetInstance().CurrentQuestID);
        // The level start shows the intro and switches the start menu and main GUI off.
        Assert.True(GameObject.Find("IntroGUI") != null);
        Assert.Null(GameObject.Find("MainGUI"));
        Assert.Null(GameObject.Find("StartMenuGUI"));

        Game.Start("returning", saved: new[] { ("AccountHasBeenSetup", 1), ("1_Tutorial", 0) });
        Assert.Equal(0, QuestManager.GetInstance().CurrentQuestID);
    }

    /// <summary>A returning player's start with the level's start type stored, as a restart leaves it.</summary>
    static void StartAs(string name, string startType)
    {
        // The data folder is pointed at this game's folder and PlayerPrefs is reloaded from it
        // before StartType is written. The value thus lands in the save the start then reads, and
        // fresh: false keeps it there.
        Application.persistentDataPath = Game.Folder(name);
        PlayerPrefs.Reload();
        PlayerPrefs.SetString("StartType", startType);
        PlayerPrefs.Save();
        Game.Start(name, fresh: false, saved: Game.Returning);
    }

    [Fact]
    public void ALoadStartWithoutASlotAndATutorialStartSwitchTheirPanels()
    {
        // No slot stored: the level loads slot 1 and the main GUI is switched off.
        StartAs("load-start", "LoadStart");
        Assert.Null(GameObject.Find("MainGUI"));
        // After the load start the stored StartType reads IntroStart, so the level has replaced
        // the value it was started with.
        Assert.Equal("IntroStart", AccountManagerCS.getKeyString("StartType", ""));
        Assert.Empty(Debug.Errors);

        StartAs("tutorial-start", "TutorialStart");
        Assert.Null(GameObject.Find("IntroGUI"));
        Assert.Null(GameObject.Find("StartMenuGUI"));
        Assert.True(GameObject.Find("MainGUI") != null);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void HudButtonsOpenAndCloseTheirPanels()
    {
        var p = Game.Start("hud", saved: Game.Returning);
        p.Run("tap GUI/GameFace/Menu/Build");
        var build = GUIPanelManager.GetPanel("Build");
        // The build panel opens with cards in its scroll list, and closing it returns the panels
        // to their default state.
        Assert.True(build.gameObject.active);
        Assert.True(GameObject.Find("GUI/Build/ScrollView/ScrollViewContents").transform.childCount > 0);
        p.Run("tap GUI/Build/Close");
        Assert.False(build.gameObject.active);
        Assert.True(GUIPanelManager.IsDefaultPanelState());

        p.Run("tap GUI/GameFace/Menu/MapButton");
        Assert.Contains("[label GUI/GameFace/MapGroup(Clone)/ValuePopulation] 0", Game.Screen);
        p.Run("tap GUI/GameFace/Menu/Train");
        // The map shows a population of 0 for this empty world, and the Train button answers with
        // a single message box.
        Assert.Single(GUIDialog.MessageBoxes);
    }

    [Fact]
    public void SystemPanelTogglesSoundSettings()
    {
        var p = Game.Start("system", saved: Game.Returning);
        p.Run("tap GUI/GameFace/SubMenu/System");
        // Each tap flips its static flag: SE goes off, then BGM goes off, then a second SE tap
        // turns SE back on.
        p.Run("tap GUI/System/SE");
        Assert.False(SoundController.sIsSEEnabled);
        p.Run("tap GUI/System/BGM");
        Assert.False(SoundController.sIsBGMEnabled);
        p.Run("tap GUI/System/SE");
        Assert.True(SoundController.sIsSEEnabled);
        p.Run("tap GUI/System/Close");
        Assert.False(GUIPanelManager.GetPanel("System").gameObject.active);
    }
}
