using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Инвентарь модулей игрока (показывается в PauseMenu).
/// </summary>
public class ModuleInventory : MonoBehaviour
{
    [Header("Модули")]
    [SerializeField] private List<ModuleData> modules = new List<ModuleData>();

    public List<ModuleData> Modules => modules;

    /// <summary>Надеть модуль из инвентаря: прежний модуль слота возвращается в инвентарь.</summary>
    public void EquipFromInventory(ModuleData module, PlayerBody body, ModuleRejection rejection)
    {
        if (!modules.Remove(module)) return;

        ModuleData old = module.slot == ModuleSlot.Arm ? body.equippedArm : body.equippedLeg;
        if (old != null) modules.Add(old);

        body.SetModule(module.slot, module);
        rejection?.SetRejection(module.slot, 0f);
        GameLogger.Module($"[ModuleInventory] Надет {module.moduleName}, в инвентарь: {(old != null ? old.moduleName : "—")}");
    }
}
