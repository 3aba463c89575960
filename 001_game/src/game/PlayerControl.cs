/*
 * Runs the player selection panel. It reads profile names stored under numbered keys, drops and
 * reports any profile that fails the check, shows the names in the row text fields and highlights
 * one row through activeIndex. Start loads the names, then loads the last remembered player
 * through SafetyLoadProfile, which also applies the cursor, volume and difficulty settings from
 * the loaded profile. The create, delete and select actions keep playersNames, activeIndex and the
 * numbered keys in step, and FillPlayersName rewrites the keys after each change. Selecting a
 * player or changing difficulty clears NotChangedPlayer, so disabling the panel then moves to the
 * main menu scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace game
{
    public class PlayerControl : MonoBehaviour
    {
        // Необходимо прикрепить список всех текстовых полей
        public List<Text> textFields;
        public Panel deletePanel;
        public Panel createPanel;
        public Button createPanelCanselButton;
        public Button createPanelOkButton;
        public Panel mesagePanel;
        public InputField inputField;
        public Text messageField;
        public List<Toggle> modeButtons;
        public Text playerNameOnButton;
        public Button CreateButton;

        /// <summary>
        /// Prefix of the numbered keys, so the names are stored under PlayerName0, PlayerName1 and
        /// so on, in row order.
        /// </summary>
        private readonly string key = "PlayerName";
        /// <summary>
        /// Marker stored as last_player_name when no player is remembered; SafetyLoadProfile treats
        /// a match as "no player" and offers the create panel.
        /// </summary>
        private readonly string defaultValue = "%#$!";

        // список имён игроков в памяти
        private List<string> playersNames;
        // отмеченный в данный момент - по индексу
        private int activeIndex;
        /// <summary>
        /// Panel on this object, set in OnEnable; ButtonClick ignores clicks unless it is the
        /// current panel.
        /// </summary>
        private Panel self;
        /// <summary>
        /// True only inside SetActivModeButtons, so both ReSet methods return at once instead of
        /// writing the difficulty while the toggles are set from the profile.
        /// </summary>
        private bool flagNotReSetDifficulty;
        /// <summary>
        /// Stays true until a player is selected or the difficulty is changed; while it is true,
        /// OnDisable only lets the panel hide and does not move to the main menu scene.
        /// </summary>
        private bool NotChangedPlayer;

        private void OnEnable()
        {
            self = GetComponent<Panel>();
            inputField.text = "";
            NotChangedPlayer = true;
        }

        private void OnDisable()
        {
            if (NotChangedPlayer)
            {
                return;
            }
            SceneManager.Instance.MoveToScene("MainMenuScene", true);
        }


        // Start is called before the first frame update
        private void Start()
        {
            Panel panelP = this.gameObject.GetComponent<Panel>();
            // The panel is opened before loading, so that a valid remembered player can close it
            // again at the end of Start.
            panelP.Open();
            // Loading the names first fills playersNames, which SafetyLoadProfile and
            // FindActiveIndex search.
            LoadPlayersName();
            string UserNameAcceptedChars = TextReplaceController.GetTextByKey("UserNameAcceptedChars");
            // Returning '\0' from onValidateInput drops the typed character, so only characters
            // found in the localized UserNameAcceptedChars text get into the name.
            inputField.onValidateInput += (input, charIndex, addedChar) => (UserNameAcceptedChars.IndexOf(addedChar) >= 0) ? addedChar : '\0';
            transform.localPosition = new Vector3();

            // Falls back to defaultValue when no last player is stored, which sends
            // SafetyLoadProfile down the create panel path.
            string currentName = ProfileManager.GetString("last_player_name", defaultValue);
            bool result = SafetyLoadProfile(currentName);
            if (playersNames.Count > 0)
            {
                // Loads and shows the highlighted profile; this clears NotChangedPlayer, which the
                // next line sets back so the start-up selection does not count as a change.
                SelectActivePlayer(false);
            }
            NotChangedPlayer = true;

            // The panel closes only when the remembered profile loaded and the panel is still
            // current, so a missing or broken profile keeps the selection open.
            if (result && panelP.IsCurrent)
            {
                panelP.Close();
            }
            
            ReloadPlayerName();
        }

        public void ReloadPlayerName()
        {
            string name = ProfileManager.GetCurrentProfileName();
            // With no players the welcome text gets an empty name, whatever profile name
            // ProfileManager still reports.
            if (playersNames.Count <= 0)
            {
                name = "";
            }
            playerNameOnButton.text = TextReplaceController.GetTextWithParameter<string>("MainMenu_WelcomeTxt", name);
        }

        /// <summary>
        /// Loads a profile and applies its cursor, volume and difficulty settings whether or not
        /// the load worked, and returns only the load result.
        /// </summary>
        private bool SafetyLoadProfile(string profileName)
        {
            bool result = TryLoadProfile(profileName);
            GameController.SetSystemCursor(ProfileManager.GetCommonProperty("isSystemCursor") == 1);
            // The marker name means nobody is remembered: any message is closed and the create
            // panel opens if the list is empty.
            if (defaultValue == profileName)
            {
                mesagePanel.Close();
                ActivateCreatePanelIfNeeded();
            }
            else
            {
                // A message that is still open here, such as the broken-profile report from
                // LoadPlayersName, cannot be closed with Esc, and its button leads on to the
                // create panel.
                if (mesagePanel.IsCurrent)
                {
                    mesagePanel.IsIgnoreEsc = true;
                    mesagePanel.GetComponentInChildren<Button>().onClick.AddListener(ActivateCreatePanelIfNeeded);
                }
            }
            // A name missing from the list gives index playersNames.Count, the first empty row;
            // for 3 names that is 3, which the next check turns back into 0. When all rows are
            // full, SetActiveIndex ignores that index and the old index stays.
            FindActiveIndex(profileName);
            if (activeIndex >= playersNames.Count)
            {
                SetActiveIndex(0);
            }
            // Volumes are stored as 0 to 100 and passed on as 0 to 1, so 75 becomes 0.75.
            CSoundManager.SetMusicVolume(ProfileManager.GetCommonProperty("music_volume") / 100f);
            CSoundManager.SetSoundVolume(ProfileManager.GetCommonProperty("sound_volume") / 100f);
            // The difficulty value is used as a toggle index, so it must be below
            // modeButtons.Count.
            SetActivModeButtons((int)ProfileManager.CurrentProfileDifficulty);
            return result;
        }

        private void LoadPlayersName()
        {
            playersNames = new List<string>();

            string profileName;
            System.Text.StringBuilder wrongProfiles = new System.Text.StringBuilder();
            int countWrongProfiles = 0;
            // Reading stops at the first missing index, so names stored after a gap are not read.
            for (int i = 0; ProfileManager.HasKey(key + i); i++)
            {
                profileName = ProfileManager.GetString(key + i, "");
                // Profiles that fail the check are deleted and collected as ", name" pieces for a
                // single error message.
                if (ProfileManager.checkProfile(profileName) == READ_PROFILE_RESULT.SUCCESS)
                {
                    playersNames.Add(profileName);
                }
                else
                {
                    countWrongProfiles++;
                    wrongProfiles.Append(", ");
                    wrongProfiles.Append(profileName);
                    ProfileManager.deleteProfile(profileName);
                }
            }
            if (countWrongProfiles != 0)
            {
                // Removes the leading ", ": bad profiles A and B give ", A, B", which is shown as
                // "A, B" with the plural message key.
                wrongProfiles.Remove(0, 2);
                string message = (countWrongProfiles > 1) ? "ErrorSaveGameMessageSeveral" : "ErrorSaveGameMessageSingle";
                ActivateMessagePanel(message, wrongProfiles.ToString());
            }
                    
            // Pulls activeIndex back onto the last remaining row, so 4 with only 2 names left
            // becomes 1.
            if (activeIndex >= playersNames.Count && activeIndex > 0)
            {
                SetActiveIndex(playersNames.Count - 1);
            }

            if (activeIndex < 0)
            {
                activeIndex = 0;
            }

            // Rewrites the keys from the cleaned list, so deleted profiles leave no gap in the
            // numbering.
            FillPlayersName();

            // The create button shows only while a row is free.
            CreateButton.gameObject.SetActive(playersNames.Count < textFields.Count);
        }

        private void FindActiveIndex(string searchName)
        {
            for (int i = 0; i < playersNames.Count; i++)
            {
                if (playersNames[i] == searchName)
                {
                    SetActiveIndex(i);
                    return;
                }
            }
            // No match selects index Count, one past the last name.
            SetActiveIndex(playersNames.Count);
        }

        private void SetActiveIndex(int index)
        {
            // Indexes at or above the number of rows are ignored, which leaves both the highlight
            // and activeIndex unchanged.
            if (index >= textFields.Count)
                return;

            // The highlight is the colour of the Image on each text field's parent: transparent
            // for the old row, white for the new one.
            textFields[activeIndex].transform.parent.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            activeIndex = index;
            textFields[activeIndex].transform.parent.GetComponent<Image>().color = Color.white;
        }

        /// <summary>
        /// Makes the rows and numbered keys match playersNames, then saves. With 2 names and 4 rows
        /// it writes keys 0 and 1, deletes keys 2 and 3 and hides the last two rows.
        /// </summary>
        private void FillPlayersName()
        {
            int i;
            for (i = 0; i < playersNames.Count; i++)
            {
                ProfileManager.DeleteKey(key + i);
                textFields[i].text = playersNames[i];
                ProfileManager.SetString(key + i, playersNames[i]);
                textFields[i].transform.parent.gameObject.SetActive(true);
            }
            for (; i < textFields.Count; i++)
            {
                ProfileManager.DeleteKey(key + i);
                textFields[i].text = "";
                textFields[i].transform.parent.gameObject.SetActive(false);
            }

            // Saves once, after all key changes.
            ProfileManager.SaveProfile();
        }

        #region Functions
        public void ButtonClick(int index)
        {
            // Row clicks count only while this panel is the current one.
            if (!self.IsCurrent)
                return;

            // Clicking an empty row selects the last profile; with no profiles this passes -1,
            // which SetActiveIndex does not stop, as it only checks the upper bound.
            if (index >= playersNames.Count)
                index = playersNames.Count - 1;

            SetActiveIndex(index);
        }

        public void ActivateCreatePanelIfNeeded()
        {
            // Opens the create panel only when there are no players; otherwise it closes it.
            ActivateCreatePanel(playersNames.Count <= 0);
            // Runs after ActivateCreatePanel, which clears the field, so the default name replaces
            // the empty text in both cases.
            inputField.text = TextReplaceController.GetTextByKey("DefaultPlayerName");
        }

        public void ActivateCreatePanel(bool isActivate)
        {
            if (isActivate)
            {
                createPanel.Open();
                inputField.text = "";
                inputField.ActivateInputField();
                // With no players, Cancel is disabled and Esc is ignored, so the panel can only be
                // left by creating a player.
                createPanelCanselButton.interactable = playersNames.Count > 0;
                createPanel.IsIgnoreEsc = playersNames.Count <= 0;
                // Sets the OK button state for the now empty field.
                OnTextChange();
            }
            else
            {
                createPanel.IsIgnoreEsc = false;
                createPanel.Close();
            }
        }

        /// <summary>
        /// OK is enabled only for a non-empty name that differs from every existing name ignoring
        /// case, so "bob" is blocked when "Bob" exists.
        /// </summary>
        public void OnTextChange()
        {
            createPanelOkButton.interactable = inputField.text.Length > 0;

            for (int i = 0; i < playersNames.Count; i++)
            {
                if (playersNames[i].ToLower() == inputField.text.ToLower())
                {
                    createPanelOkButton.interactable = false;
                }
            }

        }

        public void CreateNewPlayer()
        {
            string newPlayerName = inputField.text;
            // Contains compares with case, so this check is narrower than the one in OnTextChange.
            if (newPlayerName == "" || playersNames.Contains(newPlayerName))
            {
                return;
            }
            if (playersNames.Count < textFields.Count)
            {
                // Highlights index Count before the Add, which is exactly where the new name
                // lands.
                SetActiveIndex(playersNames.Count);
                playersNames.Add(newPlayerName);
                FillPlayersName();
                // The key list is written and saved before the profile is created and then loaded
                // by SelectActivePlayer.
                ProfileManager.createProfile(newPlayerName);
                ProfileManager.SetString("last_player_name", newPlayerName);
                SelectActivePlayer(false);
            }
            // The create panel closes even when all rows were full and nothing was added.
            ActivateCreatePanel(false);
            CreateButton.gameObject.SetActive(playersNames.Count < textFields.Count);

            inputField.text = "";
        }

        public void DeleteActivePlayer()
        {

            if (activeIndex >= playersNames.Count)
                return;

            string deleted_name = playersNames[activeIndex];
            playersNames.RemoveAt(activeIndex);
            // When the last row was removed, the highlight moves up one: deleting row 2 of 3 names
            // leaves row 1 active.
            if (activeIndex >= playersNames.Count && playersNames.Count > 0)
            {
                SetActiveIndex(activeIndex - 1);
            }
            FillPlayersName();

            // The profile data is deleted after the keys are rewritten and saved.
            ProfileManager.deleteProfile(deleted_name);
            if (playersNames.Count > 0)
            {
                // Loads the player that is now highlighted, so a remaining player becomes active.
                SelectActivePlayer(false);
                CreateButton.gameObject.SetActive(playersNames.Count < textFields.Count);
                return;
            }
            // With no players left, the marker is stored, the welcome text is cleared and the
            // create panel is forced open.
            ProfileManager.SetString("last_player_name", defaultValue);
            playerNameOnButton.text = "";
            ActivateCreatePanelIfNeeded();
        }

        public void SelectActivePlayer(bool need_close_panel = true)
        {
            if (activeIndex >= playersNames.Count)
                return;

            // Any selection counts as a change, so disabling the panel afterwards moves to the
            // main menu scene.
            NotChangedPlayer = false;
            string name = playersNames[activeIndex];

            // A profile that fails to load is removed from the list. DeleteActivePlayer then
            // selects the next row, so broken profiles are dropped one after another until one
            // loads or none remain.
            if (!SafetyLoadProfile(name))
                DeleteActivePlayer();

            if (need_close_panel)
            {
                ClosePanel();
            }

            ReloadPlayerName();
        }

        public void ClosePanel()
        {
            GetComponent<Panel>().Close();
        }

        /// <summary>
        /// Opens the message panel with localized text; an empty param means the key is looked up
        /// without a parameter.
        /// </summary>
        public void ActivateMessagePanel(string mesage, string param = "")
        {
            mesagePanel.Open();
            if (param == "")
            {
                messageField.text = TextReplaceController.GetTextByKey(mesage);
                return;
            }
            messageField.text = TextReplaceController.GetTextWithParameter<string>(mesage, param);
        }

        private bool TryLoadProfile(string name)
        {
            READ_PROFILE_RESULT result = ProfileManager.loadProfile(name);
            // Only a missing file or a hash mismatch counts as failure: the profile is deleted and
            // the last player forgotten. Any other result is saved and remembered as the last
            // player.
            if (result == READ_PROFILE_RESULT.FILE_NOT_FOUND || result == READ_PROFILE_RESULT.HASH_DOES_NOT_MATCH)
            {
                ProfileManager.deleteProfile(name);
                ProfileManager.DeleteKey("last_player_name");
                return false;
            }
            ProfileManager.SaveProfile();
            ProfileManager.SetString("last_player_name", name);
            return true;
        }

        public void SetActivModeButttonsCurentDifficulty()
        {
            SetActivModeButtons((int)ProfileManager.CurrentProfileDifficulty);
        }

        private void SetActivModeButtons(int index)
        {
            // Blocks the ReSet methods while the toggles change.
            flagNotReSetDifficulty = true;
            // The chosen toggle is turned on before the others are turned off.
            modeButtons[index].isOn = true;
            for (int i = 0; i < modeButtons.Count; i++)
            {
                if (index != i)
                {
                    modeButtons[i].isOn = false;
                }
            }
            flagNotReSetDifficulty = false;
        }

        public void ReSetDifficulty(int difficulty)
        {
            if (flagNotReSetDifficulty)
            {
                return;
            }
            // Changing difficulty counts as a change, so leaving the panel moves to the main menu
            // scene.
            NotChangedPlayer = false;
            ProfileManager.CurrentProfileDifficulty = (DIFFICULTY_NAMES)difficulty;
            ProfileManager.SaveProfile();

            //Если уже есть профиль игрока
            if (playersNames.Count == 1)
            {
                // With exactly one profile the panel closes after the choice; with more profiles
                // it stays open.
                ClosePanel();
            }
        }

        public void ReSetDifficultyByButtons()
        {
            if (flagNotReSetDifficulty)
            {
                return;
            }
            NotChangedPlayer = false;
            int index = 0;
            // Takes the first toggle that is on; if none is on, difficulty 0 is stored.
            for (int i = 0; i < modeButtons.Count; i++)
            {
                if (modeButtons[i].isOn)
                {
                    index = i;
                    break;
                }
            }
            
            ProfileManager.CurrentProfileDifficulty = (DIFFICULTY_NAMES)index;
            ProfileManager.SaveProfile();
        }

        #endregion
    }
}
