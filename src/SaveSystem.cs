/*
 * Keeps one persistent instance that writes checkpoint saves to save.json in
 * Application.persistentDataPath and reads them back. SaveCheckpoint collects run state, completed
 * wave zones and the player's health, modules, inventory, rejection and position into SaveData.
 * Load restores the run and lives at once and keeps the data pending. The next scene load that
 * contains a PlayerBody starts ApplyToScene, which waits a frame and then applies the player
 * state. Modules are saved by moduleName and found again in allModules.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Сохранение на чекпоинте и загрузка (Continue): SaveData в JSON-файле.
/// </summary>
public class SaveSystem : MonoBehaviour
{
    public static SaveSystem Instance { get; private set; }

    [Header("Все модули (поиск по moduleName)")]
    [SerializeField] private List<ModuleData> allModules = new List<ModuleData>();

    private const string FILE_NAME = "save.json";

    private SaveData pendingLoad;

    private string SavePath => Path.Combine(Application.persistentDataPath, FILE_NAME);

    public bool HasSave => File.Exists(SavePath);

    private void Awake()
    {
        // A second copy destroys itself before subscribing, so only the kept instance listens for
        // scene loads.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        // Only the kept instance subscribed, so only it unsubscribes.
        if (Instance == this)
            SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Null or empty names, and names absent from allModules, give null, which leaves a slot empty;
    /// the first matching entry wins.
    /// </summary>
    private ModuleData FindModule(string moduleName) =>
        string.IsNullOrEmpty(moduleName) ? null : allModules.FirstOrDefault(m => m != null && m.moduleName == moduleName);

    public void SaveCheckpoint(string checkpointId)
    {
        GameState state = G.gameState;
        // familiarityJson is null when there is no meta progression manager.
        var data = new SaveData
        {
            runCount = state.RunCount,
            selectedSpecies = state.SelectedSpecies,
            inheritedArmName = state.InheritedArm != null ? state.InheritedArm.moduleName : null,
            inheritedLegName = state.InheritedLeg != null ? state.InheritedLeg.moduleName : null,
            familiarityJson = G.metaProgression != null ? G.metaProgression.Data.ToJson() : null,
            lives = state.Lives,
            checkpointId = checkpointId,
            completedWaveControllerIds = FindObjectsByType<EnemyWaveController>(FindObjectsSortMode.None)
                .Where(w => w.IsCompleted).Select(w => w.WaveControllerId).ToArray()
        };

        PlayerBody body = FindFirstObjectByType<PlayerBody>();
        if (body != null)
        {
            Health health = body.GetComponent<Health>();
            ModuleInventory inventory = body.GetComponent<ModuleInventory>();
            ModuleRejection rejection = body.GetComponent<ModuleRejection>();

            // Without a Health component, both health values are saved as 0.
            data.currentHealth = health != null ? health.CurrentHealth : 0f;
            data.maxHealth = health != null ? health.MaxHealth : 0f;
            data.equippedArmName = body.equippedArm != null ? body.equippedArm.moduleName : null;
            data.equippedLegName = body.equippedLeg != null ? body.equippedLeg.moduleName : null;
            data.inventoryModuleNames = inventory != null ? inventory.Modules.Where(m => m != null).Select(m => m.moduleName).ToArray() : new string[0];
            data.armRejection = rejection != null ? rejection.ArmRejection : 0f;
            data.legRejection = rejection != null ? rejection.LegRejection : 0f;
            data.playerPositionX = body.transform.position.x;
            // playerPositionY holds the z coordinate, and ApplyToScene writes it back to z.
            data.playerPositionY = body.transform.position.z;
        }

        File.WriteAllText(SavePath, JsonUtility.ToJson(data));
        GameLogger.Level($"[SaveSystem] Сохранено: {checkpointId}");
    }

    /// <summary>Читает сейв: ран и жизни сразу, игрок — после загрузки игровой сцены.</summary>
    public void Load()
    {
        // Without a save file nothing changes, including any pending load.
        if (!HasSave) return;

        SaveData data = JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath));
        G.metaProgression?.RestoreRun(data, FindModule(data.inheritedArmName), FindModule(data.inheritedLegName));
        G.gameState.SetLives(data.lives);
        pendingLoad = data;
        GameLogger.Level($"[SaveSystem] Загружен сейв: {data.checkpointId}");
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (pendingLoad != null && FindFirstObjectByType<PlayerBody>() != null)
            StartCoroutine(ApplyToScene(pendingLoad));
        // Cleared after any scene load, so if the next scene has no player, the pending state is
        // dropped.
        pendingLoad = null;
    }

    // После Start игрока: то, что надето по сейву, важнее унаследованного
    private IEnumerator ApplyToScene(SaveData data)
    {
        // This single yield is what orders the code below after the player's Start.
        yield return null;

        PlayerBody body = FindFirstObjectByType<PlayerBody>();
        if (body == null) yield break;

        // Only x and z come from the save; y stays where the scene placed it.
        body.transform.position = new Vector3(data.playerPositionX, body.transform.position.y, data.playerPositionY);
        body.GetComponent<Health>()?.SetHealth(data.currentHealth);
        body.SetModule(ModuleSlot.Arm, FindModule(data.equippedArmName));
        body.SetModule(ModuleSlot.Leg, FindModule(data.equippedLegName));

        ModuleInventory inventory = body.GetComponent<ModuleInventory>();
        if (inventory != null)
        {
            // The inventory is replaced, not merged, and names that no module matches are dropped.
            inventory.Modules.Clear();
            inventory.Modules.AddRange((data.inventoryModuleNames ?? new string[0]).Select(FindModule).Where(m => m != null));
        }

        ModuleRejection rejection = body.GetComponent<ModuleRejection>();
        rejection?.SetRejection(ModuleSlot.Arm, data.armRejection);
        rejection?.SetRejection(ModuleSlot.Leg, data.legRejection);

        // Zones whose ids were saved as completed are marked completed; a save without the list
        // marks none.
        foreach (EnemyWaveController zone in FindObjectsByType<EnemyWaveController>(FindObjectsSortMode.None))
            if (data.completedWaveControllerIds != null && data.completedWaveControllerIds.Contains(zone.WaveControllerId))
                zone.MarkAsCompleted();

        GameLogger.Level($"[SaveSystem] Игрок восстановлен у чекпоинта {data.checkpointId}");
    }
}
