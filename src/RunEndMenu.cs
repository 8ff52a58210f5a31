/*
 * Drives the end-of-run screen. On Start it lists each species' familiarity gain from the meta
 * progression, builds one button per arm and leg module from the end-run inventory snapshot, and
 * keeps confirm disabled until every slot that has modules has a pick. Clicking a module button
 * stores it, moves the highlight and refreshes the status line. Confirming hands the picks to the
 * source NPC and game state, starts a new run with the selected species and loads the main scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class RunEndMenu : MonoBehaviour
{
    [Header("Сводка привыкания")]
    [SerializeField] Transform familiarityContainer;
    [SerializeField] GameObject familiarityRowPrefab;

    [Header("Выбор модулей")]
    [SerializeField] Transform armContainer;
    [SerializeField] Transform legContainer;
    [SerializeField] GameObject moduleButtonPrefab;

    [Header("UI")]
    [SerializeField] Button confirmButton;
    [SerializeField] Text statusText;

    [Header("Сцены")]
    [SerializeField] string mainSceneName = "MainScene";

    private ModuleData selectedArm;
    private ModuleData selectedLeg;
    /// <summary>
    /// Species used for the next run when SetSelectedSpecies is never called.
    /// </summary>
    private string selectedNpcSpecies = "mannequin";
    private ChildNPC sourceNpc;
    private GameObject highlightedArmBtn;
    private GameObject highlightedLegBtn;
    /// <summary>
    /// Set by BuildModuleSelection; a slot with no modules counts as satisfied, so it never blocks
    /// confirmation.
    /// </summary>
    private bool hasArmModules;
    private bool hasLegModules;

    public void SetSelectedSpecies(string species, ChildNPC npc = null)
    {
        selectedNpcSpecies = species;
        sourceNpc = npc;
        GameLogger.Module($"[RunEndMenu] Выбран вид ребёнка: {selectedNpcSpecies}");
    }

    private void Start()
    {
        // Confirm starts disabled; UpdateStatus enables it once both slots are satisfied.
        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnConfirmPressed);
            confirmButton.interactable = false;
        }

        // Order matters: BuildModuleSelection sets hasArmModules and hasLegModules, which
        // UpdateStatus reads.
        BuildSummary();
        BuildModuleSelection();
        UpdateStatus();
    }

    private void BuildSummary()
    {
        if (familiarityContainer == null || familiarityRowPrefab == null)
            return;

        // Without meta progression or last-run gains an empty map is used, so every species shows
        // a gain of 0.
        Dictionary<string, int> gains = G.metaProgression?.LastRunGain
            ?? new Dictionary<string, int>();
        FamiliarityData data = G.metaProgression?.Data;

        foreach (string species in FamiliarityData.AllSpecies)
        {
            // A species absent from the map leaves gain at 0.
            gains.TryGetValue(species, out int gain);
            int total = data?.Get(species) ?? 0;
            // With no data, a row reads e.g. "species: +0 → 0 (0.1 совм.)".
            float compat = data?.GetCompatibility(species) ?? 0.1f;

            GameObject row = Instantiate(familiarityRowPrefab, familiarityContainer);
            Text rowText = row.GetComponentInChildren<Text>();
            if (rowText != null)
                rowText.text = $"{species}: +{gain} → {total} ({compat:F1} совм.)";
        }
    }

    private void BuildModuleSelection()
    {
        // A null snapshot yields empty lists, so both slots count as satisfied and confirm is
        // enabled at once.
        List<ModuleData> modules = G.gameState.EndRunInventorySnapshot;
        List<ModuleData> arms = modules?.Where(m => m != null && m.slot == ModuleSlot.Arm).ToList()
            ?? new List<ModuleData>();
        List<ModuleData> legs = modules?.Where(m => m != null && m.slot == ModuleSlot.Leg).ToList()
            ?? new List<ModuleData>();

        hasArmModules = arms.Count > 0;
        hasLegModules = legs.Count > 0;

        if (!hasArmModules)
            GameLogger.Module("[RunEndMenu] Нет модулей руки для передачи.");
        if (!hasLegModules)
            GameLogger.Module("[RunEndMenu] Нет модулей ноги для передачи.");

        foreach (ModuleData arm in arms)
            CreateModuleButton(armContainer, arm, true);

        foreach (ModuleData leg in legs)
            CreateModuleButton(legContainer, leg, false);
    }

    private void CreateModuleButton(Transform container, ModuleData module, bool isArm)
    {
        // Without a container or prefab no button is created for this module.
        if (container == null || moduleButtonPrefab == null)
            return;

        GameObject btn = Instantiate(moduleButtonPrefab, container);

        Text label = btn.GetComponentInChildren<Text>();
        if (label != null) label.text = module.moduleName;

        Transform iconTf = btn.transform.Find("Icon");
        if (iconTf != null)
        {
            Image img = iconTf.GetComponent<Image>();
            if (img != null && module.icon != null) img.sprite = module.icon;
        }

        Button button = btn.GetComponent<Button>();
        if (button != null)
        {
            // The lambda captures this call's module, btn and isArm, so each button stores its own
            // module.
            button.onClick.AddListener(() =>
            {
                if (isArm)
                {
                    selectedArm = module;
                    SetHighlight(armContainer, btn, ref highlightedArmBtn);
                }
                else
                {
                    selectedLeg = module;
                    SetHighlight(legContainer, btn, ref highlightedLegBtn);
                }
                UpdateStatus();
            });
        }
    }

    /// <summary>
    /// prev is passed by ref so the caller's highlight field is replaced with the new button; the
    /// old one goes back to white and the new one turns gold.
    /// </summary>
    private void SetHighlight(Transform container, GameObject selected, ref GameObject prev)
    {
        if (prev != null)
        {
            Button prevButton = prev.GetComponent<Button>();
            if (prevButton != null)
            {
                ColorBlock colors = prevButton.colors;
                colors.normalColor = Color.white;
                prevButton.colors = colors;
            }
        }

        Button selButton = selected.GetComponent<Button>();
        if (selButton != null)
        {
            ColorBlock colors = selButton.colors;
            colors.normalColor = new Color(1f, 0.85f, 0.2f);
            selButton.colors = colors;
        }

        prev = selected;
    }

    private void UpdateStatus()
    {
        // Example: arms exist but none is picked, and there are no legs: armOk is false, legOk
        // true, so confirm stays disabled.
        bool armOk = selectedArm != null || !hasArmModules;
        bool legOk = selectedLeg != null || !hasLegModules;

        if (statusText != null)
            statusText.text = $"Рука: {(selectedArm != null ? selectedArm.moduleName : "—")}  |  Нога: {(selectedLeg != null ? selectedLeg.moduleName : "—")}";

        if (confirmButton != null)
            confirmButton.interactable = armOk && legOk;
    }

    public void OnConfirmPressed()
    {
        // The same check as UpdateStatus is repeated because this public method can be called
        // regardless of the button's state.
        bool armOk = selectedArm != null || !hasArmModules;
        bool legOk = selectedLeg != null || !hasLegModules;
        if (!armOk || !legOk) return;

        // A pick may be null when its slot had no modules; it is passed on as null.
        sourceNpc?.ShowInheritedModules(selectedArm, selectedLeg);

        // The picked modules are stored in game state before the new run starts with the chosen
        // species.
        G.gameState.SetInheritedModules(selectedArm, selectedLeg);
        G.gameState.StartNewRun(selectedNpcSpecies);

        GameLogger.Module($"[RunEndMenu] Подтверждено. Рука: {selectedArm?.moduleName ?? "—"}, Нога: {selectedLeg?.moduleName ?? "—"}. Загрузка MainScene...");
        SceneManager.LoadScene(mainSceneName);
    }
}
