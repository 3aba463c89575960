/*
 * Level button on the map. InitButton labels it, binds its click to a panel callback and shows
 * earned stars, playing a reveal animation the first time each one appears. SetInteractable then
 * locks or unlocks it.
 */
namespace game
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class LevelButton : MonoBehaviour
    {
        [SerializeField] private string CartoonName = "";




        private int index;
        /// <summary>
        /// Returns one more than the highest of stars 0-2 earned, so stars 0 and 2 give 3; star 3
        /// is shown but never counts. Children 2-5 are the star icons, and each newly revealed star
        /// is marked as shown and plays ApearAfter_0, ApearAfter_1 and so on in reveal order.
        /// </summary>
        public int InitButton(int i, Action<string, string> ShowPanel)
        {
            index = i;
            transform.Find("Index").GetComponent<Text>().text = TextReplaceController.GetShortLevelName(i);
            var button = GetComponent<Button>();
            if (!button)
            {
                return 0;
            }
            button.onClick.AddListener(() => ShowPanel(name, CartoonName));

            int done = 0;
            int revealCount = 0;
            for (int j = 0; j < 4; j++)
            {
                string propKey = string.Format("Star_{0}_Lvl_{1}_isShow", j, i);
                int star = ProfileManager.GetProperty(propKey);
                bool hasProgress = ProfileManager.GetStar(j, i);
                var activeGameObject = transform.GetChild(j + 2).gameObject;
                activeGameObject.SetActive(hasProgress);
                if (hasProgress && star <= 0)
                {
                    ProfileManager.SetProperty(propKey, 1);
                    var anim = activeGameObject.GetComponent<Animator>();
                    anim.enabled = true;
                    anim.Play(string.Format("ApearAfter_{0}", revealCount++));
                }

                if (hasProgress && j < 3)
                {
                    done = j + 1;
                }
            }

            return done;
        }

        public int GetIndex()
        {
            return index;
        }

        public void SetInteractable(bool isInteractable)
        {
            GetComponent<Button>().interactable = isInteractable;

            // Children 0 and 1 follow the interactable state.
            for (int i = 0; i < 2; i++)
            {
                transform.GetChild(i).gameObject.SetActive(isInteractable);
            }
        }
    }
}
