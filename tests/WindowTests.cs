/*
 * Opens popups in a started game and checks their effect through the window manager's
 * activeWindows list, where closing a window means it is no longer in that list.
 */
using UnityEngine;
using Xunit;

public class WindowTests
{
    [Fact]
    public void ATapOnAPopupButtonRunsItsActionAndClosesThePopup()
    {
        TestGame.StartPastTutorial();
        bool ran = false;
        var popup = InfoPopup.Open();
        popup.Init("TITLE", "Some text");
        popup.AddButton("NO");
        var yes = popup.AddButton("YES", UIMainButton.Style.Positive, () => ran = true, true);
        Engine.Frame();
        Assert.Contains(popup.GetComponentsInChildren<UILabel>(), l => l.text == "TITLE");
        Assert.Contains(popup.GetComponentsInChildren<UILabel>(), l => l.text == "Some text");

        // SendMessage calls the button's OnClick handler as a tap would, and the following frame
        // lets the close take effect.
        yes.gameObject.SendMessage("OnClick");
        Engine.Frame();
        Assert.True(ran);
        Assert.DoesNotContain(popup, Singleton.nui.windowManager.activeWindows);
    }

    [Fact]
    public void TheBackKeyClosesOnlyTheTopPopup()
    {
        TestGame.StartPastTutorial();
        var first = InfoPopup.Open();
        first.Init("FIRST", "");
        // Opening an InfoPopup that is already open returns that same instance, so only one
        // InfoPopup ends up under the second popup.
        Assert.Same(first, InfoPopup.Open());
        var second = NotEnoughEnergyPopup.Open();
        Engine.Frame();

        // Only the top window, the second popup, is closed.
        Input.Tap(KeyCode.Escape);
        Engine.Frame();
        Assert.DoesNotContain(second, Singleton.nui.windowManager.activeWindows);
        Assert.Contains(first, Singleton.nui.windowManager.activeWindows);
    }

    [Fact]
    public void ADisabledButtonIgnoresATap()
    {
        TestGame.StartPastTutorial();
        bool ran = false;
        var popup = InfoPopup.Open();
        var button = popup.AddButton("YES", UIMainButton.Style.Positive, () => ran = true, true);
        // Disabled after it is added; the tap then runs no action and leaves the popup open.
        button.isDisabled = true;
        button.gameObject.SendMessage("OnClick");
        Engine.Frame();
        Assert.False(ran);
        Assert.Contains(popup, Singleton.nui.windowManager.activeWindows);
    }
}
