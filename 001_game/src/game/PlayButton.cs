/*
 * Forwards clicks on its own button to the click handlers of a target level button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace game
{
    public class PlayButton : MonoBehaviour
    {
        [SerializeField] private Sprite adShow;

        private LevelButton targetButton;

        public void SetTargetLevel(LevelButton _targetButton)
        {
            targetButton = _targetButton;

            Button bt = GetComponent<Button>();
            bt.onClick.AddListener(PlayClick);
        }

        void PlayClick()
        {
            // Does nothing while no target has been set.
            targetButton?.GetComponent<Button>().onClick.Invoke();
        }
    }
}
