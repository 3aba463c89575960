using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using drateNex;
using game;
using obrario;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test starts and ends with the native library reset.
    /// </summary>
    public class StoreTests : IDisposable
    {
        public StoreTests() => Store.standin_test_reset();

        // The native stand-in keeps its state per process: leave it fresh (no logger kept).
        public void Dispose() => Store.standin_test_reset();

        [Fact]
        public void J24_SdkStartsInOrderLogsReportsIdAndNamesErrors()
        {
            World.Start();
            var messages = new List<string>();
            PellaNoSdk.LoggerListener listener = (level, tag, msg) => { messages.Add(tag + ": " + msg); return false; };
            PellaNoSdk.setLogLevel(LogLevel.kLogLevelInfo, listener);

            // A null callback throws before any manager logs that it is initialized.
            Assert.Throws<NullReferenceException>(() => PellaNoSdk.sdkInitialize(null));
            Assert.DoesNotContain(messages, m => m.EndsWith("initialized"));

            string globalId = null;
            PellaNoSdk.sdkInitialize(id => globalId = id);
            // The id handed to the callback is 32 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{32}$", globalId);
            // The three managers come up in this order.
            Assert.Equal(new[] { "AppEventTracker: initialized", "Promotion: initialized", "Vending: initialized" },
                messages.Where(m => m.EndsWith(": initialized")));

            // Without debug mode a promotion logs nothing; with it, an empty result is logged.
            Promotion.enforce(PromotionEvent.MainMenu());
            Assert.DoesNotContain(messages, m => m.StartsWith("Promotion: main_menu"));
            PellaNoSdk.enableDebugMode();
            Promotion.enforce(PromotionEvent.MainMenu());
            Assert.Contains("Promotion: main_menu: nothing to show", messages);

            int count = messages.Count;
            // Setting the level without a listener drops the old one, so the restore adds no
            // messages.
            PellaNoSdk.setLogLevel(LogLevel.kLogLevelInfo);
            Vending.restorePurchases();
            Assert.Equal(count, messages.Count);

            Assert.Equal("Target is not reachable", PellaNoSdk.toHumanReadable(ErrorCode.kTargetNotReachable));
            Assert.Equal("4.1.0", PellaNoSdk.GetVersionString());
            Assert.Equal("PellaNo SDK v4.1.0 (build 3)", PellaNoSdk.GetVersionVerboseString());
        }

        [Fact]
        public void J25_UnpaidLimitPaywallCancelledThenBoughtUnlocksAndReloads()
        {
            // The free limit is inclusive: level 10 is free and level 11 is not.
            Store.Start();
            Assert.Equal(10, GhController.FreeLevelMaxIndex);
            Assert.True(GhController.IsLevelFree(10));
            Assert.False(GhController.IsLevelFree(11));

            var menu = Store.MainMenu();
            // Online, the first paywall is cancelled but still counts as shown. The second one
            // buys and reloads the menu.
            using (new OnlineWeb())
            {
                Host.Click(menu["PayWallMap"]);
                Host.Frame();
                Assert.Contains("paywall_cancel", Store.Promotions());
                Assert.Contains("paywall_shown", Store.Events());
                Assert.Contains(World.Log, l => l.Contains("AppsFlyer.sendEvent: paywall_shown {from=map_scene}"));

                int loads = Store.MenuLoads;
                Assert.True(Store.standin_test_buy_in_next_paywall("full_game"));
                Host.Click(menu["PayWallMap"]);
                // Three frames cover the unlock and the menu reload.
                Host.Run(3);
                Assert.True(GhController.IsLevelFree(60) && GhController.IsLevelFree(110));
                Assert.Equal(1024, GhController.FreeLevelMaxIndex);
                Assert.Equal(loads + 1, Store.MenuLoads);
            }

            // Products and a purchase request through Vending: one unbought product; the request fails.
            InAppPurchaseProduct[] products = null;
            // The callback has run by the time the call returns, so products is already set here.
            Assert.True(Vending.getInAppPurchaseProducts((p, ok) => products = p));
            Assert.Equal("full_game", products.Single().id);
            Assert.Equal(4.99, products[0].price);
            Assert.Equal("USD", products[0].currencyCode);
            World.Log.Clear();
            Assert.True(Vending.startPurchaseRequest("full_game"));
            Assert.Contains("Log: AppPurchaseEvent PurchaseFailed", World.Log);
        }

        [Fact]
        public void IsLevelFreeMapsTheThreeBandsAndDesktopIsAlwaysFree()
        {
            Store.Start();
            Assert.True(GhController.IsLevelFree(5));
            Assert.False(GhController.IsLevelFree(15));
            Assert.True(GhController.IsLevelFree(61));   // -> 10
            Assert.False(GhController.IsLevelFree(62));  // -> 20
            Assert.True(GhController.IsLevelFree(101));  // -> 5
            Assert.False(GhController.IsLevelFree(102)); // -> 15

            // On the desktop platform the limit still reads 10, yet level 59 is free.
            Store.Start("WindowsPlayer");
            Assert.Equal(10, GhController.FreeLevelMaxIndex);
            Assert.True(GhController.IsLevelFree(59));
        }

        [Fact]
        public void PaywallOfflineShowsNoticeAndDebugBuildUnlocksLocally()
        {
            // Without OnlineWeb the connection check fails. The paywall shows a notice and records
            // no shown event.
            Store.Start();
            var menu = Store.MainMenu();
            Host.Click(menu["PayWallMap"]);
            Host.Frame();
            Assert.Contains(Store.Info("PayWallNotReachable"), World.Log);
            Assert.DoesNotContain("paywall_shown", Store.Events());

            int loads = Store.MenuLoads;
            // A debug build unlocks without the store and reloads the menu once.
            GameController.isDebugBuild = true;
            Host.Click(menu["PayWallMainMenu"]);
            Host.Run(2);
            Assert.True(GhController.IsLevelFree(59));
            Assert.Equal(loads + 1, Store.MenuLoads);
        }

        [Fact]
        public void RestoreOfflineNothingBoughtAndRecordedPurchase()
        {
            Store.Start();
            var menu = Store.MainMenu();
            // Offline, the restore stops at the reachability notice.
            Host.Click(menu["Restore"]);
            Host.Frame();
            Assert.Contains(Store.Info("kTargetNotReachable"), World.Log);

            using (new OnlineWeb())
            {
                Host.Click(menu["Restore"]);
                Host.Frame();
                // Online with nothing bought, the restore fails and the limit stays.
                Assert.Contains(Store.Info("PurchaseRestoreFailed"), World.Log);
                Assert.False(GhController.IsLevelFree(11));

                int loads = Store.MenuLoads;
                // A purchase recorded beforehand is restored, unlocks the levels and reloads the
                // menu once.
                Assert.True(Store.standin_test_record_purchase("full_game"));
                Host.Click(menu["Restore"]);
                Host.Run(3);
                Assert.Contains(Store.Info("PurchaseProductRestored"), World.Log);
                Assert.True(GhController.IsLevelFree(59));
                Assert.Equal(loads + 1, Store.MenuLoads);
            }
        }

        [Fact]
        public void J26_ConsentAdsRewardWithoutFillInterstitialFallbackAndPromotions()
        {
            World.Start();
            Host.RegisterScene("PrivacyPolicyScene", () =>
            {
                var screen = new GameObject("PrivacyPolicy").AddComponent<PrivacyPolicyScene>();
                Store.Button(screen.gameObject, "Accept", screen.MoveToNextScene);
            });
            // The menu is only registered here; accepting the privacy screen loads it.
            Store.MainMenu(load: false);
            UnityEngine.SceneManagement.SceneManager.LoadScene("PrivacyPolicyScene");
            Host.Frame();
            Host.Click(GameObject.Find("Accept"));
            // The 150 frames give the SDK and the ad manager time to start after consent.
            Host.Run(150);

            Assert.True(Store.standin_test_consent_given());
            Assert.Equal("1", ProfileManager.GetString("PrivacyPolicyAccepte", ""));
            Assert.Contains("Log: AdManager initialized: True", World.Log);
            Assert.True(GhController.GetAdsEnabled());
            Assert.Equal("MainMenuScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Contains("main_menu", Store.Promotions());

            using (new OnlineWeb())
            {
                var card = Store.LockedLevelCard(15);
                // Button 4 asks for a rewarded video. No ad is made available here, yet the level
                // still becomes the next scene.
                Host.Click(card[4]);
                Host.Run(2);
                Assert.Equal("Level_ccc3_15", game.SceneManager.Instance.next_scene);
            }

            // Leaving a locked level: no interstitial fills, the next scene loads all the same.
            GameController.CurrentLevelNumber = 15;
            // The object is inactive, so LevelController's own Awake and Start never run and only
            // MoveToNextScene acts.
            var levelObject = new GameObject("Level");
            levelObject.SetActive(false);
            levelObject.AddComponent<LevelController>().MoveToNextScene();
            Host.Run(2);
            Assert.Equal("LoadingScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("MainMenuScene", game.SceneManager.Instance.next_scene);

            // This is a lost level, and the between-levels check finishes at once.
            GhController.LevelEventsIntreface.OnEndLevelEvent(false, 0, 10);
            var check = GhController.LevelEventsIntreface.BetweenLevelsCheck();
            Assert.False(check.MoveNext());
            Assert.Contains("level_end chapter=1 number=15 type=0 status=Lose", Store.Promotions(full: true));

            // Menu number 2 makes the menu load record the map promotion.
            GameController.CurrentMenuNumber = 2;
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenuScene");
            Host.Frame();
            Assert.Equal("map_scene", Store.Promotions().Last());
            Assert.DoesNotContain(World.Log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void RewardedVideoFilledPausesAndRewardsOnCompletionOnlyAndNoticesOtherwise()
        {
            Store.Start();
            var card = Store.LockedLevelCard(15);
            Host.Click(card[4]);
            Host.Run(2);
            // Offline, the video request ends in the network notice.
            Assert.Contains(Store.Info("NetWorkError"), World.Log);

            using (new OnlineWeb())
            {
                Store.standin_test_make_ad_available();
                Host.Click(card[4]);
                Host.Frame();
                // While the ad plays, game time stops and no level is queued.
                Assert.Equal(0f, Time.timeScale);
                Assert.Equal("", game.SceneManager.Instance.next_scene);
                // A finish state of 1 rewards the player: time runs again and the level becomes
                // next.
                Assert.True(Store.standin_test_finish_ad(1));
                Host.Frame();
                Assert.Equal(1f, Time.timeScale);
                Assert.Equal("Level_ccc3_15", game.SceneManager.Instance.next_scene);

                // Cleared so that the next check cannot pass on the earlier result.
                game.SceneManager.Instance.next_scene = "";
                Store.standin_test_make_ad_available();
                Host.Click(card[4]);
                Host.Frame();
                // A finish state of 0 lets time run again but grants nothing.
                Assert.True(Store.standin_test_finish_ad(0));
                Host.Run(2);
                Assert.Equal(1f, Time.timeScale);
                Assert.Equal("", game.SceneManager.Instance.next_scene);

                // With ads enabled by config and no ad available, the request falls back to a
                // notice.
                AdManager.setDefaultConfigFromJson("{\"ads\": {\"ads_enabled\": true}}");
                Host.Click(card[4]);
                Host.Run(2);
                Assert.Contains(Store.Info("Fallback"), World.Log);
                Assert.Equal("", game.SceneManager.Instance.next_scene);
            }
        }

        [Fact]
        public void J27_AnalyticsCarryLevelTypesAndReachTheSdk()
        {
            Store.Start();
            // Each tuple holds the level number, its expected level type and its episode.
            foreach (var (number, type, episode) in new[] { (5, "regular", 0), (65, "challenge", 4), (102, "bonus", 1) })
            {
                GameController.CurrentLevelNumber = number;
                GhController.LevelEventsIntreface.OnLevelStartEvent();
                GhController.LevelEventsIntreface.OnEndLevelEvent(true, 3, 250);
                Assert.Contains(World.Log, l => l.Contains($"AppsFlyer.sendEvent: level_started {{episode={episode}, level={number}, level_type={type}}}"));
                // has_event is false only for the bonus level.
                Assert.Contains(World.Log, l => l.Contains("AppsFlyer.sendEvent: level_played") && l.Contains($"level={number}, level_type={type}")
                    && l.Contains("has_event=" + (type != "bonus" ? "true" : "false")) && l.Contains("difficulty=" + ProfileManager.CurrentProfileDifficulty.ToString().ToLower()));
            }
            // The SDK records carry a chapter and a numeric type instead of the names sent to
            // AppsFlyer.
            Assert.Contains("level_started chapter=0 number=5 type=0", Store.Events(full: true));
            Assert.Contains("level_ended chapter=1 number=102 type=1 stars=3 heart=1", Store.Events(full: true));

            GhController.EventHandler.OnAchievementUnlocked("ach_Setting_1");
            Assert.Contains("achievement_unlocked key=ach_Setting_1", Store.Events(full: true));
            Assert.Contains(World.Log, l => l.Contains("AppsFlyer.sendEvent: achievement_unlocked {achievement_name=ach_Setting_1}"));
            GhController.EventHandler.OnShopItemBought("hat_1");
            Assert.Contains(World.Log, l => l.Contains("AppsFlyer.sendEvent: shop_item_bought {item=hat_1}"));
            TextReplaceController.SetLanguage("ru");
            Assert.Contains(World.Log, l => l.Contains("AppsFlyer.sendEvent: set_language {new=ru, old=en}"));
        }

        [Fact]
        public void J28_InternetCheckAndLinks()
        {
            Store.Start();
            var menu = Store.MainMenu();
            Host.Click(menu["Facebook"]);
            Host.Frame();
            // Offline, the link check fails before any URL opens.
            Assert.Empty(Host.OpenedUrls);
            Assert.Contains(Store.Info("kTargetNotReachable"), World.Log);

            using (var web = new OnlineWeb())
            {
                Host.Click(menu["Facebook"]);
                // Exactly one check request goes out. Through a proxy its request line carries the
                // full URL, so the host shows in it.
                Assert.Contains("google.com", web.Requests.Single());
            }
            Assert.Single(Host.OpenedUrls, u => u.Contains("facebook.com"));

            var screen = new GameObject("PrivacyPolicy").AddComponent<PrivacyPolicyScene>();
            Host.Click(Store.Button(screen.gameObject, "Privacy", screen.OpenPrivacyPolicyLink));
            Host.Click(Store.Button(screen.gameObject, "Terms", screen.OpenTermsOfServicesLink));
            // Skip(1) drops the Facebook URL opened earlier.
            Assert.Equal(new[] { GhConstants.PrivacyPolicyLink, GhConstants.TermsOfServicesLink }, Host.OpenedUrls.Skip(1));
        }

        /// <summary>
        /// The native stand-in's test calls and the store's scene parts, built as the scenes hold them.
        /// </summary>
        static class Store
        {
            [DllImport("obrario")] public static extern void standin_test_reset();
            [DllImport("obrario")] public static extern bool standin_test_record_purchase(string productId);
            [DllImport("obrario")] public static extern bool standin_test_buy_in_next_paywall(string productId);
            [DllImport("obrario")] public static extern void standin_test_make_ad_available();
            [DllImport("obrario")] public static extern bool standin_test_finish_ad(int state);
            [DllImport("obrario")] public static extern bool standin_test_consent_given();
            [DllImport("obrario")] static extern int standin_test_event_count();
            [DllImport("obrario")] static extern string standin_test_event_at(int i);
            [DllImport("obrario")] static extern int standin_test_promotion_count();
            [DllImport("obrario")] static extern string standin_test_promotion_at(int i);

            /// <summary>
            /// Counts runs of the main menu builder and is reset by MainMenu.
            /// </summary>
            public static int MenuLoads;

            /// <summary>
            /// A start with consent stored: the SDK comes up on the first frame.
            /// </summary>
            public static void Start(string platform = "Android")
            {
                standin_test_reset();
                World.Start(platform: platform);
                GameInitializer.StartObraRio();
                Host.Run(2);
            }

            public static List<string> Events(bool full = false) =>
                Enumerable.Range(0, standin_test_event_count()).Select(i => Name(standin_test_event_at(i), full)).ToList();

            public static List<string> Promotions(bool full = false) =>
                Enumerable.Range(0, standin_test_promotion_count()).Select(i => Name(standin_test_promotion_at(i), full)).ToList();

            /// <summary>
            /// Without full, only the first word is kept: "level_end chapter=1 ..." gives
            /// "level_end".
            /// </summary>
            static string Name(string record, bool full) => full ? record : record.Split(' ')[0];

            public static string Info(string key) => "Log: Info: " + TextReplaceController.GetTextByKey(key);

            public static GameObject Button(GameObject parent, string name, Action onClick)
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent.transform);
                // The Action is wrapped because onClick takes a UnityAction.
                go.AddComponent<Button>().onClick.AddListener(() => onClick());
                return go;
            }

            /// <summary>
            /// MainMenuScene with the menu's store buttons; counts its loads.
            /// </summary>
            public static Dictionary<string, GameObject> MainMenu(bool load = true)
            {
                MenuLoads = 0;
                var buttons = new Dictionary<string, GameObject>();
                // The builder refills the dictionary on each load, so after a reload it holds the
                // new buttons.
                Host.RegisterScene("MainMenuScene", () =>
                {
                    MenuLoads++;
                    var root = new GameObject("MainMenu");
                    new GameObject("MainMenuPanel").AddComponent<Panel>().transform.SetParent(root.transform);
                    var map = new GameObject("MapPanel");
                    map.transform.SetParent(root.transform);
                    map.AddComponent<Panel>();
                    // Panel is added while the object is active, so its Awake runs before the
                    // panel is hidden.
                    map.SetActive(false);
                    var menu = root.AddComponent<CMainMenuScene>();
                    buttons["PayWallMap"] = Button(root, "PayWallMap", menu.ShowPayWallMap);
                    buttons["PayWallMainMenu"] = Button(root, "PayWallMainMenu", menu.ShowPayWallMainMenu);
                    buttons["Restore"] = Button(root, "Restore", menu.Restore);
                    buttons["Facebook"] = Button(root, "Facebook", menu.OpenFacebook);
                });
                if (load)
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenuScene");
                    Host.Frame();
                }
                return buttons;
            }

            /// <summary>
            /// The map's locked level card: six buttons, button 1 starts the level (as the map's MoveTo
            /// does with the button's name), 3 the paywall, 4 the rewarded video.
            /// </summary>
            public static GameObject[] LockedLevelCard(int level)
            {
                var card = new GameObject("BuyLevelPanel");
                var buttons = Enumerable.Range(0, 6).Select(i => Button(card, "Button" + i, () => { })).ToArray();
                buttons[1].name = "Level_ccc3_" + level;
                // The name is read at click time, so the click uses the level name set above.
                buttons[1].GetComponent<Button>().onClick.AddListener(() => game.SceneManager.Instance.MoveToScene(buttons[1].name, false));
                var buy = card.AddComponent<LevelDescriptionBuy>();
                // GetField on a derived type misses a base type's private fields, so the lookup
                // goes through LevelDescription.
                typeof(LevelDescription).GetField("LevelIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(buy, level);
                // The frame lets the component start with the index already set.
                Host.Frame();
                return buttons;
            }
        }

        /// <summary>
        /// "Online": the HTTP proxy setting points at a listener on 127.0.0.1 that answers every
        /// request with a small web page. Restores the setting when disposed.
        /// </summary>
        internal sealed class OnlineWeb : IDisposable
        {
            /// <summary>
            /// Port 0 takes any free port, and the proxy URL reads it back.
            /// </summary>
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            readonly IWebProxy _savedProxy = WebRequest.DefaultWebProxy;
            public readonly List<string> Requests = new List<string>();

            public OnlineWeb()
            {
                _listener.Start();
                // A background thread does not keep the process alive once the tests end.
                new Thread(Serve) { IsBackground = true }.Start();
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port);
            }

            void Serve()
            {
                const string page = "<!doctype html><html itemscope itemtype=\"http://schema.org/WebPage\"></html>";
                try
                {
                    while (true)
                    {
                        using (var client = _listener.AcceptTcpClient())
                        using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                        {
                            // Only the request line is kept. The lock is there because the test
                            // thread reads the list.
                            lock (Requests) Requests.Add(reader.ReadLine());
                            // Headers are drained up to the blank line; a null from ReadLine at
                            // the end of the stream also ends the loop.
                            while (!string.IsNullOrEmpty(reader.ReadLine()))
                            {
                            }
                            // The page is ASCII, so its character count equals the byte count sent
                            // as Content-Length.
                            client.GetStream().Write(Encoding.ASCII.GetBytes(
                                $"HTTP/1.1 200 OK\r\nContent-Length: {page.Length}\r\nConnection: close\r\n\r\n{page}"));
                        }
                    }
                }
                catch (Exception)
                {
                    // The listener stopped.
                }
            }

            public void Dispose()
            {
                // The proxy is restored first. Stopping the listener then ends Serve through its
                // catch.
                WebRequest.DefaultWebProxy = _savedProxy;
                _listener.Stop();
            }
        }
    }
}
