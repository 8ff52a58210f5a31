/*
 * Ends the level the first time the player-tagged collider enters the trigger. It commits meta
 * progression if present, records every equipped and inventory module into GameState, and then
 * loads the end scene by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneEndTrigger : MonoBehaviour
{
    [Tooltip("Имя сцены для загрузки (должна быть в Build Settings)")]
    [SerializeField] private string endSceneName = "EndScene";

    [Tooltip("Tag игрока")]
    [SerializeField] private string playerTag = "Player";

    private bool triggered;

    private void OnTriggerEnter(Collider other)
    {
        if (triggered) return;
        if (!other.CompareTag(playerTag)) return;

        triggered = true;
        GameLogger.Module("[SceneEndTrigger] Игрок достиг конца уровня.");

        // ОФФЛАЙН: уровень пройден до конца → все трофеи НАВСЕГДА.
        G.metaProgression?.CommitRunEnd();

        // Собираем снимок инвентаря перед переходом
        PlayerBody player = FindFirstObjectByType<PlayerBody>();
        // The snapshot is stored before LoadScene because the PlayerBody belongs to the scene
        // being replaced.
        SaveModuleSnapshot(player);

        SceneManager.LoadScene(endSceneName);
    }

    private void SaveModuleSnapshot(PlayerBody body)
    {
        var allModules = new System.Collections.Generic.List<ModuleData>();

        // With no PlayerBody an empty list is stored, so the snapshot does not keep the previous
        // run's modules.
        if (body == null) { G.gameState.SetEndRunSnapshot(allModules); return; }

        // Надетые
        if (body.equippedArm  != null) allModules.Add(body.equippedArm);
        if (body.equippedLeg  != null) allModules.Add(body.equippedLeg);

        // Из инвентаря
        ModuleInventory inv = body.GetComponent<ModuleInventory>();
        if (inv != null)
            foreach (var m in inv.Modules)
                if (m != null) allModules.Add(m);

        G.gameState.SetEndRunSnapshot(allModules);
    }
}
