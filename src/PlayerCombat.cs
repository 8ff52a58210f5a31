/*
 * Turns attack clicks into combo arm strikes and deals leg-dodge damage for the player. An
 * accepted click passes the cooldown check and advances comboStep. Damage then scales from the
 * equipped arm module or the fallback fields. The strike is either handed to a module-spawned
 * PlayerAttackBehaviour or hits everything on enemyLayer inside a sphere. PlayerBody's arm and leg
 * change events replace those behaviour objects, so the sphere fallback runs whenever no module
 * behaviour exists; lastAttackTime and comboStep carry state between clicks.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// ВРЕМЕННО: без Animator — base-атаки через MonoBehaviour fallback

/// <summary>
/// Боевая система игрока.
/// ЛКМ — атака рукой (combo до 3 ударов), Q — уклонение ногой.
/// </summary>
[RequireComponent(typeof(PlayerBody))]
public class PlayerCombat : MonoBehaviour
{
    /// <summary>
    /// With no attack point, the origin sits half the fallback range ahead: at the default 1.5 that
    /// is 0.75 units along transform.forward.
    /// </summary>
    public Vector3 AttackOrigin => attackPoint != null
        ? attackPoint.position
        : transform.position + transform.forward * baseAttackRange * 0.5f;
    public float AttackRadius => attackRadius;
    public int ComboStep => comboStep;

    [Header("Fallback (без модуля руки)")]
    [SerializeField] float baseAttackDamage  = 10f;
    [SerializeField] float baseAttackRange   = 1.5f;
    [SerializeField] float baseAttackCooldown = 0.5f;

    [Header("Attack Point")]
    [SerializeField] Transform attackPoint; // дочерний объект перед игроком

    [Header("Combo")]
    [SerializeField] float comboWindow = 0.8f;
    [SerializeField] int   maxCombo    = 3;
    [SerializeField] float attackRadius = 1f;

    [Header("Leg Attack (Dodge)")]
    [SerializeField] float legAttackRadius = 2f;
    [SerializeField] LayerMask enemyLayer;

    InputSystem_Actions inputActions;
    PlayerBody          playerBody;
    PlayerVisual        playerVisual;
    ModuleRejection     rejection;

    PlayerAttackBehaviour armBehaviour;
    PlayerAttackBehaviour legBehaviour;
    Rigidbody             rb;

    /// <summary>
    /// Starts at zero, so clicks in the first cooldown seconds of play time are dropped like any
    /// other click inside the cooldown.
    /// </summary>
    float lastAttackTime;
    int   comboStep;

    public event System.Action<int> OnAttack;

    // ─────────────────────────────────────────────

    void Awake()
    {
        inputActions = new InputSystem_Actions();
        playerBody   = GetComponent<PlayerBody>();
        playerVisual = GetComponentInChildren<PlayerVisual>();
        rejection    = GetComponent<ModuleRejection>();
        rb           = GetComponent<Rigidbody>();
        playerBody.OnArmChanged += HandleArmChanged;
        playerBody.OnLegChanged += HandleLegChanged;
    }

    void Start()
    {
        if (attackPoint == null)
            GameLogger.Combat("[PlayerCombat] WARN: AttackPoint не назначен — атака считается от центра игрока");
        if (enemyLayer.value == 0)
            GameLogger.Combat("[PlayerCombat] WARN: Enemy Layer = 0 (Nothing)! Атаки не будут попадать по врагам. Назначь Enemy Layer в Inspector.");
        if (playerBody == null)
            GameLogger.Combat("[PlayerCombat] WARN: PlayerBody не найден — модульная система не работает");
        if (rejection == null)
            GameLogger.Combat("[PlayerCombat] WARN: ModuleRejection не найден — отторжение не учитывается");
        GameLogger.Combat($"[PlayerCombat] Init OK | attackRadius={attackRadius} legAttackRadius={legAttackRadius} enemyLayer={enemyLayer.value}");
    }

    void OnEnable()
    {
        inputActions.Player.Enable();
        inputActions.Player.Attack.performed += OnAttackInput;
    }

    void OnDisable()
    {
        inputActions.Player.Attack.performed -= OnAttackInput;
        inputActions.Player.Disable();
    }

    // ─── Смена поведения ─────────────────────────

    void HandleArmChanged(ModuleData module)
    {
        // The old behaviour object is destroyed before a new one is made; if the new module has no
        // prefab, the destroyed reference compares equal to null under Unity's object check and
        // the sphere fallback takes over again.
        if (armBehaviour != null) Destroy(armBehaviour.gameObject);
        if (module != null && module.attackBehaviourPrefab != null)
        {
            armBehaviour = Instantiate(module.attackBehaviourPrefab, transform);
            armBehaviour.Initialize(this, playerBody, GetComponent<Rigidbody>());
        }
    }

    void HandleLegChanged(ModuleData module)
    {
        if (legBehaviour != null) Destroy(legBehaviour.gameObject);
        if (module != null && module.attackBehaviourPrefab != null)
        {
            legBehaviour = Instantiate(module.attackBehaviourPrefab, transform);
            legBehaviour.Initialize(this, playerBody, GetComponent<Rigidbody>());
        }
    }

    // ─── Атака руки (ЛКМ) ────────────────────────

    void OnAttackInput(InputAction.CallbackContext ctx)
    {
        if (Time.timeScale == 0f) return; // пауза или Game Over
        float now      = Time.time;
        float cooldown = playerBody.equippedArm != null
            ? playerBody.equippedArm.attackCooldown
            : baseAttackCooldown;

        // A click inside the cooldown is dropped without touching the combo or the timer.
        if (now - lastAttackTime < cooldown) return;

        // Сброс комбо если истекло окно
        if (now - lastAttackTime > comboWindow)
            comboStep = 0;

        // Cycles 1..maxCombo: with maxCombo 3 the steps go 1, 2, 3, 1, and after a reset to 0 the
        // next step is 1.
        comboStep = (comboStep % maxCombo) + 1;
        lastAttackTime = now;

        // Rejection counts only once it reaches the maximum; below that the arm hits at full
        // strength.
        bool armRejected = rejection != null && rejection.ArmRejection >= ModuleRejection.MaxRejection;
        PerformArmAttack(armRejected);
    }

    void PerformArmAttack(bool armRejected)
    {
        playerVisual?.TriggerArmAttack();
        OnAttack?.Invoke(comboStep);

        float dmg   = playerBody.equippedArm != null
            ? playerBody.equippedArm.attackDamage
            : baseAttackDamage;
        float range = playerBody.equippedArm != null
            ? playerBody.equippedArm.attackRange
            : baseAttackRange;

        if (armRejected) dmg *= 0.1f; // урон снижен до 0.1 от базового

        // Worked example: damage 10 at step 3 gives 10 × 1.5 = 15; if the arm is rejected it is 1
        // × 1.5 = 1.5.
        float finalDmg = dmg * (1f + (comboStep - 1) * 0.25f); // +25% за шаг

        Vector3 attackOrigin = attackPoint != null
            ? attackPoint.position
            : transform.position + transform.forward * range * 0.5f;

        GameLogger.Combat($"Arm attack combo={comboStep} dmg={finalDmg:F1} rejected={armRejected}");

        // A module behaviour receives only the step and the rejected flag; finalDmg then appears
        // only in the log line.
        if (armBehaviour != null)
        {
            armBehaviour.ExecuteAttack(comboStep, armRejected);
            return;
        }

        DealDamageInSphere(attackOrigin, attackRadius, finalDmg, DamageType.ARM);
    }

    // ─── Атака ноги (уклонение Q) ────────────────

    public void PerformLegDodge(Vector3 dir)
    {
        ModuleData leg = playerBody.equippedLeg;
        // Without a leg module the dodge deals no damage and applies no impulse.
        if (leg == null) return;

        bool legRejected = rejection != null && rejection.LegRejection >= ModuleRejection.MaxRejection;
        float dmg        = legRejected ? leg.attackDamage * 0.1f : leg.attackDamage;
        // A leg range of zero or less falls back to legAttackRadius; leg damage 20 becomes 2 when
        // rejected.
        float dodgeRange = leg.attackRange > 0 ? leg.attackRange : legAttackRadius;

        // Урон при уклонении
        DealDamageInSphere(transform.position, dodgeRange, dmg, DamageType.LEG);

        GameLogger.Combat($"Leg dodge dmg={dmg:F1} rejected={legRejected}");

        // Sphere damage has already been dealt at this point, so it happens whether or not a leg
        // behaviour handles the movement.
        if (legBehaviour != null)
        {
            legBehaviour.ExecuteDodge(dir, legRejected);
            return;
        }

        // Fallback: физическое уклонение (временно)
        float dodgeSpeed = legRejected ? 5f : 20f;
        // Impulse mode changes velocity by impulse divided by mass, so with mass 1 and a unit
        // direction the player gains 20 units per second, or 5 when rejected.
        rb.AddForce(dir * dodgeSpeed, ForceMode.Impulse);
    }

    // ─── Урон сферой ─────────────────────────────

    public void DealDamageInSphere(Vector3 origin, float radius, float damage, DamageType type)
    {
        Collider[] hits = Physics.OverlapSphere(origin, radius, enemyLayer);
        if (hits.Length == 0)
        {
            GameLogger.Combat($"MISS — нет врагов в радиусе {radius:F1} от {origin} (enemyLayer={enemyLayer.value})");
            return;
        }
        foreach (var hit in hits)
        {
            // Each collider is handled on its own; colliders without IDamageable, or whose target
            // is not alive, are skipped.
            if (hit.TryGetComponent(out IDamageable target) && target.IsAlive)
            {
                // Knockback runs from the player's centre to the hit object, flattened to XZ and
                // normalised; a target straight above yields a zero vector.
                Vector3 dir = hit.transform.position - transform.position;
                dir.y = 0;
                dir = dir.normalized;
                target.TakeDamage(damage, dir, type);
                GameLogger.Combat($"HIT {hit.name} -{damage:F1} HP");
            }
        }
    }

    // ─── Gizmos ──────────────────────────────────

    void OnDrawGizmosSelected()
    {
        // The orange sphere shows legAttackRadius, which is the dodge radius only when the leg
        // module's range is zero or less.
        Vector3 origin = attackPoint != null
            ? attackPoint.position
            : transform.position + transform.forward * baseAttackRange * 0.5f;
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(origin, attackRadius);
        Gizmos.color = new Color(1, 0.5f, 0, 0.5f);
        Gizmos.DrawWireSphere(transform.position, legAttackRadius);
    }
}
