/*
 * Starts a zone's sequence of waves once the player's X comes within triggerXTolerance of
 * triggerPoint. It then feeds the waves to EnemySpawner one by one and waits waveDelay after each
 * OnWaveCleared before starting the next. OnWaveTriggered and OnAllWavesCompleted bracket the
 * fight, and Awake wires them to lock and unlock the side-scroll camera's dead zone.
 * MarkAsCompleted sets both flags so Update no longer triggers the zone.
 */
using UnityEngine;

public class EnemyWaveController : MonoBehaviour
{
    [Header("Wave Config")]
    [SerializeField] private WaveConfig waveConfig;

    [Header("References")]
    [SerializeField] private EnemySpawner spawner;

    [Header("Triggers")]
    [SerializeField] private Transform triggerPoint;
    [SerializeField] private float triggerRadius = 1f;
    [SerializeField] private float triggerXTolerance = 0.5f;
    [SerializeField] private Transform player;

    [Header("Time")]
    [SerializeField] private float waveDelay = 2f;

    [Header("Save")]
    [Tooltip("Уникальный ID для системы сохранения")]
    [SerializeField] private string waveControllerId;

    [Header("Zone Borders")]
    [SerializeField] private Transform leftBorderPoint;
    [SerializeField] private Transform rightBorderPoint;

    public System.Action OnWaveTriggered;
    public System.Action OnAllWavesCompleted;

    private int _currentWaveIndex = -1;
    private bool _zoneActive;
    private bool _wavesCompleted;

    public string WaveControllerId => waveControllerId;
    public bool IsCompleted => _wavesCompleted;

    private void Awake()
    {
        // Subscribing here and unsubscribing in OnDestroy keeps the spawner's cleared event from
        // calling back a destroyed controller.
        if (spawner == null)
            spawner = GetComponentInChildren<EnemySpawner>();

        if (spawner != null)
            spawner.OnWaveCleared += HandleWaveCleared;

        // Камера стоит, пока идёт бой в зоне
        SideScrollCamera sideCamera = FindFirstObjectByType<SideScrollCamera>();
        if (sideCamera != null)
        {
            // The lambdas capture the camera found during Awake; a camera created later is not
            // connected.
            OnWaveTriggered += () => sideCamera.SetDeadZone(true);
            OnAllWavesCompleted += () => sideCamera.SetDeadZone(false);
        }
    }

    private void OnDestroy()
    {
        if (spawner != null)
            spawner.OnWaveCleared -= HandleWaveCleared;
    }

    private void Update()
    {
        if (_zoneActive || _wavesCompleted) return;
        if (player == null) return;

        // Only X is compared, and triggerRadius is used only for the gizmo; a trigger at x=10 with
        // a tolerance of 0.5 fires for a player x from 9.5 to 10.5.
        if (Mathf.Abs(player.position.x - triggerPoint.position.x) <= triggerXTolerance)
        {
            _zoneActive = true;

            // Считаем общее кол-во врагов для лога
            int totalEnemies = 0;
            // This count is used only for the log line.
            foreach (var w in waveConfig.waves)
                foreach (var e in w.enemies)
                    totalEnemies += e.count;

            GameLogger.Level($"Игрок вошёл в зону [{waveControllerId}], волн: {waveConfig.waves.Length}, врагов всего: {totalEnemies}");
            OnWaveTriggered?.Invoke();
            StartNextWave();
        }
    }

    private void StartNextWave()
    {
        // The index starts at -1, so the first call runs wave 0, and going past the last wave
        // marks the zone completed.
        _currentWaveIndex++;

        if (_currentWaveIndex >= waveConfig.waves.Length)
        {
            _wavesCompleted = true;
            OnAllWavesCompleted?.Invoke();
            return;
        }

        int wavesLeft = waveConfig.waves.Length - _currentWaveIndex - 1;
        var wave = waveConfig.waves[_currentWaveIndex];
        int totalEnemies = 0;
        foreach (var e in wave.enemies) totalEnemies += e.count;
        GameLogger.Level($"[{waveControllerId}] Волна {_currentWaveIndex + 1}/{waveConfig.waves.Length} началась, врагов: {totalEnemies}, осталось волн: {wavesLeft}");

        spawner.BeginWave(wave, leftBorderPoint, rightBorderPoint);
    }

    private void HandleWaveCleared()
    {
        GameLogger.Level($"[{waveControllerId}] Волна {_currentWaveIndex + 1}/{waveConfig.waves.Length} очищена");

        // With 3 waves, clearing index 2 completes the zone. Otherwise the next wave starts after
        // waveDelay through Invoke by method name.
        if (_currentWaveIndex >= waveConfig.waves.Length - 1)
        {
            _wavesCompleted = true;
            GameLogger.Level($"[{waveControllerId}] Все волны в зоне завершены!");
            OnAllWavesCompleted?.Invoke();
            return;
        }

        Invoke(nameof(StartNextWave), waveDelay);
    }

    public void MarkAsCompleted()
    {
        // With both flags set, Update returns at its first check, so neither the trigger nor the
        // events fire for this zone.
        _wavesCompleted = true;
        _zoneActive = true;
    }

    private void OnDrawGizmosSelected()
    {
        if (triggerPoint != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(triggerPoint.position, triggerRadius);
        }

        if (leftBorderPoint != null && rightBorderPoint != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(leftBorderPoint.position, rightBorderPoint.position);
        }
    }
}
