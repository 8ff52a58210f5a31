/*
 * Tracks hit points for one object and announces changes through events that components such as
 * HitFlash subscribe to. TakeDamage lowers health, applies knockback to an attached Rigidbody and
 * raises OnDeath when health reaches zero. Heal, SetHealth and RestoreToFull change health without
 * knockback.
 */
using System;
using UnityEngine;

public class Health : MonoBehaviour, IDamageable
{
    [SerializeField] private float maxHealth = 100f;
    [SerializeField] private float knockbackForce = 1f;

    [SerializeField] private float knockdownForce = 2f;
    /// <summary>
    /// Fixed at 1 and multiplied into every knockback force.
    /// </summary>
    private float knockback = 1f;

    private float currentHealth;

    public event Action<float, float> OnHealthChanged;
    public event Action OnDeath;
    public event Action<DamageType> OnDamaged;

    private Rigidbody rb;

    public float CurrentHealth => currentHealth;
    public float MaxHealth => maxHealth;
    public bool IsAlive => currentHealth > 0f;

    private void Awake()
    {
        currentHealth = maxHealth;
        rb = GetComponent<Rigidbody>();
    }

    public void TakeDamage(float damage, Vector3 knockbackDir, DamageType type)
    {
        if (!IsAlive) return;

        // Clamped at zero, so overkill damage never pushes health negative. A dead object returns
        // at the check above and ignores further damage.
        currentHealth = Mathf.Max(0f, currentHealth - damage);

        GameLogger.HealthLog(
            $"{gameObject.name}: -{damage} HP " +
            $"({currentHealth}/{maxHealth}), " +
            $"source: {type}, " +
            $"dir:{knockbackDir.x}");

        // These events fire before OnDeath. In the reverse order, HitFlash would start a flash
        // after setting the death colour and then clear it.
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        OnDamaged?.Invoke(type);

        if (rb != null && knockbackDir != Vector3.zero)
        {
            // The velocity is replaced, not added to. With knockbackForce 1 and a unit direction,
            // an OCTOPUS hit sets speed 1.5 and a LEG hit sets speed 2.
            float force;

            if (type == DamageType.LEG)
            {
                force = knockback * knockdownForce;
            }
            else if (type == DamageType.OCTOPUS)
            {
                force = knockback * knockbackForce * 1.5f;
            }
            else
            {
                force = knockback * knockbackForce;
            }

            rb.linearVelocity = knockbackDir * force;

            GameLogger.Combat(
                $"{gameObject.name}: Был оттолкнут на {knockbackDir * force}");
        }

        if (!IsAlive)
        {
            GameLogger.HealthLog($"{gameObject.name} DIED");
            OnDeath?.Invoke();
        }
    }

    public void Heal(float amount)
    {
        // A dead object cannot be healed here, but SetHealth or RestoreToFull can bring its health
        // back above zero.
        if (!IsAlive) return;
        currentHealth = Mathf.Min(maxHealth, currentHealth + amount);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    public void SetHealth(float hp)
    {
        // Setting zero here does not raise OnDeath.
        currentHealth = Mathf.Clamp(hp, 0f, maxHealth);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    public void RestoreToFull()
    {
        currentHealth = maxHealth;

        GameLogger.HealthLog(
            $"{gameObject.name}: HP restored to full ({maxHealth})");

        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }
}
