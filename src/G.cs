/*
 * Static access point for shared game services. gameState is created when the class initializes,
 * while metaProgression and saveSystem read their singletons' Instance on each access.
 */
using UnityEngine;

internal static class G
{
    public static Service service;
    public static AudioManager audioManager;
    public static LocSystem locSystem;
    public static SceneLoader sceneLoader;
    public static GameState gameState = new GameState();

    public static MetaProgressionManager metaProgression => MetaProgressionManager.Instance;
    public static SaveSystem saveSystem => SaveSystem.Instance;
}
