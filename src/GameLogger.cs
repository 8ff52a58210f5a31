/*
 * Gates Debug.Log output by category. Each static method writes a tagged message only when a
 * GameLogger instance exists and its matching toggle is on, so messages sent while no instance
 * exists are dropped. The toggles are public fields and are read on every call, so changing them
 * in the Inspector at runtime takes effect at once.
 */
using UnityEngine;

public class GameLogger : MonoBehaviour
{
    public static GameLogger Instance { get; private set; }

    [Header("Toggle Logs")]
    public bool logCombat = true;
    /// <summary>
    /// Off by default, unlike every other category.
    /// </summary>
    public bool logMovement = false;
    public bool logEnemyAI = true;
    public bool logSpawner = true;
    public bool logHealth = true;
    public bool logModule = true;
    public bool logRejection = true;
    public bool logLevel = true;

    private void Awake()
    {
        // A second logger destroys its whole GameObject, so the first one's toggles stay in
        // effect.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
    }

    public static void Combat(string msg)
    {
        if (Instance != null && Instance.logCombat)
            Debug.Log($"[COMBAT] {msg}");
    }

    public static void Movement(string msg)
    {
        if (Instance != null && Instance.logMovement)
            Debug.Log($"[MOVE] {msg}");
    }

    public static void Enemy(string msg)
    {
        if (Instance != null && Instance.logEnemyAI)
            Debug.Log($"[ENEMY] {msg}");
    }

    public static void Spawner(string msg)
    {
        if (Instance != null && Instance.logSpawner)
            Debug.Log($"[SPAWNER] {msg}");
    }

    public static void HealthLog(string msg)
    {
        if (Instance != null && Instance.logHealth)
            Debug.Log($"[HEALTH] {msg}");
    }

    public static void Module(string msg)
    {
        if (Instance != null && Instance.logModule)
            Debug.Log($"[MODULE] {msg}");
    }

    public static void Rejection(string msg)
    {
        if (Instance != null && Instance.logRejection)
            Debug.Log($"[REJECTION] {msg}");
    }

    public static void Level(string msg)
    {
        if (Instance != null && Instance.logLevel)
            Debug.Log($"[LEVEL] {msg}");
    }
}
