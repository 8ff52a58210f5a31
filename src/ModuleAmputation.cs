/*
 * Empties a slot for good: the module goes back to neither the inventory nor the body. That slot's
 * rejection drops to 0, and ModuleRejection.Update keeps it there while the slot stays empty.
 */
using UnityEngine;

/// <summary>
/// Ампутация: модуль снимается навсегда (не возвращается в инвентарь).
/// </summary>
[RequireComponent(typeof(PlayerBody), typeof(ModuleRejection))]
public class ModuleAmputation : MonoBehaviour
{
    private PlayerBody body;
    private ModuleRejection rejection;

    private void Awake()
    {
        body = GetComponent<PlayerBody>();
        rejection = GetComponent<ModuleRejection>();
    }

    public void Amputate(ModuleSlot slot)
    {
        body.SetModule(slot, null);
        rejection.SetRejection(slot, 0f);
        GameLogger.Module($"[ModuleAmputation] Ампутация: {slot}");
    }
}
