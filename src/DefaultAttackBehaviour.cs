/*
 * Drives a plain melee attack. On each TickAttack call the enemy walks to the approach point, then
 * stands still, faces the target and deals one full-damage hit once the cooldown allows.
 */
using UnityEngine;

public class DefaultAttackBehaviour : EnemyAttackBehaviour
{
    /// <summary>
    /// Starts far in the past so the first hit is not held back by the cooldown.
    /// </summary>
    private float _lastHitTime = -999f;

    protected override bool TickAttack(Transform target)
    {
        if (target == null) return true;

        Vector3 toApproachPoint = GetAttackApproachPoint(target) - transform.position;
        toApproachPoint.y = 0f;

        // Within 0.15 units the enemy counts as arrived. Beyond that it walks at Data.moveSpeed
        // and keeps its vertical velocity, so gravity still applies.
        if (toApproachPoint.magnitude > 0.15f)
        {
            Vector3 dir = toApproachPoint.normalized;
            Rb.linearVelocity = new Vector3(
                dir.x * Data.moveSpeed,
                Rb.linearVelocity.y,
                dir.z * Data.moveSpeed
            );
            RotateTowards(dir);
            return false;
        }

        Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);

        Vector3 toTarget = (target.position - transform.position).normalized;
        toTarget.y = 0f;

        // Skips turning when the target shares this position in XZ, since there is no direction to
        // face.
        if (toTarget.sqrMagnitude > 0.0001f)
            RotateTowards(toTarget);

        // With attackCooldown 1 and a hit at 5 s, the next hit waits until 6 s, and the attack
        // keeps returning false until then.
        if (Time.time - _lastHitTime < Data.attackCooldown)
            return false;

        _lastHitTime = Time.time;
        DealDamage(target, Data.attackDamage);
        return true;
    }

    public override void OnInterrupt()
    {
        base.OnInterrupt();
        Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
    }
}
