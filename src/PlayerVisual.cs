/*
 * Drives the body animator and the animators of equipped arm and leg visuals, and swaps those
 * visuals when PlayerBody reports a module change. Each frame the walking flag from
 * PlayerController.Instance is copied to every animator, and dodge, attack, pickup and death
 * triggers are fanned out the same way. Death hides the module visuals; TriggerRevive plays the
 * Death state backwards, restores the visuals and then calls its callback. Wait lengths come from
 * a substring match on clip names, with 0.5 seconds as the fallback.
 */
using UnityEngine;

// Аниматоры, видимость модулей зависит от состояния модуля

/// <summary>
/// Управляет анимациями игрока и отображением визуалов модулей.
/// Анимации: IsWalking (bool постоянно), ArmAttack (trigger),
///           Slide (trigger), Attack (trigger), Pickup (trigger), Death (trigger).
/// </summary>
public class PlayerVisual : MonoBehaviour
{
    [Header("Body Animator")]
    [SerializeField] Animator bodyAnimator;

    [Header("Module Slots")]
    [SerializeField] Transform armSlot;   // Рука.Слот визуала
    [SerializeField] Transform legSlot;   // Нога.Слот визуала

    [Header("Default Visuals (без модуля)")]
    [SerializeField] GameObject defaultArm;  // Рука на теле (pivot=рука)
    [SerializeField] GameObject defaultLeg;  // Нога на теле (pivot=нога)

    [Header("Body Sprite")]
    [SerializeField] SpriteRenderer bodyRenderer;
    [SerializeField] Sprite mannequinBodySprite;
    [SerializeField] Sprite catBodySprite;

    PlayerBody playerBody;
    GameObject currentArmVisual;
    GameObject currentLegVisual;
    /// <summary>
    /// Animators on the spawned module visuals; null when no visual is spawned or the prefab has no
    /// Animator.
    /// </summary>
    Animator   currentArmAnimator;
    Animator   currentLegAnimator;

    const string IS_WALKING   = "IsWalking";
    const string TRIGGER_ARM  = "ArmAttack";
    const string TRIGGER_DODGE = "Slide";
    const string TRIGGER_ATTACK = "Attack";
    const string TRIGGER_SLIDE  = "Slide";
    const string TRIGGER_PICKUP = "Pickup";
    const string TRIGGER_DEATH  = "Death";

    void Awake()
    {
        if (bodyAnimator == null)
            bodyAnimator = GetComponent<Animator>();
        // PlayerBody may sit on this object or on a parent, since the visual can live on a child
        // of the player.
        playerBody = GetComponent<PlayerBody>() ?? GetComponentInParent<PlayerBody>();
    }

    void Start()
    {
        // The mannequin sprite is applied only when the renderer starts empty, leaving any
        // assigned sprite in place.
        if (bodyRenderer != null && bodyRenderer.sprite == null)
            ApplyBodySprite("mannequin");
        if (PlayerController.Instance != null)
        {
            // Removing a handler that is not attached does nothing, so this pair leaves exactly
            // one subscription either way.
            PlayerController.Instance.OnDodge -= OnDodge; // мог подписаться ещё в OnEnable
            PlayerController.Instance.OnDodge += OnDodge;
        }
    }

    void OnEnable()
    {
        if (playerBody != null)
        {
            playerBody.OnArmChanged += OnArmChanged;
            playerBody.OnLegChanged += OnLegChanged;
        }
        // If Instance is still null here, the subscription in Start covers it.
        if (PlayerController.Instance != null)
            PlayerController.Instance.OnDodge += OnDodge;
    }

    void OnDisable()
    {
        if (playerBody != null)
        {
            playerBody.OnArmChanged -= OnArmChanged;
            playerBody.OnLegChanged -= OnLegChanged;
        }
        if (PlayerController.Instance != null)
            PlayerController.Instance.OnDodge -= OnDodge;
    }

    void Update()
    {
        // Polled each frame rather than driven by an event, so the animators follow the
        // controller's latest Move result.
        bool walking = PlayerController.Instance != null && PlayerController.Instance.IsRunning();
        bodyAnimator?.SetBool(IS_WALKING, walking);
        // Синхронизируем состояние между всеми аниматорами
        currentArmAnimator?.SetBool(IS_WALKING, walking);
        currentLegAnimator?.SetBool(IS_WALKING, walking);
    }

    // ─── Смена визуала модуля ─────────────────────

    void OnArmChanged(ModuleData module)
    {
        SwapVisual(ref currentArmVisual, ref currentArmAnimator, armSlot, defaultArm, module);
        // Если модуль имеет свой контроллер — переключить компонент аниматора на него
        if (currentArmAnimator != null)
        {
            // A module's own controller replaces whatever controller the spawned prefab carried.
            if (module?.armController != null)
                currentArmAnimator.runtimeAnimatorController = module.armController;
        }

        GameLogger.Module($"[PlayerVisual] Arm → {(module != null ? module.moduleName : "none")}");
    }

    void OnLegChanged(ModuleData module)
    {
        SwapVisual(ref currentLegVisual, ref currentLegAnimator, legSlot, defaultLeg, module);
        if (currentLegAnimator != null)
        {
            if (module?.legController != null)
                currentLegAnimator.runtimeAnimatorController = module.legController;
        }

        GameLogger.Module($"[PlayerVisual] Leg → {(module != null ? module.moduleName : "none")}");
    }

    // ─── Триггеры ────────────────────────────────

