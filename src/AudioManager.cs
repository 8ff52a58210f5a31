using UnityEngine;

/// <summary>
/// The pool sources are added to this same GameObject, so it always carries AudioSource components.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance in Awake. The static Play and PlayMusic read it without a null
    /// check, so calling them before that Awake throws.
    /// </summary>
    public static AudioManager Instance;

    [SerializeField] private SoundsSO SO;

    [Header("Settings")]
    [SerializeField] private int poolSize = 10;

    [SerializeField] private AudioSource musicSource;

    private float sfxVolume = 1f;
    /// <summary>
    /// Stays null until SetMusicVolume is called. While null, PlayMusic uses each event's own
    /// volume.
    /// </summary>
    private float? musicVolume;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // The pool must exist before anything calls Play, and Instance must already be set
            // because PlayMusic reads it.
            CreatePool();
            PlayMusic(SoundType.Music);

            DontDestroyOnLoad(gameObject);
        }
        else Destroy(gameObject);
    }

    #region Pool

    private AudioSource[] pool;
    private int poolIndex;

    private void CreatePool()
    {
        pool = new AudioSource[poolSize];

        for (int i = 0; i < poolSize; i++)
        {
            var src = gameObject.AddComponent<AudioSource>();
            src.playOnAwake = false;
            pool[i] = src;
        }
    }

    private AudioSource GetSource()
    {
        // The index advances before it is read, so with poolSize 10 the order is 1..9, then 0. A
        // source that is still playing gets reused, and its new volume and pitch also change the
        // sound already playing. poolSize must be at least 1, or the modulo divides by zero.
        poolIndex = (poolIndex + 1) % pool.Length;
        return pool[poolIndex];
    }
    #endregion

    #region Play

    /// <summary>
    /// Воспроизводит звуковое событие через AudioManager.
    /// </summary>
    /// <param name="type">Какой звук воспроизвести.</param>
    /// <param name="index">Номер аудиоклипа.</param>
    /// <param name="random">Выбирать клип случайно.</param>
    /// <param name="customSource">Использовать существующий источник звука, а не брать из пула.</param>
    /// <param name="volume">Дополнительная громкость.</param>
    public static void Play(SoundType type, int index = 0, bool random = true, AudioSource customSource = null, float volume = 1f)
    {
        // The enum value is used as an array index, so the order of sounds must follow SoundType.
        var e = Instance.SO.sounds[(int)type];
        if (e.clips.Length == 0) return;

        // index is used only when random is false and must be below clips.Length. The integer
        // Random.Range excludes its upper bound.
        AudioClip clip = e.clips[random ? Random.Range(0, e.clips.Length) : index];

        var source = customSource ?? Instance.GetSource();
        source.outputAudioMixerGroup = e.mixer;
        source.spatialBlend = e.spatialBlend;
        // Example: event 0.8 × call 0.5 × sfx 1 = 0.4.
        source.volume = e.volume * volume * Instance.sfxVolume;
        source.pitch = e.randomPitch
            ? Random.Range(e.pitchMin, e.pitchMax)
            : 1f;
        source.PlayOneShot(clip);
    }
    #endregion

    #region PlayMusic
    // Использовать этот метод только для проигания всей музыки в уровне, а не каждый момент идёт новый трек.
    // Каждый новый метод вызовет остановку предыдущей музыки.
    /// <summary>
    /// Воспроизводит звуковую дорожку из перечня.
    /// </summary>
    /// <param name="type">Какой трек воспроизвести в цикле.</param>
    /// <param name="index">Номер музыки из перечня.</param>
    public static void PlayMusic(SoundType type, int index = 0)
    {
        var e = Instance.SO.sounds[(int)type];
        if (e.clips.Length == 0) return;

        AudioClip clip = e.clips[index];
        Instance.musicSource.outputAudioMixerGroup = e.mixer;

        Instance.musicSource.clip = clip;
        Instance.musicSource.loop = true;
        // Once musicVolume is set, it replaces the event volume. sfxVolume never affects music.
        Instance.musicSource.volume = Instance.musicVolume ?? e.volume;
        Instance.musicSource.Play();
    }
    #endregion
    #region OverrideVoulume
    /// <summary>
    /// Изменить громкость для источника музыки в AudioManager.
    /// </summary>
    /// <param name="value">1 - максимальная громкость, 0 - выключить музыку.</param>
    public void SetMusicVolume(float value)
    {
        // Kept so that later PlayMusic calls keep this level.
        musicVolume = value;
        if (musicSource != null)
            musicSource.volume = value;
    }

    /// <summary>
    /// Изменить громкость звуковых эффектов (Play).
    /// </summary>
    /// <param name="value">1 - максимальная громкость, 0 - выключить звуки.</param>
    public void SetSFXVolume(float value)
    {
        // Only affects later Play calls. Sources that are already playing keep their volume.
        sfxVolume = value;
    }
    #endregion

}
