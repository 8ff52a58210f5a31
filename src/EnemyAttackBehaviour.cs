using UnityEngine;

/// <summary>
/// Base interface for pluggable per-enemy attack behaviours.
/// <para>
/// Implementations provide their own movement/attack logic while EnemyAI
/// continues to own coordination (slots, attack queue), stun and knockdown.
/// </para>
/// </summary>
public abstract class EnemyAttackBehaviour : MonoBehaviour
{
    /// <summary>
    /// This flag is true from the first Execute until the attack finishes or is interrupted, so
    /// OnAttackBegin fires once per attack.
    /// </summary>
    private bool _sequenceActive;

    protected EnemyAI AI { get; private set; }
    protected Rigidbody Rb { get; private set; }
    protected EnemyData Data { get; private set; }

    /// <summary>
    /// Subclasses read AI, Rb and Data, so this must be called before Execute.
    /// </summary>
    public void Initialize(EnemyAI ai, Rigidbody rb, EnemyData data)
    {
        AI = ai;
        Rb = rb;
        Data = data;
    }

    /// <summary>
    /// Executes one frame of the attack.
    /// Returns <c>true</c> when the attack has finished and the enemy can release the attacker slot.
    /// </summary>
    public bool Execute(Transform target)
    {
        if (!_sequenceActive)
        {
            _sequenceActive = true;
            OnAttackBegin(target);
        }

        bool finished = TickAttack(target);
        if (finished)
            _sequenceActive = false;
        return finished;
    }

    protected virtual void OnAttackBegin(Transform target) { }

    /// <summary>
    /// Ticks one frame of a long attack.
    /// Returns <c>true</c> when the attack is complete.
    /// </summary>
    protected abstract bool TickAttack(Transform target);

    /// <summary>
    /// Called when the attack is interrupted externally (stun / knockdown / death).
    /// </summary>
    public virtual void OnInterrupt()
    {
        // Overrides must call base. Otherwise the next Execute continues the old sequence instead
        // of starting a new one.
        _sequenceActive = false;
    }

    // ---- Shared helpers for behaviours ----

    protected Vector3 GetAttackApproachPoint(Transform target)
    {
        float side = transform.position.x < target.position.x ? -1f : 1f;
        // The Z clamp (±0.4) is tighter than the ±1.5 used for EnemyAI's idle point, so attackers
        // line up closer to the target's depth.
        float zOff = Mathf.Clamp(transform.position.z - target.position.z, -0.4f, 0.4f);
        return new Vector3(
            target.position.x + side * Data.attackApproachDistance,
            transform.position.y,
            target.position.z + zOff);
    }

    protected void RotateTowards(Vector3 dir)
    {
        if (Mathf.Abs(dir.x) < 0.1f) return;
        transform.rotation = Quaternion.Euler(0f, dir.x > 0 ? 0f : 180f, 0f);
    }

    protected void DealDamage(Transform target, float damage)
    {
        // Targets that are not damageable or already dead are skipped.
        if (!target.TryGetComponent<IDamageable>(out var dmg) || !dmg.IsAlive) return;

        // The vector is normalized before Y is zeroed, so the push is shorter than unit length
        // when heights differ.
        var dir = (target.position - transform.position).normalized;
        dir.y = 0f;
        GameLogger.Enemy($"{gameObject.name} hits {target.name} for {damage}");
        dmg.TakeDamage(damage, dir, DamageType.ENEMY);
    }
}
