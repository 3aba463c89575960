/*
 * Runs one timed level. Awake registers the controller as Instance and collects every
 * InteractableObject, shifting each 1000 units along z. It then starts TimeCycle, whose first step
 * hides InterfacePanel at once. Start picks the normal or big UI holder and rebinds the money bar,
 * heart bar, time and level texts to it. After other code activates InterfacePanel, TimeCycle
 * starts counters, inventory, optional tutorial queues and client queues, then counts the clock
 * down. It waits for InGameClientCount to reach zero before SetLevelComplete shows the result.
 * Money and hearts build up through AddMoney and AddBonus, and each gain spawns a floating
 * IncomeText.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Interactable;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using UnityEngine.Events;

namespace game
{
    public class LevelController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so the most recently awakened controller is the one other code
        /// reaches.
        /// </summary>
        static public LevelController Instance { get; private set; }
        public List<InteractableObject> LevelObjectsList { get; private set; }

        public int AllClientCount = 0;
        public UnityEvent OnResourceCountChange;

        [SerializeField]
        private Transform ComponentHolder = null;
        [SerializeField]
        private Transform SecondComponentHolder = null;
        [SerializeField]
        private int MaxHeartCount = 5;
        [SerializeField]
        private float AllLevelTime = 180f;
        [SerializeField]
        private MoneyBar MoneyBar = null;
        [SerializeField]
        private Image HeartBar = null;
        [SerializeField]
        private Text TimeText;
        [SerializeField]
        public Sprite PayoffSprite;
        /// <summary>
        /// Set when the clock hits zero and again in SetLevelComplete, so it is already true while
        /// the last clients are still being served.
        /// </summary>
        public bool IsEndLevel = false;

        [HideInInspector]
        public int InGameClientCount = 0;
        private bool isLevelComplete = false;

        /// <summary>
        /// Holds sprites with no nulls and no duplicates, as AddExistResourse enforces.
        /// </summary>
        private List<Sprite> ExistResourse = new List<Sprite>();
        [SerializeField]
        private int heartCount = 0;
        /// <summary>
        /// Length, in seconds, of the combo windows checked by CheckFoodBonus and CheckMoneyBonus.
        /// </summary>
        private float BonusFoodTime = 10;
        private float BonusMoneyTime = 5;
        [SerializeField]
        private IncomeText IncomeTextPrefab;
        [SerializeField]
        private Transform MessageHolder;

        /// <summary>
        /// Both start at 0, so the first food or money event of a level never pays a bonus. Update
        /// keeps lowering them below zero.
        /// </summary>
        private float BonusFoodTimeLeft;
        private float BonusMoneyTimeLeft;

        [SerializeField]
        public Sprite PhotoSprite;

        [SerializeField]
        public ParticleSystem DefaultFx;
        [SerializeField]
        public ParticleSystem ClientClickFX;

        //after level cartoon
        [SerializeField]
        private string AfterLevelCartoon;

        [SerializeField]
        private Text LevelText = null;
        [SerializeField]
        private Text SecondLevelText = null;

        void Awake()
        {
            InGameClientCount = 0;

            // Needs a Canvas on this same GameObject.
            GetComponent<Canvas>().worldCamera = Camera.main;

            LevelObjectsList = new List<InteractableObject>();

            Instance = this;
            heartCount = 0;
            HeartBar.fillAmount = 0;
            // TimeCycle runs synchronously up to its first yield, so InterfacePanel is already
            // hidden when Awake returns.
            StopAllCoroutines();
            StartCoroutine(TimeCycle(AllLevelTime));
            // TimeCycle reads this list only after its first yield, one frame later, so the
            // objects are in place by then.
            AddAllObjects();
        }

        IEnumerator Start()
        {
            ComponentHolder.gameObject.SetActive(!GameController.isBigUi);
            SecondComponentHolder.gameObject.SetActive(GameController.isBigUi);

            if (GameController.isBigUi)
            {
                // The fields are swapped so that every later lookup and all code after Start uses
                // the visible holder.
                ComponentHolder = SecondComponentHolder;
                LevelText = SecondLevelText;
            }

            var moneyBarInSelectedUI = ComponentHolder.GetComponentInChildren<MoneyBar>();
            // The serialized bar's settings are copied into the bar of the chosen UI. The
            // reference is then replaced, so AddMoney and GetStarsProgres work on the bar that is
            // shown.
            moneyBarInSelectedUI.CopySettingsFrom(MoneyBar);
            MoneyBar = moneyBarInSelectedUI;

            // Needs children named HeartBar/Bar and LevelPanel/TimeBG under the chosen holder.
            // Transform.Find returns null otherwise, and the chained call then throws.
            HeartBar = ComponentHolder.Find("HeartBar").Find("Bar").GetComponent<Image>();
            var timeBackGraound = ComponentHolder.Find("LevelPanel").Find("TimeBG");
            TimeText = timeBackGraound.GetComponentInChildren<Text>();

            LevelText.text = TextReplaceController.GetLevelName(GameController.CurrentLevelNumber);

            StartUpgrade();

            drateNex.GhController.LevelEventsIntreface.OnLevelStartEvent();

            yield return new WaitForSeconds(0.01f);
        }

        void Update()
        {
            BonusFoodTimeLeft -= Time.deltaTime;
            BonusMoneyTimeLeft -= Time.deltaTime;
        }

        /// <summary>
        /// Combo rule: a call within 10 s of the previous call pays 5 money, and every call
        /// restarts the window. Calls at t=0 and t=4 pay once, on the second; calls at t=0 and t=12
        /// pay nothing.
        /// </summary>
        public void CheckFoodBonus(string text, Vector3 position)
        {
            if (BonusFoodTimeLeft > 0)
            {
                AddMoney(text, 5, position);
            }
            BonusFoodTimeLeft = BonusFoodTime;
        }

        /// <summary>
        /// Same combo rule with a 5 s window and a 10-money payout. Each paid combo also adds one
        /// unit of "money" award progress.
        /// </summary>
        public void CheckMoneyBonus(string text, Vector3 position)
        {
            if (BonusMoneyTimeLeft > 0)
            {
                AddMoney(text, 10, position);
                AwardController.Instance.AddProgress("money", 1);
            }
            BonusMoneyTimeLeft = BonusMoneyTime;
        }

        public bool AddResource(Sprite res, int count)
        {
            return Inventory.ChangeInventoryObject(res, count);
        }

        public void AddExistResourse(Sprite resourse)
        {
            if (resourse == null) return;
            if (!ExistResourse.Contains(resourse))
            {
                ExistResourse.Add(resourse);
            }
        }

        public bool IsExistResourse(Sprite resourse)
        {
            if (resourse == null) return false;
            return ExistResourse.Contains(resourse);
        }

        public int GetResourceCount(Sprite res)
        {
            return Inventory.GetResourceCount(res);
        }

        void AddAllObjects()
        {
            // Vector3.back is (0,0,-1), so each object's z drops by 1000. ActivateAllObjects adds
            // it back, so each call of one should match one call of the other.
            LevelObjectsList.AddRange(FindObjectsOfType<InteractableObject>());
            LevelObjectsList.ForEach(o => o.transform.position += Vector3.back*1000);
        }

        public void ActivateAllObjects()
        {
            // Skips entries that have been destroyed since they were collected.
            LevelObjectsList.ForEach(o => { if (o && o.transform)o.transform.position -= Vector3.back * 1000; });
        }

        /// <summary>
        /// Uses exact, case-sensitive Name matching and returns 0 when nothing matches.
        /// </summary>
        public int GetObjectCount(string _name)
        {
            int count = 0;
            foreach (var element in LevelObjectsList)
            {
                if (element.Name == _name)
                {
                    count += 1;
                }
            }
            return count;
        }

        public InteractableObject GetObjectByPlacePos(Point place_pos)
        {
            // Point does not override ==, so this matches the very same Point instance. It returns
            // the first match or null, and expects every listed object to carry a
            // WorkerController.
            return LevelObjectsList.Find(item => item.GetComponent<WorkerController>().PlacePos == place_pos);
        }

        public void SetLevelComplete()
        {
            IsEndLevel = true;

            var progress = MoneyBar.GetStarsProgres();
            // Integer sum divided by 100, taken before slot 3 is overwritten. Progress
            // {100,100,40,x} gives (240+x)/100 with integer division.
            var starsCount = progress.Sum() / 100;
            // Slot 3 becomes the heart score: a full bar gives 101, and a bar at 3/5 gives
            // floor(0.6*101) = 60.
            progress[3] = Mathf.FloorToInt(HeartBar.fillAmount * 101);

            var resultPanel = GetComponentInChildren<CLevelResult>(true);
            // The rewarded option is offered only for levels 1–60.
            bool isRewardedEnabled = GameController.CurrentLevelNumber <= 60;
            resultPanel.Show(MoneyBar.GetMoneyCount(), progress, isRewardedEnabled);


            drateNex.GhController.LevelEventsIntreface.OnEndLevelEvent(HeartBar.fillAmount >= 1, starsCount, MoneyBar.GetMoneyCount());
        }

        IEnumerator ShowLevelResultPanel(float time)
        {
            if (time > 0)
            {
                yield return new WaitForSeconds(time);
            }
        }

        internal void AddMoney(string text, int count, Vector3 position)
        {
            MoneyBar.AddMoney(count);
            ShowIncom(text, "+" + count, false, position);
        }
        /// <summary>
        /// leftText is a localisation key and is translated here. The coroutine runs on the new
        /// IncomeText, so it lives and dies with that object.
        /// </summary>
        public void ShowIncom(string leftText, string mainText, bool isHart, Vector2 pos)
        {
            Debug.Log("Income " + mainText + " " + leftText);
            IncomeText it = Instantiate(IncomeTextPrefab, MessageHolder);
            it.StartCoroutine(it.Show(TextReplaceController.GetTextByKey(leftText), mainText, isHart, pos));
        }

        internal void AddBonus(string text, Vector3 position)
        {
            heartCount++;
            // heartCount has no upper limit. With MaxHeartCount 5, the third bonus sets the fill
            // to 0.6.
            HeartBar.fillAmount = (float)heartCount / (float)MaxHeartCount;

            ShowIncom(text, "+", true, position);
        }

        IEnumerator TimeCycle(float AllLevelTime)
        {
            transform.Find("InterfacePanel").gameObject.SetActive(false);
            float time = AllLevelTime;
            yield return null;
            // Runs one frame after Awake, once Start has rebound TimeText, so ShowTime writes to
            // the visible UI.
            LevelObjectsList.ForEach(o=>o.OnLevelStart());
            ShowTime(time);
            var InterfacePanel = transform.Find("InterfacePanel").gameObject;
            // Other code must activate InterfacePanel; the level stays paused here until it does.
            while (!InterfacePanel.activeSelf)
            {
                yield return null;
            }

            var startedCounters = new List<FlagUseCounter>();


            // Two passes: LevelStart(true) runs on each counter and those returning true are kept.
            // Those kept then get LevelStart(false) only after every counter has had its first
            // call.
            foreach (var item in FindObjectsOfType<FlagUseCounter>())
                if (item.LevelStart(true))
                    startedCounters.Add(item);


            startedCounters.ForEach(f => f.LevelStart(false));

            GetComponentInChildren<Inventory>().LevelStart();

            // In tutorial mode, inventory items cannot be removed. Each tutorial queue's clients
            // are paced one at a time: wait for a client to arrive, then for all clients to leave.
            if (ProfileManager.GetCommonProperty("isShowHint") != 0)
            {
                Inventory.IsRemovable = false;
                var tutorials = FindObjectsOfType<HardTutorialClientQueue>();
                foreach (var tutorialQueue in tutorials)
                {
                    tutorialQueue.LevelStart();
                    int count = tutorialQueue.GetClientsCount();
                    for (int i = 0; i < count; ++i)
                    {
                        while (InGameClientCount < 1)
                        {
                            yield return null;
                        }
                        while (InGameClientCount>0)
                        {
                            yield return null;
                        }
                    }
                }
            }
            // Reset unconditionally, so regular play always allows removal, whether or not the
            // tutorial ran.
            Inventory.IsRemovable = true;
            var clientQueues = FindObjectsOfType<ClientQueue>();
            foreach (var clientQueue in clientQueues)
            {
                clientQueue.LevelStart();
            }
          

            while (time > 0)
            {
                time -= Time.deltaTime;
                // Clamped at zero so the display never shows a negative time. For example, 125.7 s
                // shows as 2:05.
                time = Mathf.Max(0, time);
                ShowTime(time);
                yield return null;
            }

            transform.Find("ClosedSignboard").gameObject.SetActive(true);

            IsEndLevel = true;

            // No client is cut off: the result appears only after the last one leaves.
            while (InGameClientCount > 0)
            {
                yield return null;
            }

            SetLevelComplete();

        }

        private void ShowTime(float time)
        {
            int allSeconds = Mathf.FloorToInt(time);
            // Minutes are not padded and seconds are padded to two digits, so 65 s shows as 1:05
            // and 5 s as 0:05.
            TimeText.text = string.Format("{0}:{1:00}", allSeconds / 60, allSeconds % 60);
        }

        public void StartUpgrade()
        {
            GameObject[] objects = gameObject.scene.GetRootGameObjects();
            foreach (var rootObject in objects)
            {
                // GetComponentsInChildren without arguments returns components on active objects
                // only, so inactive upgradables are skipped.
                var upgradableComponents = rootObject.GetComponentsInChildren<IUpgradable>();
                foreach (var upgradable in upgradableComponents)
                {
                    upgradable.Upgrade();
                }
            }
        }

        public void MoveToNextScene()
        {
            // Stored before the hand-off. The scene changes only when the event interface invokes
            // the callback it is given.
            ProfileManager.SetString("AfterCartooneScene", "MapScene");

            drateNex.GhController.LevelEventsIntreface.OnMoveToNextScene(
                                                                               () => SceneManager.Instance.MoveToScene(GetNextScene(), false)
                                                                               );
        }

        /// <summary>
        /// Returns the serialized cartoon scene name when one is set, otherwise MapScene.
        /// </summary>
        string GetNextScene()
        {
            if (!string.IsNullOrEmpty(AfterLevelCartoon))
            {
                return AfterLevelCartoon;
            }
            return "MapScene";
        }
    }

}
