/*
 * Exercises the game's scene flow: the privacy screen, the loading screen, the main menu, the
 * in-level menu and the Escape handling of the Panel stack. Scenes registers builders through
 * Host.RegisterScene that create each scene's objects in code and attach the game's scene
 * components, so both Engine.LoadScene and the game's SceneManager.MoveToScene load these scenes.
 * Scenes.Begin resets the promotions recorded by the obrario library, starts a world and registers
 * the builders, and it runs before the tests that load scenes. Tests advance time with Host.Frame
 * and Host.Run, then read the active scene name, named objects, the profile store, the world log
 * and the recorded promotions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using drateNex;
using game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Engine = UnityEngine.SceneManagement.SceneManager;

namespace Game.Tests
{
    public class SceneTests
    {
        // J2: privacy screen, consent, SDK start, links.
        [Fact]
        public void PrivacyScreenWaitsForConsentThenStartsTheSdkAndIsSkippedNextTime()
        {
            string data = Scenes.Begin();
            Engine.LoadScene("PrivacyPolicyScene");
            // Without consent the privacy screen stays up for 30 frames. The two link buttons open
            // the policy and terms URLs, in click order.
            Host.Run(30);
            Assert.Equal("PrivacyPolicyScene", Scenes.Active);
            Host.Click(GameObject.Find("privacy"));
            Host.Click(GameObject.Find("terms"));
            Assert.Equal(new[] { GhConstants.PrivacyPolicyLink, GhConstants.TermsOfServicesLink }, Host.OpenedUrls);

            // The consent flag is still empty 30 frames after accepting. It reads 1 once the main
            // menu has loaded, by which time a GhController exists.
            Host.Click(GameObject.Find("accept"));
            Host.Run(30);
            Assert.Equal("", ProfileManager.GetString("PrivacyPolicyAccepte"));
            Scenes.RunTo("MainMenuScene");
            Assert.Equal("1", ProfileManager.GetString("PrivacyPolicyAccepte"));
            Assert.True(Object.FindObjectOfType<GhController>());

            // A second launch receives only common_settings.xml from the first. With consent
            // stored there, loading the privacy scene reaches the main menu within one frame.
            string next = World.Start(false);
            File.Copy(Path.Combine(data, "common_settings.xml"), Path.Combine(next, "common_settings.xml"));
            Host.RunInitializers(World.GameAssembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            // The builders are registered again for the new world, as Begin does after
            // World.Start.
            Scenes.Register();
            Engine.LoadScene("PrivacyPolicyScene");
            Host.Frame();
            Assert.Equal("MainMenuScene", Scenes.Active);
        }

        // J3: loading screen, level number, map number, immediate move, logo language.
        [Fact]
        public void MoveToSceneGoesThroughLoadingAndTheLogoFollowsTheLanguage()
        {
            Scenes.Begin();
            // Passing false routes the move through LoadingScene first. The level number 7 is then
            // read back from the level name.
            game.SceneManager.Instance.MoveToScene("Level_ccc3_7", false);
            Assert.Equal("LoadingScene", Scenes.Active);
            var bar = GameObject.Find("progress").GetComponent<Image>();
            var fills = new List<float>();
            // Frames are sampled until the level is active. The cap of 300 means a stuck load ends
            // the loop and fails the scene assertion instead of hanging.
            while (Scenes.Active == "LoadingScene" && fills.Count < 300)
            {
                Host.Frame();
                fills.Add(bar.fillAmount);
            }
            Assert.Equal("Level_ccc3_7", Scenes.Active);
            Assert.Equal(7, GameController.CurrentLevelNumber);
            // The bar must start below half, never move backwards (the list equals its sorted
            // copy) and end full. level_mark, the bar's first child, is shown for a level.
            Assert.True(fills.Count > 10 && fills[0] < 0.5f);
            Assert.Equal(fills.OrderBy(f => f), fills);
            Assert.Equal(1f, fills.Last());
            Assert.True(bar.transform.GetChild(0).gameObject.activeSelf);

            // Passing true moves at once, with no loading screen, and the logo sprite follows the
            // current language.
            game.SceneManager.Instance.MoveToScene("MainMenuScene", true);
            Assert.Equal("MainMenuScene", Scenes.Active);
            Host.Frame();
            Assert.Equal(0, GameController.CurrentMenuNumber);
            Assert.Equal("logo_en", Scenes.Logo);

            // After the switch to Russian, a move to MapScene passes through LoadingScene with
            // level_mark hidden. It is expected to end in MainMenuScene on menu number 1 with the
            // Russian logo.
            TextReplaceController.SetLanguage("ru");
            game.SceneManager.Instance.MoveToScene("MapScene", false);
            bar = GameObject.Find("progress").GetComponent<Image>();
            Scenes.RunTo("MainMenuScene");
            Host.Frame();
            Assert.False(bar.transform.GetChild(0).gameObject.activeSelf);
            Assert.Equal(1, GameController.CurrentMenuNumber);
            Assert.Equal("logo_ru", Scenes.Logo);
        }

        // J7: main menu state, its buttons, quit.
        [Fact]
        public void MainMenuButtonsReachTheirHandlersAndQuitSaves()
        {
            string data = Scenes.Begin();
            // The SDK is set up and given a frame before a profile is created and the menu is
            // entered directly.
            GameController.InitGhController();
            Host.Frame();
            ProfileManager.createProfile("Anna");
            game.SceneManager.Instance.MoveToScene("MainMenuScene", true);
            Host.Frame();
            // The expected menu state: the background animator is in menu mode, there is no map
            // panel, and main_menu is the last recorded promotion.
            Assert.True(GameObject.Find("Background").GetComponent<Animator>().GetBool("IsMenu"));
            Assert.False(GameObject.Find("MapPanel"));
            Assert.Equal("main_menu", Scenes.Promotions.Last());

            // Each button is clicked once. With no network, buy logs the paywall message and
            // exactly two buttons log the no-internet text, while the others record promotions or
            // send events.
            foreach (var name in new[] { "buy", "restore", "support", "facebook", "other_app", "how_to_play" })
            {
                Host.Click(GameObject.Find(name));
            }
            Host.Frame();
            Assert.Contains("Log: Info: " + TextReplaceController.GetTextByKey("PayWallNotReachable"), World.Log);
            string noInternet = "Log: Info: " + TextReplaceController.GetTextByKey(obrario.ErrorCode.NoInternetConnection.ToString());
            Assert.Equal(2, World.Log.Count(l => l == noInternet));
            Assert.Contains("support_button_click", Scenes.Promotions);
            Assert.Contains("gh_app_not_installed", Scenes.Promotions);
            Assert.Contains(World.Log, l => l.Contains("sendEvent: ghos_app_clicked"));
            Assert.Contains(World.Log, l => l.Contains("sendEvent: how_to_play"));

            // Both files are deleted first, so finding them again after quit shows that quitting
            // writes the profile and the common settings. The test then expects Host.Run(5) to
            // return 0 once the game has quit.
            File.Delete(Path.Combine(data, "Anna.xml"));
            File.Delete(Path.Combine(data, "common_settings.xml"));
            Host.Click(GameObject.Find("quit"));
            Assert.True(File.Exists(Path.Combine(data, "Anna.xml")));
            Assert.True(File.Exists(Path.Combine(data, "common_settings.xml")));
            Assert.Equal(0, Host.Run(5));
        }

        // J16: the in-level menu pauses, confirms and moves on.
        [Fact]
        public void InGameMenuPausesShowsItsConfirmationAndMovesOn()
        {
            Scenes.Begin();
            game.SceneManager.Instance.MoveToScene("Level_ccc3_7", false);
            Scenes.RunTo("Level_ccc3_7");
            Host.Frame();
            // Opening the in-level menu sets timeScale to 0. Escape closes it and restores
            // timeScale to 1.
            var menu = Scenes.Menu;
            menu.Open();
            Assert.Equal(0f, Time.timeScale);
            Host.PressKey(KeyCode.Escape);
            Host.Frame();
            Assert.False(menu.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);

            menu.Open();
            // ShowSimplePanel fills the title and PanelSmall/Header from the given key. yes_button
            // restarts the level through LoadingScene, stores MapScene under AfterCartooneScene
            // and leaves time running.
            menu.ShowSimplePanel("Restart");
            var simple = menu.transform.Find("simple_panel");
            Assert.Equal("Start this level again?", simple.Find("title").GetComponent<Text>().text);
            Assert.Equal("Restart", simple.Find("PanelSmall/Header").GetComponent<Text>().text);
            Host.Click(simple.Find("yes_button").gameObject);
            Assert.Equal("LoadingScene", Scenes.Active);
            Scenes.RunTo("Level_ccc3_7");
            Assert.Equal("MapScene", ProfileManager.GetString("AfterCartooneScene"));
            Assert.Equal(1f, Time.timeScale);

            // Scenes.Menu is looked up again because the level was reloaded. MoveToScene takes a
            // scene name or continue_button, which the test expects to lead to the main menu on
            // number 1.
            Scenes.Menu.MoveToScene("Level_ccc3_8");
            Scenes.RunTo("Level_ccc3_8");
            Assert.Equal(8, GameController.CurrentLevelNumber);
            Scenes.Menu.MoveToScene("continue_button");
            Scenes.RunTo("MainMenuScene");
            Assert.Equal(1, GameController.CurrentMenuNumber);
        }

        [Fact]
        public void PrivacyScreenNeedsExactConsentWaitsInRealTimeSkipsOtherBuildsAndQuits()
        {
            Scenes.Begin();
            // Consent must be exactly 1, so a stored yes still shows the screen. With timeScale at
            // 0, accepting must still reach the main menu, so the wait after accepting cannot
            // depend on scaled time.
            ProfileManager.SetString("PrivacyPolicyAccepte", "yes");
            Engine.LoadScene("PrivacyPolicyScene");
            Host.Run(10);
            Assert.Equal("PrivacyPolicyScene", Scenes.Active);
            Time.timeScale = 0;
            Host.Click(GameObject.Find("accept"));
            Scenes.RunTo("MainMenuScene");

            Scenes.Begin();
            // Each Begin starts over. The assignment replaces all build flags with COLLECTION,
            // which skips the screen within one frame even without consent.
            GameController.Config._buildsType = BUILDS_TYPE.COLLECTION;
            Engine.LoadScene("PrivacyPolicyScene");
            Host.Frame();
            Assert.Equal("MainMenuScene", Scenes.Active);

            Scenes.Begin();
            Engine.LoadScene("PrivacyPolicyScene");
            Host.Frame();
            // quit on the privacy screen is expected to end the run, as it does on the main menu.
            Host.Click(GameObject.Find("quit"));
            Assert.Equal(0, Host.Run(5));
        }

        [Fact]
        public void LogoFallsBackToEnglishAndTheCollectorEditionHasItsOwn()
        {
            Scenes.Begin();
            // German is expected to fall back to the English logo. Once COLLECTION is added to the
            // flags, Russian shows its _ce variant.
            ProfileManager.SetString("LastLanguage", "de");
            game.SceneManager.Instance.MoveToScene("MainMenuScene", true);
            Host.Frame();
            Assert.Equal("logo_en", Scenes.Logo);

            GameController.Config._buildsType |= BUILDS_TYPE.COLLECTION;
            ProfileManager.SetString("LastLanguage", "ru");
            game.SceneManager.Instance.MoveToScene("MainMenuScene", true);
            Host.Frame();
            Assert.Equal("logo_ru_ce", Scenes.Logo);
        }

        [Fact]
        public void MapNumberOpensTheMapClosingItReturnsToMenuAndDebugPaywallUnlocks()
        {
            Scenes.Begin();
            GameController.InitGhController();
            Host.Frame();
            // With level 23 and an immediate move to MapScene, the test expects the main menu on
            // number 3 with the map panel open and the background out of menu mode.
            GameController.CurrentLevelNumber = 23;
            game.SceneManager.Instance.MoveToScene("MapScene", true);
            Host.Frame();
            var animator = GameObject.Find("Background").GetComponent<Animator>();
            Assert.Equal(3, GameController.CurrentMenuNumber);
            Assert.True(GameObject.Find("MapPanel"));
            Assert.False(animator.GetBool("IsMenu"));
            Assert.Equal("map_scene", Scenes.Promotions.Last());
            // Escape closes the map panel and puts the background back into menu mode.
            Host.PressKey(KeyCode.Escape);
            Host.Frame();
            Assert.False(GameObject.Find("MapPanel"));
            Assert.True(animator.GetBool("IsMenu"));

            // In a debug build, buy raises FreeLevelMaxIndex to 1024 and reloads the main menu.
            // The old canvas is destroyed within two frames, and a destroyed Unity object converts
            // to false.
            GameController.isDebugBuild = true;
            var canvas = GameObject.Find("Canvas_UI");
            Assert.NotEqual(1024, GhController.FreeLevelMaxIndex);
            Host.Click(GameObject.Find("buy"));
            Assert.Equal(1024, GhController.FreeLevelMaxIndex);
            Host.Run(2);
            Assert.False(canvas);
            Assert.Equal("MainMenuScene", Scenes.Active);
        }

        /// <summary>
        /// A panel opens only while its parent panel is current, and each Escape closes only the
        /// current panel, unless that panel ignores Escape.
        /// </summary>
        [Fact]
        public void PanelStackOpensOnlyOverTheTopAndEscapeClosesOneChildPerFrame()
        {
            World.Start();
            Host.Frame();
            var root = Scenes.NewPanel<Panel>("Root", null, null);
            // B updates before its parent A, so only the shared guard keeps A open in B's frame.
            var b = Scenes.NewPanel<Panel>("B", root.transform, null, false);
            var a = Scenes.NewPanel<Panel>("A", root.transform, root, false);
            Scenes.Link(b, a);
            var c = Scenes.NewPanel<Panel>("C", root.transform, root, false);
            // B's parent A is closed, so B stays closed. Once A is open B can open, but C cannot,
            // because its parent Root is no longer current.
            b.Open();
            Assert.False(b.gameObject.activeSelf);
            a.Open();
            b.Open();
            c.Open();
            Assert.True(b.IsCurrent);
            Assert.False(a.IsCurrent || c.gameObject.activeSelf);

            // Each Escape closes one level: first B, then A. Root has no parent, so it stays
            // current.
            Escape();
            Assert.False(b.gameObject.activeSelf);
            Assert.True(a.IsCurrent);
            Escape();
            Assert.False(a.gameObject.activeSelf);
            Escape();
            Assert.True(root.IsCurrent);

            // With IsIgnoreEsc set, Escape leaves A open and current.
            a.IsIgnoreEsc = true;
            a.Open();
            Escape();
            Assert.True(a.IsCurrent);

            // A new press needs a frame without the key.
            void Escape()
            {
                Host.PressKey(KeyCode.Escape);
                Host.Frame();
                Host.Frame();
            }
        }

        /// <summary>
        /// The scenes' objects as the scenes would hold them.
        /// </summary>
        static class Scenes
        {
            /// <summary>
            /// Native functions from the obrario library reset the recorded promotions, count them
            /// and return the i-th one as a marshaled string.
            /// </summary>
            [DllImport("obrario")] static extern void standin_test_reset();
            [DllImport("obrario")] static extern int standin_test_promotion_count();
            [DllImport("obrario")] static extern string standin_test_promotion_at(int i);

            public static string Active => Engine.GetActiveScene().name;
            public static string Logo => GameObject.Find("Logo").GetComponent<Image>().sprite.name;
            /// <summary>
            /// GameObject.Find only sees active objects, so the inactive InGameMenu is reached
            /// through HUD's transform. The lookup runs on every read, so it finds a reloaded
            /// level's menu.
            /// </summary>
            public static InGameMenu Menu => GameObject.Find("HUD").transform.Find("InGameMenu").GetComponent<InGameMenu>();
            /// <summary>
            /// A new list is built on every read, so Last() always gives the most recent promotion.
            /// </summary>
            public static List<string> Promotions =>
                Enumerable.Range(0, standin_test_promotion_count()).Select(standin_test_promotion_at).ToList();

            public static string Begin()
            {
                standin_test_reset();
                string data = World.Start();
                Register();
                return data;
            }

            public static void Register()
            {
                // Each builder runs when its scene loads. It attaches the game's component and
                // adds buttons wired to its methods, named to match the tests' GameObject.Find
                // calls.
                Host.RegisterScene("PrivacyPolicyScene", () =>
                {
                    var screen = Go("Canvas").AddComponent<PrivacyPolicyScene>();
                    AddButton(screen, "accept", screen.MoveToNextScene);
                    AddButton(screen, "privacy", screen.OpenPrivacyPolicyLink);
                    AddButton(screen, "terms", screen.OpenTermsOfServicesLink);
                    AddButton(screen, "quit", screen.QuitGame);
                });
                Host.RegisterScene("LoadingScene", () =>
                {
                    var bar = Go("progress").AddComponent<Image>();
                    // level_mark is the bar's first child, which the tests check through
                    // GetChild(0).
                    Go("level_mark", bar.transform);
                    Go("Loader").AddComponent<CLoadingScene>().progress = bar;
                });
                Host.RegisterScene("MainMenuScene", () =>
                {
                    Go("Background").AddComponent<Animator>();
                    Go("Logo").AddComponent<Image>().gameObject.AddComponent<CLogoChange>();
                    var canvas = Go("Canvas_UI");
                    var main = NewPanel<Panel>("MainMenuPanel", canvas.transform, null);
                    // MapPanel starts inactive, so GameObject.Find returns it only while it is
                    // open.
                    NewPanel<Panel>("MapPanel", canvas.transform, main, false);
                    var menu = canvas.AddComponent<CMainMenuScene>();
                    AddButton(main, "buy", menu.ShowPayWallMainMenu);
                    AddButton(main, "restore", menu.Restore);
                    AddButton(main, "support", menu.OpenSupport);
                    AddButton(main, "facebook", menu.OpenFacebook);
                    AddButton(main, "other_app", menu.GhButonClick);
                    AddButton(main, "how_to_play", menu.HowToPlayClick);
                    AddButton(main, "quit", menu.QuitGame);
                });
                // Both levels share one builder. HUD holds the inactive InGameMenu, which holds
                // simple_panel with its title, PanelSmall/Header and yes_button.
                foreach (var level in new[] { "Level_ccc3_7", "Level_ccc3_8" })
                {
                    Host.RegisterScene(level, () =>
                    {
                        var hud = NewPanel<Panel>("HUD", null, null);
                        var menu = NewPanel<InGameMenu>("InGameMenu", hud.transform, hud, false);
                        var simple = NewPanel<Panel>("simple_panel", menu.transform, menu, false);
                        Go("title", simple.transform).AddComponent<Text>();
                        Go("Header", Go("PanelSmall", simple.transform).transform).AddComponent<Text>();
                        Go("yes_button", simple.transform).AddComponent<Button>();
                    });
                }
            }

            /// <summary>
            /// Runs up to 300 frames and stops as soon as the scene is active, so a scene that is
            /// already active costs no frame. The assertion then reports a scene that never
            /// arrived.
            /// </summary>
            public static void RunTo(string scene)
            {
                for (int i = 0; i < 300 && Active != scene; i++)
                {
                    Host.Frame();
                }
                Assert.Equal(scene, Active);
            }

            public static T NewPanel<T>(string name, Transform parent, Panel over, bool active = true) where T : Panel
            {
                // The active state is set before the component is added, so an inactive panel's
                // Awake waits until it is opened.
                var panel = Go(name, parent, active).AddComponent<T>();
                Link(panel, over);
                return panel;
            }

            public static void Link(Panel panel, Panel over)
            {
                // Using typeof(Panel) instead of the runtime type also finds the private Parent
                // field on subclasses such as InGameMenu.
                typeof(Panel).GetField("Parent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, over);
            }

            static GameObject Go(string name, Transform parent = null, bool active = true)
            {
                var go = new GameObject(name);
                go.SetActive(active);
                // A null parent leaves the object at the scene root.
                go.transform.SetParent(parent);
                return go;
            }

            static void AddButton(Component parent, string name, UnityAction click)
            {
                // The button becomes a child of the given component's object, under the name the
                // tests search for.
                Go(name, parent.transform).AddComponent<Button>().onClick.AddListener(click);
            }
        }
    }
}
