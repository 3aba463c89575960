/*
 * Debug keyboard shortcuts that add money, bonuses or upgrade money, wipe the saved profile,
 * finish the level and change game speed, active only when gameplay cheats are on.
 */
using UnityEngine;

namespace game
{
    public class Cheats : MonoBehaviour
    {

        private void Start()
        {
            // The component removes itself unless cheats are enabled, so Update never runs in
            // normal play.
            if (!GameController.isGamePlayCheats)
            {
                Destroy(this);
            }
        }

        private void Update()
        {
            // GetKeyUp fires once, on the frame the key is released, so each press acts one time.
            if (Input.GetKeyUp(KeyCode.Alpha1))
            {
                LevelController.Instance.AddMoney(string.Empty, 200, Vector3.one * -50);
            }

            if (Input.GetKeyUp(KeyCode.Alpha2))
            {
                LevelController.Instance.AddBonus(string.Empty, Vector3.one * -50);
            }

            if (Input.GetKeyUp(KeyCode.Alpha3))
            {
                ProfileManager.SetProperty("UpgradeMoney", ProfileManager.GetProperty("UpgradeMoney") + 100);
                ProfileManager.SaveProfile();
            }

            if (Input.GetKeyUp(KeyCode.C))
            {
                // Wipes every saved property, then sets the hint flag back to 1 before saving, so
                // hints show again.
                ProfileManager.DeleteAllProperty();
                ProfileManager.SetCommonProperty("isShowHint", 1);
                ProfileManager.SaveProfile();
            }

            if (Input.GetKeyUp(KeyCode.KeypadEnter))
            {
                LevelController.Instance.SetLevelComplete();
            }
            if (Input.GetKeyUp(KeyCode.KeypadPlus))
            {
                // Speed changes multiply: two plus presses give 2.25, and a minus press undoes one
                // plus press.
                Time.timeScale *= 1.5f;
            }
            if (Input.GetKeyUp(KeyCode.KeypadMinus))
            {
                Time.timeScale /= 1.5f;
            }
        }
    }
}
