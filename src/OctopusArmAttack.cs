/*
 * Deals an OCTOPUS-typed hit in a sphere at PlayerCombat's attack origin and radius. It exposes
 * its stun multiplier through a static Instance, which the last one to wake sets.
 */
using UnityEngine;

/// <summary>
/// Рука осьминога: удар типа OCTOPUS, враг оглушён дольше (stun × StunMultiplier).
/// </summary>
public class OctopusArmAttack : PlayerAttackBehaviour
{
    public static OctopusArmAttack Instance { get; private set; }

    [Header("Stun")]
    [SerializeField] private float stunMultiplier = 2f;

    public float StunMultiplier => stunMultiplier;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public override void ExecuteAttack(int comboStep, bool rejected)
    {
        float dmg = Body.equippedArm != null ? Body.equippedArm.attackDamage : 0f;
        if (rejected) dmg *= 0.1f;
        // Tentacle damage 12 at combo step 3 gives 12 × 1.5 = 18; if the arm is rejected, 1.2 ×
        // 1.5 = 1.8.
        dmg *= 1f + (comboStep - 1) * 0.25f; // +25% за шаг

        GameLogger.Combat($"[OctopusArmAttack] combo={comboStep} dmg={dmg:F1}");
        Combat.DealDamageInSphere(Combat.AttackOrigin, Combat.AttackRadius, dmg, DamageType.OCTOPUS);
    }
}
