/*
 * Initialize must run first: it sets the static Instance and config, adds a looping music source
 * and a sound source to the object, and subscribes to sceneLoaded. Every static call below reads
 * Instance, so any of them throws NullReferenceException before Initialize. Each scene load goes
 * through OnSceneLoaded to StartSceneMusic. Both volumes are static, so they can be set before
 * Initialize; the music volume reaches musicSource at once, the sound volume only at each Play.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace game
{
    /// <summary>
    /// The persistent sound manager: scene music (the menu music in menus, the setting's music in
    /// levels), button sounds and the two volumes (0..1).
    /// </summary>
    public class CSoundManager : MonoBehaviour
    {
        private static CSoundManager Instance;

        private SoundManagerConfig config;
        private AudioSource musicSource;
        private AudioSource soundSource;
        /// <summary>
        /// Applied to the source only inside Play, so a change affects the next sound and not one
        /// already playing.
        /// </summary>
        private static float soundVolume = 0.5f;

        public static float musicVolume { get; private set; } = 0.5f;

        public void Initialize(SoundManagerConfig soundManagerConfig)
        {
            Instance = this;
            config = soundManagerConfig;
            DontDestroyOnLoad(gameObject);
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.loop = true;
            musicSource.volume = musicVolume;
            soundSource = gameObject.AddComponent<AudioSource>();
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDestroy()
        {
            // Removes the handler from the static sceneLoaded event, which would otherwise keep
            // calling OnSceneLoaded on a destroyed object.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            StartSceneMusic();
        }

        public static SoundManagerConfig GetSoundManagerConfig() => Instance.config;

        /// <summary>
        /// Plays clip on source at the sound volume, after delay seconds; a missing clip plays
        /// nothing.
        /// </summary>
        public static void StartSound(MonoBehaviour owner, AudioSource source, AudioClip clip, float delay = 0)
        {
            if (source == null || clip == null)
            {
                return;
            }
            // A zero or negative delay plays at once; a positive one runs as a coroutine on owner,
            // so it is dropped if owner's object is deactivated or destroyed first.
            if (delay > 0)
            {
                owner.StartCoroutine(PlayAfter(source, clip, delay));
                return;
            }
            Play(source, clip);
        }

        private static IEnumerator PlayAfter(AudioSource source, AudioClip clip, float delay)
        {
            yield return new WaitForSeconds(delay);
            Play(source, clip);
        }

        private static void Play(AudioSource source, AudioClip clip)
        {
            // Swapping the clip on a shared source cuts off whatever it was playing, so button
            // sounds on soundSource replace one another.
            source.clip = clip;
            source.volume = soundVolume;
            source.Play();
        }

        public static void StartButtonSound(AudioClip clip)
        {
            StartSound(Instance, Instance.soundSource, clip);
        }

        public static void ButtonClick() => StartButtonSound(Instance.config.ButtonClickClip);

        public static void ButtonPointerEnter() => StartButtonSound(Instance.config.ButtonPointerEnter);

        /// <summary>
        /// The setting's music in a level scene, the menu music anywhere else.
        /// </summary>
        public static void StartSceneMusic()
        {
            var sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            var clip = Instance.config.MainMenu;
            // Example: active scene Level_12 with current level 12 gives setting index 1, so
            // SettingSounds needs at least two entries; with fewer, the menu music plays.
            if (sceneName != null && sceneName.StartsWith("Level_") && Instance.config.SettingSounds.Count > GameController.CurrentSettingIndex)
            {
                clip = Instance.config.SettingSounds[GameController.CurrentSettingIndex];
            }
            // Keeps the clip running rather than restarting it when a new scene wants the same
            // music, such as one menu scene after another.
            if (Instance.musicSource.clip == clip && Instance.musicSource.isPlaying)
            {
                return;
            }
            Instance.musicSource.clip = clip;
            Instance.musicSource.Play();
        }

        /// <summary>
        /// Pause keeps the playback position, so ContinueSceneMusic resumes where it stopped.
        /// </summary>
        public static void PauseSceneMusic() => Instance.musicSource.Pause();

        public static void ContinueSceneMusic() => Instance.musicSource.UnPause();

        public static void SetMusicVolume(float v)
        {
            musicVolume = v;
            // Before Initialize only the stored value changes; Initialize applies it to the new
            // music source.
            if (Instance)
            {
                Instance.musicSource.volume = v;
            }
        }

        public static void SetSoundVolume(float v)
        {
            soundVolume = v;
        }
    }
}
