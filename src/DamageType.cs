/// <summary>
/// Sources of damage, passed with each hit to IDamageable.TakeDamage.
/// </summary>
public enum DamageType
{
    ARM,
    LEG,
    ENEMY,
    SWORD,
    OCTOPUS
}
