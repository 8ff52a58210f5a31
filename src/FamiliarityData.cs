using System;
using UnityEngine;
using System.Collections.Generic;

// ── 5 видов которые отслеживаем ──────────────────────────────────
// ── Данные знакомства ─────────────────────────────────────────────
[Serializable]
public class FamiliarityData
{
    // [SerializeField] чтобы Unity сериализовал словарь
    [SerializeField] private List<string> keys = new List<string>();
    /// <summary>
    /// These are parallel lists because JsonUtility can't serialize a Dictionary; index i of each
    /// forms one pair.
    /// </summary>
    [SerializeField] private List<int> values = new List<int>();

    // ★ Runtime-кэш — перестраивается из keys/values по требованию.
    private Dictionary<string, int> _points;
    public Dictionary<string, int> points
    {
        get
        {
            // Rebuilt lazily from the lists the first time it is read after construction or
            // deserialization.
            if (_points == null) RebuildCache();
            return _points;
        }
    }

    // Очки накопленные в текущем ране (пока ещё не в points)
    private HashSet<string> _armUsedThisRun = new HashSet<string>();
    /// <summary>
    /// Sets, so repeated use of a species in one run earns one point per slot; they are not
    /// serialized and are lost on reload.
    /// </summary>
    private HashSet<string> _legUsedThisRun = new HashSet<string>();

    public static readonly string[] AllSpecies =
        { "mannequin", "cat", "roboDog", "bird", "octopus" };

    // ── Публичный API ─────────────────────────────────────────────

    /// <summary>Сколько очков знакомства с видом species</summary>
    public int Get(string species)
    {
        // An unknown species gives 0.
        points.TryGetValue(species, out int v);
        return v;
    }

    /// <summary>
    /// Какой процент модулей этого вида перейдёт в новое тело.
    /// 0 очков = 10%,  3 = 50%,  6 = 70%,  10 = 90%,  15 = 100%
    /// </summary>
    public float GetCompatibility(string species)
    {
        // Checked highest first: 1–2 points give 30%, 4 give 50%, 12 give 90%.
        int v = Get(species);
        if (v >= 15) return 1.00f;
        if (v >= 10) return 0.90f;
        if (v >= 6) return 0.70f;
        if (v >= 3) return 0.50f;
        if (v >= 1) return 0.30f;
        return 0.10f;
    }

    /// <summary>Отметить что игрок ЭТИМ телом (он надет в momент смерти)</summary>
    public void MarkArmUsed(string species)
    {
        if (string.IsNullOrEmpty(species)) return;
        _armUsedThisRun.Add(species);
    }

    public void MarkLegUsed(string species)
    {
        if (string.IsNullOrEmpty(species)) return;
        _legUsedThisRun.Add(species);
    }

    /// <summary>
    /// Фиксирует очки рана. Вызывается из RunEndMenu при старте нового рана.
    /// finishArm/finishLeg — последние надетые модули (финальный приз, +1 сверх).
    /// Возвращает словарь {species → прирост очков} для вывода на сцене.
    /// </summary>
    public Dictionary<string, int> CommitRunPoints(string finishArm, string finishLeg)
    {
        Dictionary<string, int> gain = new Dictionary<string, int>();

        // Добавляем очки за использование
        foreach (string s in _armUsedThisRun) AddGain(gain, s, 1);
        // With a cat arm and a cat leg used and both kept to the finish, cat gains 1+1+1+1 = 4;
        // the bonus needs the species marked this run.
        foreach (string s in _legUsedThisRun) AddGain(gain, s, 1);

        // Бонус за финальные модули
        if (!string.IsNullOrEmpty(finishArm) && _armUsedThisRun.Contains(finishArm))
            AddGain(gain, finishArm, 1);
        if (!string.IsNullOrEmpty(finishLeg) && _legUsedThisRun.Contains(finishLeg))
            AddGain(gain, finishLeg, 1);

        // Переносим gain в persistent points
        foreach (var kvp in gain)
        {
            points.TryGetValue(kvp.Key, out int old);
            points[kvp.Key] = old + kvp.Value;
        }

        // Cleared only after merging, so a repeat call with no new marks returns an empty gain.
        _armUsedThisRun.Clear();
        _legUsedThisRun.Clear();

        // The lists are refreshed so the next serialization sees the new totals.
        SyncToLists();
        return gain;
    }

    // ── Сериализация ──────────────────────────────────────────────

    public string ToJson()
    {
        // The lists must mirror the dictionary before JsonUtility reads them.
        SyncToLists();
        return JsonUtility.ToJson(this);
    }

    public static FamiliarityData FromJson(string json)
    {
        // Empty or unparsable JSON gives fresh data with no points instead of throwing.
        if (string.IsNullOrEmpty(json)) return new FamiliarityData();
        try
        {
            var d = JsonUtility.FromJson<FamiliarityData>(json);
            d.RebuildCache();
            return d;
        }
        catch
        {
            return new FamiliarityData();
        }
    }

    // ── Вспомогательные ───────────────────────────────────────────

    private void AddGain(Dictionary<string, int> gain, string species, int amount)
    {
        gain.TryGetValue(species, out int old);
        gain[species] = old + amount;
    }

    private void RebuildCache()
    {
        _points = new Dictionary<string, int>();
        // Stops at the shorter list, and a duplicate key keeps its last value.
        for (int i = 0; i < keys.Count && i < values.Count; i++)
            _points[keys[i]] = values[i];
    }

    private void SyncToLists()
    {
        keys.Clear();
        values.Clear();
        foreach (var kvp in points)
        {
            keys.Add(kvp.Key);
            values.Add(kvp.Value);
        }
    }
}
