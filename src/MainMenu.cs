/*
 * Drives the main menu: it starts a new game or continues a save by loading the game scene, and
 * toggles a settings panel whose three sliders set master, music and effects volume. Slider
 * changes apply immediately, but PlayerPrefs stores them only when the panel is closed with Back,
 * and Start reads them back into the sliders and audio.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    [Header("Game Scene")]
    [SerializeField] private int gameSceneIndex = 1; // Build Index игровой сцены (0 = MainMenu)

    [Header("Panels")]
    [SerializeField] private GameObject settingsPanel;

    [Header("Continue")]
    [SerializeField] private Button continueButton;

    [Header("Settings Sliders")]
    [SerializeField] private Slider masterVolumeSlider;
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField] private Slider sfxVolumeSlider;

    private const string KEY_MASTER = "MasterVolume";
    private const string KEY_MUSIC = "MusicVolume";
    private const string KEY_SFX = "SFXVolume";

    private void Start()
    {
        // Time.timeScale is global, so a pause or game-over freeze from the game scene would
        // otherwise carry into the menu.
        Time.timeScale = 1f;  // сбрасываем паузу на случай выхода из игры

        if (settingsPanel != null) settingsPanel.SetActive(false);
        if (continueButton != null)
            continueButton.gameObject.SetActive(SaveSystem.Instance != null && SaveSystem.Instance.HasSave);

        LoadVolumeSettings();
    }

    public void OnPlayPressed() => SceneManager.LoadScene(gameSceneIndex);

    public void OnContinuePressed()
    {
        if (SaveSystem.Instance != null && SaveSystem.Instance.HasSave)
        {
            // Loads the save data first, then the game scene; nothing happens if no save exists.
            SaveSystem.Instance.Load();
            SceneManager.LoadScene(gameSceneIndex);
        }
    }

    public void OnSettingsPressed()
    {
        if (settingsPanel != null) settingsPanel.SetActive(true);
    }

    public void OnQuitPressed()
    {
        Application.Quit();
    }

    public void OnBackPressed()
    {
        SaveVolumeSettings();
        if (settingsPanel != null) settingsPanel.SetActive(false);
    }

    // ---------- Volume ----------

    public void OnMasterVolumeChanged(float value) => AudioListener.volume = value;

    public void OnMusicVolumeChanged(float value)
    {
        if (AudioManager.Instance != null)
            AudioManager.Instance.SetMusicVolume(value);
    }

    public void OnSFXVolumeChanged(float value)
    {
        if (AudioManager.Instance != null)
            AudioManager.Instance.SetSFXVolume(value);
    }

    private void LoadVolumeSettings()
    {
        // Missing keys default to 1, so a first launch plays at full volume on all three channels.
        float master = PlayerPrefs.GetFloat(KEY_MASTER, 1f);
        float music = PlayerPrefs.GetFloat(KEY_MUSIC, 1f);
        float sfx = PlayerPrefs.GetFloat(KEY_SFX, 1f);

        // Master volume goes straight to the global AudioListener; music and effects go through
        // AudioManager when it is present.
        AudioListener.volume = master;

        if (masterVolumeSlider != null) masterVolumeSlider.value = master;
        if (musicVolumeSlider != null) musicVolumeSlider.value = music;
        if (sfxVolumeSlider != null) sfxVolumeSlider.value = sfx;

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetMusicVolume(music);
            AudioManager.Instance.SetSFXVolume(sfx);
        }
    }

    private void SaveVolumeSettings()
    {
        // Saves only the sliders that are assigned; PlayerPrefs.Save then writes them to disk.
        if (masterVolumeSlider != null) PlayerPrefs.SetFloat(KEY_MASTER, masterVolumeSlider.value);
        if (musicVolumeSlider != null) PlayerPrefs.SetFloat(KEY_MUSIC, musicVolumeSlider.value);
        if (sfxVolumeSlider != null) PlayerPrefs.SetFloat(KEY_SFX, sfxVolumeSlider.value);
        PlayerPrefs.Save();
    }
}
