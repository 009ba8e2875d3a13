using System;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// What the scene tests share. xunit makes a new instance for each test, and each gets its own temporary
/// DRAINAGE_DATA_PATH, deleted (and the old value put back) afterwards. Start builds the scene as the player does and
/// runs its 60 frames of start-up; Run runs command lines; RunUntil runs frames until a condition holds.
/// Screen (960,540) is world (0,0); the camera shows 1.8 pixels a unit (0.56 world units a pixel).
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected const string Cards = "Canvas/DrainsToolbar/defaultDrainTab/RunPresetOptions/";
    protected const string OpenFileMenu = "click Canvas/InterfaceManager/FileMenuButton";
    protected const string ExportMode = "click Canvas/MenuManager/Toolbar/ExportModeButton";

    /// <summary>The file menu opened, then its item clicked (SaveButton, SaveAsButton, OpenButton).</summary>
    protected static string[] FileMenu(string item) => new[] { OpenFileMenu, "click Canvas/InterfaceManager/FileMenus/" + item };

    protected readonly string dataDir;
    readonly string oldDataPath;

    protected SceneTest()
    {
        oldDataPath = Environment.GetEnvironmentVariable("DRAINAGE_DATA_PATH");
        string name = GetType().Name.ToLowerInvariant() + "-" + Guid.NewGuid().ToString("N");
        dataDir = Path.Combine(Path.GetTempPath(), name);
        Directory.CreateDirectory(dataDir);
        Environment.SetEnvironmentVariable("DRAINAGE_DATA_PATH", dataDir);
    }

    public virtual void Dispose()
    {
        Environment.SetEnvironmentVariable("DRAINAGE_DATA_PATH", oldDataPath);
        try { Directory.Delete(dataDir, true); } catch (IOException) { }
    }

    protected static (Scene scene, Commands c) Start()
    {
        var scene = Scene.Build();
        EngineLoop.RunFrames(60);
        return (scene, new Commands(scene));
    }

    /// <summary>Runs the command lines, none of which may report an error; returns what they print.</summary>
    protected static string Run(Commands c, params string[] lines)
    {
        var output = new StringBuilder();
        foreach (var line in lines)
        {
            string printed = c.Run(line);
            Assert.DoesNotContain("error:", printed);
            output.Append(printed);
        }
        return output.ToString();
    }

    /// <summary>Runs frames until done() holds (answers from other threads come in between), at most 60 s.</summary>
    protected static void RunUntil(Func<bool> done)
    {
        var until = DateTime.UtcNow.AddSeconds(60);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < until, "timed out");
            EngineLoop.RunFrame();
            Thread.Sleep(2);
        }
    }

    /// <summary>The screen pixel of a world point.</summary>
    protected static Vector2 ScreenAt(float x, float y) => new Vector2(960f + x * 1.8f, 540f + y * 1.8f);

    /// <summary>The mouse to a world point.</summary>
    protected static void MouseAt(Commands c, float x, float y) => c.Run($"mouse {960f + x * 1.8f} {540f + y * 1.8f}");

    /// <summary>A left click at a world point (the grid snaps it to 25).</summary>
    protected static void ClickAt(Commands c, float x, float y)
    {
        MouseAt(c, x, y);
        Run(c, "down", "up");
    }

    /// <summary>Starts a run from its preset card (Foul, Storm, ...); places a chamber at each world point.</summary>
    protected static void DrawRun(Commands c, string preset, params (float x, float y)[] chambers)
    {
        Run(c, "click " + Cards + "RunPreset_" + preset + "/Start");
        foreach (var (x, y) in chambers) ClickAt(c, x, y);
    }

    protected static ChamberProperties[] Chambers(Scene scene) =>
        scene.Hub.drainageTool.dotparent.GetComponentsInChildren<ChamberProperties>();

    protected static lineController[] Runs(Scene scene) =>
        scene.Hub.drainageTool.lineparent.GetComponentsInChildren<lineController>();
}
