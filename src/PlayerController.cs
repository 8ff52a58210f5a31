/*
 * Moves the player on the XZ plane from the Move action and starts dodges from the Sprint action.
 * Input is read in Update and applied as velocity in FixedUpdate, scaled by the leg module's
 * passive speed bonus. A dodge sets a timed isDodging flag that suspends Move, asks PlayerCombat
 * for the leg attack and impulse, and raises OnDodge; Instance is set in Awake so other components
 * can reach it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// ВРЕМЕННО: без Animator — базовая версия через Rigidbody movement

/// <summary>
/// Движение и уклонение. Скорость зависит от модуля ноги.
/// Геймплей в плоскости XZ (сверху), фиксация Y.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlayerController : MonoBehaviour
{
    public static PlayerController Instance;

    [Header("Movement")]
    [SerializeField] float moveSpeed  = 6f;

    [Header("Dodge")]
    [SerializeField] float dodgeCooldown = 1f;
    [SerializeField] float dodgeDuration  = 0.2f;

    /// <summary>
    /// Starts at -10 so the first dodge is allowed from the first frame for any cooldown of ten
    /// seconds or less.
    /// </summary>
    float lastDodgeTime = -10f;

    Rigidbody rb;
    InputSystem_Actions inputActions;
    PlayerBody playerBody;
    PlayerCombat playerCombat;

    Vector2 moveInput;
    bool    isDodging;
    float   dodgeEndTime;


    public event System.Action OnDodge;

    // ─────────────────────────────────────────────
    

    bool IsWalking;
    void Awake()
    {
        Instance = this;
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
        // Физика сверху — фиксируем позицию Y и вращение
        rb.constraints = RigidbodyConstraints.FreezePositionY
                       | RigidbodyConstraints.FreezeRotationX
                       | RigidbodyConstraints.FreezeRotationY
                       | RigidbodyConstraints.FreezeRotationZ;

        inputActions = new InputSystem_Actions();
        playerBody = GetComponent<PlayerBody>();
        playerCombat   = GetComponent<PlayerCombat>();
    }

    void OnEnable()
    {
        inputActions.Player.Enable();
        inputActions.Player.Sprint.started += OnDodgeInput;
       
    }

    void OnDisable()
    {
        inputActions.Player.Sprint.started -= OnDodgeInput;
       
        inputActions.Player.Disable();
    }

    void Update()
    {
        // Read every frame; Move uses it in the next physics step and OnDodgeInput uses it for the
        // dodge direction.
        moveInput = inputActions.Player.Move.ReadValue<Vector2>();

        if (isDodging && Time.time >= dodgeEndTime)
            isDodging = false;
    }

    void FixedUpdate()
    {
        // While dodging, velocity is not overwritten, so the dodge impulse carries the body until
        // dodgeEndTime.
        if (!isDodging) Move();
    }


    void Move()
    {
        Vector3 dir = new Vector3(moveInput.x, 0f, moveInput.y);
        if (dir.sqrMagnitude > 0.01f)
        {
            IsWalking = true;
            float speedMod = playerBody != null && playerBody.equippedLeg != null
                ? playerBody.equippedLeg.passiveSpeedBonus
                : 0f;
            // A bonus of 0.5 gives 6 × 1.5 = 9 units per second; without a leg module the bonus is
            // 0.
            float speed = moveSpeed * (1f + speedMod);
            rb.linearVelocity = new Vector3(dir.normalized.x * speed,
                                     rb.linearVelocity.y,
                                     dir.normalized.z * speed);
            RotateTowards(moveInput);
        }
        else
        {
            IsWalking = false;
            rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
            
        }
    }
    

     void OnDodgeInput(InputAction.CallbackContext ctx)
    {
        if (Time.timeScale == 0f) return; // пауза или Game Over
        if (Time.time - lastDodgeTime < dodgeCooldown) return;

        lastDodgeTime  = Time.time;
        isDodging      = true;
        dodgeEndTime   = Time.time + dodgeDuration;

        Vector3 dir = moveInput.sqrMagnitude > 0.01f
            ? new Vector3(moveInput.x, 0f, moveInput.y).normalized
            : transform.forward;

        // Horizontal velocity is cleared first so the dodge impulse is not added on top of the
        // running speed.
        rb.linearVelocity = new Vector3(0, rb.linearVelocity.y, 0);

        playerCombat?.PerformLegDodge(dir);
        
        OnDodge?.Invoke();
    }
    
    

    void RotateTowards(Vector3 dir)
    {
        // Анимация: перевернуть вдоль X при движении влево
        if (Mathf.Abs(dir.x) < 0.1f) return;
        // Facing only flips between 0 and 180 degrees around Y; a small horizontal input keeps the
        // previous facing.
        float yRot = dir.x > 0 ? 0f : 180f;
        transform.rotation = Quaternion.Euler(0f, yRot, 0f);
    }


    // Используется PlayerVisual
    public bool IsRunning() => IsWalking;
}
