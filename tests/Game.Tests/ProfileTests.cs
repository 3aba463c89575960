/*
 * Drives the profile menu end to end. Each test starts a fresh game world through World.Start,
 * builds the main menu in code through ProfileMenu.Load, then clicks and types into its widgets
 * through Host. It checks the results in the profile store, in the files in the data directory and
 * in the widgets themselves. ProfileMenu wires plain Unity UI components to the game's
 * PlayerControl, SettingsPanelControl and LanguagePanelControl, and keeps the newest menu in the
 * static Current, so tests reread Current after any action that reloads the menu. Restart models
 * the next launch by copying one run's data directory into a fresh world and rerunning the
 * BeforeSceneLoad initializers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ProfileTests
    {
        // J5: first start, three players, select, delete with renumbering, difficulty and stars.
        [Fact]
        public void PlayersAreCreatedSelectedDeletedAndChooseDifficulty()
        {
            // World.Start returns the data directory where profile files are written. With no
            // player stored, the menu is expected to open on the create panel with Cancel
            // disabled.
            string data = World.Start();
            var m = ProfileMenu.Load();
            Assert.True(m.CreatePanel.IsCurrent);
            Assert.False(m.Cancel.interactable);

            m.Create("Anna");
            // The profile file is read as raw bytes and decoded as UTF-8. It must contain neither
            // an XML declaration nor the player name in plain text, while the name itself is kept
            // in the profile store under PlayerName0 and last_player_name.
            string annaFile = Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(data, "Anna.xml")));
            Assert.DoesNotContain("<?xml", annaFile);
            Assert.DoesNotContain("Anna", annaFile);
            Assert.Equal("Anna", ProfileManager.GetString("PlayerName0"));
            Assert.Equal("Anna", ProfileManager.GetString("last_player_name"));
            // The create panel is reopened through CreateButton before each further player is
            // added.
            ProfileMenu.Click(m.CreateButton);
            m.Create("Ben");
            ProfileMenu.Click(m.CreateButton);
            m.Create("Cara");

            // Rows follow slot order, so row 0 holds the first player. Select reloads the menu, so
            // m is reread from Current and given a frame before the welcome text and the hidden
            // player panel are checked.
            ProfileMenu.Click(m.Rows[0]);
            ProfileMenu.Click(m.Select);
            m = ProfileMenu.Current;
            Host.Frame();
            Assert.Equal("Anna", ProfileManager.GetCurrentProfileName());
            Assert.Equal("Welcome, Anna!", m.Welcome.text);
            Assert.False(m.Players.gameObject.activeSelf);

            // Deleting the middle one of three players shifts later players down. The second
            // player's file is removed, PlayerName1 then holds the third player, PlayerName2 is
            // gone, and the third row turns inactive. The selected row now holds the third player,
            // which is why the difficulty changes below land in that player's file.
            ProfileMenu.Click(m.PlayersButton);
            ProfileMenu.Click(m.Rows[1]);
            ProfileMenu.Click(m.Delete);
            ProfileMenu.Click(m.DeleteYes);
            Assert.False(File.Exists(Path.Combine(data, "Ben.xml")));
            Assert.Equal("Anna", ProfileManager.GetString("PlayerName0"));
            Assert.Equal("Cara", ProfileManager.GetString("PlayerName1"));
            Assert.False(ProfileManager.HasKey("PlayerName2"));
            Assert.False(m.Rows[2].activeSelf);

            // Modes holds one toggle per DIFFICULTY_NAMES name in declaration order, and the test
            // expects index 2 to be HARD. The change is expected in the file at once, with no
            // explicit save.
            ProfileMenu.Click(m.Modes[2]);
            Assert.Equal(DIFFICULTY_NAMES.HARD, XmlConfigHandler.LoadFromFile<CUserProfile>("Cara", out _).Difficulty);
            // SetStarValue(0, 3, 100) is stored under a key built from star index, level and
            // current difficulty, here Star_0_Lvl_3HARD, and is read back from the file after
            // SaveProfile.
            ProfileManager.SetStarValue(0, 3, 100);
            ProfileManager.SaveProfile();
            Assert.Equal(100, XmlConfigHandler.LoadFromFile<CUserProfile>("Cara", out _).GetProperty("Star_0_Lvl_3HARD"));
            Assert.True(ProfileManager.GetStar1(3));
            // Switching to the first mode makes GetStar1 read the key for that difficulty, which
            // was never set, so the star reads false.
            ProfileMenu.Click(m.Modes[0]);
            Assert.False(ProfileManager.GetStar1(3));
        }

        // J6: volumes and hints reach the profile and the sound manager; full screen switches.
        [Fact]
        public void SettingsStoreVolumesAndHintsAndSwitchFullScreen()
        {
            // WindowsPlayer is the platform where the full-screen toggle is expected to work. The
            // locked-toggle test below uses the default platform instead.
            World.Start(platform: "WindowsPlayer");
            var m = ProfileMenu.Load().WithPlayer("Anna");
            ProfileMenu.Click(m.SettingsButton);
            Host.Frame();

            // Volumes are saved as whole percentages, so 0.755 becomes 75 and 0.3 becomes 30, and
            // the reopened panel later shows 0.75. The sound manager, by contrast, receives the
            // unrounded values.
            m.Sound.value = 0.755f;
            m.Music.value = 0.3f;
            // The click turns the hints toggle off, which is saved as isShowHint 0.
            ProfileMenu.Click(m.Hints);
            var saved = XmlConfigHandler.LoadFromFile<CUserProfile>("Anna", out _);
            Assert.Equal(75, saved.GetProperty("sound_volume"));
            Assert.Equal(30, saved.GetProperty("music_volume"));
            Assert.Equal(0, saved.GetProperty("isShowHint"));
            // The test expects the sound manager's first AudioSource to carry the music volume and
            // the second one to carry the effect volume, which it reads after a button click.
            AudioSource[] manager = UnityEngine.Object.FindObjectOfType<CSoundManager>().GetComponents<AudioSource>();
            Assert.Equal(0.3f, manager[0].volume);
            CSoundManager.ButtonClick();
            Assert.Equal(0.755f, manager[1].volume);
            // Example plays the settings panel's own AudioSource, whose clip the constructor took
            // from the sound manager config.
            ProfileMenu.Click(m.Example);
            Assert.True(m.Settings.GetComponent<AudioSource>().isPlaying);

            // On this platform the toggle leaves full screen. After one frame both the screen and
            // the toggle read off.
            ProfileMenu.Click(m.FullScreen);
            Host.Frame();
            Assert.False(Screen.fullScreen);
            Assert.False(m.FullScreen.isOn);

            // Escape closes the settings panel. Reopening it loads the controls from the saved
            // profile, which is where the 0.755 to 0.75 rounding shows.
            Host.PressKey(KeyCode.Escape);
            Host.Frame();
            Assert.False(m.Settings.gameObject.activeSelf);
            ProfileMenu.Click(m.SettingsButton);
            Assert.Equal(0.75f, m.Sound.value);
            Assert.Equal(0.3f, m.Music.value);
            Assert.False(m.Hints.isOn);
        }

        // J4: the second language reloads the menu in that language, is saved and reported.
        [Fact]
        public void ChoosingRussianReloadsTheMenuInRussian()
        {
            World.Start();
            // The SDK is started before the menu loads, and the set_language entry checked at the
            // end is expected in the world log.
            GameInitializer.StartObraRio();
            Host.Frame();
            var m = ProfileMenu.Load().WithPlayer("Anna");
            // Texts in %key% form are replaced by their translation. An unknown key is shown as
            // the bare key with the percent signs removed.
            Assert.Equal("Player", m.Translated.text);
            Assert.Equal("NoSuchKey", m.Unknown.text);

            // The German toggle exists but is expected to stay hidden, and English, the current
            // language, starts switched on.
            ProfileMenu.Click(m.LanguageButton);
            Assert.False(m.Languages["de"].gameObject.activeSelf);
            Assert.True(m.Languages["en"].isOn);
            // Choosing a language reloads the menu, so m is reread from Current. The welcome line
            // is rebuilt from the new template with the player's name, and the code is stored
            // under LastLanguage.
            ProfileMenu.Click(m.Languages["ru"]);
            m = ProfileMenu.Current;
            Host.Frame();
            Assert.Equal("Игрок", m.Translated.text);
            Assert.Equal("Здравствуйте, Anna!", m.Welcome.text);
            Assert.Equal("ru", ProfileManager.GetString("LastLanguage"));
            Assert.Contains(World.Log, l => l.Contains("set_language") && l.Contains("new=ru"));
            Assert.DoesNotContain(World.Log, l => l.StartsWith("Exception"));
        }

        // The strings' source: the stored language at start, English without its file, the desktop file.
        [Fact]
        public void StringsComeFromTheStoredLanguageElseEnglishAndOnDesktopFromStreamingAssets()
        {
            string data = World.Start();
            // LastLanguage is read at start, so the stored value is tested through Restart, which
            // carries the stored settings into the next run.
            ProfileManager.SetString("LastLanguage", "ru");
            data = Restart(data);
            Assert.Equal("Игрок", TextReplaceController.GetTextByKey("DefaultPlayerName"));
            // A stored language whose strings are not available falls back to English, and no
            // exception is logged.
            ProfileManager.SetString("LastLanguage", "de");
            Restart(data);
            Assert.Equal("Player", TextReplaceController.GetTextByKey("DefaultPlayerName"));

            // On the WindowsPlayer platform, GetTextByKey returns the raw template with its #p
            // placeholder, and GetTextWithParameters puts each given parameter in its place.
            World.Start(platform: "WindowsPlayer");
            Assert.Equal("Welcome, #p!", TextReplaceController.GetTextByKey("MainMenu_WelcomeTxt"));
            Assert.Equal("Welcome, Anna!", TextReplaceController.GetTextWithParameters("MainMenu_WelcomeTxt", new[] { "Anna" }));
            Assert.Equal("Player", ProfileMenu.Load().Translated.text);
            Assert.DoesNotContain(World.Log, l => l.StartsWith("Exception"));
        }

        /// <summary>
        /// Typing filters the characters, so from A/n:n*a only the letters survive, giving Anna.
        /// Names compare without regard to case, so aNNA keeps Ok disabled and clicking it anyway
        /// writes no file. Because Type appends, the extra b makes the name aNNAb, which is free.
        /// </summary>
        [Fact]
        public void NameFieldDropsOtherCharsAndRefusesEmptyOrTakenNames()
        {
            string data = World.Start();
            var m = ProfileMenu.Load();
            m.Input.text = "";
            Host.Type(m.Input, "A/n:n*a");
            Assert.Equal("Anna", m.Input.text);
            ProfileMenu.Click(m.Ok);

            ProfileMenu.Click(m.CreateButton);
            Assert.False(m.Ok.interactable);
            Host.Type(m.Input, "aNNA");
            Assert.False(m.Ok.interactable);
            ProfileMenu.Click(m.Ok);
            Assert.False(File.Exists(Path.Combine(data, "aNNA.xml")));
            Host.Type(m.Input, "b");
            Assert.True(m.Ok.interactable);
        }

        /// <summary>
        /// A damaged profile is dropped at the next start. Its file is deleted, a message names the
        /// player, and the remaining player keeps slot 0 and stays selected.
        /// </summary>
        [Fact]
        public void BrokenProfileIsDeletedAtNextStartAndNamed()
        {
            string data = World.Start();
            var m = ProfileMenu.Load();
            m.Create("Anna");
            ProfileMenu.Click(m.CreateButton);
            m.Create("Ben");
            string ben = Path.Combine(data, "Ben.xml");
            byte[] bytes = File.ReadAllBytes(ben);
            // XOR with a nonzero mask always changes the byte, whatever it held, so the file is no
            // longer what the game wrote.
            bytes[bytes.Length / 2] ^= 0x55;
            File.WriteAllBytes(ben, bytes);

            data = Restart(data);
            m = ProfileMenu.Load();
            Assert.False(File.Exists(Path.Combine(data, "Ben.xml")));
            Assert.True(m.Message.gameObject.activeInHierarchy);
            Assert.Equal("The saved game of Ben was damaged and has been deleted.", m.Message.text);
            Assert.Equal("Anna", ProfileManager.GetString("PlayerName0"));
            Assert.False(ProfileManager.HasKey("PlayerName1"));
            Assert.Equal("Anna", ProfileManager.GetCurrentProfileName());
        }

        /// <summary>
        /// On the default platform, switching to windowed mode is expected to fail. The toggle is
        /// disabled and a click leaves the screen in full-screen mode.
        /// </summary>
        [Fact]
        public void FullScreenToggleIsLockedWhereWindowedModeFails()
        {
            World.Start();
            var m = ProfileMenu.Load().WithPlayer("Anna");
            ProfileMenu.Click(m.SettingsButton);
            Host.Frame();
            Assert.False(m.FullScreen.interactable);
            ProfileMenu.Click(m.FullScreen);
            Host.Frame();
            Assert.True(Screen.fullScreen);
        }

        // The next start of the game over the saved files of this one.
        static string Restart(string data)
        {
            // A second world gets its own directory, so callers must replace their data path with
            // the returned one. Files are copied before the BeforeSceneLoad initializers run, so
            // startup code finds the previous profiles and settings. Directory.GetFiles lists only
            // top-level files, and each is copied by its bare name.
            string next = World.Start(false);
            foreach (string file in Directory.GetFiles(data))
            {
                File.Copy(file, Path.Combine(next, Path.GetFileName(file)));
            }
            Host.RunInitializers(World.GameAssembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            return next;
        }
    }

    /// <summary>
    /// MainMenuScene as the scene holds it: a root panel with the player, settings and language panels.
    /// </summary>
    class ProfileMenu
    {
        /// <summary>
        /// Set each time MainMenuScene is built, so it always points to the newest menu. Tests
        /// reread it after any action that reloads the scene.
        /// </summary>
        public static ProfileMenu Current;
        public Panel Root, Players, CreatePanel, DeletePanel, MessagePanel, Settings;
        public PlayerControl Control;
        public List<GameObject> Rows = new List<GameObject>();
        public List<Toggle> Modes = new List<Toggle>();
        public Dictionary<string, Toggle> Languages = new Dictionary<string, Toggle>();
        public Button Ok, Cancel, CreateButton, Select, Delete, DeleteYes, PlayersButton, SettingsButton, LanguageButton, Example;
        public InputField Input;
        public Text Message, Welcome, Translated, Unknown;
        public Slider Sound, Music;
        public Toggle FullScreen, Hints;

        public static ProfileMenu Load()
        {
            // The builder is registered before LoadScene, so Host constructs the menu in code when
            // the scene loads.
            Host.RegisterScene("MainMenuScene", () => Current = new ProfileMenu());
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenuScene");
            // A few frames: the SDK's start may reload the menu once.
            Host.Run(3);
            return Current;
        }

        public static void Click(Component c) => Host.Click(c.gameObject);

        public static void Click(GameObject go) => Host.Click(go);

        /// <summary>
        /// Host.Type appends to the existing text, as the name test shows, so the field is cleared
        /// first and Ok then confirms the name.
        /// </summary>
        public void Create(string name)
        {
            Input.text = "";
            Host.Type(Input, name);
            Click(Ok);
        }

        // A first player, selected: the menu reloads and the player panel closes.
        public ProfileMenu WithPlayer(string name)
        {
            Create(name);
            // Select reloads the menu, so Current is returned instead of this instance.
            Click(Select);
            Host.Frame();
            return Current;
        }

        /// <summary>
        /// Builds the hierarchy that MainMenuScene would contain. Public fields of the controls are
        /// assigned directly, while the private ones, _languageGroup and Panel's Parent, go through
        /// Set.
        /// </summary>
        ProfileMenu()
        {
            var canvas = new GameObject("Canvas_UI", typeof(Canvas));
            // Root has no parent panel. Root and Players start active, and the other panels stay
            // inactive until opened.
            Root = NewPanel("MainMenu", canvas, null, true);
            Welcome = NewText("PlayerName", Root.gameObject, "");
            Translated = NewText("Title", Root.gameObject, "%DefaultPlayerName%");
            Unknown = NewText("Note", Root.gameObject, "%NoSuchKey%");

            Players = NewPanel("PlayerPanel", Root.gameObject, Root, true);
            Control = Players.gameObject.AddComponent<PlayerControl>();
            PlayersButton = NewButton("Players", Root.gameObject, () => Players.Open());
            Control.textFields = new List<Text>();
            // Three rows give three player slots. Each lambda captures its own copy of i, so row 1
            // reports 1 instead of the final loop value 3.
            for (int i = 0; i < 3; i++)
            {
                int row = i;
                var button = NewButton("Row" + i, Players.gameObject, () => Control.ButtonClick(row));
                button.gameObject.AddComponent<Image>();
                Rows.Add(button.gameObject);
                Control.textFields.Add(NewText("Name", button.gameObject, ""));
            }
            CreateButton = NewButton("Create", Players.gameObject, () => Control.ActivateCreatePanel(true));
            Select = NewButton("Select", Players.gameObject, () => Control.SelectActivePlayer(true));
            var group = NewObject("Modes", Players.gameObject).AddComponent<ToggleGroup>();
            // The toggles share one ToggleGroup, so at most one is on. The listener fires on every
            // change, so switching from one toggle to another calls ReSetDifficultyByButtons
            // twice, once for each toggle.
            foreach (var mode in Enum.GetNames(typeof(DIFFICULTY_NAMES)))
            {
                var toggle = NewObject(mode, group.gameObject).AddComponent<Toggle>();
                toggle.group = group;
                toggle.onValueChanged.AddListener(on => Control.ReSetDifficultyByButtons());
                Modes.Add(toggle);
            }

            CreatePanel = NewPanel("CreatePanel", Players.gameObject, Players, false);
            Input = NewObject("Input", CreatePanel.gameObject).AddComponent<InputField>();
            // Every text change calls OnTextChange, which the name test shows filtering the
            // characters and enabling or disabling Ok.
            Input.onValueChanged.AddListener(text => Control.OnTextChange());
            Ok = NewButton("Ok", CreatePanel.gameObject, () => Control.CreateNewPlayer());
            Cancel = NewButton("Cancel", CreatePanel.gameObject, () => Control.ActivateCreatePanel(false));
            DeletePanel = NewPanel("DeletePanel", Players.gameObject, Players, false);
            Delete = NewButton("Delete", Players.gameObject, () => DeletePanel.Open());
            // The delete runs first, and only then is the confirmation panel closed.
            DeleteYes = NewButton("Yes", DeletePanel.gameObject, () => { Control.DeleteActivePlayer(); DeletePanel.Close(); });
            MessagePanel = NewPanel("MessagePanel", Players.gameObject, Players, false);
            Message = NewText("Message", MessagePanel.gameObject, "");
            NewButton("Ok", MessagePanel.gameObject, () => MessagePanel.Close());

            // PlayerControl reads its panels, input, message field, mode toggles and welcome text
            // from these fields.
            Control.createPanel = CreatePanel;
            Control.deletePanel = DeletePanel;
            Control.mesagePanel = MessagePanel;
            Control.createPanelOkButton = Ok;
            Control.createPanelCanselButton = Cancel;
            Control.inputField = Input;
            Control.messageField = Message;
            Control.modeButtons = Modes;
            Control.playerNameOnButton = Welcome;
            Control.CreateButton = CreateButton;

            Settings = NewPanel("SettingsPanel", Root.gameObject, Root, false);
            SettingsButton = NewButton("Settings", Root.gameObject, () => Settings.Open());
            var settings = Settings.gameObject.AddComponent<SettingsPanelControl>();
            // The panel's AudioSource gets the button-click clip that Example plays.
            Settings.gameObject.AddComponent<AudioSource>().clip = CSoundManager.GetSoundManagerConfig().ButtonClickClip;
            settings.soundSlider = Sound = NewObject("Sound", Settings.gameObject).AddComponent<Slider>();
            settings.musicSlider = Music = NewObject("Music", Settings.gameObject).AddComponent<Slider>();
            settings.hints_button = Hints = NewObject("Hints", Settings.gameObject).AddComponent<Toggle>();
            settings.jackal_button = NewObject("Jackal", Settings.gameObject).AddComponent<Toggle>();
            settings.full_screen_button = FullScreen = NewObject("FullScreen", Settings.gameObject).AddComponent<Toggle>();
            // Every slider or toggle change saves all settings at once through ApplySettings,
            // while the full-screen toggle calls ChangeVideoMode instead.
            Sound.onValueChanged.AddListener(v => settings.ApplySettings());
            Music.onValueChanged.AddListener(v => settings.ApplySettings());
            Hints.onValueChanged.AddListener(on => settings.ApplySettings());
            settings.jackal_button.onValueChanged.AddListener(on => settings.ApplySettings());
            FullScreen.onValueChanged.AddListener(on => settings.ChangeVideoMode());
            Example = NewButton("Example", Settings.gameObject, () => settings.PlayExampleSound());

            var language = NewPanel("LanguagePanel", Root.gameObject, Root, false);
            LanguageButton = NewButton("Language", Root.gameObject, () => language.Open());
            var languages = NewObject("Languages", language.gameObject).AddComponent<ToggleGroup>();
            foreach (var code in new[] { "en", "ru", "de" })
            {
                Languages[code] = NewObject(code, languages.gameObject).AddComponent<Toggle>();
                Languages[code].group = languages;
            }
            // The language toggles are keyed by code and share one group. LanguagePanelControl
            // receives that group through its private field.
            Set(language.gameObject.AddComponent<LanguagePanelControl>(), "_languageGroup", languages);
        }

        static GameObject NewObject(string name, GameObject parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>
        /// The active state is set before Panel is added, so an inactive panel's Awake and OnEnable
        /// wait until it is first opened.
        /// </summary>
        static Panel NewPanel(string name, GameObject parent, Panel parentPanel, bool active)
        {
            var go = NewObject(name, parent);
            go.SetActive(active);
            var panel = go.AddComponent<Panel>();
            Set(panel, "Parent", parentPanel);
            return panel;
        }

        static Text NewText(string name, GameObject parent, string text)
        {
            var t = NewObject(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        static Button NewButton(string name, GameObject parent, Action onClick)
        {
            var b = NewObject(name, parent).AddComponent<Button>();
            // The Action is wrapped in a lambda because onClick takes a UnityAction.
            b.onClick.AddListener(() => onClick());
            return b;
        }

        static void Set(object obj, string field, object value)
        {
            // GetField looks only at the runtime type, and without FlattenHierarchy it does not
            // return private fields declared on a base class, so that type must declare the field
            // itself. A missing field makes GetField return null and the SetValue call throw.
            obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(obj, value);
        }
    }
}
