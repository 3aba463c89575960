/*
 * Drives a minimal restaurant level built in code. A queue spawns clients who sit at the table and
 * order; clicking the stove sends the worker to cook, and clicking the table serves or collects
 * payment. Income lines are read back from the log. Level.Load registers a scene builder and loads
 * the scene, and Level.Until pumps frames until a condition holds or a frame budget runs out. Each
 * test starts with World.Start, so earlier tests' profile, time scale and objects do not carry
 * over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using game;
using Interactable;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LevelTests
    {
        /// <summary>
        /// One served client on a 10-second bonus level must end with the result panel and 65
        /// money. The stars and money must be written to the saved profile under HARD keys, and
        /// Continue must go back to the main menu through the loading scene.
        /// </summary>
        [Fact]
        public void LevelPlaysToItsResultSavesItAndMovesOn()
        {
            World.Start();
            // A named profile is created, so the result can later be read back from its saved
            // file.
            ProfileManager.createProfile("Anna");
            ProfileManager.CurrentProfileDifficulty = DIFFICULTY_NAMES.HARD;
            // A stored star value of 50 for star 0 of level 1; it is still 50 after the run.
            ProfileManager.SetStarValue(0, 1, 50);
            ProfileManager.SetProperty("UpgradeMoney", 100);
            GameController.isCollectorMode = true;
            new GameObject("Awards").AddComponent<AwardController>();

            // The setQueue callback runs inside Build after the defaults, so it can override any
            // queue field.
            var level = Level.Load<ClientQueue>(10, q => Set(q, "isBonus", true));
            level.ServeOneClient();
            Host.Frame();
            // After serving and one frame, the clock has moved away from 0:00.
            Assert.NotEqual("0:00", level.Timer.text);
            Assert.False(level.Result.gameObject.activeSelf);

            Assert.True(Level.Until(() => level.Result.gameObject.activeSelf));
            Assert.Equal("0:00", level.Timer.text);
            Assert.True(level.Signboard.activeSelf);
            Assert.Equal("65", level.ResultMoney.text);
            // This uses integer division: 65 * 100 / 780 is 6500 / 780, which is 8, and 8 / 100f
            // gives 0.08.
            Assert.Equal(65 * 100 / 780 / 100f, level.ResultStars[0].fillAmount, 3);
            Assert.Equal(0.2f, level.ResultStars[3].fillAmount, 2);

            var saved = XmlConfigHandler.LoadFromFile<CUserProfile>("Anna", out _);
            Assert.Equal(50, saved.GetProperty("Star_0_Lvl_1HARD"));
            Assert.Equal(20, saved.GetProperty("Star_3_Lvl_1HARD"));
            // The 100 set earlier plus the 65 earned gives 165.
            Assert.Equal(165, saved.GetProperty("UpgradeMoneyHARD"));
            Assert.Equal(1, saved.GetProperty("guestsHARD"));
            Assert.Equal(1, saved.GetProperty("watchesHARD"));

            Host.Click(level.Continue.gameObject);
            Assert.Equal("LoadingScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("MainMenuScene", game.SceneManager.Instance.next_scene);
            Assert.Equal(1, GameController.CurrentMenuNumber);
            Assert.DoesNotContain(World.Log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        }

        /// <summary>
        /// Follows one client through the whole visit: entering, sitting, ordering the dish, being
        /// served, paying and walking back to the entry point.
        /// </summary>
        [Fact]
        public void ClientSitsOrdersIsServedEatsPaysAndLeaves()
        {
            World.Start();
            var level = Level.Load<ClientQueue>(60);
            Assert.True(Level.Until(() => level.Table.transform.Find("Clients").GetComponentInChildren<Animator>()));
            var client = UnityEngine.Object.FindObjectOfType<Client>();
            Assert.Equal(new Vector2(5, 3), (Vector2)client.transform.position);
            Assert.Equal(1, level.Controller.InGameClientCount);
            Assert.Null(level.Slot.sprite);

            Assert.True(Level.Until(() => level.Bubble.activeSelf && level.Slot.sprite == level.Dish));
            Host.Click(level.Stove);
            Assert.True(Level.Until(() => level.Controller.GetResourceCount(level.Dish) == 1));
            Host.Click(level.Table.gameObject);
            Assert.True(Level.Until(() => level.Controller.GetResourceCount(level.Dish) == 0));
            Assert.False(level.Bubble.activeSelf);
            Assert.True(Level.Until(() => level.Bubble.activeSelf));
            Assert.Same(level.Controller.PayoffSprite, level.Slot.sprite);
            // After serving, the payoff sprite is shown, but no order income is logged until the
            // table is clicked again to collect it.
            Assert.DoesNotContain(World.Log, l => l.Contains("Income +50"));

            Host.Click(level.Table.gameObject);
            Assert.True(Level.Until(() => level.Controller.InGameClientCount == 0));
            // Collecting adds three entries in this order: the fast bonus, the full-order bonus
            // and the order's price.
            Assert.Equal(new[] { "Income +10 Fast", "Income +5 FullOrder", "Income +50 Order" }, Level.Incomes());
            // The client walks back to the entry point (4, 3) after paying.
            Assert.True(Level.Until(() => (Vector2)client.transform.position == new Vector2(4, 3)));
            Assert.Equal(1, level.Controller.AllClientCount);
        }

        /// <summary>
        /// With an empty order queue only the worker acts. It walks from home to its work spot,
        /// queues a second stove task, goes idle, waits, walks home, and is then sent again at a
        /// lower speed.
        /// </summary>
        [Fact]
        public void CalledWorkerWalksWorksTakesTheNextTargetAndGoesHome()
        {
            World.Start();
            var level = Level.Load<ClientQueue>(60, q => Set(q, "Queue", new List<OrderType>()));
            var worker = level.Worker;
            Host.Frame();
            Assert.True(worker.gameObject.activeSelf);
            // One frame places the worker on its HERO home point (0, 1).
            Assert.Equal(new Vector2(0, 1), (Vector2)worker.transform.position);

            Host.Click(level.Stove);
            Host.Run(8);
            // Eight frames in, the worker is partway along the first edge, between x 0.1 and 0.9.
            Assert.InRange(worker.transform.position.x, 0.1f, 0.9f);
            Host.Run(10);
            Assert.Equal(new Vector2(1, 1), (Vector2)worker.transform.position);
            Assert.True(worker.GetCurrentStateInfo().IsName("Work"));
            Host.Click(level.Stove);
            // Only the task at the head of the queue releases the worker.
            worker.StopWorking(level.Table);
            Assert.True(worker.GetCurrentStateInfo().IsName("Work"));
            // One inventory slot is filled from the first task. After 70 more frames the queued
            // second task has filled the other slot.
            Assert.Equal(1, level.Slots.Count(s => s.activeSelf));
            Host.Run(70);
            Assert.Equal(2, level.Slots.Count(s => s.activeSelf));

            Assert.True(Level.Until(() => worker.GetCurrentStateInfo().IsName("Idle")));
            // The idle worker stays at (1, 1) for 100 frames before heading home.
            Host.Run(100);
            Assert.Equal(new Vector2(1, 1), (Vector2)worker.transform.position);
            Assert.True(Level.Until(() => (Vector2)worker.transform.position == new Vector2(0, 1), 60));

            // SetSpeed is static, so the slower speed applies from here on. It takes more than 50
            // frames to reach x 1.
            Worker.SetSpeed(1);
            Host.Click(level.Stove);
            Host.Run(50);
            Assert.InRange(worker.transform.position.x, 0.5f, 0.95f);
            Assert.True(Level.Until(() => (Vector2)worker.transform.position == new Vector2(1, 1), 20));
        }

        /// <summary>
        /// Marks waypoint 1 as a portal and checks that the walk home still ends on the home point.
        /// </summary>
        [Fact]
        public async Task WorkerGoesHomeThroughAPortal()
        {
            World.Start();
            var level = Level.Load<ClientQueue>(60, q => Set(q, "Queue", new List<OrderType>()));
            CWaypoints.Instance.points[1].property = "isPortal";
            Host.Frame();
            Host.Click(level.Stove);
            Assert.True(Level.Until(() => (Vector2)level.Worker.transform.position == new Vector2(1, 1)));
            // Runs the frame loop on another task, so the walk home is also limited to five
            // seconds of wall-clock time on top of Until's frame limit.
            var home = Task.Run(() => Level.Until(() => (Vector2)level.Worker.transform.position == new Vector2(0, 1)));
            Assert.Same(home, await Task.WhenAny(home, Task.Delay(5000)));
            Assert.True(await home);
            Assert.True(level.Worker.isArrived);
        }

        /// <summary>
        /// If the waypoints have no points when a People object starts, it must pick up its home
        /// point on a later frame, once a point exists.
        /// </summary>
        [Fact]
        public void PersonTakesItsHomePointAFrameLaterWhenTheWaypointsAreStillEmpty()
        {
            World.Start();
            var waypoints = new GameObject("Waypoints").AddComponent<Graph>().gameObject.AddComponent<CWaypoints>();
            var person = new GameObject("Person");
            new GameObject("image").transform.SetParent(person.transform);
            var people = person.AddComponent<People>();
            // The first frame runs while the point list is still empty.
            Host.Frame();
            waypoints.points.Add(new Point(new Vector3(1, 2), 0, ""));
            Host.Frame();
            Assert.Same(waypoints.points[0], people.homePoint);
        }

        /// <summary>
        /// Two queues overflow into each other, and the second has DeltaTime 0. Two orders share
        /// one table, so the second client must wait until the first has left.
        /// </summary>
        [Fact]
        public void QueuesThatOverflowIntoEachOtherWaitForAFreeSeat()
        {
            World.Start();
            var level = Level.Load<ClientQueue>(60, q =>
            {
                var other = new GameObject("Queue2").AddComponent<ClientQueue>();
                Set(other, "DeltaTime", 0f);
                Set(other, "OverflowClientQueue", q);
                Set(q, "OverflowClientQueue", other);
                Set(q, "Queue", new List<OrderType> { (OrderType)1, (OrderType)1 });
            });
            level.ServeOneClient();
            level.ServeOneClient();
            Assert.Equal(2, level.Controller.AllClientCount);
        }

        /// <summary>
        /// A 3-second level holds its clock while the shop is open. After the shop closes, the
        /// closed signboard comes up, and the level ends only once the last, unserved client has
        /// left without paying.
        /// </summary>
        [Fact]
        public void LevelWaitsForTheShopAndForTheLastClientWhoLeavesUnpaid()
        {
            World.Start();
            ProfileManager.SetProperty("UpgradeMoney", 100);
            var level = Level.Load<ClientQueue>(3, prices: new[] { 50 }, cartoon: "Cartoon_1");
            Host.Run(120);
            // After 120 frames the shop is still open, the clock still reads 0:03, and no client
            // has appeared.
            Assert.True(level.Shop.activeSelf);
            Assert.Equal("0:03", level.Timer.text);
            Assert.Null(UnityEngine.Object.FindObjectOfType<Client>());

            Host.PressKey(KeyCode.Escape);
            Host.Frame();
            Assert.False(level.Shop.activeSelf);
            Assert.True(Level.Until(() => level.Signboard.activeSelf, 200));
            Assert.Equal(1, level.Controller.InGameClientCount);
            Assert.True(level.Bubble.activeSelf);
            Host.Run(60);
            Assert.False(level.Result.gameObject.activeSelf);

            // Speeds up the game clock tenfold, so the client's leaving fits inside the frame
            // budget.
            Time.timeScale = 10;
            Assert.True(Level.Until(() => level.Result.gameObject.activeSelf, 1000));
            Assert.Equal(0, level.Controller.InGameClientCount);
            Assert.Equal("0", level.ResultMoney.text);
            Assert.Empty(Level.Incomes());

            Host.Click(level.Continue.gameObject);
            // Because AfterLevelCartoon is set, Continue targets that cartoon scene.
            Assert.Equal("Cartoon_1", game.SceneManager.Instance.next_scene);
        }

        /// <summary>
        /// Runs the photo order twice, with and without taking the photo; World.Start resets
        /// everything between passes. Only taking the photo adds 0.2 to the heart bar and logs a
        /// FromPhoto income.
        /// </summary>
        [Fact]
        public void PhotoOrderGivesAHeartOnlyWhenThePhotoIsTaken()
        {
            foreach (bool take in new[] { true, false })
            {
                World.Start();
                var level = Level.Load<TantamarescaClientQueue>(60);
                Assert.True(Level.Until(() => level.Bubble.activeSelf && level.Slot.sprite == level.Controller.PhotoSprite));
                if (take)
                {
                    Host.Click(level.Table.gameObject);
                    // Clicking the table with the photo order sends the worker into its Photo
                    // state.
                    Assert.True(Level.Until(() => level.Worker.GetCurrentStateInfo().IsName("Photo")));
                }
                Time.timeScale = 10;
                Assert.True(Level.Until(() => level.Controller.InGameClientCount == 0, 1000));
                Assert.Equal(take ? 0.2f : 0f, level.Heart.fillAmount, 2);
                Assert.Equal(take ? new[] { "Income + FromPhoto" } : new string[0], Level.Incomes());
            }
        }

        /// <summary>
        /// OneClientQueue serves two orders through the same client. Only one client is ever
        /// spawned, and each order pays 50.
        /// </summary>
        [Fact]
        public void OneClientQueueKeepsOneClientForEveryOrderAndPaysEach()
        {
            World.Start();
            var level = Level.Load<OneClientQueue>(60, q => Set(q, "Queue", new List<OrderType> { (OrderType)1, (OrderType)1 }));
            for (int order = 0; order < 2; order++)
            {
                Assert.True(Level.Until(() => level.Bubble.activeSelf && level.Slot.sprite == level.Dish));
                Host.Click(level.Stove);
                Assert.True(Level.Until(() => level.Controller.GetResourceCount(level.Dish) == 1));
                Host.Click(level.Table.gameObject);
                Assert.True(Level.Until(() => Level.Incomes().Count(l => l.EndsWith(" Order")) == order + 1));
            }
            Assert.True(Level.Until(() => level.Controller.InGameClientCount == 0));
            Assert.Equal(1, level.Controller.AllClientCount);
            Assert.Equal(2, Level.Incomes().Count(l => l == "Income +50 Order"));
        }

        /// <summary>
        /// Climbs the type chain, because DeclaredOnly makes GetField see only the fields declared
        /// on that exact type. If no type declares the field, type becomes null and the loop throws
        /// NullReferenceException.
        /// </summary>
        internal static void Set(object obj, string field, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var type = obj.GetType();
            while (type.GetField(field, flags) == null)
            {
                type = type.BaseType;
            }
            type.GetField(field, flags).SetValue(obj, value);
        }
    }

    /// <summary>
    /// The smallest level scene: waypoints W(0,1) A M B P(4,1), E(4,3) N S;
    /// a HERO worker at W, a stove at M, a table at P seating one client who enters at E and sits at N.
    /// </summary>
    sealed class Level
    {
        /// <summary>
        /// Each Level gets its own dish sprite. Tests compare it by reference with bubble slots and
        /// resource counts.
        /// </summary>
        public readonly Sprite Dish = NewSprite("dish");
        public LevelController Controller;
        public ClientPlace Table;
        public Worker Worker;
        public GameObject Stove, Bubble, Signboard, Shop;
        public Image Slot, Heart;
        public Image[] ResultStars;
        public GameObject[] Slots;
        public Text Timer, ResultMoney;
        public CLevelResult Result;
        public Button Continue;

        /// <summary>
        /// Sets level number 1 and the small UI mode, registers Build as the scene's builder, and
        /// loads the scene. Fields such as Worker and Table are filled only when Build runs.
        /// </summary>
        public static Level Load<TQueue>(float time, Action<TQueue> setQueue = null, int[] prices = null, string cartoon = null) where TQueue : ClientQueue
        {
            var l = new Level();
            GameController.isBigUi = false;
            GameController.CurrentLevelNumber = 1;
            Host.RegisterScene("Level_1", () => l.Build(time, setQueue, prices ?? new int[0], cartoon));
            UnityEngine.SceneManagement.SceneManager.LoadScene("Level_1");
            return l;
        }

        void Build<TQueue>(float time, Action<TQueue> setQueue, int[] prices, string cartoon) where TQueue : ClientQueue
        {
            var clip = CSoundManager.GetSoundManagerConfig().ButtonClickClip;
            // One particle prefab with a click clip serves as both the default effect and the
            // client-click effect.
            var fx = Host.NewPrefab("FX");
            fx.AddComponent<ParticleSystem>();
            LevelTests.Set(fx.AddComponent<ClipPlayer>(), "Clip", clip);
            Host.RegisterPrefab("Prefab/Checkmark", Host.NewPrefab("Checkmark").AddComponent<Checkmark>());
            var income = Host.NewPrefab("IncomeText").AddComponent<IncomeText>();
            Go("Main", income.transform).AddComponent<Text>();
            Go("Left", income.transform).AddComponent<Text>();
            Go("Heart", income.transform).AddComponent<Image>();
            // The client prefab is the only character in the animation set, so every spawned
            // client is a copy of it.
            var clientPrefab = Host.NewPrefab("Client");
            Go("image", clientPrefab.transform).AddComponent<Animator>();
            clientPrefab.AddComponent<Client>();
            var set = ScriptableObject.CreateInstance<ClientAnimationSet>();
            LevelTests.Set(set, "Characters", new List<Transform> { clientPrefab.transform });

            var graph = Go("Waypoints").AddComponent<Graph>();
            graph.gameObject.AddComponent<CWaypoints>();
            var points = new[] { (0, 1), (1, 1), (2, 1), (3, 1), (4, 1), (4, 3), (5, 3), (6, 3) };
            // Point 0 is the HERO home. The others have no property unless a test sets one.
            graph.points = points.Select((p, i) => new GraphVertice { point = new Vector3(p.Item1, p.Item2), property = i == 0 ? "isHome_HERO" : "" }).ToList();
            // The edges join 0-1-2-3-4 and 5-6-7. Points 4 and 5 are not joined, so the worker's
            // path and the client path from (4, 3) to (6, 3) are separate graphs.
            graph.edges = new[] { 0, 1, 2, 3, 5, 6 }.Select(i => new Edge { start = i, end = i + 1 }).ToList();

            var worker = Go("Worker", null, 0, 1);
            Go("image", worker.transform).AddComponent<Animator>();
            Worker = worker.AddComponent<Worker>();

            Stove = Go("Stove", null, 2, 1);
            Stove.AddComponent<InteractableObject>().Name = "stove";
            Stove.AddComponent<WorkerController>();
            // The stove's Output produces the Dish sprite, which is the dish the queue orders.
            LevelTests.Set(Stove.AddComponent<Output>(), "Resourse", Dish);
            Stove.AddComponent<PolygonCollider2D>();
            Go("main_image", Stove.transform);

            Table = Go("Table", null, 4, 1).AddComponent<ClientPlace>();
            Table.gameObject.AddComponent<PolygonCollider2D>();
            // A one-second think time and a one-second eating time keep each visit short.
            LevelTests.Set(Table, "ThinkTime", 1f);
            LevelTests.Set(Table, "FoodTime", 1f);
            Go("Seat", Go("Clients", Table.transform).transform, 6, 3);
            var positions = Go("ClientPositions", Table.transform).transform;
            Go("Entry", positions, 4, 3);
            Go("Sit", positions, 6, 3);
            var order = Go("Order", Table.transform);
            order.AddComponent<ClientPlaceOrder>();
            order.AddComponent<VerticalLayoutGroup>();
            Bubble = Go("Bubble", order.transform);
            var top = Go("TopSpace", Bubble.transform).transform;
            // Three frame-and-gold pairs, each with a Fill image, sit above the order slot.
            foreach (var frame in new[] { "Frame0", "Gold0", "Frame1", "Gold1", "Frame2", "Gold2" })
            {
                var f = Go(frame, top);
                f.AddComponent<Image>();
                Go("Fill", f.transform).AddComponent<Image>();
            }
            Slot = Go("Slot1", Bubble.transform).AddComponent<Image>();

            var queue = Go("Queue").AddComponent<TQueue>();
            // The defaults give one order of type 1, with the first client due at once and no
            // repeating cycle. Tests replace them through setQueue.
            LevelTests.Set(queue, "isCycle", false);
            LevelTests.Set(queue, "StartTime", 0f);
            LevelTests.Set(queue, "DeltaTime", 1f);
            LevelTests.Set(queue, "Queue", new List<OrderType> { (OrderType)1 });
            LevelTests.Set(queue, "SimpleResourses", new List<Sprite> { Dish });
            LevelTests.Set(queue, "ClientPlases", new List<ClientPlace> { Table });
            LevelTests.Set(queue, "AnimationSets", new List<ClientAnimationSet> { set });
            LevelTests.Set(queue, "MenuResourses", new Sprite[0]);
            setQueue?.Invoke(queue);

            var root = Go("Level");
            root.AddComponent<Canvas>();
            Controller = root.AddComponent<LevelController>();
            var ui = Go("InterfacePanel", root.transform).AddComponent<Panel>();
            Signboard = Go("ClosedSignboard", root.transform);
            Signboard.SetActive(false);
            var hud = Hud("HUD", root.transform);
            Hud("HUD2", root.transform);
            Heart = hud.Find("HeartBar/Bar").GetComponent<Image>();
            Timer = hud.Find("LevelPanel/TimeBG/T").GetComponent<Text>();
            // The controller's references are set in one pass. The HUD's MoneyBar and HeartBar
            // come from the first HUD, while HUD2 only acts as the second holder.
            foreach (var (field, value) in new (string, object)[]
            {
                ("AllLevelTime", time), ("PayoffSprite", NewSprite("payoff")), ("PhotoSprite", NewSprite("photo")),
                ("IncomeTextPrefab", income), ("MessageHolder", Go("Messages", root.transform).transform),
                ("DefaultFx", fx.GetComponent<ParticleSystem>()), ("ClientClickFX", fx.GetComponent<ParticleSystem>()),
                ("ComponentHolder", hud), ("SecondComponentHolder", root.transform.Find("HUD2")),
                ("MoneyBar", hud.GetComponentInChildren<MoneyBar>()), ("HeartBar", Heart), ("AfterLevelCartoon", cartoon),
                ("LevelText", Go("LevelText", root.transform).AddComponent<Text>()), ("SecondLevelText", Go("LevelText2", root.transform).AddComponent<Text>()),
            })
            {
                LevelTests.Set(Controller, field, value);
            }

            var inventory = Go("Inventory", root.transform).AddComponent<Inventory>();
            var slots = Go("Slots", inventory.transform);
            Slots = new[] { Go("S0", slots.transform), Go("S1", slots.transform) };
            foreach (var s in Slots)
            {
                s.AddComponent<Image>();
                Go("Icon", s.transform).AddComponent<Image>();
                Go("Count", s.transform).AddComponent<Text>();
            }
            // Two inventory slots, with the same panel used as both the first and the second
            // inventory panel.
            LevelTests.Set(inventory, "InventorySlots", 2);
            LevelTests.Set(inventory, "InventoryPanel", slots);
            LevelTests.Set(inventory, "SecondInventoryPanel", slots);

            Shop = Go("Shop", root.transform);
            var shop = Shop.AddComponent<ShopPanel>();
            // The shop's parent is the interface panel. Its Buy panel starts inactive.
            LevelTests.Set(shop, "Parent", ui);
            var buy = Go("Buy", Shop.transform).AddComponent<Panel>();
            LevelTests.Set(buy, "Parent", shop);
            buy.gameObject.SetActive(false);
            LevelTests.Set(shop, "ShoppingPanel", buy);
            LevelTests.Set(shop, "ShoppingYesButton", Go("Yes", Shop.transform).AddComponent<Button>());
            LevelTests.Set(shop, "ShoppingMoneyText", Go("Price", Shop.transform).AddComponent<Text>());
            LevelTests.Set(shop, "Bubble", Go("Bubble", Go("BubbleRoot", Shop.transform).transform).AddComponent<Text>());
            Go("MoneyText", Go("LeftPanel", Shop.transform).transform).AddComponent<Text>();
            Go("MoneyText", Go("TopPanel", Shop.transform).transform).AddComponent<Text>();
            var upgrade = Go("Upgrades", root.transform);
            // The upgrade's prices come from the test. The default is an empty array.
            Go("Upgrade", upgrade.transform).AddComponent<ImageUpgrade>().Prices = prices;
            Go("Price", upgrade.transform.GetChild(0)).AddComponent<SpriteRenderer>();

            var result = Go("Result", root.transform);
            Result = result.AddComponent<CLevelResult>();
            result.AddComponent<Panel>();
            ResultMoney = Go("Money", result.transform).AddComponent<Text>();
            Continue = Go("Continue", result.transform).AddComponent<Button>();
            // Four result stars. Star 0 and star 3 are the ones the first test reads.
            ResultStars = Enumerable.Range(0, 4).Select(i => Go("Star" + i, result.transform).AddComponent<Image>()).ToArray();
            LevelTests.Set(Result, "title", Go("Title", result.transform).AddComponent<Text>());
            LevelTests.Set(Result, "moneyText", ResultMoney);
            LevelTests.Set(Result, "continueButton", Continue);
            LevelTests.Set(Result, "stars", ResultStars);
            // The result is deactivated last, after its fields are wired. It becomes active when
            // the level ends.
            result.SetActive(false);
        }

        /// <summary>
        /// Builds a money bar with a T label, a bar and three stars, plus a heart bar and a
        /// LevelPanel/TimeBG/T clock label. The first HUD's clock label is the Timer the tests
        /// read.
        /// </summary>
        static Transform Hud(string name, Transform parent)
        {
            var hud = Go(name, parent).transform;
            var bar = Go("MoneyBar", hud).AddComponent<MoneyBar>();
            Go("T", bar.transform).AddComponent<Text>();
            LevelTests.Set(bar, "Bar", Go("Bar", bar.transform).AddComponent<RectTransform>());
            var stars = Enumerable.Range(0, 3).Select(i => Go("Star" + i, bar.transform).AddComponent<RectTransform>()).ToList();
            // Places the stars at x 0, 100 and 200 according to their list index.
            stars.ForEach(s => s.anchoredPosition = new Vector2(100 * stars.IndexOf(s), 0));
            LevelTests.Set(bar, "Stars", stars);
            Go("Bar", Go("HeartBar", hud).transform).AddComponent<Image>();
            Go("T", Go("TimeBG", Go("LevelPanel", hud).transform).transform).AddComponent<Text>();
            return hud;
        }

        /// <summary>
        /// One full visit: wait for the dish order, cook it, serve it, collect payment and wait for
        /// the client to leave. Each step asserts, so a step that never finishes fails the calling
        /// test there.
        /// </summary>
        public void ServeOneClient()
        {
            Assert.True(Until(() => Bubble.activeSelf && Slot.sprite == Dish));
            Host.Click(Stove);
            Assert.True(Until(() => Controller.GetResourceCount(Dish) == 1));
            Host.Click(Table.gameObject);
            Assert.True(Until(() => Bubble.activeSelf && Slot.sprite == Controller.PayoffSprite));
            Host.Click(Table.gameObject);
            Assert.True(Until(() => Controller.InGameClientCount == 0));
        }

        /// <summary>
        /// Removes the five-character "Log: " prefix, so "Log: Income +50 Order" becomes "Income
        /// +50 Order".
        /// </summary>
        public static List<string> Incomes() => World.Log.Where(l => l.StartsWith("Log: Income")).Select(l => l.Substring(5)).ToList();

        /// <summary>
        /// Runs at most maxFrames frames and checks the condition before each one. The final check
        /// decides the result, so a condition met on the last frame still counts.
        /// </summary>
        public static bool Until(Func<bool> done, int maxFrames = 1500)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                Host.Frame();
            }
            return done();
        }

        static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0)
        {
            var go = new GameObject(name);
            // SetParent accepts null for root objects. The position is set afterwards in world
            // space, so x and y are world coordinates even for children.
            go.transform.SetParent(parent, false);
            go.transform.position = new Vector3(x, y);
            return go;
        }

        static Sprite NewSprite(string name)
        {
            // A blank 4x4 texture with its pivot at the corner and 100 pixels per unit. Only the
            // sprite's reference and name matter to the tests.
            var sprite = Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0, 0, 4, 4), Vector2.zero, 100);
            sprite.name = name;
            return sprite;
        }
    }
}
