/*
 * Builds and drives the level map. Awake initializes the level buttons from saved progress, picks
 * a target level in each group it builds and hands the standard one to the play button. Start then
 * opens the page holding that level, triggers review and paywall prompts, reports award progress
 * and saves the profile. Pages hold ten standard levels each and are switched with the arrow
 * buttons or a horizontal swipe, each switch fading a black overlay in and out. Lock state comes
 * from the activator tables, and hovering a locked button shows a bubble naming the level that
 * opens it.
 */
namespace game
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class CMapScene : MonoBehaviour
    {
        /// <summary>
        /// Number of standard levels built and paged. Awake sets it to 50 outside collector mode,
        /// and Start and SetLevelScreen loop over it as well.
        /// </summary>
        public int debug_levels_count = 13;
        /// <summary>
        /// Extra levels are built as indices 101 to 100 plus this count, so 101 to 118 by default.
        /// </summary>
        public int extra_levels_count = 18;
        public int DefaultFreeLevels = 12;
        public int collections_levels_count = 15;
        public AudioClip bonusLevelMove;
        public GameObject bubble;
        public Sprite[] extraSprites = new Sprite[5];
        public Sprite[] starSprites = new Sprite[5];
        /// <summary>
        /// Entry n is the level that unlocks standard level n. An entry equal to n itself opens the
        /// level from the start, so level 1 is open, level 2 waits on level 1 and level 5 waits on
        /// level 4. Entries may pack several prerequisites in base 10000, as AllPreviousDone reads
        /// them.
        /// </summary>
        public int[] standartLevelActivators = 
                                                   {
                                                       0, 1, 1,
                                                       2,
                                                       3,
                                                       4,
                                                       5,
                                                       6,
                                                       7, 8, 9, 10,
                                                       11, 12, 13, 14, 15, 16, 17, 18, 19, 20,
                                                       21, 22, 23, 24, 25, 26, 27, 28, 29, 30,
                                                       31, 32, 33, 34, 35, 36, 37, 38, 39, 40,
                                                       41, 42, 43, 44, 45, 46, 47, 48, 49
                                                   };

        /// <summary>
        /// Same scheme for extra levels, indexed by level % 100: level 101 maps to itself and is
        /// open at once, and level 103 needs 102.
        /// </summary>
        public int[] extraLevelActivators =
                                                {
                                                    0,101,101,102,103,104,105,106,107,108,109,110,111,112,113,114,115,116,117
                                                };

        /// <summary>
        /// Same scheme for collection levels numbered from 1001, where level 1001 maps to itself.
        /// </summary>
        public int[] collectionsLevelActivators =
                                                      {
                                                          0, 1001,1001,1002,1003,1004,1005,1006,1007,1008,1009,1010,1011,1012,1013,1014,                                                          
                                                      };

        /// <summary>
        /// Content container that is shifted horizontally to show the current page.
        /// </summary>
        private RectTransform Move;
        /// <summary>
        /// Slot 0 holds the target for indices below 100, slot 1 for 100 to 199 and slot 2 for 200
        /// and up, as InstantiateButtons assigns them.
        /// </summary>
        private LevelButton[] lastLevels;
        /// <summary>
        /// Page shown, kept clamped to 0..ScreenMax.
        /// </summary>
        private int CurrentLevelScreen;
        /// <summary>
        /// Highest page index. Awake lowers it to 6 outside collector mode.
        /// </summary>
        private int ScreenMax = 7;
        [SerializeField] private Button LeftButton;
        [SerializeField] private Button RightButton;
        [SerializeField] private Image BlackScreen;
        [SerializeField] private Panel MapPanel;

        private void Awake()
        {
            lastLevels = new LevelButton[3];
            Move = GameObject.Find("Move").GetComponent<RectTransform>();
            // Outside collector mode there is one page fewer and 50 standard levels instead of the
            // serialized count.
            if (!GameController.isCollectorMode)
            {
                ScreenMax--;

                debug_levels_count = 50;
            }

            // Buttons are keyed by GameObject name, so two LevelButtons with the same name make
            // ToDictionary throw.
            var allButtons = FindObjectsOfType<LevelButton>().ToDictionary(b => b.name);

            bool isCheats = GameController.isMapCheats;
            var extraGroupActivator = Move.Find("ExtraLevels");
            var standartGroupActivator = Move.Find("StandartLevels");

            // Standard levels are built first, then extra levels shifted by 100; each call fills
            // its own lastLevels slot.
            InstantiateButtons(allButtons, debug_levels_count, 0, isCheats, starSprites);
            InstantiateButtons(allButtons, extra_levels_count, 100, isCheats, extraSprites);

            // Must run after InstantiateButtons, because it reads lastLevels[0].
            InstantiatePlayButton();
        }

        void InstantiatePlayButton()
        {
            var playButton = FindObjectOfType<PlayButton>();
            playButton.SetTargetLevel(lastLevels[0]);
        }

        void SetCartoons()
        {
            // With map cheats on, the cartoon buttons keep their scene state.
            if (GameController.isMapCheats == true)
                return;

            // Index 0 is skipped. cartoon_i follows GetStar1(starLimits[i]), so cartoon_3 depends
            // on GetStar1(20).
            int[] starLimits = new int[9] {0, 1, 10, 20, 30, 40, 50, 50, 60};
            for (int i = 1; i < starLimits.Length; i++)
            {
                var starLimit = starLimits[i];
                var cartoon = GameObject.Find("cartoon_" + i);
                // Unity's Object-to-bool conversion skips cartoons that are missing from the
                // scene.
                if (!!cartoon)
                {
                    var unlocked = ProfileManager.GetStar1(starLimit);
                    cartoon.GetComponent<Button>().interactable = unlocked;
                }
            }
        }


        private void Start()
        {
            SetCartoons();

            // The page number is read between the parentheses of the grandparent's name: a name
            // like "Page (3)" splits into "Page ", "3" and "", which gives 3.
            int levelScreen = int.Parse(lastLevels[0].transform.parent.parent.name.Split(new char[] { '(', ')' })[1]);
            SetLevelScreen(levelScreen);
            LeftButton.GetComponent<Button>().onClick.AddListener(() => { ChangeLevelScreen(-1); });
            RightButton.GetComponent<Button>().onClick.AddListener(() => { ChangeLevelScreen(1); });

            // A review is requested when the standard target level is 5, 41 or equal to
            // FreeLevelMaxIndex.
            const int reviewForStar2 = 5;
            const int reviewForStar1 = 41;
            const int reviewLevel = reviewForStar2;
            int lastPlayedLevelIndex = lastLevels[0].GetIndex();
            if (lastPlayedLevelIndex == reviewLevel
               || lastPlayedLevelIndex == drateNex.GhController.FreeLevelMaxIndex
               || lastPlayedLevelIndex == reviewForStar1)
            {
                drateNex.GhController.RequestReviewFlow();
            }

            // The paywall appears on the first visit where the target level is one past the last
            // free level. Storing that index makes later visits at the same level skip it, so if
            // FreeLevelMaxIndex were 12, reaching level 13 would show it once.
            if (lastPlayedLevelIndex - 1 == drateNex.GhController.FreeLevelMaxIndex 
               && ProfileManager.GetCommonProperty("ShowedPayWallOnReachLevel") < lastPlayedLevelIndex)
            {
                ProfileManager.SetCommonProperty("ShowedPayWallOnReachLevel", lastPlayedLevelIndex);
                drateNex.GhController.TryShowPayWall("map_scene", false);
            }


            // Award progress is reported from saved stars on every Start. A third star on level i
            // counts toward ach_Setting_((i-1)/10+1), so levels 1-10 feed ach_Setting_1 and level
            // 11 feeds ach_Setting_2. Third stars above level 60 add nothing, while hearts count
            // for every level.
            for (int i = 1; i <= debug_levels_count; i++)
            {
                if (i <= 60 && ProfileManager.GetStar3(i))
                {
                    AwardController.Instance.AddProgress(string.Format("ach_Setting_{0}", ((i-1) / 10) + 1), 1);
                }

                if (ProfileManager.GetHeart(i))
                {
                    AwardController.Instance.AddProgress("golden_hearth", 1);
                }

            }

            // Sums the upgrade counts saved for settings 0 to 5 into one price_tag progress value.
            int gold_upgads = 0;
            for (int i = 0; i < 6; i++)
            {
                gold_upgads += ProfileManager.GetProperty(string.Format("UpgradsOnSetting_{0}", i));
            }

            AwardController.Instance.AddProgress("price_tag", gold_upgads);
            // Results are applied and the profile is saved only after all progress has been
            // reported.
            AwardController.Instance.SetResults();
            ProfileManager.SaveProfile();

            var panels = GameObject.Find("CE_Panels").transform;
            // Child 0 stays up while Star_0_Lvl_50 is under 100. Once it reaches 100, child 1
            // shows instead, until Star_0_Lvl_50_isShow becomes positive.
            bool NearConShown = ProfileManager.GetProperty("Star_0_Lvl_50") < 100;
            panels.GetChild(0).gameObject.SetActive(NearConShown);
            NearConShown = !NearConShown && ProfileManager.GetProperty("Star_0_Lvl_50_isShow") <= 0;
            panels.GetChild(1).gameObject.SetActive(NearConShown);
        }

        /// <summary>
        /// Starts the animated page change; the coroutine clamps the target and ignores it if that
        /// page is already current.
        /// </summary>
        public void SetLevelScreene(int index)
        {
            StartCoroutine(AnimationLevelScreenChange(index));
        }

        /// <summary>
        /// Used by both arrow buttons and by swipes, with a delta of -1 or +1.
        /// </summary>
        public void ChangeLevelScreen(int delta)
        {
            SetLevelScreene(CurrentLevelScreen + delta);
        }

        IEnumerator AnimationLevelScreenChange(int levelScreen)
        {
            // Comparing the clamped target keeps repeated presses at the first or last page from
            // replaying the fade.
            if (Math.Min(Math.Max(levelScreen, 0), ScreenMax) == CurrentLevelScreen)
            {
                yield break;
            }
            BlackScreen.gameObject.SetActive(true);
            const float allTime = 0.5f;
            // The step is deltaTime * 4, so t runs from -1 to 0 in about 0.25 s while alpha 1 - t²
            // rises from 0 to 1. The second loop mirrors it from 1 back to 0.
            for (float t = -1f; t < 0; t += Time.deltaTime / allTime * 2)
            {
                BlackScreen.color = new Color(0, 0, 0, 1 - t * t);
                yield return null;
            }
            BlackScreen.color = new Color(0, 0, 0, 1);
            yield return null;
            // The page switch happens while the overlay is fully opaque, with a frame on each
            // side.
            SetLevelScreen(levelScreen);
            yield return null;
            for (float t = 0f; t < 1; t += Time.deltaTime / allTime * 2)
            {
                BlackScreen.color = new Color(0, 0, 0, 1 - t * t);
                yield return null;
            }
            BlackScreen.color = new Color(0, 0, 0, 1);
            BlackScreen.gameObject.SetActive(false);
        }

        private void SetLevelScreen(int levelScreen)
        {
            // This local Move shadows the field and is looked up again by name.
            RectTransform Move = GameObject.Find("Move").GetComponent<RectTransform>();
            RectTransform ButtonMove = GameObject.Find("ButtonMove").GetComponent<RectTransform>();
            // The order of the BG images sets the page order: image n's x position is the offset
            // for page n, and its first child is that page's highlight.
            var bgs = Move.Find("BG").GetComponentsInChildren<Image>();
            for (int i = 0; i < bgs.Length; i++)
            {
                bgs[i].transform.GetChild(0).gameObject.SetActive(false);
            }
            CurrentLevelScreen = Math.Min(Math.Max(levelScreen, 0), ScreenMax);
            Move.anchoredPosition =
                new Vector2(-bgs[levelScreen].rectTransform.anchoredPosition.x, 0);
            // ButtonMove is shifted vertically by the y position of the matching child under its
            // own first child.
            ButtonMove.anchoredPosition = new Vector2(0, -ButtonMove.GetChild(0).GetChild(levelScreen).GetComponent<RectTransform>().anchoredPosition.y);
            bgs[CurrentLevelScreen].transform.GetChild(0).gameObject.SetActive(true);
            var standartParent = Move.Find("StandartLevels");
            // Page p shows standard levels 10p+1 to 10p+10, so page 2 shows Level_ccc3_21 to
            // Level_ccc3_30; all other standard levels are hidden.
            for (int i = 0; i < debug_levels_count; i++)
            {
                standartParent.Find($"Level_ccc3_{i + 1}")?.gameObject?.SetActive(i / 10 == CurrentLevelScreen);
            }
            // Button 61 plus the page is always shown, for example Level_ccc3_63 on page 2. The ?.
            // skips a name that is not found.
            standartParent.Find($"Level_ccc3_{CurrentLevelScreen + 61}")?.gameObject?.SetActive(true);

            LeftButton.interactable = CurrentLevelScreen > 0;
            RightButton.interactable = CurrentLevelScreen < ScreenMax;
            // The arrows' parent holds one pair of children per page, at 2p+1 and 2p+2. Every pair
            // is reset to odd hidden and even shown, then the current page's pair is flipped, so
            // page 1 shows child 3 and hides child 4.
            var CartonHist = LeftButton.transform.parent;
            for (int i = 1; i < ScreenMax * 2 + 2; i += 2)
            {
                CartonHist.GetChild(i).gameObject.SetActive(false);
                CartonHist.GetChild(i + 1).gameObject.SetActive(true);
            }
            CartonHist.GetChild(CurrentLevelScreen * 2 + 1).gameObject.SetActive(true);
            CartonHist.GetChild(CurrentLevelScreen * 2 + 2).gameObject.SetActive(false);
        }

        /// <summary>
        /// Initializes buttons for levels shift+level_count down to shift+1 and returns how many
        /// have at least one of the first three stars. Going downward, the first button seen starts
        /// as the target, and every later unlocked level without those stars replaces it. The
        /// target therefore ends as the lowest such level, or as the highest level if there is
        /// none, and it is stored in lastLevels[index / 100], capped at 2.
        /// </summary>
        private int InstantiateButtons(IDictionary<string, LevelButton> buttons, int level_count, int shift, bool isCheats, Sprite[] sprites)
        {
            int done = 0;
            LevelButton lastDoneButton = null;
            // This local MapPanel shadows the serialized field.
            Transform MapPanel = GameObject.Find("Canvas_UI").transform.Find("MapPanel");
            var SelectLevelPanel = MapPanel.GetComponentInChildren<LevelDescription>(true);
            var BuyLevelPanel = MapPanel.GetComponentInChildren<LevelDescriptionBuy>(true);
            for (int i = level_count + shift; i > shift; i--)
            {
                var buttonName = $"Level_ccc3_{i}";
                LevelButton buttonObject = buttons[buttonName];
                if (!!buttonObject)
                {
                    Action<string, string> showAction = GetOpenShopPanelAction(i, SelectLevelPanel, BuyLevelPanel);

                    // st is the number of the highest star earned among the first three, or 0 if
                    // none.
                    int st = buttonObject.InitButton(i, showAction);
                    if (st > 0)
                    {
                        done++;
                    }

                    if (lastDoneButton == null || ((st == 0 && AllPreviousDone(i))))
                    {
                        lastDoneButton = buttonObject;
                    }

                    // -1 marks an unlocked level with no stars so that it becomes interactable.
                    // Levels with stars stay playable, and locked ones are playable only with
                    // cheats.
                    if (st == 0 && AllPreviousDone(i))
                    {
                        st = -1;
                    }

                    buttonObject.SetInteractable(st != 0 || isCheats);
                    // Hovering shows the unlock bubble, which ShowBubbleNamedButton displays only
                    // while the button is not interactable.
                    var eventTrigger = buttonObject.gameObject.AddComponent<EventTrigger>();
                    var startEntry = new EventTrigger.Entry() { eventID = EventTriggerType.PointerEnter };
                    // Copied into a per-iteration local so that the closure keeps this level's
                    // prerequisite rather than the shared loop variable.
                    int previousIndex = GetPreviousIndex(i);
                    startEntry.callback.AddListener((BaseEventData e) => {
                        ShowBubbleNamedButton( buttonObject.GetComponent<Button>(), previousIndex);
                    });
                    eventTrigger.triggers.Add(startEntry);

                    var endEntry = new EventTrigger.Entry() { eventID = EventTriggerType.PointerExit };
                    endEntry.callback.AddListener((BaseEventData e) => { HideBubble(); });
                    eventTrigger.triggers.Add(endEntry);
                }
            }

            // If no button was built, lastLevels is left untouched.
            if (lastDoneButton == null)
            {
                return done;
            }

            int activeScreenIndex = lastDoneButton.GetIndex() / 100;
            if (activeScreenIndex > 2)
            {
                activeScreenIndex = 2;
            }

            lastLevels[activeScreenIndex] = lastDoneButton;

            return done;
        }


        /// <summary>
        /// True when every level that unlocks i is done. Prerequisites are read four decimal digits
        /// at a time from the activator value, so 50049 would require levels 49 and 5. A level
        /// whose activator is itself is always open.
        /// </summary>
        private bool AllPreviousDone(int i)
        {
            var secondLevelIndex = GetPreviousIndex(i);
            if (secondLevelIndex == i)
            {
                return true;
            }
            while (secondLevelIndex > 0)
            {
                if (!LevelDone(secondLevelIndex % 10000))
                {
                    return false;
                }
                secondLevelIndex /= 10000;
            }
            return true;
        }

        /// <summary>
        /// A level counts as done when GetStar1 holds or any Star2 value is positive.
        /// </summary>
        private bool LevelDone(int index)
        {
            return ProfileManager.GetStar1(index) || ProfileManager.GetStar2Value(index) > 0;
        }

        /// <summary>
        /// Splits i into group i / 100 and position i % 100: 7 reads the standard table at 7, 105
        /// reads the extra table at 5, and anything from 200 up reads the collections table, so
        /// 1003 reads position 3.
        /// </summary>
        private int GetPreviousIndex(int i)
        {

            int group = i / 100;
            i %= 100;
            if (group <= 0)
            {
                return standartLevelActivators[i];
            }
            if (group <= 1)
            {
                return extraLevelActivators[i];
            }
            return collectionsLevelActivators[i];
        }


        /// <summary>
        /// Plays the move sound, then loads the scene named after the button through the loading
        /// scene.
        /// </summary>
        public void MoveTo(Button _button)
        {
            CSoundManager.StartButtonSound(bonusLevelMove);         
                SceneManager.Instance.MoveToScene(_button.name, false);

        }

        public void ShowBubble(Button _button)
        {
           
            // Skipped for locked buttons and while the mouse button is held.
            if (!_button.interactable || Input.GetMouseButton(0))
            {
                return;
            }
            bubble.SetActive(true);

            // Drops the 11-character prefix Level_ccc3_ and formats the number: 7 becomes "7", 65
            // becomes "5 (A)" and 1005 becomes "5 (B)".
            int level = int.Parse(_button.gameObject.name.Remove(0, 11));
            string text = level % 100 > 60 ? (level - 60).ToString() : (level % 100).ToString();
            if (level > 1000)
            {
                text += " (B)";
            }
            else
            {
                if (level > 60)
                {
                    text += " (A)";
                }
            }

            bubble.transform.position = _button.GetComponent<Transform>().position;

            Text bubbleText;
            Transform bubbleTrans;
            bubbleText = bubble.GetComponentInChildren<Text>();
            bubbleTrans = bubble.GetComponentInChildren<Image>().transform;

            bubbleText.text = text;
            bubble.transform.localScale = new Vector3(1f, 1f, 1f);
            bubbleTrans.localScale = new Vector3(1f, 1f, 1f);
        }

        public void ShowNamedBubble(Button _button)
        {
            if(!_button.interactable)
            {
                return;
            }

            bubble.SetActive(true);

            Text bubbleText;
            Transform bubbleTrans;
            Transform trans = bubble.transform;
            bubbleText = bubble.GetComponentInChildren<Text>();
            bubbleTrans = bubble.GetComponentInChildren<Image>().transform;
            trans.position = _button.GetComponent<Transform>().position;


            // The name is split at its last underscore: cartoon_3 gives key cartoon and parameter
            // 3 for the localized text, with line breaks flattened to spaces.
            string text = _button.gameObject.name;
            int index = text.LastIndexOf('_');
            string key = _button.gameObject.name.Remove(index);
            string value = _button.gameObject.name.Remove(0, key.Length + 1);
            bubbleText.text = TextReplaceController.GetTextWithParameter(key, value)
                .Replace('\n', ' ');
            bubble.transform.localScale = new Vector3(1f, 1f, 1f);

            bubbleTrans.localScale = new Vector3(1f, 1f, 1f);
        }

        public void ShowBubble(string key)
        {

            // Shown at the world origin with localized text; its position and scale are not tied
            // to any button.
            bubble.SetActive(true);

            Text bubbleText;

            bubble.transform.position = Vector2.zero;
            bubbleText = bubble.GetComponentInChildren<Text>();
            bubbleText.text = TextReplaceController.GetText(key);
        }

        public void ShowBubbleNamedButton(Button _button, int openLevel)
        {
            // Only locked buttons get this bubble, which names the level that opens them.
            if (_button.interactable)
            {
                return;
            }

            bubble.SetActive(true);

            Text bubbleText;
            Transform bubbleTrans;

            bubble.transform.position = _button.GetComponent<Transform>().position;
            bubbleText = bubble.GetComponentInChildren<Text>();
            bubbleTrans = bubble.GetComponentInChildren<Image>().transform;

            var levelName = TextReplaceController.GetShortLevelName(openLevel);
            bubbleText.text = TextReplaceController.GetTextWithParameter("openAfterLevel", levelName);
            bubble.transform.localScale = new Vector3(1f, 1f, 1f);
            bubbleTrans.localScale = new Vector3(1f, 1f, 1f);
        }

        public void HideGoldStarBubble()
        {
            // GameObject.Find searches active objects only, so this expects the bubble to be
            // showing.
            GameObject.Find("gold_star_buble").gameObject.SetActive(false);
        }

        /// <summary>
        /// Clicks the target standard level's button, found by name under ButtonMove including
        /// inactive children. Nothing happens if no button matches.
        /// </summary>
        public void PlayLastLevel()
        {
            int level = lastLevels[0].GetIndex();
            string levelName = $"Level_ccc3_{level}";
            RectTransform ButtonMove = GameObject.Find("ButtonMove").GetComponent<RectTransform>();
            var targetButton = ButtonMove.GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.name == levelName);
            targetButton?.onClick.Invoke();
        }

        public void Quit()
        {
            Application.Quit();
        }

        public void HideBubble()
        {
            // Unity's null check skips a bubble that was never set or has been destroyed.
            if (!!bubble)
            {
                bubble.SetActive(false);
            }
        }

        /// <summary>
        /// Free status is checked once, when the buttons are built, and the returned delegate is
        /// bound to the chosen panel's Show.
        /// </summary>
        Action<string, string> GetOpenShopPanelAction(int i, LevelDescription SelectLevelPanel, LevelDescriptionBuy BuyLevelPanel)
        {
            LevelDescription OpenedPanel = drateNex.GhController.IsLevelFree(i) ? SelectLevelPanel : BuyLevelPanel;
            return OpenedPanel.Show;
        }

        public void SetAfterCartooneScene(string name)
        {
            ProfileManager.SetString("AfterCartooneScene", name);
        }

        /// <summary>
        /// Swipes are tracked only while the map panel is current and no fade is running.
        /// </summary>
        private void Update()
        {
            if (MapPanel.IsCurrent && !BlackScreen.gameObject.activeSelf)
            {
                if (Input.touchCount > 0)
                {
                    var touch = Input.GetTouch(0);
                    if (touch.phase == TouchPhase.Began)
                    {
                        StartCoroutine(SwipeSence(Time.time, touch.position));
                    }
                }
            }
        }

        /// <summary>
        /// Waits for touch 0 to finish, then treats it as a swipe only if it lasted at most 1 s and
        /// moved at least 10 pixels, which is a squared length of 100.
        /// </summary>
        IEnumerator SwipeSence(float startTime, Vector2 startPosition)
        {
            while (Input.GetTouch(0).phase != TouchPhase.Ended && Input.GetTouch(0).phase != TouchPhase.Canceled)
            {
                yield return null;
            }
            // A touch that the system cancels is no swipe.
            if (Input.GetTouch(0).phase == TouchPhase.Canceled)
            {
                yield break;
            }
            if (Time.time - startTime > 1f)
            {
                yield break;
            }
            Vector2 delta = Input.GetTouch(0).position - startPosition;
            if (delta.SqrMagnitude() < 100f)
            {
                yield break;
            }
            SwipeReact(delta);
        }

        void SwipeReact(Vector2 deltaPosition)
        {
            var deltaNormalized = deltaPosition.normalized;
            // The unit direction must have |x| of at least 0.7, which means within about 45
            // degrees of horizontal. A left swipe gives -x > 0 and moves to the next page: delta
            // (-200, 50) has x ≈ -0.97, which gives +1.
            if (Mathf.Abs(deltaNormalized.x) < 0.7)
            {
                return;
            }
            ChangeLevelScreen((Mathf.FloorToInt(Mathf.Sign(-deltaNormalized.x))));
        }
    }
}
