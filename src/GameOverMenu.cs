/*
 * Shows the game-over panel and freezes time; either button resets game state, restores time and
 * loads a scene, while the static IsActive flag tells other scripts the screen is up.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameOverMenu : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives scene loads; Awake and OnDestroy reset it to false.
    /// </summary>
    public static bool IsActive { get; private set; }
    public static GameOverMenu Instance { get; private set; }

    [SerializeField] private GameObject panel;  // Panel_GameOver

    private void Awake()
    {
        Instance = this;
        IsActive = false;
        if (panel != null)
            panel.SetActive(false);
    }

    private void OnDestroy()
    {
        // Clears the static only when it still points here, so a newer instance's reference is
        // kept.
        if (Instance == this)
            Instance = null;
        IsActive = false;
    }

    public void Show()
    {
        IsActive = true;
        if (panel != null)
            panel.SetActive(true);
        else
            Debug.LogError("[GameOverMenu] panel не назначен в Inspector!");
        Time.timeScale = 0f;
        GameLogger.HealthLog("[GameOverMenu] Показан экран Game Over");
    }

    /// <summary>Заново: сбрасываем состояние игры и перезагружаем сцену</summary>
    public void OnRestartPressed()
    {
        IsActive = false;
        // Time.timeScale is global and survives LoadScene, so it must go back to 1 or the reloaded
        // scene stays frozen.
        Time.timeScale = 1f;
        G.gameState.Reset();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>В главное меню: сброс состояния и загрузка первой сцены</summary>
    public void OnMainMenuPressed()
    {
        IsActive = false;
        Time.timeScale = 1f;
        G.gameState.Reset();
        SceneManager.LoadScene(0);
    }
}
