/*
 * Shows and edits shared settings. LoadSettings copies the stored volumes (0 to 100, shown as 0 to
 * 1) and the hint and jackal flags into the controls, and ApplySettings writes them back, applies
 * the volumes and saves. Two flags guard against changes the code makes itself: isLoaded keeps
 * ApplySettings idle while LoadSettings fills the controls, and isChangeVideoMode keeps
 * ChangeVideoMode from toggling fullscreen while Update copies Screen.fullScreen into the toggle
 * and during the first frame after enabling.
 */
using UnityEngine;
using UnityEngine.UI;

namespace game
{
    public class SettingsPanelControl : MonoBehaviour
    {
        public Slider soundSlider;
        public Slider musicSlider;
        public Toggle full_screen_button;
        public Toggle hints_button;
        public Toggle jackal_button;

        private bool isLoaded;
        private bool isChangeVideoMode;

        private void OnEnable()
        {
            LoadSettings();

            if (CScreenResolutionController.Instance && 
                CScreenResolutionController.Instance.IsFailWindowed)
            {
                full_screen_button.interactable = false;
            }
            // Video mode changes are allowed only from the next frame on.
            StartCoroutine(FreeVideoMode());
        }

        public Panel warningPanel;

        private System.Collections.IEnumerator FreeVideoMode()
        {
            yield return null;
            isChangeVideoMode = true;
        }

        public void LoadSettings()
        {
            // Setting slider values raises their change events; if those call ApplySettings, it
            // returns without writing half-loaded values.
            isLoaded = false;
            soundSlider.value = ProfileManager.GetCommonProperty("sound_volume") / 100f;
            musicSlider.value = ProfileManager.GetCommonProperty("music_volume") / 100f;
            hints_button.isOn = ProfileManager.GetCommonProperty("isShowHint") != 0;
            jackal_button.isOn = ProfileManager.GetCommonProperty("isJackal") != 0;

            isLoaded = true;
        }

        public void ApplySettings()
        {
            if (!isLoaded)
            {
                return;
            }
            // The cast truncates, so 0.756 is stored as 75.
            ProfileManager.SetCommonProperty("sound_volume", (int)(soundSlider.value * 100));
            ProfileManager.SetCommonProperty("music_volume", (int)(musicSlider.value * 100));
            ProfileManager.SetCommonProperty("isShowHint", (hints_button.isOn ? 1 : 0));
            ProfileManager.SetCommonProperty("isJackal", (jackal_button.isOn ? 1 : 0));

            CSoundManager.SetMusicVolume(musicSlider.value);
            CSoundManager.SetSoundVolume(soundSlider.value);
            SaveSettings();
        }

        public void PlayExampleSound()
        {
            AudioSource audio = gameObject.GetComponent<AudioSource>();
            // A sound that is still playing is not restarted; the example plays at the sound
            // slider volume.
            if (audio.isPlaying == false)
            {
                audio.volume = soundSlider.value;
                audio.Play();
            }
        }

        public void SaveSettings()
        {
            ProfileManager.SaveProfile();
        }

        public void ChangeVideoMode()
        {
            if (!isChangeVideoMode)
            {
                return;
            }
            // The flag is cleared while switching, so a nested call does nothing.
            isChangeVideoMode = false;
            Screen.fullScreen = !Screen.fullScreen;
            isChangeVideoMode = true;
        }

        private void Update()
        {
            // Copies the real fullscreen state into the toggle each frame with ChangeVideoMode
            // blocked, so this update does not flip the mode back.
            isChangeVideoMode = false;
            full_screen_button.isOn = Screen.fullScreen;
            isChangeVideoMode = true;
        }
    }
}
