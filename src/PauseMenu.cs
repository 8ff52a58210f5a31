/*
 * Toggles a pause screen on Escape that freezes time, shows the player's equipped arm and leg with
 * their rejection, and rebuilds a button list from the player's inventory. Clicking a button
 * equips that module and rebuilds the view, and the amputation buttons likewise act and then
 * refresh. Player components are cached on first lookup and looked up again whenever the cached
 * body is gone. Escape is ignored while the game-over screen is active, so Escape cannot unpause
 * over it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

/// <summary>
/// Пауза по Esc. Отображает две зоны: надетые модули и инвентарь.
/// Клик по предмету в инвентаре — экипирует.
///
/// Настройка Scene:
///  1. Canvas → Panel_Pause (активен по умолчанию, этот скрипт выключает его)
///  2. Панель → ScrollView → Content (Vertical Layout Group + Content Size Fitter)
///  3. Panel → Button_AmputateArm + Button_AmputateLeg (для физических протезов)
///  4. Назначьте всё в Inspector этого скрипта.
/// </summary>
public class PauseMenu : MonoBehaviour
{
    [Header("Панель")]
    [SerializeField] private GameObject panel;          // Panel_Pause (выключен по умолчанию)

    [Header("Информация об экипировке")]
    [SerializeField] private Text equippedArmText;      // Показывает что надето + отторжение
    [SerializeField] private Text equippedLegText;

    [Header("Инвентарь")]
    [SerializeField] private Transform inventoryContainer; // Content внутри ScrollView
    [SerializeField] private GameObject inventoryItemPrefab; // PREFAB_InventoryItem

    /// <summary>
    /// Tracks the toggle state; OnResume clears it too, so the next Escape pauses again instead of
    /// resuming.
    /// </summary>
    private bool isPaused;

    private PlayerBody playerBody;
    private ModuleInventory inventory;
    private ModuleRejection rejection;
    private ModuleAmputation amputation;

    private void Start()
    {
        if (panel != null) panel.SetActive(false);

        TryFindPlayer();
    }

    /// <summary>Re-finds PlayerBody if player was destroyed and recreated.</summary>
    private void TryFindPlayer()
    {
        // Unity's overloaded null check treats a destroyed PlayerBody as null, so a recreated
        // player gets looked up again here.
        if (playerBody != null) return; // already have a valid ref

        var found = Object.FindFirstObjectByType<PlayerBody>();
        if (found == null)
        {
            Debug.LogWarning("[PauseMenu] PlayerBody не найден на сцене.");
            return;
        }

        playerBody = found;
        inventory = found.GetComponent<ModuleInventory>();
        rejection = found.GetComponent<ModuleRejection>();
        amputation = found.GetComponent<ModuleAmputation>();
        GameLogger.Module($"[PauseMenu] TryFindPlayer: PlayerBody={found.name}, inventory={(inventory != null ? "OK" : "NULL")}, rejection={(rejection != null ? "OK" : "NULL")}, amputation={(amputation != null ? "OK" : "NULL")}");
    }

    private void Update()
    {
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            // Game over has already set timeScale to 0; toggling here would let Escape restore it
            // to 1 under the game-over screen.
            if (!GameOverMenu.IsActive)
                TogglePause();
        }
    }

    private void TogglePause()
    {
        isPaused = !isPaused;

        if (panel != null) panel.SetActive(isPaused);
        // A zero timeScale stops time-scaled updates and physics while the panel is open.
        Time.timeScale = isPaused ? 0f : 1f;

        if (isPaused)
        {
            // Rechecks the player reference on every pause, before the view reads its components.
            TryFindPlayer();
            RefreshUI();
        }
    }

    // ---------- Обновление UI ----------

    private void RefreshUI()
    {
        // Отображение надетых модулей
        if (equippedArmText != null)
        {
            // A missing body or an empty slot shows the placeholder text instead.
            string armName = playerBody != null && playerBody.equippedArm != null ? playerBody.equippedArm.moduleName : "— пусто —";
            float armRejection = rejection != null ? rejection.ArmRejection : 0f;
            // F0 rounds to whole numbers, e.g. a rejection of 42.6 shows as 43%.
            equippedArmText.text = $"Рука: {armName}  ({armRejection:F0}% отторжения)";
        }

        if (equippedLegText != null)
        {
            string legName = playerBody != null && playerBody.equippedLeg != null ? playerBody.equippedLeg.moduleName : "— пусто —";
            float legRejection = rejection != null ? rejection.LegRejection : 0f;
            equippedLegText.text = $"Нога: {legName}  ({legRejection:F0}% отторжения)";
        }

        // Очищаем и перестраиваем список инвентаря
        GameLogger.Module($"[PauseMenu] RefreshUI: inventoryContainer={(inventoryContainer != null ? inventoryContainer.name : "NULL")}, prefab={(inventoryItemPrefab != null ? inventoryItemPrefab.name : "NULL")}, inventory={(inventory != null ? "OK" : "NULL")}, modules={(inventory != null ? inventory.Modules.Count.ToString() : "-1")}");

        if (inventoryContainer != null)
        {
            // Удаляем старые элементы
            foreach (Transform child in inventoryContainer)
                Destroy(child.gameObject);

            if (inventory != null)
            {
                // Iterates a copy of the module list rather than the inventory's own collection.
                var modules = new List<ModuleData>(inventory.Modules);
                if (modules.Count == 0)
                    GameLogger.Module("[PauseMenu] Инвентарь пуст — модули не подбирались (F/ПКМ)");
                foreach (var mod in modules)
                {
                    // Checked for each module, but a missing prefab breaks out on the first one,
                    // so only one warning is logged.
                    if (inventoryItemPrefab == null)
                    {
                        GameLogger.Module("[PauseMenu] inventoryItemPrefab не назначен — кнопки не создаются!");
                        break;
                    }

                    // Each button's listener keeps its own module reference.
                    var captured = mod; // захват для замыкания

                    var go = Instantiate(inventoryItemPrefab, inventoryContainer);
                    GameLogger.Module($"[PauseMenu] Создана кнопка: {captured.moduleName} [{captured.slot}]");

                    // Текст — ищем любой Text внутри PREFAB_InventoryItem
                    var label = go.GetComponentInChildren<Text>();
                    if (label != null)
                        label.text = $"{captured.moduleName}  [{captured.slot}]";

                    // Иконка — ищем дочерний объект с именем "Icon" и Image
                    var iconTransform = go.transform.Find("Icon");
                    if (iconTransform != null)
                    {
                        var iconImage = iconTransform.GetComponent<Image>();
                        if (iconImage != null)
                            iconImage.sprite = captured.icon;

                        // The icon child is hidden when the module has no sprite.
                        iconTransform.gameObject.SetActive(captured.icon != null);
                    }

                    // Кнопка — ищем на корне PREFAB_InventoryItem
                    var btn = go.GetComponent<Button>();
                    if (btn != null)
                    {
                        btn.onClick.AddListener(() =>
                        {
                            // Equips the clicked module with the player's body and rejection, then
                            // rebuilds the list and slot texts, which destroys this button.
                            inventory.EquipFromInventory(captured, playerBody, rejection);
                            RefreshUI();
                        });
                    }
                }
            }
            else
            {
                GameLogger.Module("[PauseMenu] inventory == NULL — ModuleInventory не найден на Player!");
            }
        }
        else
        {
            GameLogger.Module("[PauseMenu] inventoryContainer == NULL — Content не назначен в Inspector!");
        }
    }

    // ---------- Кнопки ----------

    /// <summary>Ампутировать руку (для squishy протеза)</summary>
    public void OnAmputateArm()
    {
        // With no ModuleAmputation on the player this does nothing, but the view is still
        // refreshed.
        amputation?.Amputate(ModuleSlot.Arm);
        RefreshUI();
    }

    /// <summary>Ампутировать ногу (для squishy протеза)</summary>
    public void OnAmputateLeg()
    {
        amputation?.Amputate(ModuleSlot.Leg);
        RefreshUI();
    }

    public void OnResume()
    {
        // Mirrors the paused-off branch of TogglePause so that resuming by button and by Escape
        // stay in sync.
        isPaused = false;
        if (panel != null) panel.SetActive(false);
        Time.timeScale = 1f;
    }
}
