using UnityEngine;

/// <summary>
/// Паттерн атаки для Bird:
///   Takeoff → Dive → Land → Recovery
///
/// Фазы:
///   1. Takeoff: takeoffDuration (0.4с) подъём на takeoffHeight
///   2. Dive: горизонтальный рывок к точке приземления, наносит AoE урон
///      при достижении целевой зоны (радиус diveHitRadius)
///   3. Land: 0.12с плавный спуск на высоту landTarget
///   4. Recovery: postLandRecovery (0.5с) пауза после приземления
///
/// Высота земли определяется raycast'ом вниз при начале атаки.
/// </summary>
public class BirdAttackBehaviour : EnemyAttackBehaviour
{
    [Header("Takeoff")]
    [SerializeField] private float takeoffHeight = 3f;
    [SerializeField] private float takeoffDuration = 0.4f;

    [Header("Dive")]
    [SerializeField] private float diveSpeed = 14f;
    [SerializeField] private float diveHitRadius = 1.2f;
    [SerializeField] private float diveDamageMultiplier = 1.2f;

    [Header("Safety")]
    [SerializeField] private float minDiveDistance = 1.5f;
    // минимальная дистанция пикирования

    [SerializeField] private float postLandRecovery = 0.5f;
    // пауза после приземления

    [Header("Ground sampling")]
    [Tooltip("Какие слои считать землёй при raycast вниз. По умолчанию — Everything.")]
    [SerializeField] private LayerMask groundMask = ~0;
    // Землю определять через raycast.

    [Tooltip("Максимальная глубина raycast вниз при поиске земли")]
    [SerializeField] private float groundSampleDistance = 10f;

    /// <summary>
    /// Done is set only by OnInterrupt, and TickAttack then returns true.
    /// </summary>
    private enum Phase { Takeoff, Dive, Land, Recovery, Done }

    private Phase phase;
    private float phaseTimer;
    private Vector3 startPos;
    private Vector3 peakPos;
    private Vector3 diveTarget;
    private Vector3 landTarget;
    private float recoveryTimer;
    private float fallbackGroundY;

    private void Awake()
    {
        // Spawn height, used when the ground raycast misses.
        fallbackGroundY = transform.position.y;
    }

    protected override void OnAttackBegin(Transform target)
    {
        // The ground is sampled once per attack. Start, dive and landing heights all use this Y.
        float originY = SampleGroundY(transform.position);

        phase = Phase.Takeoff;
        phaseTimer = 0f;
        recoveryTimer = 0f;

        // The start is snapped to ground height, not to the current Y.
        startPos = new Vector3(
              transform.position.x,
              originY,
              transform.position.z
          );
        peakPos = startPos + Vector3.up * takeoffHeight;

        // Цель пикирования: позиция игрока в момент начала атаки.
        // Bird летит туда независимо от того, что игрок делает дальше.
        diveTarget = target.position;
        // The player's height is dropped, so the dive is planned on the ground plane.
        diveTarget.y = originY; // дальнейшее вычисление на землю

        Vector3 startFlatXZ = new Vector3(
            startPos.x, 0f, startPos.z
        );

        Vector3 diveFlatXZ = new Vector3(
            diveTarget.x, 0f, diveTarget.z
        );

        // Distance is measured in XZ only.
        if (Vector3.Distance(startFlatXZ, diveFlatXZ) < minDiveDistance)
        {
            // Puts the target minDiveDistance from the start on the side away from the player
            // along X, keeping Z. Example: start x=0, player x=1, minimum 1.5 gives target x=-1.5.
            float safeDir = startPos.x < diveTarget.x ? -1f: 1f;
            diveTarget.x = startPos.x + safeDir * minDiveDistance;
        }

        landTarget = new Vector3(diveTarget.x, originY, diveTarget.z);

        transform.position = new Vector3(
            transform.position.x,
            startPos.y,
            transform.position.z
        );

        // Clears leftover velocity so physics does not fight the scripted takeoff.
        Rb.linearVelocity = Vector3.zero;
        Rb.angularVelocity = Vector3.zero;

        GameLogger.Enemy(
            $"{gameObject.name} [Bird] взлетает " +
            $"(groundY={originY:F2}, diveTarget={diveTarget})");
    }

    protected override bool TickAttack(Transform target)
    {
        // Each call advances one physics step.
        phaseTimer += Time.fixedDeltaTime;

        switch (phase)
        {
            case Phase.Takeoff: return TickTakeoff();
            case Phase.Dive: return TickDive();
            case Phase.Land: return TickLand();
            case Phase.Recovery: return TickRecovery();
            default: return true;
        }
    }

    private bool TickTakeoff()
    {
        // With takeoffDuration 0 the division gives infinity, so t clamps to 1 on the first tick.
        float t = Mathf.Clamp01(phaseTimer / takeoffDuration);
        // Example: 0.2s of 0.4s puts the bird halfway, 1.5 up with takeoffHeight 3.
        transform.position = Vector3.Lerp(startPos, peakPos, t);

        if (t >= 1f)
        {
            phase = Phase.Dive;
            phaseTimer = 0f;

            GameLogger.Enemy(
                $"{gameObject.name} [Bird] начинает пикирование");
        }

        return false;
    }

