using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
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

    protected static GameObject Player => GameObject.FindWithTag("Player");
    protected static T Of<T>() => Player.GetComponent<T>();

    // The scene's object named so, active or not.
    protected static GameObject Named(string name) =>
        SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<Transform>(true))
            .Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

    // An enemy made as EnemySpawner makes it, standing at x, z.
    protected static EnemyAI Spawn(EnemyData data, float x, float z = 0f)
    {
        var enemy = UnityEngine.Object.Instantiate(data.prefab, new Vector3(x, 0f, z), Quaternion.identity).GetComponent<EnemyAI>();
        enemy.Init(data);
        return enemy;
    }

    // A private field of the game's own state.
    protected static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    protected int Count(string text) => Log.ToString().Split(text).Length - 1;
}
