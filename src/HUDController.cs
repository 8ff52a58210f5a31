/*
 * Finds the player at start, subscribes to its health, rejection and module-change events plus the
 * game state's lives event, and pushes each value into optional UI widgets. Each subscription is
 * followed by a direct call so the widgets show values before the first event fires. Every widget
 * and component is null-checked, so a missing reference leaves only that part blank.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Главный HUD: Health + Arm + Leg + Lives.
/// </summary>
public class HUDController : MonoBehaviour
{
    [Header("HP Bar")]
    [SerializeField] private Slider healthSlider;
    [SerializeField] private Text healthText;

    [Header("Rejection Bars")]
    [SerializeField] private Slider armRejectionSlider;
    [SerializeField] private Slider legRejectionSlider;

    [Header("Module Name Labels (опционально)")]
    [SerializeField] private Text armModuleLabel;
    [SerializeField] private Text legModuleLabel;

    [Header("Module Icons")]
    [SerializeField] private Image armModuleIcon;
    [SerializeField] private Image legModuleIcon;

    [Header("Lives")]
    [SerializeField] private Text livesText;

    private Health playerHealth;
    private ModuleRejection moduleRejection;
    private PlayerBody playerBody;

    private void Start()
    {
        var player = FindFirstObjectByType<PlayerBody>();
        // Returning here skips every subscription, including lives, so OnDestroy's unsubscribes
        // have nothing to remove.
        if (player == null) { Debug.LogWarning("[HUD] PlayerBody not found on scene."); return; }

        playerBody = player;
        playerHealth = player.GetComponent<Health>();
        moduleRejection = player.GetComponent<ModuleRejection>();

        if (playerHealth != null)
        {
            playerHealth.OnHealthChanged += UpdateHealth;
            UpdateHealth(playerHealth.CurrentHealth, playerHealth.MaxHealth);
        }

        if (moduleRejection != null)
        {
            moduleRejection.OnArmRejectionChanged += UpdateArmRejection;
            moduleRejection.OnLegRejectionChanged += UpdateLegRejection;

            // Both bars start at zero rather than reading the current rejection values.
            UpdateArmRejection(0f, ModuleRejection.MaxRejection);
            UpdateLegRejection(0f, ModuleRejection.MaxRejection);
        }

        if (playerBody != null)
        {
            // Lambdas adapt the single-argument events to the shared display method, picking the
            // arm or leg widgets.
            playerBody.OnArmChanged += (m) => UpdateModuleDisplay(armModuleLabel, armModuleIcon, m);
            playerBody.OnLegChanged += (m) => UpdateModuleDisplay(legModuleLabel, legModuleIcon, m);

            UpdateModuleDisplay(armModuleLabel, armModuleIcon, playerBody.equippedArm);
            UpdateModuleDisplay(legModuleLabel, legModuleIcon, playerBody.equippedLeg);
        }

        if (G.gameState != null)
        {
            G.gameState.OnLivesChanged += UpdateLives;
            UpdateLives(G.gameState.Lives);
        }
    }

    /// <summary>
    /// Unsubscribes so the player and game state stop calling into this destroyed HUD.
    /// </summary>
    private void OnDestroy()
    {
        if (playerHealth != null)
            playerHealth.OnHealthChanged -= UpdateHealth;

        if (moduleRejection != null)
        {
            moduleRejection.OnArmRejectionChanged -= UpdateArmRejection;
            moduleRejection.OnLegRejectionChanged -= UpdateLegRejection;
        }

        if (G.gameState != null)
            G.gameState.OnLivesChanged -= UpdateLives;
    }

    private void UpdateHealth(float current, float max)
    {
        // The slider gets the fraction, e.g. 37.2 of 100 gives 0.372.
        if (healthSlider != null)
            healthSlider.value = current / max;

        if (healthText != null)
            healthText.text = $"{Mathf.CeilToInt(current)}/{Mathf.CeilToInt(max)}";
    }

    private void UpdateArmRejection(float current, float max)
    {
        if (armRejectionSlider != null)
            armRejectionSlider.value = current / max;
    }

    private void UpdateLegRejection(float current, float max)
    {
        if (legRejectionSlider != null)
            legRejectionSlider.value = current / max;
    }

    private void UpdateModuleDisplay(Text label, Image icon, ModuleData module)
    {
        if (label != null)
            label.text = module != null ? module.moduleName : "—";

        if (icon != null)
        {
            icon.sprite = module != null ? module.icon : null;
            // The icon is hidden when there is no module or the module has no sprite, rather than
            // showing an empty Image.
            icon.enabled = module != null && module.icon != null;
        }
    }

    private void UpdateLives(int lives)
    {
        if (livesText != null)
            livesText.text = $"x{lives}";
    }
}
