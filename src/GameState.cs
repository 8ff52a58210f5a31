using UnityEngine;
using System.Collections.Generic;


public class GameState {
    /// <summary>
    /// Lives start at 2, and Reset restores the same value.
    /// </summary>
    public int Lives { get; private set; } = 2;
    public bool IsGameOver => Lives <= 0;

    // Счётчик ранов
    public int RunCount { get; private set; }

    // где игрок переродился (после старта нового рана)
    public string SelectedSpecies { get; private set; } = ""; // "mannequin" / "cat" / "roboDog" / "bird" / "octopus"

    // полный снапшот ВСЕХ модулей игрока к моменту финиша рана (для BodyStore)
    public List<ModuleData> EndRunInventorySnapshot { get; private set; } = new();

    // модули которые унаследуются НОВЫМ телом (самые частые)
    public ModuleData InheritedArm { get; private set; }
    public ModuleData InheritedLeg { get; private set; }


    

    public event System.Action<int> OnLivesChanged;
    public event System.Action OnGameOver;
    

    public void LoseLife() {
        // At zero, further losses are ignored, so OnGameOver fires once until lives are raised
        // again.
        if (IsGameOver) return;
        Lives--;
        GameLogger.HealthLog($"[GameState] Жизней осталось: {Lives}");
        OnLivesChanged?.Invoke(Lives);
        if (Lives <= 0) OnGameOver?.Invoke();
    }

    /// <summary>
    /// Touches only lives, not run count, species or inherited modules.
    /// </summary>
    public void Reset() {
        Lives = 2;
        OnLivesChanged?.Invoke(Lives);
    }


    // Начать новый ран (новая попытка)
    public void StartNewRun(string species)
    {
        SelectedSpecies = species;
        RunCount++;
        // The species is set before Reset, so OnLivesChanged listeners already see the new one.
        Reset(); // сброс жизней — НЕ сбрасываем инвентарь
        GameLogger.Module($"[GameState] StartNewRun: species={species}, runCount={RunCount}");
    }

    // Установить унаследованные модули (рука и нога)
    public void SetInheritedModules(ModuleData arm, ModuleData leg)
    {
        InheritedArm = arm;
        InheritedLeg = leg;
        GameLogger.Module($"[GameState] Inherited: arm={arm?.moduleName}, leg={leg?.moduleName}");
    }

    // Восстановление из сейва (вызывается MetaProgressionManager)
    public void RestoreState(int runCount, string species, ModuleData arm, ModuleData leg)
    {
        // Lives are not restored here; SetLives handles them separately.
        RunCount = runCount;
        SelectedSpecies = species;
        InheritedArm = arm;
        InheritedLeg = leg;
        GameLogger.Module($"[GameState] Restored: run={runCount}, species={species}");
    }

    /// <summary>Для ран-старт восстановления сейва: ставим жизни.</summary>
    public void SetLives(int lives)
    {
        // No clamping is done: 0 or less makes IsGameOver true without raising OnGameOver.
        Lives = lives;
        OnLivesChanged?.Invoke(Lives);
    }

    // Записать снапшот всех модулей игрока перед финишем рана
    // (вызывается SceneEndTrigger перед переходом на EndScene)
    public void SetEndRunSnapshot(List<ModuleData> all)
    {
        // Null becomes an empty list, so Count is always readable.
        EndRunInventorySnapshot = all ?? new List<ModuleData>();
        GameLogger.Module($"[GameState] EndRunSnapshot: {EndRunInventorySnapshot.Count} modules");
    }
}
