/*
 * A target that reports whether it is alive and takes damage with knockback.
 */
using UnityEngine;

public interface IDamageable
{
    bool IsAlive { get; }
    void TakeDamage(float damage, Vector3 knockbackDir, DamageType type);
}