    public void TriggerArmAttack()
    {
        // The body receives ArmAttack while both module animators receive Attack, so a leg visual
        // also gets its Attack trigger on an arm strike.
        bodyAnimator?.SetTrigger(TRIGGER_ARM);
        // Модульный аниматор может иметь своё состояние AttackArm/AttackLeg
        currentArmAnimator?.SetTrigger(TRIGGER_ATTACK);
        currentLegAnimator?.SetTrigger(TRIGGER_ATTACK);
    }

    void OnDodge()
    {
        bodyAnimator?.SetTrigger(TRIGGER_SLIDE);
        currentArmAnimator?.SetTrigger(TRIGGER_SLIDE);
        currentLegAnimator?.SetTrigger(TRIGGER_SLIDE);
    }

    public void TriggerPickup()
    {
        bodyAnimator?.SetTrigger(TRIGGER_PICKUP);
        // Модули временно скрыты на время анимации подбора
        StartCoroutine(HideModulesDuring(GetBodyClipLength(TRIGGER_PICKUP)));
    }

    public void TriggerDeath()
    {
        bodyAnimator?.SetTrigger(TRIGGER_DEATH);
        // Модули временно отключены (исчезают до воскрешения)
        SetModuleVisualsActive(false);
    }

    /// <summary>Воскрешение: воспроизводит анимацию смерти в обратном порядке, затем возвращает модули.</summary>
    public void TriggerRevive(System.Action onComplete = null)
    {
        StartCoroutine(PlayDeathReverse(onComplete));
    }

    System.Collections.IEnumerator PlayDeathReverse(System.Action onComplete)
    {
        // The length comes from a clip whose name contains "dead", while the state played is
        // "Death"; without a match the wait is 0.5 seconds.
        float deathLen = GetBodyClipLength("dead");

        // Переходим к концу анимации смерти и воспроизводим в обратном направлении
        bodyAnimator?.Play(TRIGGER_DEATH, 0, 1f);
        // The state is first placed at its end; reverse playback needs the Death state to use the
        // Speed parameter as its speed multiplier.
        bodyAnimator?.SetFloat("Speed", -1f);
        // WaitForSeconds uses scaled time, so this wait stalls while timeScale is zero.
        yield return new WaitForSeconds(deathLen);

        bodyAnimator?.SetFloat("Speed", 1f);
        // Speed is reset before returning to idle so that later states play forwards.
        bodyAnimator?.Play("PlayerIdle", 0, 0f);

        // Возвращаем модули
        SetModuleVisualsActive(true);
        // The callback runs after the modules are visible again; PlayerLives waits on it before
        // resuming enemies.
        onComplete?.Invoke();
    }

    void SetModuleVisualsActive(bool active)
    {
        // Only spawned module visuals are toggled; the default limbs keep their state.
        if (currentArmVisual != null)  currentArmVisual.SetActive(active);
        if (currentLegVisual != null)  currentLegVisual.SetActive(active);
    }

    System.Collections.IEnumerator HideModulesDuring(float duration)
    {
        SetModuleVisualsActive(false);
        // Modules reappear after the body's pickup clip length, or after 0.5 seconds when no clip
        // name contains Pickup.
        yield return new WaitForSeconds(duration);
        SetModuleVisualsActive(true);
    }

    float GetBodyClipLength(string stateName)
    {
        if (bodyAnimator == null || bodyAnimator.runtimeAnimatorController == null)
            return 0.5f;

        // Returns the first clip whose name contains the text, ignoring case, so several matching
        // clips resolve to whichever the controller lists first.
        foreach (var clip in bodyAnimator.runtimeAnimatorController.animationClips)
            if (clip.name.Contains(stateName, System.StringComparison.OrdinalIgnoreCase))
                return clip.length;

        return 0.5f;
    }

    // ─── Тело ────────────────────────────────────

    public void ApplyBodySprite(string species)
    {
        if (bodyRenderer == null) return;
        // Any species other than cat, in any letter case, uses the mannequin sprite.
        var sprite = string.Equals(species, "cat", System.StringComparison.OrdinalIgnoreCase)
            ? catBodySprite
            : mannequinBodySprite;
        // A missing sprite leaves the current one in place; the log line is written either way.
        if (sprite != null) bodyRenderer.sprite = sprite;
        GameLogger.Module($"[PlayerVisual] Body sprite → {species}");
    }

    // ─── Вспомогательные ─────────────────────────

    void SwapVisual(ref GameObject current, ref Animator currentAnim,
                    Transform slot, GameObject defaultVisual, ModuleData module)
    {
        // The old visual is destroyed and both references cleared, so a module without a prefab
        // leaves the slot empty and the animator reference null.
        if (current != null) { Destroy(current); current = null; currentAnim = null; }

        // A visual is spawned only when the module has a prefab and the slot is assigned;
        // otherwise the default limb is shown.
        bool hasModule = module?.visualPrefab != null && slot != null;
        if (hasModule)
        {
            current = Instantiate(module.visualPrefab, slot);
            current.transform.localPosition = module.visualOffset;
            current.transform.localRotation = Quaternion.Euler(module.visualRotation);
            current.transform.localScale    = module.visualScale;
            // Names follow the slot reference: any slot other than armSlot is named LegVisual.
            current.name = slot == armSlot ? "ArmVisual" : "LegVisual";
            currentAnim = current.GetComponent<Animator>();
        }

        // Default visual = fallback когда нет модуля; скрываем когда модуль есть
        if (defaultVisual != null)
            defaultVisual.SetActive(!hasModule);
    }
}
