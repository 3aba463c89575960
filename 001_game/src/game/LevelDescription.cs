/*
 * Panel that describes one level. Show derives the level number from the third
 * underscore-separated part of a button name and stores that name, or a cartoon name, on the
 * panel's second Button. It then opens the panel, sets the title and fills four star icons from
 * saved profile values. Finally it lists task sprites and their localized names, loaded from
 * Resources/LevelTask/Level_N.
 */
using UnityEngine;
using UnityEngine.UI;

namespace game
{
    public class LevelDescription : Panel
    {
        [SerializeField]
        Text Title;

        protected int LevelIndex;

        /// <summary>
        /// ButtonName needs at least three '_' parts, and the third must be an integer; "a_b_12"
        /// gives level 12. With a cartoon, the button takes the cartoon's name and ButtonName is
        /// saved as the scene to open after the cartoon.
        /// </summary>
        public virtual void Show(string ButtonName, string CartoonName)
        {
            if (string.IsNullOrEmpty(CartoonName))
            {
                GetComponentsInChildren<Button>(true)[1].name = ButtonName;
            }
            else
            {
                GetComponentsInChildren<Button>(true)[1].name = CartoonName;
                ProfileManager.SetString("AfterCartooneScene", ButtonName);
            }

            Show(int.Parse(ButtonName.Split('_')[2]));
        }

        void Show(int levelIndex)
        {
            LevelIndex = levelIndex;
            Open();
            Title.text = TextReplaceController.GetLevelName(levelIndex);

            var stars = transform.Find("Stars");
            for (int i = 0; i < 4; ++i)
            {
                // A stored value of 50 gives a fill of 0.5, so the star is half filled and its
                // full-star image is hidden.
                var starVal = ProfileManager.GetStarValue(i, levelIndex);
                SetStar(stars.GetChild(i).GetComponentsInChildren<Image>(true), starVal / 100f);
            }
            // For levels 100 and up, every child from index 3 on is hidden, including the fourth
            // star filled above.
            for (int i = 3; i < stars.childCount; i++)
            {
                stars.GetChild(i).gameObject.SetActive(levelIndex < 100);
            }

            var task = Resources.Load<LevelTask>("LevelTask/Level_" + levelIndex);

            var tasks = transform.Find("Tasks").GetComponentsInChildren<LevelDescriptionTask>(true);
            string tasks_text = string.Empty;
            for (var i = 0; i < tasks.Length; i++)
            {
                // Slot i is shown only if the task has an i-th image. Each shown task adds a line
                // break followed by its localized name, so the text starts with a blank line.
                tasks[i].SetActive(i < task.Images.Length);
                if (tasks[i].isActiveAndEnabled)
                {
                    tasks[i].SetSprite(task.Images[i]);
                    tasks_text += "\r\n";
                    tasks_text += TextReplaceController.GetTextByKey(task.Images[i].name);
                }
            }

            transform.Find("Tasks").GetComponentsInChildren<Text>(true)[0].text = tasks_text;
        }

        /// <summary>
        /// Expects at least three Images in hierarchy order: [1] is the fill and [2] shows only at
        /// a full value of 1.
        /// </summary>
        void SetStar(Image[] images, float fillAmount)
        {
            images[1].fillAmount = fillAmount;
            images[2].enabled = fillAmount >= 1;
        }

    }
}
