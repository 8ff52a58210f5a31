/*
 * Runs one enemy as a state machine: Update decides the state and FixedUpdate moves the body, and
 * the two share the state field. Each Update first counts down the stun, knockdown and get-up
 * timers, then refreshes the target and joins the shared coordinator's attack queue. It then picks
 * Idle, Attack, Orbit or Chase from the distance to a standing point beside the player. Attacks go
 * to an EnemyAttackBehaviour component, ticked from FixedUpdate until it reports completion;
 * leaving Attack or being hit interrupts it and gives up the queue place. Init must supply the
 * data, and until it does Update does nothing.
 */
using System;
using UnityEngine;

/// <summary>
/// Per-enemy AI.
/// Defers the actual attack (lunge / dash / jump / ...) to a pluggable
/// <see cref="EnemyAttackBehaviour"/> component while keeping a single shared
/// coordination layer (slots, attacker queue, stun, knockdown, death).
/// </summary>
[RequireComponent(typeof(Rigidbody), typeof(Health))]
public class EnemyAI : MonoBehaviour
{
    [SerializeField] private EnemyData data;
    /// <summary>
    /// Durations in seconds for the reactions chosen in HandleDamaged; getUp is the extra time
    /// spent in GetUp after the knockdown timer runs out.
    /// </summary>
    [SerializeField] private float stun = 0.4f;
    [SerializeField] private float knockdown = 1.0f;
    [SerializeField] private float getUp = 1.0f;
    /// <summary>
    /// Only colliders on these layers are found by FindTarget's overlap sphere and can become a
    /// target.
    /// </summary>
    [SerializeField] private LayerMask playerLayer;

    [Header("Patrol")]
    [SerializeField] private float patrolRadius = 4f;
    /// <summary>
    /// Distance in the XZ plane at which a patrol point counts as reached; Patrol compares it
    /// squared against the squared offset.
    /// </summary>
    [SerializeField] private float patrolPointTolerance = 0.2f;

    [Header("Orbit")]
    [SerializeField] private float orbitSpeed = 1.5f;
    /// <summary>
    /// Seconds between random re-rolls of orbitDirection.
    /// </summary>
    [SerializeField] private float orbitChangeInterval = 1.2f;
    /// <summary>
    /// Sign of the orbit, +1 or -1, multiplied onto the perpendicular in Orbit to choose which way
    /// round the player the enemy circles.
    /// </summary>
    private float orbitDirection = 1f;

    private Rigidbody rb;
    private Collider col;

    private Health health;

    private Transform target;

    /// <summary>
    /// Counts down to the next FindTarget and is reset to 0.3 s after each search, so the overlap
    /// query runs at most about three times a second.
    /// </summary>
    private float _targetSearchTimer;
    private float stunTimer;
    private float knockdownTimer;
    private float getUpTimer;

    // Attack behaviour (pluggable: Default / Octopus / RoboDog / ...)
    private EnemyAttackBehaviour attackBehaviour;

    // ---- Public access ----
    public EnemyData Data => data;

    public event Action<EnemyAI> OnDied;

    private enum State { Idle, Patrol, Chase, Orbit, Attack, Stunned, Knockdown, GetUp, Dead }

    private State state;

    /// <summary>
    /// Captured in Start and used as the patrol centre when no zone borders have been set.
    /// </summary>
    private Vector3 spawnPoint;
    private Transform leftBorder;
    private Transform rightBorder;
    private Vector3 patrolTarget;
    /// <summary>
    /// Time.time at which Orbit may next re-roll orbitDirection.
    /// </summary>
    private float nextOrbitChange;

    // =====================================================
    // UNITY
    // =====================================================
    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
        // Rotation is frozen on every axis and the Y position is frozen too, so all movement code
        // steers only in the XZ plane.
        rb.constraints =   RigidbodyConstraints.FreezeRotationX
                           | RigidbodyConstraints.FreezeRotationY
                           | RigidbodyConstraints.FreezeRotationZ
                           | RigidbodyConstraints.FreezePositionY;

        col = GetComponent<Collider>();
        health = GetComponent<Health>();

