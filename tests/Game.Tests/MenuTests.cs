/*
 * Drives the menus, the pause screen, the game-over screen and the HUD through the same text
 * commands a player would send (click, slide, press, wait), then reads the result back from scene
 * objects, PlayerPrefs, Time.timeScale and G.gameState. Each test inherits a fresh game from
 * GameTest, and Restart inside a test starts the program again over the same data folder, so
 * anything the game saved must survive it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Throws if no object has that name or it has no Text, since Named returns null when nothing
    /// matches.
    /// </summary>
    static string Shown(string name) => Named(name).GetComponent<Text>().text;

    [Fact]
    public void TheMainMenuKeepsVolumesOnBackPlaysAndQuits()
    {
        Assert.False(Named("SettingsPanel").activeSelf);
        Run("click Settings", "slide MasterVolume 0.4", "slide MusicVolume 0.3", "slide SFXVolume 0.5");
        // Moving the sliders alone stores no master volume yet: the saved value, or the default of
        // 1, is still 1 until Back is pressed.
        Assert.Equal(1f, PlayerPrefs.GetFloat("MasterVolume", 1f));
        Run("click Back");
        Assert.False(Named("SettingsPanel").activeSelf);
        // Restart resets AudioListener.volume to 1, so 0.4 here can only come from the master
        // slider applied on Back.
        Assert.Equal(0.4f, AudioListener.volume, 3);
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("MusicVolume", 1f), 3);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("SFXVolume", 1f), 3);

        Restart();
        // The slider is rebuilt by the restarted menu, so reading 0.5 proves the stored SFX value
        // is loaded back into it.
        Assert.Equal(0.5f, Named("SFXVolume").GetComponent<Slider>().value, 3);
        Run("click Play", "wait 2");
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);

        Restart();
        Run("click Quit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void GameOverRestartsTheLevelWithLivesOrGoesToTheMainMenu()
    {
        Play();
        // Starting with 2 lives, two deaths reach Game Over; each wait of 180 frames outlasts the
        // 170-frame revive checked in PlayerTests.
        for (int i = 0; i < 2; i++)
        {
            Of<Health>().TakeDamage(100f, Vector3.zero, DamageType.ENEMY);
            Run("wait 180");
        }
        Run("press escape");
        Assert.False(Named("PausePanel").activeSelf); // no pause during Game Over
        Run("click Restart", "wait 2");
        // After Restart the lives are back at 2, time runs again and health is full.
        Assert.Equal(2, G.gameState.Lives);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Named("GameOverPanel").activeSelf);
        Assert.Equal(100f, Of<Health>().CurrentHealth);

        for (int i = 0; i < 2; i++)
        {
            Of<Health>().TakeDamage(100f, Vector3.zero, DamageType.ENEMY);
            Run("wait 180");
        }
        Run("click ToMainMenu", "wait 2");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        // The lives read 2 again after going to the menu from a second Game Over.
        Assert.Equal(2, G.gameState.Lives);
    }

    [Fact]
    public void PauseShowsModulesEquipsFromTheInventoryAmputatesAndResumes()
    {
        Play();
        Run("wait 50", "press escape");
        Assert.Equal(0f, Time.timeScale);
        // While paused, attack and dodge input is ignored and writes nothing to the log.
        Run("press leftButton", "press q");
        Assert.DoesNotContain("Arm attack", Log.ToString());
        Assert.DoesNotContain("Leg dodge", Log.ToString());
        Assert.Matches(@"Рука: Mannequin Arm  \(\d+% отторжения\)", Shown("EquippedArm"));
        // Four entries before and after equipping Cat Claw: the worn Mannequin Arm takes its place
        // in the inventory.
        Assert.Equal(4, Named("Inventory").transform.childCount);

        Run("click Cat Claw", "wait 1");
        Assert.Equal(Game.Assets.CatClaw, Of<PlayerBody>().equippedArm);
        Assert.StartsWith("Рука: Cat Claw  (0%", Shown("EquippedArm"));
        Assert.Equal(4, Named("Inventory").transform.childCount);

        Run("click AmputateLeg", "wait 1");
        Assert.Null(Of<PlayerBody>().equippedLeg);
        Assert.StartsWith("Нога: — пусто —", Shown("EquippedLeg"));

        Run("click Resume", "wait 1");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Named("PausePanel").activeSelf);
        Run("press leftButton");
        Assert.Contains("Arm attack", Log.ToString());
        Run("press escape", "press escape");
        Assert.False(Named("PausePanel").activeSelf);
    }

    [Fact]
    public void TheHudShowsHealthRejectionModulesAndLives()
    {
        Play();
        Assert.Equal("100/100", Shown("HealthText"));
        Assert.Equal("Mannequin Arm", Shown("ArmLabel"));
        Assert.Equal("Mannequin Arm icon", Named("ArmIcon").GetComponent<Image>().sprite.name);
        Assert.Equal("x2", Shown("LivesText"));

        Of<Health>().TakeDamage(25f, Vector3.zero, DamageType.ENEMY);
        Run("wait 50");
        Assert.Equal("75/100", Shown("HealthText"));
        Assert.Equal(0.75f, Named("HealthBar").GetComponent<Slider>().value, 3);
        // After 50 frames the arm has gained about 2 points of rejection, which the slider shows
        // as a fraction of 100.
        Assert.InRange(Named("ArmRejection").GetComponent<Slider>().value, 0.01f, 0.05f);

        // The HUD is checked without waiting a frame, so amputation must refresh the labels at
        // once.
        Of<ModuleAmputation>().Amputate(ModuleSlot.Arm);
        Assert.Equal("—", Shown("ArmLabel"));
        Assert.False(Named("ArmIcon").GetComponent<Image>().enabled);
        Assert.Equal(0f, Named("ArmRejection").GetComponent<Slider>().value);

        Of<Health>().TakeDamage(100f, Vector3.zero, DamageType.ENEMY);
        // The lives text drops to x1 in the same call that kills the player.
        Assert.Equal("x1", Shown("LivesText"));
    }
}
