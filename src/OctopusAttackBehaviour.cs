/*
 * Implements a grab attack that EnemyAI ticks once per physics step through Execute: approach the
 * player, pull them in, hold them while dealing periodic damage, then knock them away. Phase and
 * phaseTimer carry the progress between ticks; phaseTimer grows by the fixed time step and is
 * reset at each phase change. The player's Rigidbody and PlayerController are cached when the
 * attack begins. The controller is switched off during the grab and switched back on by the throw
 * or by OnInterrupt, and only the throw reports the attack finished.
 */
using UnityEngine;

/// <summary>
/// Octopus attack: approach → grab → hold (damage ticks, player drag) → throw.
/// </summary>
public class OctopusAttackBehaviour : EnemyAttackBehaviour
{
    [Header("Approach")]
    [SerializeField] private float approachSpeed = 4f;
    /// <summary>
    /// Horizontal distance to the player at which Approach hands over to Grab.
    /// </summary>
    [SerializeField] private float grabDistance = 1.2f;

    [Header("Grab")]
    [SerializeField] private float grabDuration = 1.5f;
    [SerializeField] private float damagePerTick = 5f;
    /// <summary>
    /// Seconds between damage ticks while holding.
    /// </summary>
    [SerializeField] private float tickInterval = 0.4f;

    [Header("Throw")]
    [SerializeField] private float throwForce = 12f;

    private enum Phase { Approach, Grab, Hold, Throw }

    private Phase phase;
    private float phaseTimer;
    private float nextTickTime;

    private Transform grabbedTarget;
    private Rigidbody grabbedRb;
    private PlayerController grabbedController;

    protected override void OnAttackBegin(Transform target)
    {
        phase = Phase.Approach;
        phaseTimer = 0f;
        // Components are looked up once here; either may be null, and each later use checks for
        // that.
        grabbedTarget = target;
        grabbedRb = target.GetComponent<Rigidbody>();
        grabbedController = target.GetComponent<PlayerController>();

        GameLogger.Enemy($"{gameObject.name} [Octopus] начинает атаку хватку");
    }

    protected override bool TickAttack(Transform target)
    {
        if (target == null)
            return true;

        // Execute is driven from FixedUpdate, so adding the fixed step keeps phase timing in
        // physics time.
        phaseTimer += Time.fixedDeltaTime;

        switch (phase)
        {
            case Phase.Approach:
                return TickApproach(target);

            case Phase.Grab:
                return TickGrab(target);

            case Phase.Hold:
                return TickHold(target);

            case Phase.Throw:
                return TickThrow(target);
        }

        return true;
    }

    private bool TickApproach(Transform target)
    {
        var toTarget = target.position - transform.position;
        toTarget.y = 0f;

        // Height is ignored because toTarget.y was zeroed; only the XZ distance counts.
        if (toTarget.magnitude <= grabDistance)
        {
            phase = Phase.Grab;
            phaseTimer = 0f;
            GameLogger.Enemy($"{gameObject.name} [Octopus] хватает игрока");
            return false;
        }

        var dir = toTarget.normalized;
        Rb.linearVelocity = new Vector3(dir.x * approachSpeed, Rb.linearVelocity.y, dir.z * approachSpeed);
        RotateTowards(dir);
        return false;
    }

    private bool TickGrab(Transform target)
    {
        Rb.linearVelocity = Vector3.zero;

        if (grabbedRb != null)
        {
            var hold = transform.position - grabbedTarget.position;
            hold.y = 0f;
            // For the grab's 0.25 s the player is pulled straight toward the octopus at 6 units
            // per second, about 1.5 units in total.
            grabbedRb.linearVelocity = hold.normalized * 6f;
        }

        if (grabbedController != null)
            grabbedController.enabled = false;

        if (phaseTimer >= 0.25f)
        {
            phase = Phase.Hold;
            phaseTimer = 0f;
            // Setting the next tick to now makes the first damage land on the first Hold step.
            nextTickTime = Time.time;
            GameLogger.Enemy($"{gameObject.name} [Octopus] удерживает игрока");
        }

        return false;
    }

    private bool TickHold(Transform target)
    {
        if (grabbedRb != null)
            grabbedRb.linearVelocity = Vector3.zero;

        // Example with the defaults: ticks at about 0, 0.4, 0.8 and 1.2 s of a 1.5 s hold, so
        // roughly four hits of 5 damage.
        if (Time.time >= nextTickTime)
        {
            DealDamage(target, damagePerTick);
            nextTickTime = Time.time + tickInterval;
        }

        if (phaseTimer >= grabDuration)
        {
            phase = Phase.Throw;
            phaseTimer = 0f;
            GameLogger.Enemy($"{gameObject.name} [Octopus] бросает игрока");
        }

        return false;
    }

    private bool TickThrow(Transform target)
    {
        if (grabbedController != null)
            grabbedController.enabled = true;

        if (grabbedRb != null)
        {
            // The impulse points from the octopus to the player, pushing them away from it.
            var dir = (target.position - transform.position).normalized;
            dir.y = 0f;
            grabbedRb.AddForce(dir * throwForce, ForceMode.Impulse);
        }

        // The throw takes a single step and ends the attack.
        return true;
    }

    public override void OnInterrupt()
    {
        base.OnInterrupt();

        // Re-enabling here gives the player back control when the octopus is stunned, knocked down
        // or killed mid-grab.
        if (grabbedController != null)
            grabbedController.enabled = true;

        GameLogger.Enemy($"{gameObject.name} [Octopus] атака прервана");
    }
}
