/*
 * Runs one wave at a time for EnemyWaveController. BeginWave expands the wave's entries into a
 * shuffled queue. Update then spawns from that queue once per spawnInterval while fewer than
 * maxEnemiesAlive enemies are tracked. Each enemy spawns just outside a random zone border,
 * receives the border transforms, and stays tracked until its OnDied event or its destruction
 * removes it. OnWaveCleared fires when both the queue and the alive list are empty, and fires at
 * once for an empty wave.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EnemySpawner : MonoBehaviour
{
    [Header("Spawn Area")]
    [SerializeField] private float spawnRadius = 1f;
    [SerializeField] private float spawnOffset = 1.5f;

    [Header("Limits")]
    [SerializeField] private int maxEnemiesAlive = 8;

    public event System.Action OnWaveCleared;

    private readonly List<EnemyAI> _aliveEnemies = new();
    private readonly Queue<EnemyData> _spawnQueue = new();

    private Wave _currentWave;
    private float _nextSpawnTime;
    private bool _waveActive;

    // Эти transform приходят из EnemyWaveController
    private Transform _leftBorder;
    private Transform _rightBorder;

    public int AliveCount => _aliveEnemies.Count;

    /// <summary>
    /// Запускает волну. Вызывается контроллером, когда игрок вошел в триггер.
    /// </summary>
    /// <param name="wave">Данные волны</param>
    /// <param name="leftBorder">Левая граница игрового поля</param>
    /// <param name="rightBorder">Правая граница игрового поля</param>
    public void BeginWave(Wave wave, Transform leftBorder, Transform rightBorder)
    {
        _currentWave = wave;
        _leftBorder = leftBorder;
        _rightBorder = rightBorder;
        _spawnQueue.Clear();
        // Destroyed Unity objects compare equal to null, so enemies destroyed during an earlier
        // wave are dropped here. Survivors stay and count toward the limit.
        _aliveEnemies.RemoveAll(e => e == null);

        // An empty or missing wave raises OnWaveCleared inside this call, and _waveActive is not
        // set.
        if (_currentWave == null || _currentWave.enemies == null || _currentWave.enemies.Length == 0)
        {
            OnWaveCleared?.Invoke();
            return;
        }

        // Собираем список врагов актуальной волны
        List<EnemyData> orderedEnemies = new List<EnemyData>();
        foreach (var entry in _currentWave.enemies)
        {
            // Entries with no data or a non-positive count are skipped; for example {A x2, B x1}
            // becomes A, A, B before the shuffle.
            if (entry.data == null || entry.count <= 0) continue;
            for (int i = 0; i < entry.count; i++)
                orderedEnemies.Add(entry.data);
        }

        // Fisher-Yates shuffle, чтобы не было блоков одного типа подряд
        for (int i = orderedEnemies.Count - 1; i > 0; i--)
        {
            // The integer Range excludes its maximum, so i + 1 lets an element stay in place.
            int swapIndex = Random.Range(0, i + 1);
            (orderedEnemies[i], orderedEnemies[swapIndex]) = (orderedEnemies[swapIndex], orderedEnemies[i]);
        }

        foreach (var enemyData in orderedEnemies)
            _spawnQueue.Enqueue(enemyData);

        _waveActive = true;
        // Setting the time to now lets the first enemy spawn on the next Update.
        _nextSpawnTime = Time.time;
    }

    private void Update()
    {
        if (!_waveActive || _currentWave == null) return;

        // Drops enemies that were destroyed without going through HandleEnemyDied.
        _aliveEnemies.RemoveAll(e => e == null);

        // Волна точно закончена: очередь пуста И все живые убиты
        if (_spawnQueue.Count == 0 && _aliveEnemies.Count == 0)
        {
            _waveActive = false;
            OnWaveCleared?.Invoke();
            return;
        }

        // Спавним только при соблюдении лимита
        if (_spawnQueue.Count > 0
            && _aliveEnemies.Count < maxEnemiesAlive
            && Time.time >= _nextSpawnTime)
        {
            SpawnNextEnemy();
            // The timer restarts only after a spawn attempt, so time spent at the cap does not
            // build up extra spawns.
            _nextSpawnTime = Time.time + _currentWave.spawnInterval;
        }
    }

    private void SpawnNextEnemy()
    {
        if (_spawnQueue.Count == 0) return;

        EnemyData entry = _spawnQueue.Dequeue();
        // A queued entry without a prefab is consumed and skipped, but it still costs one
        // interval.
        if (entry == null || entry.prefab == null) return;

        Vector3 borderPoint = GetRandomPointOnBorder();
        Vector2 randomOffset = Random.insideUnitCircle * spawnRadius;
        Vector3 spawnPos = borderPoint + new Vector3(randomOffset.x, 0, randomOffset.y);

        GameObject enemyObject = Instantiate(entry.prefab, spawnPos, Quaternion.identity);
        GameLogger.Spawner("Spawned " + entry.enemyName + " at border");

        // A prefab without EnemyAI still spawns but is not tracked, so it does not hold the wave
        // open.
        if (enemyObject.TryGetComponent<EnemyAI>(out var enemy))
        {
            enemy.Init(entry);
            enemy.SetZoneBorders(_leftBorder, _rightBorder);
            enemy.OnDied += HandleEnemyDied;
            _aliveEnemies.Add(enemy);
        }
    }

    private Vector3 GetRandomPointOnBorder()
    {
        if (_leftBorder == null || _rightBorder == null)
            return transform.position;

        // A coin flip picks the side. Z is uniform between the two borders' Z values, and X sits
        // spawnOffset outside the chosen border, so a left border at x=0 with an offset of 1.5
        // gives x=-1.5.
        bool isLeft = Random.value < 0.5f;
        Transform border = isLeft ? _leftBorder : _rightBorder;

        // Выбираем случайную позицию по Z между границами, по X чуть за границей
        float minZ = Mathf.Min(_leftBorder.position.z, _rightBorder.position.z);
        float maxZ = Mathf.Max(_leftBorder.position.z, _rightBorder.position.z);
        float randomZ = Random.Range(minZ, maxZ);

        return new Vector3(
            border.position.x + (isLeft ? -spawnOffset : spawnOffset),
            border.position.y,
            randomZ
        );
    }


    private void HandleEnemyDied(EnemyAI enemy)
    {
        if (enemy == null) return;
        enemy.OnDied -= HandleEnemyDied;
        _aliveEnemies.Remove(enemy);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, spawnRadius);
    }
}
