using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game as the start program does, on a save folder of the test's own.
/// </summary>
static class TestGame
{
    public static string NewSaveFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Start(string saveFolder = null)
    {
        Engine.Reset();
        // A new process: the static state a run leaves behind starts afresh.
        App.DisableBackKey(false);
        saveFolder = saveFolder ?? NewSaveFolder();
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", saveFolder);
        Singleton.MakeSureItExists();
        App.Instance.Create();
        Engine.Frames(3);
        return saveFolder;
    }

    // A save folder whose player has finished the tutorial, as a person would prepare it.
    public static string StartPastTutorial()
    {
        string folder = Start();
        Singleton.tutorial.SetState(Tutorial.FinalStateName);
        Singleton.playerInfo.Save();
        return Start(folder);
    }

    public static T Window<T>() where T : NUIWindow
    {
        return Singleton.nui.windowManager.FindActiveWindowOfType<T>();
    }

    // A tap as the UI library delivers it, then the frames it takes to show.
    public static void Tap(Component c, int frames = 1)
    {
        c.gameObject.SendMessage("OnClick");
        Engine.Frames(frames);
    }
}
