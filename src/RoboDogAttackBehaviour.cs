/*
 * Implements a pounce that EnemyAI ticks once per physics step: a short dash toward the player, a
 * scripted jump arc that sets the transform directly, then a single bite. Phase and phaseTimer
 * carry the progress between ticks, and phaseTimer is reset at each change. SampleGroundY finds
 * the ground height, falling back to the Y recorded in Awake. That height sets the jump's start
 * and landing and is applied again when the attack is interrupted. A dash that falls short ends
 * the attack early, and the bite ends it whether or not it connects.
 */
using UnityEngine;

/// <summary>
/// RoboDog attack: Dash → Jump (ground-clamped arc) → Bite.
///
/// Ground height is sampled by raycast when the jump starts and when the
/// attack is interrupted, so the dog stays on the terrain surface.
/// </summary>
public class RoboDogAttackBehaviour : EnemyAttackBehaviour
{
    [Header("Dash")]
    [SerializeField] private float dashSpeed = 14f;
    [SerializeField] private float dashDuration = 0.25f;
    /// <summary>
    /// Horizontal distance to the player at which the dash turns into a jump.
    /// </summary>
    [SerializeField] private float dashStopDistance = 1.6f;

    [Header("Jump")]
    [SerializeField] private float jumpHeight = 1.2f;
    /// <summary>
    /// jumpHeight is the arc's peak above the start ground; jumpDuration is the time taken to cover
    /// the arc.
    /// </summary>
    [SerializeField] private float jumpDuration = 0.35f;

    [Header("Bite")]
    [SerializeField] private float biteDamageMultiplier = 1.4f;
    [SerializeField] private float biteRange = 1.2f;

    [Header("Ground sampling")]
    [SerializeField] private LayerMask groundMask = ~0;
    [SerializeField] private float groundSampleDistance = 10f;

    private enum Phase { Dash, Jump, Bite }

    private Phase phase;
    private float phaseTimer;
    private Vector3 jumpStartPos;
    private Vector3 jumpTargetPos;
    private float fallbackGroundY;

    protected void Awake()
    {
        // Recorded before any attack as the height used when the ground ray hits nothing.
        fallbackGroundY = transform.position.y;
    }

    protected override void OnAttackBegin(Transform target)
    {
        phase = Phase.Dash;
        phaseTimer = 0f;
        Rb.linearVelocity = Vector3.zero;
        Rb.angularVelocity = Vector3.zero;
        GameLogger.Enemy($"{gameObject.name} [RoboDog] начинает рывок");
    }

    protected override bool TickAttack(Transform target)
    {
        if (target == null) return true;
        phaseTimer += Time.fixedDeltaTime;

        switch (phase)
        {
            case Phase.Dash:
                return TickDash(target);
            case Phase.Jump:
                return TickJump(target);
            case Phase.Bite:
                return TickBite(target);
        }
        return true;
    }

    private bool TickDash(Transform target)
    {
        var toTarget = target.position - transform.position;
        toTarget.y = 0f;
            
        var dir = toTarget.normalized;
        Rb.linearVelocity = new Vector3(dir.x * dashSpeed, Rb.linearVelocity.y, dir.z * dashSpeed);
        RotateTowards(dir);

        // Example with the defaults: 14 units per second for at most 0.25 s covers about 3.5
        // units, so the dash ends within 1.6 units only if the player starts within roughly 5.1
        // units.
        bool reached = toTarget.magnitude <= dashStopDistance;
        bool timedOut = phaseTimer >= dashDuration;

        // reached is checked before timedOut, so a dash that arrives on its last step still jumps.
        if (reached)
        {
            Rb.linearVelocity = Vector3.zero;
            StartJump(target);
            return false;
        }

        if (timedOut)
        {
            Rb.linearVelocity = Vector3.zero;
            GameLogger.Enemy($"{gameObject.name} [RoboDog] рывок не достиг цели — отмена");
            // Returning true ends the whole attack, so EnemyAI releases the queue place and goes
            // back to chasing.
            return true;
        }

        return false;
    }

    private void StartJump(Transform target)
    {
        phase = Phase.Jump;
        phaseTimer = 0f;

        float groundYHere = SampleGroundY(transform.position);
        jumpStartPos = new Vector3(transform.position.x, groundYHere, transform.position.z);

        var tPos = target.position;
        // The landing point reuses the start ground height, so the arc starts and ends at the same
        // Y.
        float groundYTarget = groundYHere; // assume flat trajectory between points
        // The landing XZ is the player's position at take-off; the jump does not follow a player
        // who moves.
        jumpTargetPos = new Vector3(tPos.x, groundYTarget, tPos.z);

        // Snapping to the ground first makes the arc start from floor level.
        transform.position = new Vector3(transform.position.x, groundYHere, transform.position.z);
        Rb.linearVelocity = Vector3.zero;
        Rb.angularVelocity = Vector3.zero;

        GameLogger.Enemy($"{gameObject.name} [RoboDog] прыжок на игрока (groundY={groundYHere:F2})");
    }

    private bool TickJump(Transform target)
    {
        // Clamp01 holds t at 1 once jumpDuration has passed.
        float t = Mathf.Clamp01(phaseTimer / jumpDuration);
        var pos = Vector3.Lerp(jumpStartPos, jumpTargetPos, t);
        // The sine adds 0 at both ends and jumpHeight at the middle; t 0.5 gives +1.2 with the
        // defaults.
        pos.y += Mathf.Sin(t * Mathf.PI) * jumpHeight;
        transform.position = pos;

        if (t >= 1f)
        {
            // Land on floor — do NOT follow target Y.
            float landingY = jumpStartPos.y;
            transform.position = new Vector3(transform.position.x, landingY, transform.position.z);
            Rb.linearVelocity = Vector3.zero;
            Rb.angularVelocity = Vector3.zero;

            phase = Phase.Bite;
            phaseTimer = 0f;
            GameLogger.Enemy($"{gameObject.name} [RoboDog] приземлился и готов к укусу");
        }
        // The jump itself never finishes the attack; the Bite phase does.
        return false;
    }

    private bool TickBite(Transform target)
    {
        Rb.linearVelocity = Vector3.zero;

        var toTarget = target.position - transform.position;
        toTarget.y = 0f;
        // Measured in XZ from the landing point to the player's current position, so a player who
        // moved during the jump can avoid it. Example: attackDamage 10 gives 14 damage with the
        // 1.4 multiplier.
        if (toTarget.magnitude <= biteRange)
            DealDamage(target, Data.attackDamage * biteDamageMultiplier);

        // The bite lasts one step and ends the attack whether it hit or not.
        return true;
    }

    public override void OnInterrupt()
    {
        base.OnInterrupt();
        Rb.linearVelocity = Vector3.zero;
        Rb.angularVelocity = Vector3.zero;

        // Snapping back to the ground removes any height left by a jump cut short.
        float groundYHere = SampleGroundY(transform.position);
        transform.position = new Vector3(transform.position.x, groundYHere, transform.position.z);

        GameLogger.Enemy($"{gameObject.name} [RoboDog] атака прервана, Y восстановлен");
    }

    /// <summary>
    /// Raycasts from above to find the ground Y at given XZ.
    /// Uses groundMask + groundSampleDistance.
    /// </summary>
    private float SampleGroundY(Vector3 fromPosition)
    {
        // The ray starts 0.5 above the point and its length adds that 0.5, so it reaches
        // groundSampleDistance below the point; trigger colliders are ignored.
        if (Physics.Raycast(
                fromPosition + Vector3.up * 0.5f,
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
