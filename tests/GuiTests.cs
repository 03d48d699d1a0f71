/*
 * Covers GUI behaviour: panels opened by name, menu slides, the language chosen for the string
 * table, dialogs, buttons that must not fire on a sliding press, drags on the card strip, and the
 * back key in the train view. Finger and Mouse write raw input directly and advance one frame at a
 * time, so each test controls exactly what the GUI sees on every frame.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class GuiTests
{
    [Fact]
    public void APanelOpensByNameAndClosesWithItsHooks()
    {
        var p = Game.Start("panel", saved: Game.Returning);
        GUIPanelManager.Show("System");
        Assert.True(GUIPanelManager.GetPanel("System").gameObject.active);
        // While a panel opened by name is showing, input goes to no receiver; closing it restores
        // the default receiver.
        Assert.Equal(InputRecievers.nothing, GameInputManager2.sInstance.inputReciever);
        Assert.False(GUIPanelManager.IsDefaultPanelState());
        p.Run("tap GUI/System/Close");
        Assert.False(GUIPanelManager.GetPanel("System").gameObject.active);
        Assert.Equal(InputRecievers.defaultState, GameInputManager2.sInstance.inputReciever);
        Assert.True(GUIPanelManager.IsDefaultPanelState());
        // A name that matches no panel gives null.
        Assert.Null(GUIPanelManager.GetPanel("NoSuchPanel"));
    }

    [Fact]
    public void TheMenuAndTheSubMenuSlideTheirButtonsAwayAndBack()
    {
        var p = Game.Start("menus", saved: Game.Returning);
        Transform face = GUIGameFace.sInstance.transform;
        // Positions are taken in the face's local space, so the slide distances do not depend on
        // where the face itself sits.
        Vector3 Place(string path) => face.InverseTransformPoint(GameObject.Find("GUI/GameFace/" + path).transform.position);
        Vector3 build = Place("Menu/Build"), system = Place("SubMenu/System");
        Game.Play(p, "tap GUI/GameFace/Menu/Menu");
        // Menu slides the Build button down by 101, and a second tap brings it back.
        Assert.Equal(build.y - 101, Place("Menu/Build").y, 1);
        Game.Play(p, "tap GUI/GameFace/Menu/Menu");
        Assert.Equal(build.y, Place("Menu/Build").y, 1);
        Game.Play(p, "tap GUI/GameFace/SubMenu/SubMenu");
        // SubMenu slides the System button left by 80.
        Assert.Equal(system.x - 80, Place("SubMenu/System").x, 1);
        // System opens its panel and shuts the side menu.
        Game.Play(p, "tap GUI/GameFace/SubMenu/System");
        Assert.Equal(system.x, Place("SubMenu/System").x, 1);
        Assert.True(GUIPanelManager.GetPanel("System").gameObject.active);
    }

    [Fact]
    public void ALanguageChosenBeforeTheStringTableStartsIsTheOneLoaded()
    {
        // The Player is built directly, without a wait, so the string table can be edited and its
        // language chosen before the first frame runs.
        var p = new Player(Game.Folder("language"), output: s => Game.Screen.Add(s));
        var table = (GameString)Object.FindObjectOfType(typeof(GameString));
        // Each string gets a second language whose text is the first language's text prefixed with
        // "2:".
        foreach (GameString.String s in table.Strings) s.Strings = new[] { s.Strings[0], "2:" + s.Strings[0] };
        GameString.SetIndex(1);
        p.Run("wait 0.5");
        // Index 1 was chosen before the table started, so the prefixed text is the one loaded.
        Assert.Equal("2:Break", GameString.GetString("BREAK"));
    }

    [Fact]
    public void DialogOkRunsTheCallbackAndCloses()
    {
        var p = Game.Start("dialog");
        GUIDialog.GUIDialogButton pressed = GUIDialog.GUIDialogButton.None;
        GUIDialog dialog = GUIDialog.Show("Title", "Hello", GUIDialog.GUIDialogButton.OK);
        dialog.Callback = b => pressed = b;
        p.Run("wait 0.1");
        Assert.Contains(Game.Screen, s => s.EndsWith("] Hello"));
        p.Run("tap GUI/GUI Camera/Dialog(Clone)/ButtonOk");
        // Tapping OK passes OK to the callback, removes the dialog from MessageBoxes and destroys
        // its object.
        Assert.Equal(GUIDialog.GUIDialogButton.OK, pressed);
        Assert.Empty(GUIDialog.MessageBoxes);
        Assert.Null(GameObject.Find("Dialog(Clone)"));
    }

    [Fact]
    public void APressSlidOffAButtonAndAPressSlidOntoItPressNothing()
    {
        var p = Game.Start("slide", saved: Game.Returning);
        Game.Play(p, "tap GUI/GameFace/SubMenu/SubMenu", "tap GUI/GameFace/SubMenu/System");
        Transform close = GameObject.Find("GUI/System/Close").transform;
        Vector3 s = Player.ScreenPoint(close.gameObject);
        string at = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", s.x, s.y);
        // Pressed on Close and released off it, then pressed off it and released on it.
        Game.Play(p, "drag " + at + " 5 5", "drag 5 5 " + at, "wait 1");
        Assert.True(GUIPanelManager.GetPanel("System").gameObject.active);
        // Neither drag pressed the button: the panel stays open and Close is back at its normal
        // scale.
        Assert.Equal(Vector3.one, close.localScale);
        Game.Play(p, "tap GUI/System/Close");
        Assert.False(GUIPanelManager.GetPanel("System").gameObject.active);
    }

    static void Finger(Player p, TouchPhase phase, float x)
    {
        // The touch list is replaced by a single finger 0 at y 300, and one frame is run so the
        // GUI reads that phase.
        Input.Touches.Clear();
        Input.Touches.Add(new Touch { fingerId = 0, position = new Vector2(x, 300), phase = phase });
        p.Frames(1);
    }

    static void Mouse(Player p, bool held, float x)
    {
        // The mouse is held or released at y 300, and one frame is run.
        Input.SetMouse(held, new Vector3(x, 300));
        p.Frames(1);
    }

    [Fact]
    public void TheCardStripFollowsARestingFingerAndTurnsTheWayTheDragLastMoved()
    {
        var p = Game.Start("strip", saved: Game.Returning);
        QuestManager.GetInstance().CurrentQuestID = 4;
        Game.Play(p, "tap GUI/GameFace/Menu/Build", "tap GUI/Build/Building");
        Transform strip = GameObject.Find("GUI/Build/ScrollView/ScrollViewContents").transform;
        // A finger moves 20, rests a frame, moves 20 more: the strip moves 40 with it.
        Finger(p, TouchPhase.Began, 400);
        Finger(p, TouchPhase.Moved, 420);
        Finger(p, TouchPhase.Stationary, 420);
        Finger(p, TouchPhase.Moved, 440);
        Assert.Equal(40f, strip.localPosition.x, 1);
        Finger(p, TouchPhase.Ended, 440);
        // The list is cleared after Ended, so no touch lingers into the next frames.
        Input.Touches.Clear();
        p.Run("wait 1");
        // A 40-unit drag is too short to turn the page, so the strip stays on page 0.
        Assert.Equal(0, GUIBuildPanel.sInstance.CurrentPage);
        // A long drag: quickly 200 right, then slowly 100 left for 25 frames: the next card.
        Mouse(p, true, 400);
        for (int i = 1; i <= 5; i++) Mouse(p, true, 400 + 40 * i);
        for (int i = 1; i <= 25; i++) Mouse(p, true, 600 - 4 * i);
        Mouse(p, false, 500);
        p.Run("wait 1");
        // The drag ends 100 to the right of where it began, but its last frames moved left; the
        // expected result is page 1.
        Assert.Equal(1, GUIBuildPanel.sInstance.CurrentPage);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void HoldingBackLeavesTheTrainViewModeOnly()
    {
        var p = TrainTests.Joined("escape");
        TrainTests.PickTrain(p);
        Game.Play(p, "tap GUI/GUI Camera/Dialog(Clone)/ButtonYes", "wait 5", "tap GUI/GameFace/Menu/Train", "tap GUI/Train/SwitchView");
        GUITrainPanel panel = GUITrainPanel.sInstance;
        // The current quest is set to 6 before the back key is pressed.
        QuestManager.GetInstance().CurrentQuestID = 6;
        // The back key held for half a second.
        Input.Keys.Add(KeyCode.Escape);
        // The key is held for the whole wait but reported as pressed down only once, and it is
        // released afterwards.
        Input.KeysDown.Add(KeyCode.Escape);
        p.Run("wait 0.5");
        Input.Keys.Remove(KeyCode.Escape);
        Assert.False(panel.ViewModeGroup.active);
        // Back closes only the view-mode group, and the train panel stays open.
        Assert.True(panel.gameObject.active);
        // As SwitchViewBack: the camera is back on view point 0.
        Assert.Equal("FollowCameraPos", Camera.main.transform.parent.name);
        Assert.Empty(Debug.Errors);
    }
}
