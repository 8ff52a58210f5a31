using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game clean, as `dotnet run --project example` does, with its own persistentDataPath.
public abstract class GameTest : IDisposable
{
    static readonly TextWriter Stdout = Console.Out;

    protected readonly StringWriter Log = new StringWriter();
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    protected Game Game { get; private set; }

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        Console.SetOut(Log);
        Restart();
    }

    // A new start of the program; the files under DataPath stay.
    protected void Restart()
    {
        Engine.Reset();
        G.gameState = new GameState();
        UnityEngine.Random.InitState(7);
        AudioListener.volume = 1f;
        Game = new Game(Log);
    }

    public void Dispose()
    {
        Engine.Reset();
        Console.SetOut(Stdout);
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }

    protected void Run(params string[] lines)
    {
        foreach (var line in lines) Game.Run(line);
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

    // Main menu → Play → MainScene, past the first attack cooldown.
    protected void Play() => Run("click Play", "wait 20");
}
