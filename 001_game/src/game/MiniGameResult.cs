/*
 * Result panel for a level. It opens with the level's name, saves each of three star fills as a
 * percent when it beats the stored one, then animates the stars filling one after another.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;

namespace game
{
    public class MiniGameResult : MonoBehaviour
    {
        [SerializeField] private Text title;

        const int StarsCount = 3;
        const float FillSpeed = 2f;

        /// <summary>
        /// Percents become fractions, so 75 becomes 0.75; the array holds StarsCount + 1 entries.
        /// </summary>
        public void Show(int[] starPercents)
        {
            float[] fill = new float[StarsCount + 1];
            for(int i = 0; i < starPercents.Length; i++)
            {
                fill[i] = starPercents[i] / 100f;
            }
            Show(fill);
        }

        public void Show(float[] starsFill)
        {
            title.text = TextReplaceController.GetLevelName(GameController.CurrentLevelNumber);
            GetComponent<Panel>().Open();
            Transform stars = transform.Find("Stars");
            for (int i = 0; i < StarsCount; i++)
            {
                // The fill is clamped to 100 and floored, so 1.37 stores 100 and 0.456 stores 45;
                // only improvements are saved.
                int percent = Mathf.FloorToInt(Mathf.Min(starsFill[i], 1f) * 100);
                int curFill = ProfileManager.GetStarValue(i, GameController.CurrentLevelNumber);
                if (percent > curFill)
                {
                    ProfileManager.SetStarValue(i, GameController.CurrentLevelNumber, percent);
                }
            }
            StartCoroutine(StarsAnimate(stars, starsFill));
        }

        /// <summary>
        /// Uses unscaled time, so the animation runs regardless of Time.timeScale. After a 1 s
        /// wait, each silver star fills at 2 per second, about 0.5 s for a full one, and a full
        /// star turns gold followed by a 0.5 s pause.
        /// </summary>
        private IEnumerator StarsAnimate(Transform stars, float[] starsFill)
        {
            yield return new WaitForSecondsRealtime(1f);

            for (int i = 0; i < StarsCount; i++)
            {
                Transform star = stars.GetChild(i);
                Image SilverStar = star.Find("SilverStar").GetComponent<Image>();
                GameObject GoldStar = star.Find("GoldStar").gameObject;
                for (float fillAmount = 0f; fillAmount < starsFill[i]; fillAmount += FillSpeed * Time.unscaledDeltaTime)
                {
                    SilverStar.fillAmount = fillAmount;
                    yield return null;
                }
                SilverStar.fillAmount = starsFill[i];
                GoldStar.SetActive(starsFill[i] >= 1f);
                if (GoldStar.activeSelf)
                {
                    yield return new WaitForSecondsRealtime(0.5f);
                }
            }
        }
    }
}
