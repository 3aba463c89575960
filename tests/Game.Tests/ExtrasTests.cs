/*
 * Exercises the extra features end to end through the test host: award unlocking and the award
 * list, wallpaper paging and saving, the music list, build-flag gates, the debug console, cheats
 * and log rotation, camera scaling, hen movement and property-block tinting. Each test first
 * resets the world with World.Start or Ex.StartCollector, then builds only the scene objects it
 * needs with the Ex helpers. It advances time with Host.Frame and Host.Run before asserting. Ex
 * fills inspector-style private fields by reflection, and most objects are created inactive and
 * wired before activation, so their Awake and OnEnable already see those references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DefaultNamespace;
using game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class ExtrasTests
    {
        /// <summary>
        /// The award's display text. It is the expected pop-up text and also the dictionary key for
        /// that award's row in the list.
        /// </summary>
        const string MoneyAward = "Quick hands: collect money in quick succession";

        /// <summary>
        /// Two money combos in a row must unlock the award exactly once. The pop-up appears after
        /// the first combo, and the award list built afterwards must show the unlocked state for it
        /// and progress text for a locked award.
        /// </summary>
        [Fact]
        public void J20_LevelResultCrossesAwardOnceWithPopUpAndList()
        {
            Ex.StartCollector("Android");
            GameController.InitGhController();
            // Money starts one short. Each PlayMoneyCombo adds one, so it goes 19, then 20 after
            // the first level, then 21 after the second.
            ProfileManager.SetProperty("money", 19);
            Ex.PlayMoneyCombo("Level_ccc3_5");
            Host.Run(280); // 3.05 s wait, 1 s slide up, then held
            var panel = (RectTransform)GameObject.Find("AchievmentPanel").transform;
            Assert.Equal(MoneyAward, panel.Find("text").GetComponent<Text>().text);
            // After 280 frames the pop-up has finished its slide and is still held at y 100, not
            // moving back.
            Assert.Equal(100f, panel.anchoredPosition.y);
            Ex.PlayMoneyCombo("Level_ccc3_6");
            Host.Run(5);
            Assert.Equal(21, ProfileManager.GetProperty("money"));
            // The second combo moves money past the same value again, yet the unlock event appears
            // in the log only once.
            Assert.Single(World.Log, l => l.Contains("achievement_unlocked {achievement_name=award_money}"));

            // The child names icon, text and result are the ones the list item reads, so the
            // prefab must carry them.
            var prefab = Host.NewPrefab("Award");
            prefab.AddComponent<Image>();
            Ex.Child(prefab, "icon", typeof(Image));
            Ex.Child(prefab, "text", typeof(Text));
            Ex.Child(prefab, "result", typeof(Text));
            var list = new GameObject("List");
            Ex.Set(list.AddComponent<AchivmentList>(), "AwardPrefab", prefab.AddComponent<Achivment>());
            // One frame lets the list instantiate a row for every award.
            Host.Frame();
            // Keyed by each row's text. ToDictionary throws on a duplicate key, so every award
            // text must be unique for the test to pass.
            var items = list.GetComponentsInChildren<Achivment>().ToDictionary(a => a.transform.Find("text").GetComponent<Text>().text);
            Assert.Equal(13, items.Count);
            Assert.Equal("", items[MoneyAward].transform.Find("result").GetComponent<Text>().text);
            // Index 1 is the icon, because GetComponentsInChildren returns the root's own Image
            // first. An unlocked award shows its icon in white with an empty result line.
            Assert.Equal(Color.white, items[MoneyAward].GetComponentsInChildren<Image>()[1].color);
            Assert.Equal("Collected 0/20", items["No waiting: serve guests fast"].transform.Find("result").GetComponent<Text>().text);
        }

        /// <summary>
        /// Covers wallpaper paging and saving both aspect-ratio copies, then the music list:
        /// playing a row, advancing to the next track when one ends, saving a track, and handing
        /// playback back to the scene music when the list closes.
        /// </summary>
        [Fact]
        public void J21_WallpapersPageAndSaveAndMusicListPlaysNextAndSaves()
        {
            Ex.StartCollector("WindowsPlayer");
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenuScene");
            var wp = Ex.Inactive("Wallpapers");
            var panel = wp.AddComponent<WallpapersPanelCE>();
            panel.CurrentWallpaperImage = Ex.Child(wp, "Image", typeof(Image)).GetComponent<Image>();
            panel.CurrentWallpaperText = Ex.Child(wp, "Index", typeof(Text)).GetComponent<Text>();
            panel.SaveText = Ex.Child(wp, "Saved", typeof(Text)).GetComponent<Text>();
            // Activated only after the three UI references are set, so the panel's enable logic
            // can show the first wallpaper.
            wp.SetActive(true);
            Assert.Equal("1/2", panel.CurrentWallpaperText.text);
            panel.NextWallpaper();
            // With two wallpapers the index stops at the last one instead of wrapping: 1/2, then
            // 2/2, then still 2/2.
            panel.NextWallpaper();
            Assert.Equal("2/2", panel.CurrentWallpaperText.text);
            panel.PreviousWallpaper();
            Assert.Equal("1/2", panel.CurrentWallpaperText.text);
            panel.SaveCurrentWallpaper();
            // A few frames give the save time to write both files.
            Host.Run(10);
            string walls = Path.Combine(Application.streamingAssetsPath, "Wallpapers");
            // Sorted by name, so "16x9" comes before "4x3" and saved[0] is the 1920X1080 copy.
            string[] saved = Directory.GetFiles(GameController.ImagesSavePath).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(2, saved.Length);
            // Removes the 5-character "Game " prefix and the 9-character " 16x9.png" suffix. For
            // example, "Game sea 16x9.png" has length 17, and Substring(5, 3) gives "sea".
            string name = saved[0].Substring(5, saved[0].Length - 14); // "Game <name> 16x9.png"
            Assert.Equal(new[] { $"Game {name} 16x9.png", $"Game {name} 4x3.png" }, saved);
            // Each saved file must be a byte-for-byte copy of the source image for its resolution.
            Assert.Equal(File.ReadAllBytes(Path.Combine(walls, "1920X1080", name + ".png")),
                File.ReadAllBytes(Path.Combine(GameController.ImagesSavePath, saved[0])));
            Assert.Equal(File.ReadAllBytes(Path.Combine(walls, "1440X1080", name + ".png")),
                File.ReadAllBytes(Path.Combine(GameController.ImagesSavePath, saved[1])));
            Assert.Contains(GameController.ImagesSavePath, panel.SaveText.text);
            // The message shown must contain the real folder path, not the literal token.
            Assert.DoesNotContain("file_saved_to_folder", panel.SaveText.text);
            Assert.True(panel.SaveText.enabled);

            var (list, tracks) = Ex.MusicList();
            var sceneMusic = Ex.SceneMusic();
            var player = list.GetComponent<AudioSource>();
            var rows = list.GetComponentsInChildren<Toggle>();
            // Clicking the first row's toggle starts that row's clip on the list's own AudioSource
            // and pauses the scene music.
            Host.Click(rows[0].gameObject);
            Assert.True(player.isPlaying);
            Assert.Same(tracks[0].MusicTrack, player.clip);
            Assert.False(sceneMusic.isPlaying);
            player.Stop(); // the track ends
            // A frame lets the list notice that the source has stopped. It then advances to the
            // second track and moves the toggle selection to that row.
            Host.Frame();
            Assert.Same(tracks[1].MusicTrack, player.clip);
            Assert.True(player.isPlaying && rows[1].isOn && !rows[0].isOn);
            Host.Click(list.GetComponentsInChildren<Button>()[0].gameObject);
            // The first row's Save button copies track_1 into the audio folder under the "Game "
            // prefix.
            Assert.True(File.Exists(Path.Combine(GameController.AudioSavePath, "Game track_1.mp3")));
            // Closing the list stops its player and resumes the scene music.
            list.SetActive(false);
            Assert.False(player.isPlaying);
            Assert.True(sceneMusic.isPlaying);
            Assert.DoesNotContain(World.Log, l => l.StartsWith("Exception"));
        }

        /// <summary>
        /// Checks each gate component against two configurations, the collector flags and the
        /// shipped config, and reads only whether the gate left its object active.
        /// </summary>
        [Fact]
        public void J22_GatesHideTheirObjectsByTheConfigFlags()
        {
            Ex.StartCollector("Android"); // PELLANO | COLLECTION
            // Under the collector flags DisableIfCE deactivates its object. DisableIfNotCE keeps
            // its object only when IsFlagActive is false.
            Assert.False(Ex.Gate<DisableIfCE>(false).activeSelf);
            Assert.True(Ex.Gate<DisableIfNotCE>(false).activeSelf);
            Assert.False(Ex.Gate<DisableIfNotCE>(true).activeSelf);
            Assert.False(Ex.Gate<DisableIfNotGH>(true).activeSelf);
            Assert.False(Ex.Gate<DisableIfNotBuy>(false).activeSelf);
            Assert.True(Ex.Gate<DisableIfNotBuy>(true).activeSelf);

            World.Start(); // the shipped config: PELLANO only
            // With the shipped config the results flip: DisableIfCE keeps its object and
            // DisableIfNotCE hides it.
            Assert.True(Ex.Gate<DisableIfCE>(false).activeSelf);
            Assert.False(Ex.Gate<DisableIfNotCE>(false).activeSelf);
            Assert.True(Ex.Gate<DisableIfNotGH>(false).activeSelf);
        }

        /// <summary>
        /// A debug build creates the console, enables the cheat keys, and rotates the log file on
        /// startup.
        /// </summary>
        [Fact]
        public void J23_DebugBuildStartsConsoleAndCheatsAndTheLogRotates()
        {
            // World.Start returns the data folder, which is used later for the log files.
            string data = World.Start(debugBuild: true);
            var console = Object.FindObjectOfType<ConsoleToGUI>();
            Debug.Log("a line for the console");
            // The console keeps its text in the private field myLog. Each logged line is appended
            // after a newline.
            Assert.EndsWith("\na line for the console", Ex.Get<string>(console, "myLog"));
            Host.PressKey(KeyCode.Space);
            // Key presses are only read during a frame, so a frame must run before doShow is
            // checked.
            Host.Frame();
            Assert.False(Ex.Get<bool>(console, "doShow"));

            var level = Ex.LoadLevel("Level_ccc3_5");
            level.AddComponent<Cheats>();
            // Pressed together and run for two frames: afterwards the heart bar is at 0.2 and
            // UpgradeMoney is 100.
            Ex.Keys(KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3);
            Assert.Equal(0.2f, GameObject.Find("HeartBar").transform.Find("Bar").GetComponent<Image>().fillAmount, 3);
            Assert.Equal(100, ProfileManager.GetProperty("UpgradeMoney"));
            Ex.Keys(KeyCode.C);
            // C clears UpgradeMoney to 0 and sets the common isShowHint property to 1.
            Assert.Equal(0, ProfileManager.GetProperty("UpgradeMoney"));
            Assert.Equal(1, ProfileManager.GetCommonProperty("isShowHint"));
            Ex.Keys(KeyCode.KeypadPlus);
            // Keypad plus raises the time scale from 1 to 1.5, and keypad minus brings it back to
            // 1.
            Assert.Equal(1.5f, Time.timeScale, 3);
            Ex.Keys(KeyCode.KeypadMinus);
            Assert.Equal(1f, Time.timeScale, 3);
            Ex.Keys(KeyCode.KeypadEnter);
            // Keypad Enter ends the level, and the result panel shows 200 money.
            Assert.Equal("200", level.GetComponentInChildren<CLevelResult>().transform.Find("Money").GetComponent<Text>().text);

            // A Log.txt left over from an earlier run must be moved to oldLog.txt when
            // AndroidLogger starts, and the new Log.txt begins with the first fresh line.
            File.WriteAllText(Path.Combine(data, "Log.txt"), "the run before");
            new GameObject("Logger").AddComponent<AndroidLogger>();
            Debug.Log("a line for the file");
            Assert.Equal("the run before", File.ReadAllText(Path.Combine(data, "oldLog.txt")));
            // Opened with FileShare.ReadWrite so the read still succeeds if the logger holds the
            // file open for writing.
            using (var reader = new StreamReader(new FileStream(Path.Combine(data, "Log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.StartsWith("a line for the file", reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Runs three components side by side for 300 frames: the camera scaler on the phone
        /// screen, a hen walking out along its offsets and back, and tint propagation through
        /// nested property-block holders.
        /// </summary>
        [Fact]
        public void J29_CameraScalerHenAndPropertyBlocksDoTheirWork()
        {
            World.Start(); // a phone: 2340x1080, big UI
            var cam = Ex.Inactive("Camera");
            cam.AddComponent<Camera>();
            var scaler = cam.AddComponent<GameCameraScaler>();
            // The scaler's bounds are private fields, set before the camera is activated.
            Ex.Set(scaler, "MinRect", new Rect(0, 0, 1600, 900));
            Ex.Set(scaler, "MaxRect", new Rect(0, 0, 2000, 1200));
            cam.SetActive(true);

            var hen = Ex.Inactive("Hen");
            hen.transform.localPosition = new Vector3(1, 1, 0);
            var animator = Ex.Child(hen, "Body", typeof(Animator)).GetComponent<Animator>();
            var mover = hen.AddComponent<HenMover>();
            Ex.Set(mover, "Speed", 1.5f);
            // The hen starts at x 1. After 60 frames its x must lie in 2.3 to 2.7, which matches
            // about 1.5 units in one second at speed 1.5, on its way toward the second offset.
            Ex.Set(mover, "PointsOffset", new[] { Vector3.zero, new Vector3(3, 0, 0) });
            hen.SetActive(true);

            var outer = Ex.Inactive("Tinted");
            var holder = outer.AddComponent<PropertyBlockHolder>();
            var own = Ex.Child(outer, "Own", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            var nested = Ex.Child(Ex.Child(outer, "Nested"), "Sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            var off = Ex.Child(Ex.Child(outer, "Off"), "Sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            nested.transform.parent.gameObject.AddComponent<PropertyBlockHolder>();
            off.transform.parent.gameObject.AddComponent<PropertyBlockHolderOff>();
            outer.SetActive(true);
            // Tint is set after activation. It reaches the holder's own renderer and the one under
            // the nested PropertyBlockHolder.
            holder.TintColor = Color.red;
            Assert.Equal(Color.red, Ex.Tint(own));
            Assert.Equal(Color.red, Ex.Tint(nested));
            // Below PropertyBlockHolderOff the renderer's block has no _TintColor, so GetColor
            // returns the all-zero default color.
            Assert.Equal(default(Color), Ex.Tint(off));

            Host.Run(60);
            Assert.Equal(5.4f, cam.GetComponent<Camera>().orthographicSize, 3);
            Assert.Equal(new Vector3(0, 0, -100), cam.transform.position);
            // Direction is 1 while the hen heads to the second point. By frame 300 it is back at
            // its start with Direction 0.
            Assert.Equal(1, animator.GetInteger("Direction"));
            Assert.InRange(hen.transform.localPosition.x, 2.3f, 2.7f);
            Host.Run(240);
            Assert.Equal(new Vector3(1, 1, 0), hen.transform.localPosition);
            Assert.Equal(0, animator.GetInteger("Direction"));
            Assert.DoesNotContain(World.Log, l => l.StartsWith("Exception"));
        }

        /// <summary>
        /// A release build has no console and no award list. The cheat component removes itself on
        /// the first key press, and a money combo does not change the money property.
        /// </summary>
        [Fact]
        public void ReleaseBuildHasNoConsoleRemovesCheatsAndKeepsNoAwards()
        {
            World.Start();
            Assert.Null(Object.FindObjectOfType<ConsoleToGUI>());
            Assert.Null(AwardController.Instance.GetAllAchievments());
            var level = Ex.LoadLevel("Level_ccc3_5");
            level.AddComponent<Cheats>();
            // One key press plus two frames is enough for Cheats to be gone and for UpgradeMoney
            // to stay at 0.
            Ex.Keys(KeyCode.Alpha3);
            Assert.Null(level.GetComponent<Cheats>());
            Assert.Equal(0, ProfileManager.GetProperty("UpgradeMoney"));
            LevelController.Instance.CheckMoneyBonus("", Vector3.zero);
            LevelController.Instance.CheckMoneyBonus("", Vector3.zero);
            LevelController.Instance.SetLevelComplete();
            Assert.Equal(0, ProfileManager.GetProperty("money"));
            Assert.DoesNotContain(World.Log, l => l.StartsWith("Exception"));
        }

        /// <summary>
        /// Clicking a playing row's toggle again stops the track, and the player must not treat
        /// that stop as the track ending. Saving a track must not replace a file that already
        /// exists.
        /// </summary>
        [Fact]
        public void StoppedTrackDoesNotAdvanceAndSavedCopiesAreNotOverwritten()
        {
            Ex.StartCollector("WindowsPlayer");
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenuScene");
            var (list, tracks) = Ex.MusicList();
            var player = list.GetComponent<AudioSource>();
            var play = list.GetComponentsInChildren<Toggle>()[0].gameObject;
            Host.Click(play);
            // The second click stops playback. Three frames later the clip is still track 0,
            // unlike the natural end in J21, which advanced to the next track.
            Host.Click(play);
            Host.Run(3);
            Assert.False(player.isPlaying);
            Assert.Same(tracks[0].MusicTrack, player.clip);

            Directory.CreateDirectory(GameController.AudioSavePath);
            string saved = Path.Combine(GameController.AudioSavePath, "Game track_2.mp3");
            // A file is placed at the target name first, so the Save button of the second row must
            // leave its content untouched.
            File.WriteAllText(saved, "kept");
            Host.Click(list.GetComponentsInChildren<Button>()[1].gameObject);
            Assert.Equal("kept", File.ReadAllText(saved));
        }
    }

    /// <summary>
    /// Builds what the scenes hold for the extras: the collector build, a level, the music list.
    /// </summary>
    static class Ex
    {
        /// <summary>
        /// Sets a field of any visibility, including a private field declared on a base class.
        /// </summary>
        public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);

        public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);

        /// <summary>
        /// Walks the type chain, checking each type in turn, because GetField with NonPublic does
        /// not return private fields declared on base types. If no type has the field, it throws
        /// MissingFieldException with the field name.
        /// </summary>
        static FieldInfo Field(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
                {
                    return f;
                }
            }
            throw new MissingFieldException(name);
        }

        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            // Passing false keeps the child's default local position instead of preserving a world
            // position.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Returns the object already inactive, so components added next do not run Awake until the
        /// caller activates it.
        /// </summary>
        public static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// The start of a collector build (PELLANO and COLLECTION), saving into the world's folder.
        /// </summary>
        public static void StartCollector(string platform)
        {
            // start: false stops World from booting the game itself, so this method can supply the
            // config first.
            string data = World.Start(start: false, platform: platform);
            var config = ScriptableObject.CreateInstance<GameControllerConfig>();
            config._buildsType = BUILDS_TYPE.PELLANO | BUILDS_TYPE.COLLECTION;
            // Registered before the initializers run, so anything they load under this name
            // receives this collector config.
            Host.RegisterPrefab("GameControllerConfig", config);
            Host.RunInitializers(World.GameAssembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            // Assigned after the initializers have run, so both save folders point inside the
            // world's data folder during the test.
            GameController.AudioSavePath = Path.Combine(data, "Music");
            GameController.ImagesSavePath = Path.Combine(data, "Pictures");
        }

        /// <summary>
        /// IsFlagActive is set only on Disabler subclasses; other gate types ignore the argument.
        /// The object is activated after the flag is set, so the gate decides with the right value.
        /// </summary>
        public static GameObject Gate<T>(bool isFlagActive) where T : MonoBehaviour
        {
            var go = Inactive(typeof(T).Name);
            var gate = go.AddComponent<T>();
            if (gate is Disabler)
            {
                Set(gate, "IsFlagActive", isFlagActive);
            }
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Every key is pressed before the two frames run, so a test can press several keys
        /// together.
        /// </summary>
        public static void Keys(params KeyCode[] keys)
        {
            foreach (var key in keys)
            {
                Host.PressKey(key);
            }
            Host.Run(2);
        }

        public static Color Tint(Renderer renderer)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            // When the renderer's block has no _TintColor, this returns the default color.
            return block.GetColor(Shader.PropertyToID("_TintColor"));
        }

        /// <summary>
        /// The first AudioSource on the sound manager is the scene music.
        /// </summary>
        public static AudioSource SceneMusic() => Object.FindObjectOfType<CSoundManager>().GetComponents<AudioSource>()[0];

        /// <summary>
        /// Two money collections in a row (the second pays a combo and counts for "money"), then the
        /// level's result.
        /// </summary>
        public static void PlayMoneyCombo(string levelName)
        {
            LoadLevel(levelName);
            LevelController.Instance.CheckMoneyBonus("", Vector3.zero);
            LevelController.Instance.CheckMoneyBonus("", Vector3.zero);
            LevelController.Instance.SetLevelComplete();
        }

        /// <summary>
        /// A level scene: the LevelController canvas (a root Panel) with both UI holders, the result
        /// panel and the award pop-up; the interface panel stays closed, so the clock does not run.
        /// </summary>
        public static GameObject LoadLevel(string name)
        {
            // The builder runs when the scene loads and fills level through the closure. One frame
            // afterwards lets the new components start.
            GameObject level = null;
            Host.RegisterScene(name, () =>
            {
                level = new GameObject("Level", typeof(Canvas), typeof(Panel));
                // An inactive InterfacePanel child is the only interface panel the level gets.
                Child(level, "InterfacePanel").SetActive(false);
                var controller = level.AddComponent<LevelController>();
                var (holder, bar, levelText) = Holder(level, "Holder");
                var (second, _, secondText) = Holder(level, "SecondHolder");
                Set(controller, "ComponentHolder", holder);
                Set(controller, "SecondComponentHolder", second);
                Set(controller, "MoneyBar", bar);
                // The heart bar comes from the first holder only. The second holder's heart bar is
                // not wired to the controller.
                Set(controller, "HeartBar", holder.Find("HeartBar/Bar").GetComponent<Image>());
                Set(controller, "TimeText", levelText);
                // TimeText and LevelText share one Text, so the same label receives both values.
                Set(controller, "LevelText", levelText);
                Set(controller, "SecondLevelText", secondText);
                Set(controller, "MessageHolder", Child(level, "Messages").transform);
                var income = Host.NewPrefab("IncomeText");
                Child(income, "Main", typeof(Text));
                Child(income, "Left", typeof(Text));
                Child(income, "Heart", typeof(Image));
                Set(controller, "IncomeTextPrefab", income.AddComponent<IncomeText>());

                var result = Child(level, "Result");
                result.SetActive(false);
                // The result's Panel gets the level root Panel as its parent.
                Set(result.AddComponent<Panel>(), "Parent", level.GetComponent<Panel>());
                var levelResult = result.AddComponent<CLevelResult>();
                Set(levelResult, "title", Child(result, "Title", typeof(Text)).GetComponent<Text>());
                Set(levelResult, "moneyText", Child(result, "Money", typeof(Text)).GetComponent<Text>());
                Set(levelResult, "continueButton", Child(result, "Continue", typeof(Button)).GetComponent<Button>());

                // A root-level object found by name in J20. Its text child carries the unlocked
                // award's title.
                var popUp = new GameObject("AchievmentPanel", typeof(RectTransform), typeof(Achivment));
                Child(popUp, "Image", typeof(Image));
                Child(popUp, "text", typeof(Text));
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene(name);
            Host.Frame();
            return level;
        }

        /// <summary>
        /// Builds one UI holder: a MoneyBar with a Count text, a bar and three stars, a
        /// HeartBar/Bar image, a LevelPanel/TimeBG/Time text and a LevelText. It returns the holder
        /// transform, the bar and the LevelText.
        /// </summary>
        static (Transform, MoneyBar, Text) Holder(GameObject level, string name)
        {
            var holder = Child(level, name);
            var barObject = Child(holder, "MoneyBar");
            Child(barObject, "Count", typeof(Text));
            var bar = barObject.AddComponent<MoneyBar>();
            Set(bar, "Bar", Child(barObject, "Bar", typeof(RectTransform)).GetComponent<RectTransform>());
            Set(bar, "Stars", Enumerable.Range(0, 3).Select(i => Child(barObject, "Star" + i, typeof(RectTransform)).GetComponent<RectTransform>()).ToList());
            Child(Child(holder, "HeartBar"), "Bar", typeof(Image));
            Child(Child(Child(holder, "LevelPanel"), "TimeBG"), "Time", typeof(Text));
            return (holder.transform, bar, Child(holder, "LevelText", typeof(Text)).GetComponent<Text>());
        }

        /// <summary>
        /// The music list with the two shipped tracks; each row has a name, a play toggle and a save
        /// button.
        /// </summary>
        public static (GameObject, List<MusicTrackItem>) MusicList()
        {
            var row = Host.NewPrefab("Track");
            Child(row, "Name", typeof(Text));
            Child(row, "Play", typeof(Toggle));
            Child(row, "Save", typeof(Button));
            // Loaded from Resources. The same list is returned, so tests can compare the player's
            // clip with each track's MusicTrack.
            var tracks = new List<MusicTrackItem>
            {
                Resources.Load<MusicTrackItem>("MusicTracks/track_1"),
                Resources.Load<MusicTrackItem>("MusicTracks/track_2")
            };
            var go = Inactive("MusicList");
            var list = go.AddComponent<MusicListCe>();
            list.MusicTracks = tracks;
            list.MusicTrackPrefab = row;
            list.SaveText = Child(go, "Saved", typeof(Text)).GetComponent<Text>();
            // Activated only after tracks, row prefab and save text are set, so the list builds
            // its rows from them.
            go.SetActive(true);
            return (go, tracks);
        }
    }
}
