using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MainMenuTests : GameTest
{
    [Fact]
    public void SettingsKeepVolumesOnBackAndPlayLoadsTheGame()
    {
        Assert.False(GameObject.FindWithTag("Untagged") == null);
        Run("click Settings", "slide MasterVolume 0.4", "slide SFXVolume 0.5", "click Back");
        Assert.Equal(0.4f, AudioListener.volume, 3);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("SFXVolume", 1f), 3);

        Run("click Play", "wait 2");
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
    }
}
