/*
 * Each frame, every slot holding a module gains ratePerSecond times the frame time, so at the
 * default of 2 a slot fills from 0 to 100 in 50 seconds. SetRejection clamps the value to 0..100,
 * stores it and raises the slot's event with the value and the maximum.
 */
using UnityEngine;

/// <summary>
/// Отторжение модулей в процентах (0..100): растёт, пока модуль надет.
/// </summary>
[RequireComponent(typeof(PlayerBody))]
public class ModuleRejection : MonoBehaviour
{
    public const float MaxRejection = 100f;

    [Header("Рост отторжения")]
    [SerializeField] private float ratePerSecond = 2f;

    private PlayerBody body;

    public float ArmRejection { get; private set; }
    public float LegRejection { get; private set; }

    public event System.Action<float, float> OnArmRejectionChanged;
    public event System.Action<float, float> OnLegRejectionChanged;

    private void Awake()
    {
        body = GetComponent<PlayerBody>();
    }

    private void Update()
    {
        // The below-maximum check stops the per-frame calls, and with them the events, once a slot
        // is full.
        if (body.equippedArm != null && ArmRejection < MaxRejection)
            SetRejection(ModuleSlot.Arm, ArmRejection + ratePerSecond * Time.deltaTime);
        if (body.equippedLeg != null && LegRejection < MaxRejection)
            SetRejection(ModuleSlot.Leg, LegRejection + ratePerSecond * Time.deltaTime);
    }

    public void SetRejection(ModuleSlot slot, float value)
    {
        value = Mathf.Clamp(value, 0f, MaxRejection);
        if (slot == ModuleSlot.Arm)
        {
            ArmRejection = value;
            OnArmRejectionChanged?.Invoke(value, MaxRejection);
        }
        else
        {
            LegRejection = value;
            OnLegRejectionChanged?.Invoke(value, MaxRejection);
        }

        // Logs on every call that lands at 100, including calls made directly rather than from
        // Update.
        if (value >= MaxRejection)
            GameLogger.Rejection($"{slot}: модуль отторгнут ({MaxRejection}%)");
    }
}
