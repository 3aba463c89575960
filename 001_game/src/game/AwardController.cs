/*
 * Counts collectable pick-ups per level and turns them into achievements, showing a sliding pop-up
 * for each one newly reached. Award definitions load from resources only in collector mode;
 * otherwise the award list stays null and the result methods return at once. Each scene load
 * clears the per-level counts and looks up the pop-up panel. AddProgress raises counts during
 * play, and AddResults then adds the saved totals, unlocks awards whose total crossed their target
 * and writes the totals back to the profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace game
{
    public class AwardController : MonoBehaviour
    {
        /// <summary>
        /// Per-level count for each award, keyed by the award's Resource name; after
        /// AddAllAchievments it holds running totals instead.
        /// </summary>
        private Dictionary<string, int> LevelAwards = new Dictionary<string, int>();
        /// <summary>
        /// Static and null unless Awake ran in collector mode; AddResults and SetResults use this
        /// null as their off switch.
        /// </summary>
        private static List<Award> Achievments;
        private RectTransform achievmentPanel;
        private readonly float showTime = 3;
        private float lastStartTime;
        StringBuilder StringBuilder = new StringBuilder();

        public static AwardController Instance { get; private set; }

        public IEnumerable<Award> GetAllAchievments()
        {
            return Achievments;
        }

        private void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(this);

            if (!GameController.isCollectorMode)
            {
                return;
            }

            Achievments = new List<Award>();

            var awardItems = Resources.LoadAll<AwardItem>("Awards");
            foreach (var item in awardItems)
            {
                var award = new Award(item);
                Achievments.Add(award);
            }

            ResetLevelAwards();

            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnLevelFinishedLoading;
            // The active scene has already loaded when Awake runs, so the handler is called by
            // hand for it.
            OnLevelFinishedLoading(UnityEngine.SceneManagement.SceneManager.GetActiveScene(),
                    UnityEngine.SceneManagement.LoadSceneMode.Single);
        }

        void ResetLevelAwards()
        {
            LevelAwards.Clear();
            foreach (var item in Achievments)
            {
                // Resource names must be distinct, since Dictionary.Add throws on a repeated key.
                LevelAwards.Add(item.Resource, 0);
            }
        }

        public void AddResults()
        {
            if (Achievments == null)
            {
                return;
            }

            // Order matters: the counts become totals before they are checked and saved.
            AddAllAchievments();
            SetResults();
        }

        public void SetResults()
        {
            if (Achievments == null)
            {
                return;
            }

            CheckAllAchievments();
            SetAllAchievments();
        }

        void OnLevelFinishedLoading(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            ResetLevelAwards();
            StartCoroutine(FindAchievmentPanel());
            // Pop-up queuing restarts from the scene's load time.
            lastStartTime = Time.unscaledTime;
        }

        private IEnumerator FindAchievmentPanel()
        {
            Achivment panel = null;
            // Tries once per frame for up to ten frames; if the panel never appears,
            // achievmentPanel keeps its earlier value.
            for (var i = 0; i < 10; i++)
            {
                panel = GameObject.Find("AchievmentPanel")?.GetComponent<Achivment>();

                if (panel)
                {
                    achievmentPanel = panel.GetComponent<RectTransform>();
                    achievmentPanel.localScale = Vector3.one * 0.5f;
                    yield break;
                }

                yield return null;
            }
        }

        public void AddProgress(Sprite res)
        {
            if (!res.name.Contains("_"))
            {
                return;
            }

            // Takes the text between the first and second underscore, so a sprite named
            // "item_gem_small" adds one to "gem".
            var name = res.name.Split('_')[1];
            AddProgress(name, 1);
        }

        public void AddProgress(string _name, int _count)
        {
            // Names with no matching award are ignored.
            if (!LevelAwards.ContainsKey(_name))
            {
                return;
            }

            LevelAwards[_name] += _count;
        }

        void AddAllAchievments()
        {
            foreach (var key in LevelAwards.Keys.ToArray())
            {
                var oldProperty = ProfileManager.GetProperty(key);
                // Adds the saved total, so the entry becomes the new overall total.
                LevelAwards[key] += oldProperty;
            }
        }

        void CheckAllAchievments()
        {
            for (var i = 0; i < Achievments.Count; i++)
            {
                var achivement = Achievments[i];
                var oldValue = ProfileManager.GetProperty(achivement.Resource);
                // The saved value is the old total and the dictionary value is the new one, so an
                // award fires only on the save where its total first reaches NeedCount.
                if (achivement.IsComplited(oldValue, LevelAwards[achivement.Resource]))
                {
                    drateNex.GhController.EventHandler.OnAchievementUnlocked(achivement.Key);
                    ShowPanel(achivement);
                }
            }
        }

        void SetAllAchievments()
        {
            foreach (var levelAward in LevelAwards)
            {
                // Skipping zeros leaves the saved value of untouched awards as it is; the profile
                // is saved once, after all writes.
                if (levelAward.Value == 0)
                {
                    continue;
                }

                ProfileManager.SetProperty(levelAward.Key, levelAward.Value);
            }

            ProfileManager.SaveProfile();
        }

        void ShowPanel(Award achiev)
        {
            // Each pop-up waits a full showTime plus a small gap after the one before it, so pop-ups
            // started together show one after another.
            lastStartTime = Mathf.Max(lastStartTime, Time.unscaledTime) + showTime + 0.05f;
            // With showTime 3 and lastStartTime at or below the current time, the first pop-up
            // waits 3.05 s, and a second queued in the same frame waits 6.1 s.
            var waitTime = lastStartTime - Time.unscaledTime;
            StartCoroutine(MovePanel(achiev, waitTime));
        }

        IEnumerator MovePanel(Award achiev, float waitTime)
        {
            if (waitTime > 0)
            {
                yield return new WaitForSecondsRealtime(waitTime);
            }

            var panel = achievmentPanel;
            // showTime splits into three equal parts: slide up by the panel's height, hold, then
            // slide down. With showTime 3, each part lasts one second, and realtime waits keep it
            // moving while the time scale is zero.
            var timePart = showTime / 3;

            var image = panel.Find("Image").GetComponent<Image>();
            var text = panel.Find("text").GetComponent<Text>();

            image.sprite = achiev.Image;
            text.text = achiev.Text;

            var minVector = new Vector2(0, panel.anchoredPosition.y);
            var maxVector = minVector + new Vector2(0, panel.sizeDelta.y);

            var t = 0f;
            while (t < timePart)
            {
                panel.anchoredPosition = Vector2.Lerp(minVector, maxVector, t / timePart);
                yield return null;
                t += Time.unscaledDeltaTime;
            }

            // Snapping to the end point removes the last frame's overshoot or shortfall.
            panel.anchoredPosition = maxVector;
            yield return new WaitForSecondsRealtime(timePart);

            // The slide down runs on real frame time, like the slide up.
            t = Time.unscaledDeltaTime;
            while (t < timePart)
            {
                panel.anchoredPosition = Vector2.Lerp(maxVector, minVector, t / timePart);
                yield return null;
                t += Time.unscaledDeltaTime;
            }

            panel.anchoredPosition = minVector;
        }
    }
}
