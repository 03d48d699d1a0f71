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
