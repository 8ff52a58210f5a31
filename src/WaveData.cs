/// <summary>
/// Serializable wave data: a config lists waves, and each wave lists enemy types with counts and a
/// spawn interval.
/// </summary>
[System.Serializable]
public class WaveConfig
{
    public Wave[] waves;
}

[System.Serializable]
public class Wave
{
    public int waveNumber;
    public WaveEnemy[] enemies;
    public float spawnInterval = 1f;
}

[System.Serializable]
public class WaveEnemy
{
    public EnemyData data;
    public int count = 1;
}