    private bool TickDive()
    {
        Vector3 toTarget = new Vector3(
            landTarget.x,
            transform.position.y,
            landTarget.z
        ) - transform.position;

        // Altitude is ignored, so the bird dives at its current height.
        toTarget.y = 0f;

        // Fallback: если уже в цели, берём направление по forward.x.
        Vector3 dir;

        // When already on target, it nudges 0.5 along the forward X sign. That is below
        // diveHitRadius 1.2, so the hit fires on this same tick.
        if (toTarget.sqrMagnitude < 0.0001f)
        {
            float sign = transform.forward.x >= 0f ? 1f : -1f;
            toTarget = new Vector3(sign * 0.5f, 0f, 0f);
        }

        dir = toTarget.normalized;

        Rb.linearVelocity = new Vector3(
            dir.x * diveSpeed,
            Rb.linearVelocity.y,
            dir.z * diveSpeed
        );

        RotateTowards(dir);

        // Triggered by distance to landTarget, not to the player. The damage is centred on the
        // bird.
        if (toTarget.magnitude <= diveHitRadius)
        {
            DealDamageToArea();

            Rb.linearVelocity = Vector3.zero;

            phase = Phase.Land;
            phaseTimer = 0f;

            GameLogger.Enemy(
                $"{gameObject.name} [Bird] ударила в точку, приземляется");
        }

        return false;
    }

    private bool TickLand()
    {
        float landT = 0.12f;
        float t = Mathf.Clamp01(phaseTimer / landT);

        // from is re-read every tick, so the descent eases in rather than running linearly. It
        // snaps exactly after 0.12s.
        Vector3 from = transform.position;
        Vector3 to = new Vector3(
              transform.position.x,
              landTarget.y,
              transform.position.z
          );

        transform.position = Vector3.Lerp(from, to, t);

        if (t >= 1f)
        {
            transform.position = new Vector3(
                   transform.position.x,
                   landTarget.y,
                   transform.position.z
               );

            Rb.linearVelocity = Vector3.zero;
            Rb.angularVelocity = Vector3.zero;

            phase = Phase.Recovery;
            // Recovery counts down its own timer; phaseTimer is not used.
            recoveryTimer = postLandRecovery;

            GameLogger.Enemy(
                $"{gameObject.name} [Bird] приземлилась, восстановление {postLandRecovery}s");
        }

        return false;
    }

    private bool TickRecovery()
    {
        // With postLandRecovery 0, the attack finishes on the first Recovery tick.
        recoveryTimer -= Time.fixedDeltaTime;

        if (recoveryTimer <= 0f)
        {
            GameLogger.Enemy(
                $"{gameObject.name} [Bird] завершила атаку");
            return true;
        }

        return false;
    }

    /// <summary>AoE урон в радиусе diveHitRadius вокруг текущей позиции.</summary>

    private void DealDamageToArea()
    {
        // Only colliders on the Player layer are considered.
        int mask = LayerMask.GetMask("Player");
        Collider[] hits = Physics.OverlapSphere(
            transform.position, diveHitRadius, mask);

        foreach (var col in hits)
        {
            if (col.TryGetComponent<IDamageable>(out var dmg) && dmg.IsAlive)
            {
                // If the positions coincide, this is zero and Health skips the knockback.
                Vector3 kb = (col.transform.position - transform.position).normalized;
                dmg.TakeDamage(
                    Data.attackDamage * diveDamageMultiplier,
                    kb,
                    DamageType.ENEMY
                );
            }
        }
    }

    /// <summary>Прерывание атаки: останавливает движение и возвращает на землю.</summary>

    public override void OnInterrupt()
    {
        base.OnInterrupt();

        Rb.linearVelocity = Vector3.zero;
        Rb.angularVelocity = Vector3.zero;

        // Вернуть на землю, если атака прервана mid-air.
        float groundY = SampleGroundY(transform.position);

        transform.position = new Vector3(
            transform.position.x,
            groundY,
            transform.position.z
        );

        // The next TickAttack returns true.
        phase = Phase.Done;
    }

    /// <summary>
    /// raycast вниз, чтобы найти верхнюю поверхность землю.

    /// Fallback на запомненный <c>fallbackGroundY</c>, если
    /// raycast не попал ни в какую поверхность.
    /// </summary>
    private float SampleGroundY(Vector3 fromPosition)
    {
        // Начало луча — немного выше «точки опоры ног»,
        // чтобы raycast не стартовал внутри уже стоящей коллайдера.

        Vector3 rayOrigin =
            fromPosition + new Vector3(0f, 0.5f, 0f);

        // The extra 0.5 offsets the raised origin, so the ray reaches groundSampleDistance below
        // fromPosition. Triggers are ignored.
        if (Physics.Raycast(
            rayOrigin,
            Vector3.down,
            out RaycastHit hit,
            groundSampleDistance + 0.5f,
            groundMask,
            QueryTriggerInteraction.Ignore))
        {
            return hit.point.y;
        }

        return fallbackGroundY;
    }
}
