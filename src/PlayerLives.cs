using UnityEngine;

// 3 жизни, при нулевом HP — воскрешение с полным HP

/// <summary>
/// Управляет 3 жизнями игрока.
/// При HP ≤ 0: остались жизни → воскрешение с полным HP.
///             жизней нет     → Game Over.
/// </summary>
[RequireComponent(typeof(Health))]
public class PlayerLives : MonoBehaviour
{
    [SerializeField] float deathPauseDuration = 1.5f;

    Health         health;
    PlayerVisual   playerVisual;
    PlayerController playerController;

    // ─────────────────────────────────────────────

    void Awake()
    {
        health = GetComponent<Health>();
        // PlayerVisual на дочернем объекте Visual
        playerVisual = GetComponentInChildren<PlayerVisual>();
        playerController = GetComponent<PlayerController>();
    }

    void Start()
    {
        health.OnDeath += HandlePlayerDeath;
        G.gameState.OnGameOver += HandleGameOver;
    }

    void OnDestroy()
    {
        health.OnDeath -= HandlePlayerDeath;
        G.gameState.OnGameOver -= HandleGameOver;
    }

    // ─────────────────────────────────────────────

    void HandlePlayerDeath()
    {
        // The life is taken first, so IsGameOver already reflects this death.
        G.gameState.LoseLife();

        if (!G.gameState.IsGameOver)
        {
            // Воскрешение: сначала анимация смерти, затем воскрешение
            StartCoroutine(DeathAndReviveSequence());
        }
        else
        {
            // Показываем анимацию смерти перед Game Over
            playerVisual?.TriggerDeath();
            // No revive follows on game over, so the controller stays disabled.
            if (playerController != null) playerController.enabled = false;
        }
    }

    System.Collections.IEnumerator DeathAndReviveSequence()
    {
        // Disabling the controller runs its OnDisable, which turns off move and dodge input until
        // the revive ends.
        if (playerController != null) playerController.enabled = false;

        // Показываем анимацию смерти
        playerVisual?.TriggerDeath();

        // Замораживаем врагов на время анимации смерти
        EnemyCoordinator.Instance?.PauseAll();

        GameLogger.HealthLog("[PlayerLives] Жизнь потеряна — анимация смерти");

        // Ждём длину анимации смерти + небольшая пауза
        float deathClipLength = GetDeathClipLength();
        // Waits for the death clip plus the pause: with no matching clip, 0.5 + 1.5 = 2 s.
        yield return new WaitForSeconds(deathClipLength + deathPauseDuration);

        // HP восстанавливается в момент вызова воскрешения (не сразу после смерти)
        health.RestoreToFull();

        // Воскрешение: reverse-анимация → возврат модулей
        bool reviveDone = playerVisual == null;
        // reviveDone starts true when there is no visual, so the WaitUntil below cannot wait
        // forever.
        playerVisual?.TriggerRevive(() => reviveDone = true);
        yield return new WaitUntil(() => reviveDone);

        // Возобновляем врагов после завершения воскрешения
        EnemyCoordinator.Instance?.ResumeAll();

        if (playerController != null)
            playerController.enabled = true;

        GameLogger.HealthLog("[PlayerLives] Воскрешение завершено");
    }

    float GetDeathClipLength()
    {
        if (playerVisual == null) return 0.5f;
        var anim = playerVisual.GetComponent<Animator>();
        if (anim == null || anim.runtimeAnimatorController == null) return 0.5f;
        // Takes the first clip whose name contains "dead" in any case. Returns 0.5 s when there is
        // no visual, no animator or no match.
        foreach (var clip in anim.runtimeAnimatorController.animationClips)
            if (clip.name.Contains("dead", System.StringComparison.OrdinalIgnoreCase))
                return clip.length;
        return 0.5f;
    }

    void HandleGameOver()
    {
        GameLogger.HealthLog("[PlayerLives] GAME OVER");
        if (GameOverMenu.Instance != null)
        {
            GameOverMenu.Instance.Show();
        }
        else
        {
            Debug.LogError("[PlayerLives] GameOverMenu.Instance == null! Добавьте GameOverMenu на активный объект в сцене.");
        }
    }
}
