using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Мета-прогрессия между ранами: привычность к видам (FamiliarityData) в PlayerPrefs.
/// </summary>
public class MetaProgressionManager : MonoBehaviour
{
    public static MetaProgressionManager Instance { get; private set; }

    private const string KEY_FAMILIARITY = "Familiarity";

    public FamiliarityData Data { get; private set; } = new FamiliarityData();

    // Прирост очков последнего завершённого рана (для RunEndMenu)
    public Dictionary<string, int> LastRunGain { get; private set; } = new Dictionary<string, int>();

    private void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        Data = FamiliarityData.FromJson(PlayerPrefs.GetString(KEY_FAMILIARITY, ""));
    }

    /// <summary>Фиксирует очки рана: финальные модули — те, что надеты на игроке сейчас.</summary>
    public void CommitRunEnd()
    {
        PlayerBody body = FindFirstObjectByType<PlayerBody>();
        string arm = body != null && body.equippedArm != null ? body.equippedArm.species : null;
        string leg = body != null && body.equippedLeg != null ? body.equippedLeg.species : null;

        LastRunGain = Data.CommitRunPoints(arm, leg);
        PlayerPrefs.SetString(KEY_FAMILIARITY, Data.ToJson());
        PlayerPrefs.Save();

        GameLogger.Module($"[MetaProgression] Ран зафиксирован: {string.Join(", ", LastRunGain)}");
    }

    /// <summary>Восстановление рана из сейва (вызывается SaveSystem.Load).</summary>
    public void RestoreRun(SaveData save, ModuleData inheritedArm, ModuleData inheritedLeg)
    {
        G.gameState.RestoreState(save.runCount, save.selectedSpecies, inheritedArm, inheritedLeg);
        Data = FamiliarityData.FromJson(save.familiarityJson);
    }
}
