using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the start joins it: the scene that example/ builds, in a save folder of its
/// own, driven by the start's typed commands, with what the game prints kept in Log.
/// </summary>
public abstract class Game : IDisposable
{
    protected readonly string Save = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected Game()
    {
        Console.SetOut(Log);
        Program.Start(Save);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(Save, true);
    }

    protected static void Do(params string[] commands)
    {
        foreach (string command in commands) Program.Do(command);
    }

    protected static bool Shows(string line) => Program.Screen().Contains(line);

    protected static T Get<T>(string path) => Program.Find(path).GetComponent<T>();

    protected static int Children(string path) => Program.Find(path).transform.childCount;

    protected void Restart()
    {
        Program.Start(Save);
    }

    protected void NoErrors() => Assert.DoesNotContain("error:", Log.ToString());

    protected void PlayTutorial() => Do("click LockScreen", "toggle Messenger", "click OperatorContact", "wait",
        "click operator/Input", "wait", "click operator/Choices/Choice1", "wait");

    /// <summary>From the tutorial's end to the photo that Mia asks for.</summary>
    protected void PlayToMiasPhoto() => Do("click RachelContact", "click rachel/Input", "wait", "click rachel/Choices/Choice1", "wait");
}
