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
        Assert.Equal(InputRecievers.nothing, GameInputManager2.sInstance.inputReciever);
        Assert.False(GUIPanelManager.IsDefaultPanelState());
        p.Run("tap GUI/System/Close");
        Assert.False(GUIPanelManager.GetPanel("System").gameObject.active);
        Assert.Equal(InputRecievers.defaultState, GameInputManager2.sInstance.inputReciever);
        Assert.True(GUIPanelManager.IsDefaultPanelState());
        Assert.Null(GUIPanelManager.GetPanel("NoSuchPanel"));
    }

    [Fact]
    public void TheMenuAndTheSubMenuSlideTheirButtonsAwayAndBack()
    {
        var p = Game.Start("menus", saved: Game.Returning);
        Transform face = GUIGameFace.sInstance.transform;
        Vector3 Place(string path) => face.InverseTransformPoint(GameObject.Find("GUI/GameFace/" + path).transform.position);
        Vector3 build = Place("Menu/Build"), system = Place("SubMenu/System");
        Game.Play(p, "tap GUI/GameFace/Menu/Menu");
        Assert.Equal(build.y - 101, Place("Menu/Build").y, 1);
        Game.Play(p, "tap GUI/GameFace/Menu/Menu");
        Assert.Equal(build.y, Place("Menu/Build").y, 1);
        Game.Play(p, "tap GUI/GameFace/SubMenu/SubMenu");
        Assert.Equal(system.x - 80, Place("SubMenu/System").x, 1);
        // System opens its panel and shuts the side menu.
        Game.Play(p, "tap GUI/GameFace/SubMenu/System");
        Assert.Equal(system.x, Place("SubMenu/System").x, 1);
        Assert.True(GUIPanelManager.GetPanel("System").gameObject.active);
    }

    [Fact]
    public void ALanguageChosenBeforeTheStringTableStartsIsTheOneLoaded()
    {
        var p = new Player(Game.Folder("language"), output: s => Game.Screen.Add(s));
        var table = (GameString)Object.FindObjectOfType(typeof(GameString));
        foreach (GameString.String s in table.Strings) s.Strings = new[] { s.Strings[0], "2:" + s.Strings[0] };
        GameString.SetIndex(1);
        p.Run("wait 0.5");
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
        Assert.Equal(GUIDialog.GUIDialogButton.OK, pressed);
        Assert.Empty(GUIDialog.MessageBoxes);
        Assert.Null(GameObject.Find("Dialog(Clone)"));
    }
}
