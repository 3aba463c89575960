using UnityEngine;
using UnityEngine.UI;

namespace game
{
    /// <summary>
    /// The level's result panel: saves what the level earned (stars and heart only upwards, the
    /// money into UpgradeMoney, the award progress) and leads on to the next scene.
    /// </summary>
    public class CLevelResult : MonoBehaviour
    {
        [SerializeField] private Text title;
        [SerializeField] private Text moneyText;
        [SerializeField] private Button continueButton;
        [SerializeField] private Image[] stars = new Image[0];

        public void Show(int money, int[] progress, bool isRewardedEnabled)
        {
            int level = GameController.CurrentLevelNumber;
            title.text = TextReplaceController.GetLevelName(level);
            moneyText.text = money.ToString();
            // Three stars and the heart, each filled by its progress (0..100).
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].fillAmount = progress[i] / 100f;
            }
            Debug.Log("Level result: money " + money + ", progress " + string.Join("/", progress));
            GetComponent<Panel>().Open();

            for (int i = 0; i < progress.Length; i++)
            {
                if (progress[i] > ProfileManager.GetStarValue(i, level))
                {
                    ProfileManager.SetStarValue(i, level, progress[i]);
                }
            }
            ProfileManager.SetProperty("UpgradeMoney", ProfileManager.GetProperty("UpgradeMoney") + money);
            AwardController.Instance.AddResults();
            ProfileManager.SaveProfile();

            continueButton.onClick.RemoveAllListeners();
            continueButton.onClick.AddListener(LevelController.Instance.MoveToNextScene);
        }
    }
}
