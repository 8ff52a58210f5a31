using UnityEngine;

/// <summary>
/// Атака модуля: компонент из attackBehaviourPrefab, PlayerCombat создаёт его под игроком.
/// </summary>
public abstract class PlayerAttackBehaviour : MonoBehaviour
{
    protected PlayerCombat Combat { get; private set; }
    protected PlayerBody Body { get; private set; }
    protected Rigidbody Rb { get; private set; }

    public void Initialize(PlayerCombat combat, PlayerBody body, Rigidbody rb)
    {
        Combat = combat;
        Body = body;
        Rb = rb;
    }

    /// <summary>Удар рукой: comboStep 1..3, rejected — рука отторгнута.</summary>
    public abstract void ExecuteAttack(int comboStep, bool rejected);

    /// <summary>Уклонение ногой в направлении dir.</summary>
    public virtual void ExecuteDodge(Vector3 dir, bool rejected) { }
}
