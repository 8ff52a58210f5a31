using UnityEngine;
using Xunit;

public class AudioAndLogTests : GameTest
{
    [Fact]
    public void SoundsPlayOnPooledSourcesAtTheSfxVolumeAndMusicLoops()
    {
        Assert.Contains("♪ Music (loop, volume 0.50)", Log.ToString());
        Run("click Settings", "slide SFXVolume 0.5", "slide MusicVolume 0.2", "click Back");
        var music = Object.FindFirstObjectByType<AudioManager>().transform.Find("Music").GetComponent<AudioSource>();
        Assert.Equal(0.2f, music.volume);
        AudioManager.PlayMusic(SoundType.Music);
        Assert.Equal(0.2f, music.volume);

        Play();
        Run("press leftButton");
        Assert.Contains("♪ ArmAttack (once, volume 0.40)", Log.ToString());
        Of<Health>().TakeDamage(100f, Vector3.zero, DamageType.ENEMY);
        Run("wait 180");
        Assert.Contains("♪ Death (once, volume 0.40)", Log.ToString());
        Assert.Contains("♪ Revive (once, volume 0.40)", Log.ToString());
    }

    [Fact]
    public void LogsAreWrittenByCategoryAsTheLoggerAllows()
    {
        Play();
        Run("press leftButton", "hold d", "wait 5", "release d");
        Assert.Contains("[COMBAT] Arm attack combo=1", Log.ToString());
        Assert.DoesNotContain("[MOVE]", Log.ToString());

        GameLogger.Instance.logCombat = false;
        int combat = Count("[COMBAT]");
        Run("wait 30", "press leftButton");
        Assert.Equal(combat, Count("[COMBAT]"));
    }
}
