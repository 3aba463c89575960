/*
 * Plays one hat animation state on Animator layer 1, chosen from the level and setting, then
 * destroys this component so it acts only once.
 */
using UnityEngine;

namespace game
{
    [RequireComponent(typeof(Animator))]
    public class HatsSetter : MonoBehaviour
    {
        internal void SetHat()
        {
            int hatLayer = 1;
            string[] hats = new string[]
            {
                "default_hat",
                "cowboy_hat",
                "soloma_hat",
                "green_hat",
                "feska_hat",
                "flower_hat",
                "no_hat"
            };
            Animator animator = GetComponent<Animator>();
            // Levels up to 5 get "no_hat" (index 6); later levels index the array with
            // CurrentSettingIndex, which must be 0 to 6.
            int selectedHat = (GameController.CurrentLevelNumber <= 5) ? 6 : GameController.CurrentSettingIndex;
            animator.Play(hats[selectedHat], hatLayer);
            GameObject.Destroy(this);
        }
    }
}
