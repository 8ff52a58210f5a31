using UnityEngine;

/// <summary>
/// Комбо-паттерн для Cat:
///   Dash → Combo (3 hit, 0.6× damage) → Backstep
///
/// Фазы:
///   1. Dash: 0.18с горизонтальный рывок с dashSpeed к цели.
///      При достижении дистанции атаки — переход в Combo,
///      при истечении времени — атака отменяется.
///   2. Combo: comboHits ударов с интервалом hitInterval,
///      урон × comboDamageMultiplier, горизонтальная скорость = 0.
///   3. Backstep: 0.25с отход от цели, после — конец атаки.
///
/// Прерывание:
///   OnInterrupt() выставляет _hitsDelivered = comboHits,
///   чтобы TickCombo сразу перешёл в Backstep.
/// </summary>
public class CatAttackBehaviour : EnemyAttackBehaviour
{
    [Header("Рывок")]
    [SerializeField] private float dashSpeed = 12f;
    [SerializeField] private float dashDuration = 0.18f;

    [Header("Комбо")]
    [SerializeField] private int comboHits = 3;
    [SerializeField] private float hitInterval = 0.22f;
    [SerializeField] private float comboDamageMultiplier = 0.6f;

    [Header("Отскок")]
    [SerializeField] private float backstepSpeed = 6f;
    [SerializeField] private float backstepDuration = 0.25f;

    private enum Phase { Dash, Combo, Backstep }

    private Phase _phase;
    private float _phaseTimer;
    private int _hitsDelivered;
    /// <summary>
    /// Hit timing uses Time.time, while phase timing adds fixedDeltaTime.
    /// </summary>
    private float _nextHitTime;
    private Vector3 _backstepDir;

    protected override void OnAttackBegin(Transform target)
    {
        _phase = Phase.Dash;
        _phaseTimer = 0f;
        _hitsDelivered = 0;
        GameLogger.Enemy($"{gameObject.name} [Cat] рывок к {target.name}");
    }

    protected override bool TickAttack(Transform target)
    {
        // Выходим, если цель пропала посередине атаки.

        if (target == null) return true;

        _phaseTimer += Time.fixedDeltaTime;

        switch (_phase)
        {
            case Phase.Dash: return TickDash(target);
            case Phase.Combo: return TickCombo(target);
            case Phase.Backstep: return TickBackstep();
            default: return true;
        }
    }

    private bool TickDash(Transform target)
    {
        Vector3 toTarget = target.position - transform.position;
        toTarget.y = 0f;
        Vector3 dir = toTarget.normalized;

        Rb.linearVelocity = new Vector3(
            dir.x * dashSpeed, Rb.linearVelocity.y, dir.z * dashSpeed);
        RotateTowards(dir);

        // Example: attackApproachDistance 2 means the dash stops under 1.8.
        bool closeEnough = toTarget.magnitude < Data.attackApproachDistance * 0.9f;
        bool timeUp = _phaseTimer >= dashDuration;

        // Checked before timeUp, so the combo wins when both are true.
        if (closeEnough)
        {
            // Сохраняем вертикаль, но обнуляем горизонталь чтобы не улетать в стену.

            Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
            _phase =  Phase.Combo;
            _phaseTimer = 0f;
            // The first hit lands on the first Combo tick.
            _nextHitTime = Time.time;
            // The backstep direction is fixed here, pointing away from the target as seen at dash
            // end.
            _backstepDir = -dir;
            GameLogger.Enemy($"{gameObject.name} [Cat] комбо ({comboHits} удара)");
        }
        else if (timeUp)
        {
            // Время вышло, урон не нанесён — завершаем атаку безопасно.

            Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
            GameLogger.Enemy($"{gameObject.name} [Cat] рывок не достиг цели — отмена");
            return true;
        }

        return false;
    }

    private bool TickCombo(Transform target)
    {
        // Стоим на месте и бацаем по hits.

        Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);

        // Normalized before y is zeroed, so any vertical offset shortens it. The check below skips
        // rotating when the target is straight above.
        Vector3 toTarget = (target.position - transform.position).normalized;
        toTarget.y = 0f;
        if (toTarget.sqrMagnitude > 0.0001f)
            RotateTowards(toTarget);

        // Все удары нанесены (или атака прервана: OnInterrupt ставит
        // hitsDelivered = comboHits) → переходим в Backstep.

        if (_hitsDelivered >= comboHits)
        {
            _phase = Phase.Backstep;
            _phaseTimer = 0f;
            GameLogger.Enemy($"{gameObject.name} [Cat] отскок");
            return false;
        }

        if (Time.time >= _nextHitTime)
        {
            // Example: attackDamage 10 × 0.6 = 6 per hit, 18 over 3 hits.
            DealDamage(target, Data.attackDamage * comboDamageMultiplier);
            _hitsDelivered++;
            _nextHitTime = Time.time + hitInterval;
        }

        return false;
    }

    private bool TickBackstep()
    {
        Rb.linearVelocity = new Vector3(
            _backstepDir.x * backstepSpeed, Rb.linearVelocity.y, _backstepDir.z * backstepSpeed);

        // phaseTimer was reset on entering Backstep, so this counts from there.
        if (_phaseTimer >= backstepDuration)
        {
            Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
            return true;
        }

        return false;
    }

    public override void OnInterrupt()
    {
        base.OnInterrupt();

        // Останавливаем импульс.

        Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
        // The phase is left unchanged. The next Combo tick goes straight to Backstep, and
        // OnAttackBegin resets the counter.
        _hitsDelivered = comboHits;
        GameLogger.Enemy($"{gameObject.name} [Cat] атака прервана");
    }
}
