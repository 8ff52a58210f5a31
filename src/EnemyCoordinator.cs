/*
 * A single shared coordinator that enemies consult every frame. It holds a pause flag, a set of
 * depth slots that spread chasing enemies apart, and a FIFO queue with a global cooldown so that
 * only one enemy at a time may start attacking. Enemies claim slots and queue places on demand and
 * hand them back when they finish, are stunned, knocked down or die. Slots are also freed at
 * random each frame, so chasers keep changing position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyCoordinator : MonoBehaviour
{
    public static EnemyCoordinator Instance;
    /// <summary>
    /// Checked by each EnemyAI in Update and FixedUpdate; while set they skip their turn entirely.
    /// </summary>
    public bool IsPaused { get; private set; }

    public void PauseAll()
    {
        IsPaused = true;
    }

    public void ResumeAll()
    {
        IsPaused = false;
    }
    private void Awake()
    {
        // A second coordinator destroys its whole GameObject, leaving the first as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    // =====================
    // SLOT DATA
    // =====================
    private class Slot
    {
        public EnemyAI occupant;
        /// <summary>
        /// Applied on the Z axis by EnemyAI.ChaseTarget.
        /// </summary>
        public float verticalOffset;
    }

    private readonly LinkedList<EnemyAI> attackQueue =
    new LinkedList<EnemyAI>();
    [SerializeField]
    public float GlobalAttackDelay = 0.4f;

    /// <summary>
    /// Starting far in the past lets the first attack begin immediately.
    /// </summary>
    private float _lastGlobalAttackTime = -999f;

    // матрица вертикального пространства
    private Slot[] slots =
    {
        new Slot{verticalOffset = -1.0f},
        new Slot{verticalOffset = -0.75f},
        new Slot{verticalOffset = -0.5f},
        new Slot{verticalOffset = 0.0f},
        new Slot{verticalOffset = +0.5f},
        new Slot{verticalOffset = +0.75f},
        new Slot{verticalOffset = +1.0f},
        new Slot{verticalOffset = +1.25f}
    };

    // =====================
    // KEEP SLOT
    // =====================
    private void Update()
    {
        ShuffleSlots();
    }

    // =====================
    // ASSIGN SLOT
    // =====================
    public float GetVerticalOffsetFor(EnemyAI enemy)
    {
        // An enemy that already holds a slot keeps the same offset.
        foreach (var slot in slots)
        {
            if (slot.occupant == enemy)
                return slot.verticalOffset;
        }

        foreach (var slot in slots)
        {
            if (slot.occupant == null)
            {
                slot.occupant = enemy;
                return slot.verticalOffset;
            }
        }

        // With all eight slots taken the caller gets the last offset jittered by up to 0.3 and
        // claims nothing, so each call may return a different value.
        return slots[slots.Length - 1].verticalOffset
               + UnityEngine.Random.Range(-0.3f, 0.3f);
    }

    // =====================
    // RELEASE
    // =====================
    public void ReleaseSlot(EnemyAI enemy)
    {
        foreach (var slot in slots)
        {
            if (slot.occupant == enemy)
                slot.occupant = null;
        }
    }

    // =====================
    // RANDOM ROTATION
    // =====================
    public void ShuffleSlots()
    {
        foreach (var slot in slots)
        {
            // Each slot is freed with a 2% chance per frame, so an occupied slot lasts about 50
            // frames on average; its enemy then takes the first free slot on its next query.
            if (UnityEngine.Random.value < 0.02f)
                slot.occupant = null;
        }
    }

    // =====================
    // FIFO
    // =====================
    public void RegisterAttacker(EnemyAI enemy)
    {
        // Contains keeps each enemy in the queue at most once.
        if (!attackQueue.Contains(enemy))
            attackQueue.AddLast(enemy);
    }

    public bool TryBecomeAttacker(EnemyAI enemy)
    {
        if (attackQueue.First == null)
            return false;

        // Only the queue head may attack; an empty queue refuses everyone.
        return attackQueue.First.Value == enemy;
    }

    public void ReleaseAttack(EnemyAI enemy)
    {
        // Removing an enemy that is not queued does nothing.
        attackQueue.Remove(enemy);
    }
    public bool CanStartAttack()
    {
        // Example: the last attack ended at 10.0 s with a 0.4 s delay, so the next may start from
        // 10.4 s.
        return Time.time >= _lastGlobalAttackTime + GlobalAttackDelay;
    }

    public void NotifyAttackStarted()
    {
        _lastGlobalAttackTime = Time.time;
    }
}
