/*
 * Level description for a level that must be unlocked. It hides the play button and shows either
 * the ad-related buttons [4] and [5] or button [2], depending on whether ads are enabled. A
 * completed rewarded video clicks the hidden play button for the stored LevelIndex. All buttons
 * are addressed by their index in hierarchy order.
 */
using UnityEngine;
using UnityEngine.UI;

namespace game
{
    public class LevelDescriptionBuy : LevelDescription
    {
        private void Start()
        {
            var Buttons = GetComponentsInChildren<Button>(true);
            Buttons[3].onClick.AddListener(delegate { drateNex.GhController.ShowPayWall("map_scene"); });
            Buttons[4].onClick.AddListener(delegate { drateNex.GhController.LevelEventsIntreface.ShowRewardedVideo(LevelIndex, delegate { Buttons[1].onClick.Invoke(); }); });
        }

        public override void Show(string ButtonName, string CartoonName)
        {
            base.Show(ButtonName, CartoonName);
            var Buttons = GetComponentsInChildren<Button>(true);

            Buttons[1].gameObject.SetActive(false);

            bool isActive = drateNex.GhController.GetAdsEnabled();
            Buttons[4].gameObject.SetActive(isActive);
            Buttons[5].gameObject.SetActive(isActive);
            Buttons[2].gameObject.SetActive(!isActive);
        }
    }
}
