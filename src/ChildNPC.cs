/*
 * Lets the player pick this NPC's species by standing within interactRadius on the XZ plane and
 * pressing E. That opens the run-end menu panel once and first passes the species and this NPC to
 * the RunEndMenu inside it. The menu later calls ShowInheritedModules, which rebuilds the arm and
 * leg slot visuals from ModuleData prefabs and their offset, rotation and scale.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ChildNPC : MonoBehaviour
{
    [Header("Настройки NPC")]
    [SerializeField] private string npcSpecies = "mannequin";
    [SerializeField] private float interactRadius = 2f;               // как близко игрок должен быть, чтобы нажать E

    [Header("UI")]
    [Tooltip("Панель RunEndMenu (изначально неактивна)")]
    [SerializeField] private GameObject runEndMenuPanel;

    [Header("Слоты для визуала модулей")]
    // Дочерние объекты этого NPC (например Empty GameObject позади спрайта)
    [SerializeField] private Transform armSlot;
    [SerializeField] private Transform legSlot;

    private Transform playerTransform;
    private bool menuOpened = false;

    void Start()
    {
        // The player is looked up only once at start; if nothing is tagged Player, Update returns
        // early every frame and this NPC can never be selected.
        GameObject playerObj = GameObject.FindWithTag("Player");
        if (playerObj != null) playerTransform = playerObj.transform;

        if (runEndMenuPanel != null)
            runEndMenuPanel.SetActive(false);
    }

    void Update()
    {
        if (menuOpened) return;           // меню уже открыто
        if (playerTransform == null) return;
        if (Keyboard.current == null) return;

        // Height is ignored and only X and Z count: an NPC at (0,5,0) and a player at (1,0,1) are
        // about 1.41 apart, which is inside the default radius of 2.
        float dist = Vector2.Distance(
            new Vector2(transform.position.x, transform.position.z),
            new Vector2(playerTransform.position.x, playerTransform.position.z)
        );

        if (dist <= interactRadius && Keyboard.current.eKey.wasPressedThisFrame)
        {
            SelectThisNPC();
        }
    }

    private void SelectThisNPC()
    {
        // This is set before the menu opens so Update stops polling, and nothing here clears it,
        // so each NPC can be selected once.
        menuOpened = true;
        GameLogger.Module("[ChildNPC] Выбран вид: " + npcSpecies);

        if (runEndMenuPanel != null)
        {
            // Передаём вид в меню ДО того как делаем его активным
            RunEndMenu menuComp = runEndMenuPanel.GetComponentInChildren<RunEndMenu>(true);
            menuComp?.SetSelectedSpecies(npcSpecies, this);
            runEndMenuPanel.SetActive(true);
        }
    }

    // Вызывается RunEndMenu после старта нового рана
    public void ShowInheritedModules(ModuleData arm, ModuleData leg)
    {
        SpawnVisual(armSlot, arm);
        SpawnVisual(legSlot, leg);
    }

    private void SpawnVisual(Transform slot, ModuleData module)
    {
        if (slot == null) return;

        // Очищаем старый визуал
        foreach (Transform child in slot)
            Destroy(child.gameObject);

        // A null module or prefab leaves the slot empty after clearing.
        if (module == null || module.visualPrefab == null) return;

        GameObject visual = Instantiate(module.visualPrefab, slot);
        visual.transform.localPosition = module.visualOffset;
        visual.transform.localRotation = Quaternion.Euler(module.visualRotation);
        visual.transform.localScale = module.visualScale;
    }

    // Рисуем радиус взаимодействия в редакторе
    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.2f, 1f, 0.4f, 0.35f);
        Gizmos.DrawWireSphere(transform.position, interactRadius);

        // Заливка сферы (полупрозрачная)
        Gizmos.color = new Color(0.2f, 1f, 0.4f, 0.15f);
        Gizmos.DrawSphere(transform.position, interactRadius);
    }
}