        // Attack behaviour — an EnemyAI without one falls back to DefaultAttackBehaviour
        attackBehaviour = GetComponent<EnemyAttackBehaviour>();
        // The fallback is added at runtime, so Init and AttackTarget always have a behaviour to
        // call.
        if (attackBehaviour == null)
            attackBehaviour = gameObject.AddComponent<DefaultAttackBehaviour>();
    }

    private void Start()
    {
        spawnPoint = transform.position;

        // The handlers are removed again in OnDestroy, so a destroyed enemy stops receiving Health
        // events.
        health.OnDeath += HandleDeath;
        health.OnDamaged += HandleDamaged;
    }

    private void OnDestroy()
    {
        health.OnDeath -= HandleDeath;
        health.OnDamaged -= HandleDamaged;
    }

    private void Update()
    {
        if (state == State.Dead)
            return;
        // Ranges and speeds all come from EnemyData, so nothing runs until Init supplies it.
        if (data == null) return;

        // =====================
        // COORDINATOR PAUSE
        // =====================
        if (EnemyCoordinator.Instance != null && EnemyCoordinator.Instance.IsPaused)
            return;
        // -------- станы --------
        if (state == State.Stunned)
        {
            // Each reaction state holds the enemy by returning early; when its timer runs out it
            // switches state and returns once more, so the new state is acted on from the next
            // frame.
            if (stunTimer > 0f)
            {
                stunTimer -= Time.deltaTime;
                return;
            }
            else
            {
                state = State.Chase;
                return;
            }
        }
        // Knockdown hands over to GetUp, whose timer ApplyKnockdown already set.
        if (state == State.Knockdown)
        {
            if (knockdownTimer > 0f)
            {
                knockdownTimer -= Time.deltaTime;
                return;
            }
            else
            {
                state = State.GetUp;
                return;
            }
        }
        if (state == State.GetUp)
        {
            if (getUpTimer > 0f)
            {
                getUpTimer -= Time.deltaTime;
                return;
            }
            else
            {
                // The collider switched off in ApplyKnockdown comes back only once the get-up has
                // finished.
                col.enabled = true;
                state = State.Chase;
                return;
            }
        }
        // -------- поиск цели --------
        _targetSearchTimer -= Time.deltaTime;
        if (_targetSearchTimer <= 0f)
        {
            FindTarget();
            _targetSearchTimer = 0.3f;
        }
        if (target == null)
        {
            // A new patrol point is picked only on entering Patrol, so an enemy already patrolling
            // keeps walking to its current point.
            if (state != State.Patrol)
                SetNewPatrolPoint();
            state = State.Patrol;
            return;
        }
        // This repeats every frame while a target exists; the coordinator ignores duplicates, so
        // it only re-queues the enemy at the back after it has released its place.
        EnemyCoordinator.Instance.RegisterAttacker(this);
        var point = GetIdlePoint(target);
        // Distance is taken to the standing point beside the player, not to the player. Example:
        // idleDistance 2, player at x 10 and enemy at x 5 give a point at x 8, with z kept within
        // 1.5 of the player.
        float dist = Vector3.Distance(transform.position, point);
        State lastState = state;
        // The branches run in order every frame, even during an attack, so an attack in progress
        // is dropped once the global delay or the queue-head check fails. Outside detection range
        // the target is cleared and the enemy idles. With idleDistance 2 it orbits within 2.4 of
        // the standing point.
        if (dist > data.detectionRange)
        {
            target = null;
            state = State.Idle;
        }
        else
        if (EnemyCoordinator.Instance.CanStartAttack() &&
                 EnemyCoordinator.Instance.TryBecomeAttacker(this))
        {
            state = State.Attack;
        }
        else
        if (dist < data.idleDistance * 1.2f)
        {
            state = State.Orbit;
        }
        else
        {
            state = State.Chase;
        }
        if (state != lastState)
        {
            // Moving from Attack to any other decided state cancels the behaviour's sequence and
            // removes the enemy from the queue so the next in line can attack.
            if (lastState == State.Attack && state != State.Attack)
            {
                if (attackBehaviour != null)
                    attackBehaviour.OnInterrupt();
                EnemyCoordinator.Instance.ReleaseAttack(this);
            }
            GameLogger.Enemy($"{gameObject.name}: {lastState} → {state}");
        }
    }

    private void FixedUpdate()
    {
        if (EnemyCoordinator.Instance != null &&
            EnemyCoordinator.Instance.IsPaused)
            return;
        // Stunned, Knockdown and Dead have no case, so the velocity zeroed when they began is left
        // as it is.
        switch (state)
        {
            case State.Chase:
                ChaseTarget();
                break;
            case State.Attack:
                AttackTarget();
                break;
            case State.Patrol:
                Patrol();
                break;
            case State.Orbit:
                Orbit();
                break;
            case State.GetUp:
            case State.Idle:
                // Only horizontal velocity is cleared; Y is kept.
                rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
                break;
        }
    }

    public void SetZoneBorders(Transform left, Transform right)
    {
        leftBorder = left;
        rightBorder = right;
    }
    private void SetNewPatrolPoint()
    {
        // Если границы зоны не назначены — фолбэк на старое поведение из радиуса.
        if (leftBorder == null || rightBorder == null)
        {
            // Without both borders the point is random within patrolRadius of the spawn point.
            Vector2 rnd = UnityEngine.Random.insideUnitCircle * patrolRadius;
            patrolTarget = spawnPoint + new Vector3(rnd.x, 0f, rnd.y);
            return;
        }
        // Случайная точка строго между левой и правой границей зоны
        // по X; Y берём текущий, Z — между z границ (с возможной толщиной зоны по глубине).
        float minX = Mathf.Min(leftBorder.position.x, rightBorder.position.x);
        // Min and Max make the order of the two borders irrelevant. Example: borders at x 5 and x
        // -5 give X in [-5, 5]; borders at equal depth pin Z to that depth.
        float maxX = Mathf.Max(leftBorder.position.x, rightBorder.position.x);
        float minZ = Mathf.Min(leftBorder.position.z, rightBorder.position.z);
        float maxZ = Mathf.Max(leftBorder.position.z, rightBorder.position.z);

        float newX = UnityEngine.Random.Range(minX, maxX);
        float newZ = UnityEngine.Random.Range(minZ, maxZ);

        patrolTarget = new Vector3(newX, transform.position.y, newZ);
    }

    private void Patrol()
    {
        Vector3 toPatrol = patrolTarget - transform.position;
        toPatrol.y = 0f;

        // Reaching the point only picks the next one; no velocity is set this step, so the last
        // one carries over.
        if (toPatrol.sqrMagnitude < patrolPointTolerance * patrolPointTolerance)
        {
            SetNewPatrolPoint();
            return;
        }

        Vector3 dir = toPatrol.normalized;
        rb.linearVelocity = new Vector3(
            dir.x * data.moveSpeed,
            rb.linearVelocity.y,
            dir.z * data.moveSpeed
        );
        RotateTowards(dir);
    }

    private void Orbit()
    {
        if (Time.time >= nextOrbitChange)
        {
            orbitDirection = UnityEngine.Random.value > 0.5f ? 1f : -1f;
            nextOrbitChange = Time.time + orbitChangeInterval;
        }

        Vector3 toTarget = target.position - transform.position;
        toTarget.y = 0f;

        // (-z, 0, x) is toTarget turned a quarter turn in the XZ plane, so moving along it circles
        // the player. Example: toTarget (1, 0, 0) gives (0, 0, 1).
        Vector3 perpendicular = new Vector3(-toTarget.z, 0f, toTarget.x).normalized;
        Vector3 orbitDir = perpendicular * orbitDirection;

        // The whole velocity is replaced, so orbit speed comes from orbitSpeed and not from
        // data.moveSpeed.
        rb.linearVelocity = orbitDir * orbitSpeed;
        RotateTowards(toTarget);
    }

    private void FindTarget()
    {
        // An active current target is kept without searching, so the enemy stays on one player
        // while that player exists.
        if (target != null &&
            target.gameObject.activeInHierarchy)
            return;

        var colliders = Physics.OverlapSphere(transform.position, data.detectionRange, playerLayer);

        float closestDist = float.MaxValue;
        // Cleared before the scan so an empty result leaves no target and Update sends the enemy
        // to patrol.
        target = null;
        foreach (var c in colliders)
        {
            // Candidates are ranked by distance to their standing point, the same measure Update
            // uses.
            float d = Vector3.Distance(transform.position, GetIdlePoint(c.transform));
            if (d < closestDist)
            {
                closestDist = d;
                target = c.transform;
            }
        }
    }

    private Vector3 GetIdlePoint(Transform tf)
    {
        var playerPos = tf.position;
        // The standing point lies on the enemy's own side of the player, so the enemy does not
        // need to cross the player to reach it.
        float side = transform.position.x < playerPos.x ? -1f : 1f;
        float distance = side * data.idleDistance;

        // The enemy's depth relative to the player is kept but limited to 1.5 units either way.
        float zOffset = Mathf.Clamp(transform.position.z - playerPos.z, -1.5f, 1.5f);

        return new Vector3(playerPos.x + distance, transform.position.y, playerPos.z + zOffset);
    }

    private void ChaseTarget()
    {
        // The coordinator's slot offset is added on Z so several chasers line up at different
        // depths beside the player rather than on one spot.
        float stackOffset = EnemyCoordinator.Instance.GetVerticalOffsetFor(this);
        Vector3 desiredPoint = target.position + new Vector3(transform.position.x < target.position.x ? -data.idleDistance : data.idleDistance,
            0f,
            stackOffset);
        Vector3 dir = (desiredPoint - transform.position);
        dir.y = 0;

        // 0.04 is 0.2 squared, so within 0.2 units of the point the enemy stops instead of
        // overshooting back and forth.
        if (dir.sqrMagnitude < 0.04f)
        {
            rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
            return;
        }
        var normalizedDir = dir.normalized;

        rb.linearVelocity = new Vector3(
            normalizedDir.x * data.moveSpeed,
            rb.linearVelocity.y,
            normalizedDir.z * data.moveSpeed
        );
        RotateTowards(normalizedDir);
    }

    private void AttackTarget()
    {
        if (target == null)
            return;

        // Called every physics step; Execute returns true only once the behaviour's sequence is
        // complete.
        bool attackFinished = attackBehaviour.Execute(target);
        if (attackFinished)
        {
            // The global delay is stamped when an attack ends, so CanStartAttack counts
            // GlobalAttackDelay from the end of the last finished attack of any enemy.
            EnemyCoordinator.Instance.NotifyAttackStarted();
            // Leaving the queue here lets the next enemy attack; this one rejoins at the back on
            // its next Update.
            EnemyCoordinator.Instance.ReleaseAttack(this);
            state = State.Chase;
        }
    }

    private void RotateTowards(Vector3 dir)
    {
        // Facing flips only between +X (0 degrees) and -X (180 degrees); moves that are mostly in
        // depth, with |x| below 0.1, keep the current facing.
        if (Mathf.Abs(dir.x) < 0.1f) return;
        float y = dir.x > 0 ? 0f : 180f;
        transform.rotation = Quaternion.Euler(0f, y, 0f);
    }

    public void ApplyStun(float duration)
    {
        // Once dead, stuns are ignored. A new stun replaces the remaining time rather than adding
        // to it.
        if (state == State.Dead) return;

        stunTimer = duration;
        state = State.Stunned;
        rb.linearVelocity = Vector3.zero;

        // Giving up the queue place lets another enemy attack during the stun; this one registers
        // again once it is back to deciding states.
        EnemyCoordinator.Instance.ReleaseAttack(this);

        // Interrupt the active attack (e.g. cancel octopus grab)
        if (attackBehaviour != null)
            attackBehaviour.OnInterrupt();
    }

    private void HandleDamaged(DamageType type)
    {
        // Damage types without a case cause no reaction.
        switch (type)
        {
            case DamageType.SWORD:
                ApplyStun(stun);
                break;
            case DamageType.LEG:
                ApplyKnockdown(knockdown,getUp);
                break;
            case DamageType.OCTOPUS:
                // The base stun is scaled by the octopus multiplier; for example a multiplier of 2
                // turns 0.4 s into 0.8 s.
                ApplyStun(stun * OctopusArmAttack.Instance.StunMultiplier);
                break;
        }
    }

    private void ApplyKnockdown(float knockDuration, float getUpDuration)
    {
        if (state == State.Dead) return;

        // Both timers are set now, but the get-up time only starts counting once the knockdown
        // timer runs out; with the defaults that is 1 + 1 = 2 s before chasing again.
        knockdownTimer = knockDuration;
        state = State.Knockdown;
        getUpTimer = getUpDuration;

        rb.linearVelocity = Vector3.zero;
        EnemyCoordinator.Instance.ReleaseAttack(this);
        if (attackBehaviour != null)
            attackBehaviour.OnInterrupt();
        // The collider stays off through Knockdown and GetUp; Update turns it back on at the end
        // of GetUp.
        col.enabled = false;
    }

    private void HandleDeath()
    {
        // Dead is set first so Update returns early and later stun or knockdown calls do nothing.
        state = State.Dead;

        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        // Kinematic keeps physics from moving the body during the 7 s before Destroy.
        rb.isKinematic = true;
        if (attackBehaviour != null)
            attackBehaviour.OnInterrupt();
        col.enabled = false;
        // Listeners hear of the death before the coordinator's queue place and slot are released.
        OnDied?.Invoke(this);

        EnemyCoordinator.Instance.ReleaseAttack(this);
        EnemyCoordinator.Instance.ReleaseSlot(this);

        Destroy(gameObject, 7f);
    }

    private void OnDrawGizmosSelected()
    {
        if (data == null) return;

        Gizmos.color = Color.yellow;
        // Yellow shows detection range and red the data's attack range, drawn only while the
        // object is selected in the editor.
        Gizmos.DrawWireSphere(transform.position, data.detectionRange);

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, data.attackRange);
    }

    // ---- Wave lifecycle ----
    public void Init(EnemyData enemyData)
    {
        // Must run after Awake, because the behaviour initialised here is found or added there.
        data = enemyData;

        // Provide required references to the attack behaviour before it runs
        attackBehaviour.Initialize(this, rb, data);
    }
}
