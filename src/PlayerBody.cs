/*
 * Holds the worn arm and leg. Start applies the run's species body sprite and re-equips each slot,
 * preferring the game state's inherited module. SetModule stores the module, marks its species as
 * used in the familiarity data when meta progression exists, and raises the slot's event.
 */
using UnityEngine;

/// <summary>
/// Тело игрока: надетые модули руки и ноги.
/// </summary>
public class PlayerBody : MonoBehaviour
{
    [Header("Модули")]
    public ModuleData equippedArm;
    public ModuleData equippedLeg;

    public event System.Action<ModuleData> OnArmChanged;
    public event System.Action<ModuleData> OnLegChanged;

    private void Start()
    {
        // Тело выбранного вида и унаследованные модули нового рана
        if (!string.IsNullOrEmpty(G.gameState.SelectedSpecies))
            GetComponentInChildren<PlayerVisual>()?.ApplyBodySprite(G.gameState.SelectedSpecies);

        // Goes through SetModule even when nothing changes, so listeners and familiarity data see
        // the starting modules.
        SetModule(ModuleSlot.Arm, G.gameState.InheritedArm ?? equippedArm);
        SetModule(ModuleSlot.Leg, G.gameState.InheritedLeg ?? equippedLeg);
    }

    /// <summary>Надеть модуль в слот (null — снять).</summary>
    public void SetModule(ModuleSlot slot, ModuleData module)
    {
        if (slot == ModuleSlot.Arm)
        {
            equippedArm = module;
            if (module != null) G.metaProgression?.Data.MarkArmUsed(module.species);
            OnArmChanged?.Invoke(module);
        }
        else
        {
            equippedLeg = module;
            if (module != null) G.metaProgression?.Data.MarkLegUsed(module.species);
            OnLegChanged?.Invoke(module);
        }

        GameLogger.Module($"[PlayerBody] {slot} → {(module != null ? module.moduleName : "—")}");
    }
}
