/*
 * Tests for machines, client queues, tutorial hints, the shop and the stock, each building a small
 * level through Lvl and then driving it with clicks, key presses and frames sent through Host
 * while checking component state. Lvl's constructor prepares the client prefab and its animation
 * set. Load stores the profile values, then registers a scene builder that lays out waypoints and
 * the worker, runs the test's own build callback, and adds the hints and the level UI. It then
 * loads that scene and runs three frames. Objects made in the callback reach the test only through
 * captured locals, which are null until Load returns. Wait and Until poll a condition frame by
 * frame, with a budget of 60 frames per second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using game;
using Interactable;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Lvl;

namespace Game.Tests
{
    /// <summary>
    /// Each test makes its own Lvl first, so the constructor's prefab and animation-set setup runs
    /// again for every test.
    /// </summary>
    public class MachineTests
    {
        // J12: the fridge's worker fills the stove; once warm, the stove's worker puts the dish into stock.
        [Fact]
        public void TappedMachinesCallTheWorkerWhoFillsTheStoveAndThenTheStock()
        {
            var l = new Lvl();
            // These stay null until Load runs the build callback inside the scene loader, so they
            // are only read after Load.
            GameObject stove = null, fridge = null;
            l.Load(() =>
            {
                // A SteadiTime of 5 seconds keeps the timer in STEADY long enough for the click at
                // the later step to land while the dish is ready.
                stove = l.Stove("WarmingUpTime", 0.5f, "SteadiTime", 5f);
                // At x=2 the fridge sits on the worker road between the HERO's home at x=0 and the
                // stove at x=4, and its Output targets the stove's counter.
                fridge = l.Machine("Fridge", 2, Spr("raw"), stove.GetComponent<UseCounter>());
            });
            var counter = stove.GetComponent<UseCounter>();
            var timer = stove.GetComponent<ProcessTimer>();
            Host.Click(fridge);
            // The worker's delivery raises the stove's counter from 0 to 1, which is what starts
            // the warm-up.
            l.Wait(() => counter.UseCount == 1);
            l.Wait(() => timer.State == ProcessTimerState.STEADY);
            Host.Click(stove);
            l.Wait(() => Count(l.Dish) == 1);
            // Collecting the dish is expected to empty the counter and return the timer to IDLE.
            Assert.Equal(0, counter.UseCount);
            Assert.Equal(ProcessTimerState.IDLE, timer.State);
            // Fails if any line of World.Log starts with "Exception", so errors that were logged
            // but not thrown still fail the test.
            NoException();
        }

        // J14: a buy takes the price and applies the upgrade; a price above the money can't be bought.
        [Fact]
        public void ShopBuysAnUpgradeAndClosingStartsTheLevel()
        {
            // Worked numbers: buying the first upgrade at 50 leaves 80 - 50 = 30, and the second
            // price of 60 is above 30, so it must be refused.
            var l = new Lvl { Money = 80, Prices = new[] { 50, 60 } };
            GameObject stove = null;
            // Stove() without arguments adds no ProcessTimer, so only the upgrade and the counter
            // matter here.
            l.Load(() => stove = l.Stove());
            // The level is expected to be paused while the shop is shown at the start.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("80", l.MoneyText.text);
            Assert.False(l.WorkerGo.activeSelf);
            l.ClickUpgrade();
            Host.Click(l.Yes.gameObject);
            // The profile's UpgradeMoney is the money Load stored (80), reduced by the first price
            // of 50.
            Assert.Equal(30, ProfileManager.GetProperty("UpgradeMoney"));
            Assert.Equal(1, ProfileManager.GetProperty("MaxCount"));
            // MaxCountUpgrade on the stove is keyed "MaxCount", the same name as the ImageUpgrade
            // and the profile property, and it raises the limit to its maxUseCount of 3.
            Assert.Equal(3, stove.GetComponent<UseCounter>().MaxUseCount);
            l.ClickUpgrade();
            Assert.False(l.Yes.interactable);
            // Clicking the disabled Yes button must leave the money at 30.
            Host.Click(l.Yes.gameObject);
            Assert.Equal(30, ProfileManager.GetProperty("UpgradeMoney"));

            Assert.False(l.Iface.activeSelf);
            // The level is expected to be running only after both Escape presses, each followed by
            // two frames so the press is handled before the next one.
            Host.PressKey(KeyCode.Escape);
            Host.Run(2);
            Host.PressKey(KeyCode.Escape);
            Host.Run(2);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(l.Iface.activeSelf);
            Assert.True(l.WorkerGo.activeSelf);
            // The stove must still sit at z=0, within three decimal places, once the level starts.
            Assert.Equal(0f, stove.transform.position.z, 3);
        }

        // J15: the hint waits for its dish; the scripted client is served before the normal queue starts.
        [Fact]
        public void TutorialHintWaitsForItsDishAndTheScriptedClientComesFirst()
        {
            var l = new Lvl();
            GameObject stove = null;
            l.Load(() =>
            {
                // No target is given, so the stove's Output only sends the dish to stock, where
                // the hint's NeedToEnd sprite can see it.
                stove = l.Machine("Stove", 4, l.Dish);
                l.Table();
                // Table() must run before Queue, because Queue reads the table field that Table()
                // sets; the tutorial queue is added before the normal one.
                l.Queue<HardTutorialClientQueue>();
                l.Queue<ClientQueue>();
            });
            l.Wait(() => l.OrderShows(l.Dish));
            // While the scripted client is waiting, the stock is expected to refuse discards.
            Assert.False(Inventory.IsRemovable);
            Assert.True(l.Hint1.activeSelf);
            Host.Click(stove);
            l.Wait(() => !l.Hint1.activeSelf);
            // Only the scripted client has arrived so far; the normal queue has not started yet.
            Assert.Equal(1, LevelController.Instance.AllClientCount);
            // The first tap serves the dish, the second collects the payment sprite that the table
            // then shows.
            Host.Click(l.TableGo);
            l.Wait(() => l.OrderShows(l.Pay));
            Host.Click(l.TableGo);
            l.Wait(() => Inventory.IsRemovable);
            Assert.Equal(0, LevelController.Instance.InGameClientCount);
            // The normal ClientQueue's client arrives only after the scripted one has left,
            // bringing the total to 2.
            l.Wait(() => LevelController.Instance.AllClientCount == 2);
            NoException();
        }

        [Fact]
        public void HintsOffRemoveTutorialObjectsAndStartTheQueuesAtOnce()
        {
            // Hint 0 is stored as the common profile property isShowHint before the scene loads.
            var l = new Lvl { Hint = 0 };
            GameObject off = null;
            l.Load(() =>
            {
                l.Machine("Stove", 4, l.Dish);
                l.Table();
                // A scripted order of nothing shows the menu instead.
                var q = l.Queue<HardTutorialClientQueue>();
                // With an order of OrderType.None as its third entry, the tutorial queue is
                // expected to show the menu dish listed in MenuResourses.
                Set(q, "ThirdQueue", new List<OrderType> { OrderType.None });
                Set(q, "MenuResourses", new[] { l.Dish });
                off = Go("Arrow");
                off.AddComponent<TutorialOffDestroy>();
            });
            // A destroyed UnityEngine.Object tests false, so this checks that the Arrow carrying
            // TutorialOffDestroy was destroyed during loading.
            Assert.False(off);
            Assert.True(Inventory.IsRemovable);
            // The parent of Hint1 is the "Chain" object; the whole chain is expected to be off.
            Assert.False(l.Hint1.transform.parent.gameObject.activeSelf);
            l.Wait(() => l.OrderShows(l.Dish));
        }

        // A tap while warming leaves the timer running; an uncollected product burns into the overflow.
        [Fact]
        public void ProcessTimerWarmsHoldsBurnsIntoOverflowAndIdles()
        {
            var l = new Lvl();
            GameObject stove = null;
            UseCounter bin = null;
            l.Load(() =>
            {
                // The Bin has neither a product nor a target, so it gets no worker and no Output,
                // only the counter that takes overflow, limited to 5.
                bin = Add<UseCounter>(l.Machine("Bin", 2, null), "_maxUseCount", 5);
                // Timer settings are name/value pairs passed to Add; each phase lasts 0.5 s, and a
                // product left uncollected goes to the bin counter.
                stove = l.Stove("WarmingUpTime", 0.5f, "SteadiTime", 0.5f, "CoolDownTime", 0.5f, "OverflowObject", bin);
            });
            var timer = stove.GetComponent<ProcessTimer>();
            var counter = stove.GetComponent<UseCounter>();
            // The stove's counter takes one use and refuses a second, so it is full before the
            // tap.
            Assert.True(counter.AddUseCount(1));
            Assert.False(counter.AddUseCount(1));
            Host.Click(stove);
            Assert.Equal(ProcessTimerState.WARMINGUP, timer.State);
            // A 0.6 s budget gives Until 36 frames, enough for a warm-up of 0.5 s.
            l.Wait(() => timer.State == ProcessTimerState.STEADY, 0.6f);
            Assert.Equal(1, counter.UseCount);
            l.Wait(() => timer.State == ProcessTimerState.COOL_DOWN);
            // After STEADY ends without a tap, the product leaves the stove and is counted in the
            // bin instead.
            Assert.Equal(0, counter.UseCount);
            Assert.Equal(1, bin.UseCount);
            l.Wait(() => timer.State == ProcessTimerState.IDLE);
        }

        [Fact]
        public void RegeneratorsRefillAfterUseAndTheVisitorLeavesOnceServed()
        {
            var l = new Lvl();
            UseCounter water = null, seat = null;
            var ticket = Spr("ticket");
            GameObject bench = null;
            l.Load(() =>
            {
                var well = l.Machine("Well", 2, null);
                // The well holds up to 3, but the test expects regeneration to stop at 2 and stay
                // there through the 90 frames that follow.
                water = Add<UseCounter>(well, "_maxUseCount", 3);
                Add<UseRegenerator>(well, "DeltaTime", 1f, "count", 2, "deltaSize", 2);
                bench = l.Machine("Bench", 4, ticket);
                seat = bench.AddComponent<UseCounter>();
                // Every 0.5 s the bench may bring one visitor from the shared client prefab;
                // Positions gives it the entry point (6,3) and the seat (8,3).
                Add<PeopleUseRegenerator>(bench, "DeltaTime", 0.5f, "count", 1, "ClientPrefab", l.ClientPrefab.transform);
                l.Positions(bench.transform);
                Go("Client", bench.transform, 8, 3);
            });
            l.Wait(() => water.UseCount == 2, 1.5f);
            Host.Run(90);
            Assert.Equal(2, water.UseCount);
            // Taking two uses leaves the well empty, and it must regenerate back to 2 within 1.5
            // s.
            water.Decreas();
            water.Decreas();
            l.Wait(() => water.UseCount == 2, 1.5f);

            l.Wait(() => seat.UseCount == 1);
            var client = UnityEngine.Object.FindObjectOfType<Client>();
            Assert.Equal(8f, client.transform.position.x, 2);
            Host.Click(bench);
            // Once served, the visitor walks back towards the entry point at x=6, and the bench's
            // ticket goes into stock.
            l.Wait(() => client.transform.position.x < 6.01f);
            Assert.Equal(1, Count(ticket));
        }

        // A freed standing client is followed by the next prefab of the list, who is served and leaves too.
        [Fact]
        public void ManyPeopleRegeneratorSendsTheNextPrefabsClientAfterTheFirstIsFreed()
        {
            var l = new Lvl();
            UseCounter seat = null;
            // A second client prefab with its own image Animator, so it can be told apart through
            // GetPrefab.
            var next = Host.NewPrefab("Client2").AddComponent<Client>();
            Go("image", next.transform).AddComponent<Animator>();
            l.Load(() =>
            {
                var bench = l.Machine("Bench", 4, Spr("ticket"));
                seat = bench.AddComponent<UseCounter>();
                // IsMove is false, and clientPrefabs lists the prefab used after the first client
                // is freed.
                Add<ManyPeopleUseRegenerator>(bench, "DeltaTime", 0.5f, "count", 1, "IsMove", false,
                    "ClientPrefab", l.ClientPrefab.transform, "clientPrefabs", new List<Transform> { next.transform });
                l.Positions(bench.transform);
                Go("Client", bench.transform, 8, 3);
            });
            l.Wait(() => seat.UseCount == 1);
            Host.Click(seat.gameObject);
            l.Wait(() => seat.UseCount == 0);
            // The seat is expected to drop to 0 when the first client is served and then rise to 1
            // again when the next one arrives.
            l.Wait(() => seat.UseCount == 1);
            // Single also checks that exactly one client came from the second prefab.
            var client = UnityEngine.Object.FindObjectsOfType<Client>().Single(c => c.GetPrefab() == next);
            Assert.True(client.isArrived);
            Host.Click(seat.gameObject);
            l.Wait(() => seat.UseCount == 0);
            l.Wait(client.IsTypeFree);
            // Both inventory slots are expected to be active at the end.
            Assert.Equal(2, l.Slots.Count(s => s.activeSelf));
        }

        // The activator starts the step's machine, whose product starts the next step.
        [Fact]
        public void AutoCookerIsotopAndFlagCountersFollowTheirRules()
        {
            var l = new Lvl();
            GameObject act = null;
            AutoCooker cook = null;
            UseCounter a = null, b = null;
            FlagUseCounter flag = null;
            l.Load(() =>
            {
                // AutoCooker is passed below as a UseCounter target, so the activator and the pot
                // both report into it.
                cook = l.Machine("Cooker", 6, null).AddComponent<AutoCooker>();
                act = l.Machine("Act", 2, null, cook, WorkerType.NONE);
                var pot = l.Machine("Pot", 4, null, cook, WorkerType.NONE).GetComponent<WorkerController>();
                Set(pot, "PreWorkTime", 1f);
                // One state: the activator's counter starts the step, and the pot's
                // WorkerController, with a PreWorkTime of 1 s, runs its work.
                cook.states = new[] { new State { Activators = new[] { act.AddComponent<UseCounter>() }, WorkAnimator = pot } };

                var iso = Go("Isotops");
                iso.AddComponent<IsotopControler>();
                a = Add<UseCounter>(l.Machine("A", 2, null), "_maxUseCount", 2);
                b = Add<UseCounter>(l.Machine("B", 4, null), "_maxUseCount", 2);
                // Both counters sit under the same IsotopControler, which is expected to let only
                // one of them hold uses at a time.
                a.transform.SetParent(iso.transform);
                b.transform.SetParent(iso.transform);
                var grill = l.Machine("Grill", 6, null);
                grill.AddComponent<Output>();
                // CraftSprites are the steps, EndCraftSprites the finished result, and
                // AnimatedSpriteRenderer is the renderer found among the grill's children.
                flag = Add<FlagUseCounter>(grill, "CraftSprites", new[] { Spr("1_bun"), Spr("2_meat") },
                    "EndCraftSprites", new[] { Spr("12_burger") }, "Resourses", new Sprite[0],
                    "AnimatedSpriteRenderer", grill.GetComponentInChildren<SpriteRenderer>(true));
            });
            // The activator must show up holding a use before it is tapped; after the tap it
            // hides, comes back with a use of 1, and leaves the cooker's count at 0.
            l.Wait(() => act.activeSelf && act.GetComponent<UseCounter>().UseCount == 1);
            Host.Click(act);
            l.Wait(() => !act.activeSelf);
            l.Wait(() => act.activeSelf);
            Assert.Equal(1, act.GetComponent<UseCounter>().UseCount);
            Assert.Equal(0, cook.UseCount);

            Assert.True(a.AddUseCount(1));
            // b is refused while a holds a use; once a is decreased, b is accepted and a's
            // collider is expected to be disabled.
            Assert.False(b.AddUseCount(1));
            a.Decreas();
            Assert.True(b.AddUseCount(1));
            Assert.False(a.GetComponent<Collider2D>().enabled);

            Assert.True(flag.AddUseCount(4));
            // Adding the same value twice is refused; a different value is accepted after it and
            // turns the Output's product into the end sprite.
            Assert.False(flag.AddUseCount(4));
            Assert.True(flag.AddUseCount(16));
            Assert.Equal("12_burger", ((Sprite)Get(flag.GetComponent<Output>(), "Resourse")).name);
            flag.Decreas();
            // One Decreas is expected to clear the whole count to 0.
            Assert.Equal(0, flag.UseCount);
        }

        // One item a slot; ingredients combine by recipe; a tapped slot empties only while removable.
        [Fact]
        public void StockFillsSlotsCombinesRecipesFeedsMachinesAndDiscardsOnlyWhenRemovable()
        {
            var l = new Lvl();
            GameObject oven = null, grill = null, mixer = null;
            Sprite bread = Spr("bread"), meat = Spr("meat"), bun = Spr("1_bun"), burger = Spr("12_burger"), cake = Spr("cake");
            l.Load(() =>
            {
                oven = l.Machine("Oven", 2, bread, null, WorkerType.NONE);
                grill = l.Machine("Grill", 4, meat, null, WorkerType.NONE);
                mixer = l.Machine("Mixer", 6, cake, null, WorkerType.NONE);
                // The mixer needs the Dish in stock, so the tap made before any dish exists must
                // produce nothing.
                Set(mixer.GetComponent<WorkerController>(), "NeedResourse", l.Dish);
                // Recipe: bread starts a craft that becomes the bun, and meat added to that
                // becomes the burger.
                Add<CraftHolder>(Go("Crafts"), "StartResourses", new[] { bread }, "CommonResourses", new[] { meat },
                    "AllCraftSprites", new[] { bun, burger });
            });
            Host.Click(mixer);
            Host.Click(oven);
            // The oven's bread enters stock already turned into the bun.
            Assert.Equal(1, Count(bun));
            Host.Click(grill);
            // The grill's meat combines with the bun, so one burger replaces it.
            Assert.Equal(0, Count(bun));
            Assert.Equal(1, Count(burger));
            Assert.False(LevelController.Instance.AddResource(meat, 0));
            Assert.True(LevelController.Instance.AddResource(l.Dish, 1));
            Assert.False(LevelController.Instance.AddResource(bread, 0));
            Assert.Equal(0, Count(cake));

            // Picks the active slot whose Icon shows the burger, because the slot order depends on
            // the stock.
            var slot = l.Slots.First(s => s.activeSelf && s.transform.Find("Icon").GetComponent<Image>().sprite == burger);
            Inventory.IsRemovable = false;
            // The slot's button calls RemoveIUResource, which is expected to do nothing while
            // IsRemovable is false.
            Host.Click(slot);
            Assert.Equal(1, Count(burger));
            Inventory.IsRemovable = true;
            Host.Click(slot);
            Assert.Equal(0, Count(burger));
            // Now that the Dish is in stock, the mixer spends it to make the cake.
            Host.Click(mixer);
            Assert.Equal(1, Count(cake));
            Assert.Equal(0, Count(l.Dish));
        }

        // An animated machine whose target is full does no work and keeps the ingredient in stock.
        [Fact]
        public void AnimatedMachineRefusesWorkForAFullTargetWithoutSpendingItsIngredient()
        {
            var l = new Lvl();
            var flour = Spr("flour");
            GameObject mixer = null;
            UseCounter stove = null;
            l.Load(() =>
            {
                stove = l.Stove().GetComponent<UseCounter>();
                // The mixer's product goes to the stove's counter, which is filled below before
                // the tap.
                mixer = l.Machine("Mixer", 2, Spr("dough"), stove, WorkerType.NONE);
                var work = mixer.GetComponent<WorkerController>();
                Set(work, "NeedResourse", flour);
                Set(work, "PreWorkTime", 1f);
                // A WorkClip with a length of 1 s makes this an animated machine.
                Set(work, "WorkClip", new AnimationClip { length = 1 });
            });
            Assert.True(LevelController.Instance.AddResource(flour, 1));
            // Filling the stove's single use makes the mixer's target full.
            Assert.True(stove.AddUseCount(1));
            Host.Click(mixer);
            // After 90 frames, the flour must still be in stock because no work was done.
            Host.Run(90);
            Assert.Equal(1, Count(flour));
        }
    }

    // A level scene as its data would hold it: waypoints, a HERO worker, machines, hints, HUD, stock and shop.
    sealed class Lvl
    {
        /// <summary>
        /// Load copies these into the profile, so they must be set before Load; a Hint of 1 shows
        /// the tutorial hints.
        /// </summary>
        public int Money, Hint = 1;
        /// <summary>
        /// An empty price list is given to the ImageUpgrade unless the test sets one.
        /// </summary>
        public int[] Prices = new int[0];
        /// <summary>
        /// Sprites are new objects made per Lvl and are compared by reference, so tests must pass
        /// these same instances.
        /// </summary>
        public readonly Sprite Dish = Spr("dish"), Pay = Spr("payoff");
        public readonly Client ClientPrefab;
        /// <summary>
        /// Assigned while the scene is built, so they are null before Load.
        /// </summary>
        public GameObject WorkerGo, Iface, TableGo, Hint1, UpgradeGo;
        public Text MoneyText;
        public Button Yes;
        public readonly List<GameObject> Slots = new List<GameObject>();
        /// <summary>
        /// The one animation set is handed to every queue three times over.
        /// </summary>
        readonly ClientAnimationSet set;
        readonly AudioClip clip;
        /// <summary>
        /// Set by Table() and read by Queue, which therefore needs Table() to run first.
        /// </summary>
        ClientPlace table;

        public Lvl()
        {
            World.Start();
            GameController.CurrentLevelNumber = 1;
            clip = CSoundManager.GetSoundManagerConfig().ButtonClickClip;
            // Registers the Checkmark prefab under the path "Prefab/Checkmark" before any scene
            // loads.
            Host.RegisterPrefab("Prefab/Checkmark", Host.NewPrefab("Checkmark").AddComponent<Checkmark>());
            var c = Host.NewPrefab("Client");
            ClientPrefab = c.AddComponent<Client>();
            Body(c.transform);
            set = ScriptableObject.CreateInstance<ClientAnimationSet>();
            // The set's Characters list holds only this client prefab.
            Set(set, "Characters", new List<Transform> { c.transform });
        }

        /// <summary>
        /// Each call makes a new 4x4 sprite with a zero pivot and 100 pixels per unit; only its
        /// name tells sprites apart in assertions such as the burger check.
        /// </summary>
        public static Sprite Spr(string name)
        {
            var s = Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0, 0, 4, 4), Vector2.zero, 100);
            s.name = name;
            return s;
        }

        /// <summary>
        /// Reads the stock through LevelController.Instance, so it is only valid after Load.
        /// </summary>
        public static int Count(Sprite s) => LevelController.Instance.GetResourceCount(s);

        public static void NoException() => Assert.DoesNotContain(World.Log, s => s.StartsWith("Exception"));

        /// <summary>
        /// GetField does not return private fields declared on base classes, so the lookup walks up
        /// BaseType until a type declares the name; an unknown name ends in a
        /// NullReferenceException.
        /// </summary>
        static FieldInfo Field(object o, string f)
        {
            var t = o.GetType();
            while (t.GetField(f, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null)
                t = t.BaseType;
            return t.GetField(f, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        }

        /// <summary>
        /// The boxed value must match the field's type, for example 0.5f for a float field and 5
        /// for an int field.
        /// </summary>
        public static void Set(object o, string f, object v) => Field(o, f).SetValue(o, v);

        public static object Get(object o, string f) => Field(o, f).GetValue(o);

        /// <summary>
        /// kv holds name/value pairs, as in Add&lt;UseCounter&gt;(go, "_maxUseCount", 5); an odd
        /// count throws at kv[i + 1].
        /// </summary>
        public static T Add<T>(GameObject go, params object[] kv) where T : Component
        {
            var c = go.AddComponent<T>();
            for (int i = 0; i < kv.Length; i += 2)
                Set(c, (string)kv[i], kv[i + 1]);
            return c;
        }

        public static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, bool active = true)
        {
            var go = new GameObject(name);
            // A null parent tests false, so unparented objects stay at the scene root.
            if (parent)
                go.transform.SetParent(parent, false);
            // Set after parenting, so x and y are always world coordinates, whatever the parent.
            go.transform.position = new Vector3(x, y, 0);
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// Adds an "image" child carrying both a SpriteRenderer and an Animator.
        /// </summary>
        static void Body(Transform parent) => Go("image", parent).AddComponent<SpriteRenderer>().gameObject.AddComponent<Animator>();

        static Text Text(string name, Transform parent) => Go(name, parent).AddComponent<Text>();

        /// <summary>
        /// Checks before each frame, with a budget of seconds × 60 frames (6 s gives 360, 0.6 s
        /// gives 36); the last call reports whether the condition finally held.
        /// </summary>
        public bool Until(Func<bool> done, float seconds = 6)
        {
            for (int i = 0; i < seconds * 60 && !done(); i++)
                Host.Frame();
            return done();
        }

        public void Wait(Func<bool> done, float seconds = 6) => Assert.True(Until(done, seconds));

        // Worker road y=1 from the HERO's home at x=0 to x=6; clients walk in at (6,3) towards a seat at (8,3).
        public void Load(Action build)
        {
            // Written before the scene loads, so the scene's objects can read them.
            ProfileManager.SetProperty("UpgradeMoney", Money);
            ProfileManager.SetCommonProperty("isShowHint", Hint);
            Host.RegisterScene("Level", () =>
            {
                var wp = Go("Waypoints");
                var g = wp.AddComponent<Graph>();
                for (int i = 0; i < 10; i++)
                {
                    // Points 0–6 lie at (i,1), and points 7–9 at (i−1,3), that is (6,3), (7,3) and
                    // (8,3); only point 0 is marked as the HERO's home.
                    g.points.Add(new GraphVertice { point = i < 7 ? new Vector3(i, 1) : new Vector3(i - 1, 3), property = i == 0 ? "isHome_HERO" : "" });
                    // Skipping the edge from 6 to 7 leaves two separate chains, the worker road at
                    // y=1 and the client path at y=3.
                    if (i != 6 && i < 9)
                        g.edges.Add(new Edge { start = i, end = i + 1 });
                }
                wp.AddComponent<CWaypoints>();
                // The worker starts on the home point (0,1).
                WorkerGo = Go("Worker", null, 0, 1);
                WorkerGo.AddComponent<Worker>();
                Body(WorkerGo.transform);
                // The test's objects are built after the waypoints and the worker but before
                // Hints() and Level(), so LevelController and Inventory don't exist yet during
                // build.
                build();
                Hints();
                Level();
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Level");
            // Three frames let the new scene's objects run their start-up before the test
            // continues.
            Host.Run(3);
        }

        // The parts every machine has; with a product or a target it also gets a worker and an Output.
        public GameObject Machine(string name, float x, Sprite product, UseCounter into = null, WorkerType worker = WorkerType.HERO)
        {
            // Every machine sits on the worker road at y=1.
            var go = Go(name, null, x, 1);
            Add<InteractableObject>(go, "Name", name);
            go.AddComponent<PolygonCollider2D>();
            Go("main_image", go.transform, x, 1).AddComponent<SpriteRenderer>();
            Fx(go.transform);
            // A null product and a null target mean no WorkerController and no Output, as with the
            // Bin and the Well.
            if (product || into)
            {
                Add<WorkerController>(go, "workerType", worker);
                // With no target, DependedObjects is an empty array, not null.
                Add<Output>(go, "Resourse", product, "DependedObjects", into ? new[] { into } : new UseCounter[0]);
            }
            return go;
        }

        /// <summary>
        /// The click effect plays the sound manager's button-click clip, with IsPlayOnEnabled
        /// turned off.
        /// </summary>
        void Fx(Transform parent) => Add<ClipPlayer>(Go("ClickFx", parent).AddComponent<ParticleSystem>().gameObject, "Clip", clip, "IsPlayOnEnabled", false);

        // A stove of one dish with the MaxCount upgrade, and a ProcessTimer when timer settings are given.
        public GameObject Stove(params object[] timer)
        {
            // The stove sits at x=4 and produces the shared Dish sprite.
            var go = Machine("Stove", 4, Dish);
            go.AddComponent<UseCounter>();
            Add<MaxCountUpgrade>(go, "key", "MaxCount", "maxUseCount", 3);
            // Timer arguments are forwarded as name/value pairs for the ProcessTimer's fields.
            if (timer.Length > 0)
                Add<ProcessTimer>(go, timer);
            return go;
        }

        /// <summary>
        /// "In" at (6,3) and "At" at (8,3) are the ends of the y=3 client chain.
        /// </summary>
        public void Positions(Transform parent)
        {
            var pos = Go("ClientPositions", parent);
            Go("In", pos.transform, 6, 3);
            Go("At", pos.transform, 8, 3);
        }

        public void Table()
        {
            // The table stands at (6,1), the end of the worker road.
            TableGo = Go("Table", null, 6, 1);
            table = Add<ClientPlace>(TableGo, "ThinkTime", 0.2f, "FoodTime", 0.5f);
            TableGo.AddComponent<PolygonCollider2D>();
            Fx(TableGo.transform);
            // The seat sits at (8,3), the same point as the "At" position.
            Go("Seat", Go("Clients", TableGo.transform).transform, 8, 3);
            Positions(TableGo.transform);
            var order = Go("Order", TableGo.transform);
            order.AddComponent<ClientPlaceOrder>();
            order.AddComponent<VerticalLayoutGroup>();
            var bubble = Go("Bubble", order.transform);
            var top = Go("TopSpace", bubble.transform);
            // Six hearts, each with a Fill image, sit above the Slot1 image that OrderShows reads.
            for (int i = 0; i < 6; i++)
                Go("Fill", Go("Heart", top.transform).AddComponent<Image>().transform).AddComponent<Image>();
            Go("Slot1", bubble.transform).AddComponent<Image>();
        }

        public bool OrderShows(Sprite s)
        {
            var bubble = TableGo.transform.Find("Order/Bubble");
            // True only while the bubble is active and Slot1 holds this exact sprite instance.
            return bubble.gameObject.activeSelf && bubble.Find("Slot1").GetComponent<Image>().sprite == s;
        }

        void Hints()
        {
            var root = Go("Hints");
            root.AddComponent<Canvas>();
            var chain = Go("Chain", root.transform);
            Hint1 = Go("MakeDish", chain.transform);
            var last = Go("Serve", chain.transform).AddComponent<CTutorialHint>();
            // The first hint ends once the Dish is made and hands over to the "Serve" hint.
            Add<CTutorialHint>(Hint1, "NeedToEnd", Dish, "NextHint", last);
            root.AddComponent<CTutorialControl>();
        }

        // One order of one dish at the table; a tutorial queue runs it as its third scripted client.
        public T Queue<T>() where T : ClientQueue
        {
            // Only a plain ClientQueue gets this order type with value 1 in Queue; tutorial queues
            // get an empty Queue and receive it as ThirdQueue.
            var one = new List<OrderType> { (OrderType)1 };
            var q = Add<T>(Go(typeof(T).Name), "StartTime", 0f, "Queue", typeof(T) == typeof(ClientQueue) ? one : new List<OrderType>(),
                "SimpleResourses", new List<Sprite> { Dish }, "ClientPlases", new List<ClientPlace> { table },
                "AnimationSets", new List<ClientAnimationSet> { set, set, set });
            if (q is HardTutorialClientQueue)
            {
                Set(q, "ThirdQueue", one);
                Set(q, "photoOrder", new List<OrderType>());
            }
            return q;
        }

        void Level()
        {
            var root = Go("Level");
            root.AddComponent<Canvas>();
            // Its Panel becomes the shop's Parent below.
            Iface = Go("InterfacePanel", root.transform);
            var iface = Iface.AddComponent<Panel>();
            Go("ClosedSignboard", root.transform, active: false);
            var hud = Hud("HUD", root.transform);
            Hud("HUD2", root.transform);

            var inv = Go("Inventory", root.transform);
            var slots = Go("Slots", inv.transform);
            // Both inventory panel fields point at the same Slots object.
            var inventory = Add<Inventory>(inv, "InventorySlots", 2, "InventoryPanel", slots, "SecondInventoryPanel", slots);
            for (int i = 0; i < 2; i++)
            {
                var slot = Go("Slot", slots.transform);
                slot.AddComponent<Image>();
                Go("Icon", slot.transform).AddComponent<Image>();
                Text("Count", slot.transform);
                // slot is declared inside the loop, so each listener removes from its own slot.
                slot.AddComponent<Button>().onClick.AddListener(() => inventory.RemoveIUResource(slot));
                Slots.Add(slot);
            }

            var shop = Go("Shop", root.transform);
            var buy = Go("Buy", shop.transform, active: false);
            var buyPanel = buy.AddComponent<Panel>();
            Yes = Go("Yes", buy.transform).AddComponent<Button>();
            var shopPanel = Add<ShopPanel>(shop, "Parent", iface, "ShoppingPanel", buyPanel, "ShoppingYesButton", Yes,
                "ShoppingMoneyText", Text("Price", shop.transform), "Bubble", Text("Bubble", Go("BubbleRoot", shop.transform).transform));
            // The buy panel's Parent can only be set after the ShopPanel exists, since the two
            // refer to each other.
            Set(buyPanel, "Parent", shopPanel);
            // The money text's parent name follows GameController.isBigUi.
            MoneyText = Text("MoneyText", Go(GameController.isBigUi ? "TopPanel" : "LeftPanel", shop.transform).transform);
            UpgradeGo = Go("Upgrade", Go("Upgrades", root.transform).transform);
            // The upgrade name "MaxCount" matches the stove's MaxCountUpgrade key and the profile
            // property that the tests read.
            Add<ImageUpgrade>(UpgradeGo, "UpgradeName", "MaxCount", "Prices", Prices);
            Go("Price", UpgradeGo.transform).AddComponent<SpriteRenderer>();

            var title = Text("LevelText", root.transform);
            var income = Host.NewPrefab("Income");
            Text("Main", income.transform);
            Text("Left", income.transform);
            Go("Heart", income.transform).AddComponent<Image>();
            // Added last, once the HUDs, the texts, the income prefab and the message holder it
            // refers to all exist.
            Add<LevelController>(root, "AllLevelTime", 600f, "ComponentHolder", hud, "SecondComponentHolder", root.transform.Find("HUD2"),
                "MoneyBar", hud.GetComponentInChildren<MoneyBar>(true), "HeartBar", hud.Find("HeartBar/Bar").GetComponent<Image>(),
                "LevelText", title, "SecondLevelText", title,
                "IncomeTextPrefab", income.AddComponent<IncomeText>(), "MessageHolder", Go("Messages", root.transform).transform, "PayoffSprite", Pay);
        }

        static Transform Hud(string name, Transform parent)
        {
            var hud = Go(name, parent).transform;
            var bar = Go("MoneyBar", hud);
            Text("T", bar.transform);
            // Three stars are placed under the money bar.
            var stars = Enumerable.Range(1, 3).Select(i => Go("Star", bar.transform).AddComponent<RectTransform>()).ToList();
            Add<MoneyBar>(bar, "Stars", stars, "Bar", Go("Bar", bar.transform).AddComponent<RectTransform>());
            // Provides the "HeartBar/Bar" path that Level() looks up for the heart bar.
            Go("Bar", Go("HeartBar", hud).transform).AddComponent<Image>();
            Text("T", Go("TimeBG", Go("LevelPanel", hud).transform).transform);
            return hud;
        }

        // A player's click on the upgrade: hovered right after a mouse press is released.
        public void ClickUpgrade()
        {
            // Mouse button 0 is pressed, and two frames run before the pointer enters the upgrade
            // object.
            Host.PressMouseButton(0);
            Host.Run(2);
            Host.PointerEnter(UpgradeGo);
        }
    }
}
