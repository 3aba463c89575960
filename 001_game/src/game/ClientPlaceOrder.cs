/*
 * Draws a place's order bubble and patience hearts. ShowOrder fills icon slots with the requested
 * sprites. SetGoldenHeartsCount picks plain or golden images for each heart, and SetAngryTime
 * fills those images from the remaining patience. HeartsTimeScales holds how many patience units
 * each heart covers; it can be changed temporarily and restored with ResetHeartsTimeScales.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace game
{
    public class ClientPlaceOrder : MonoBehaviour
    {
        /// <summary>
        /// Images under the first grandchild, taken in groups of four per heart.
        /// </summary>
        Image[] Hearts;
        /// <summary>
        /// Patience units per heart, first heart first. A value of 0 or less hides that heart.
        /// </summary>
        public float[] HeartsTimeScales = new float[] { 40, 25, 25 };
        readonly float[] DefaultHeartsTimeScales = new float[] { 40, 25, 25 };


        Image[] ActiveHearts = new Image[3];

        void Start()
        {
            Hearts = transform.GetChild(0).GetChild(0).GetComponentsInChildren<Image>();
            SetGoldenHeartsCount(0);
            HotFix();
        }

        /// <summary>
        /// Adjusts the layout at runtime: a minimum 120×120 bubble, 10-unit padding, and the last
        /// two TopSpace children scaled up and repositioned.
        /// </summary>
        void HotFix()
        {
            LayoutElement layout = transform.GetChild(0).gameObject.AddComponent<LayoutElement>();
            layout.minWidth = 120;
            layout.minHeight = 120;
            VerticalLayoutGroup verticalLayoutGroup = GetComponentInChildren<VerticalLayoutGroup>(true);
            verticalLayoutGroup.padding = new RectOffset(10, 10, 10, 10);
            Transform topSpace = transform.GetChild(0).Find("TopSpace");
            ResizeHeart(topSpace.GetChild(topSpace.childCount - 1));
            ResizeHeart(topSpace.GetChild(topSpace.childCount - 2));
        }

        static void ResizeHeart(Transform heart)
        {
            var rect = heart.GetComponent<RectTransform>();
            rect.localScale = Vector3.one * 1.2f;
            rect.anchoredPosition = new Vector2(27.8f, 23.5f);
        }
        public void ResetHeartsTimeScales()
        {
            // Builds a fresh array, so later edits to HeartsTimeScales cannot change the defaults.
            HeartsTimeScales = new float[DefaultHeartsTimeScales.Length];
            for (int i = 0; i < HeartsTimeScales.Length; i++)
                HeartsTimeScales[i] = DefaultHeartsTimeScales[i];
        }
        /// <summary>
        /// Walks heart groups from last to first, and the first count groups visited become golden.
        /// In each group, image 0 shows when plain and image 2 when golden, while image 1 or 3
        /// becomes the fill used by SetAngryTime. Example: 12 images and count 1 make group 2
        /// golden and groups 1 and 0 plain.
        /// </summary>
        public void SetGoldenHeartsCount(int count)
        {
            int step = 4;
            int h = Hearts.Length - step;
            while (h >= 0)
            {
                Hearts[h].gameObject.SetActive(count <= 0);
                Hearts[h + 2].gameObject.SetActive(count > 0);
                ActiveHearts[h / step] = Hearts[h + (count > 0 ? 3 : 1)];
                h -= step;
                count--;
            }
        }

        /// <summary>
        /// Pours patience through the hearts in order. With time 50 and spans 40, 25, 25, heart 0
        /// fills at 50/40, which Image clamps to full. Heart 1 fills to 0.4, and heart 2 hides
        /// because 50 - 65 is below zero.
        /// </summary>
        public void SetAngryTime(float time)
        {
            for (int i = 0; i < ActiveHearts.Length; i++)
            {
                if (HeartsTimeScales[i] <= 0)
                {
                    ActiveHearts[i].transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    ActiveHearts[i].fillAmount = time / HeartsTimeScales[i];
                    ActiveHearts[i].transform.parent.gameObject.SetActive(time > 0);
                    time -= HeartsTimeScales[i];
                }
            }
        }

        /// <summary>
        /// Slot 0 of the bubble is skipped. Slots 1 onward take sprites in order and unused slots
        /// hide, so two sprites show slots 1 and 2.
        /// </summary>
        public void ShowOrder(List<Sprite> res)
        {
            bool toShow = res != null && res.Count > 0;
            transform.GetChild(0).gameObject.SetActive(toShow);
            if (!toShow) return;

            for (int i = 1; i < transform.GetChild(0).childCount; i++)
            {
                Image image = transform.GetChild(0).GetChild(i).GetComponent<Image>();
                image.useSpriteMesh = true;
                image.gameObject.SetActive(i <= res.Count);
                if (i <= res.Count)
                    image.sprite = res[i - 1];
            }
        }
    }


}
