using System;

// структура сохранения

/// <summary>
/// Данные для сохранения/загрузки состояния игры.
/// </summary>
[Serializable]
public class SaveData
{
    // === Выбор вида и наследие ===
    public int    runCount;
    public string selectedSpecies;      // spiritName выбранного существа
    public string inheritedArmName;     // moduleId наследуемой руки для следующего забега
    public string inheritedLegName;     // moduleId наследуемой ноги

    // === Familiarity (привычность) ===
    public string familiarityJson;      // JSON: Dictionary<string,float>

    // === Здоровье ===
    public int   lives;
    public float currentHealth;
    public float maxHealth;

    // === Модули ===
    public string equippedArmName;
    public string equippedLegName;
    public string[] inventoryModuleNames;

    // === Отторжение ===
    public float armRejection;
    public float legRejection;

    // === Локация / чекпоинт ===
    public string checkpointId;         // id активированного чекпоинта
    public float  playerPositionX;
    /// <summary>
    /// Holds the world Z coordinate, not Y. Play is on the XZ plane with Y frozen, so two floats
    /// are enough.
    /// </summary>
    public float  playerPositionY;      // в 3D: Y=0, используем X и Z
    public string[] completedWaveControllerIds; // уже выполненные бои в локациях
}
