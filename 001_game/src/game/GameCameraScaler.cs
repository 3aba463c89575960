/*
 * Sizes and moves an orthographic camera on non-desktop builds so the play area fits the device's
 * aspect ratio next to a UI strip UIwidth pixels wide, kept within the heights of MinRect and
 * MaxRect.
 */
using UnityEngine;
namespace game
{
    public class GameCameraScaler : MonoBehaviour
    {
        [SerializeField]
        float UIwidth = 200;

        [SerializeField] Rect MinRect;
        [SerializeField] Rect MaxRect;

        [SerializeField] float Jackal;

        void Start()
        {
            if (GameController.isDesktopBuild)
                return;

            SetNewScale();
        }

        void SetNewScale()
        {
            float deviceRatio = (float)Screen.width / (float)Screen.height;
            // Height in pixels needed to fit MinRect's width beside the UI strip, e.g. ratio 1.78,
            // UIwidth 200, MaxRect.height 1200, MinRect.width 1600 gives ceil(1600 / 1.6133) = 992.
            float requireHeight = Mathf.Max(MinRect.height, Mathf.Ceil(MinRect.width / (deviceRatio - UIwidth / MaxRect.height)));

            // Jackal blends between the screen height and the required height; when the screen is
            // not taller than the required height, MaxRect.height is used in place of the screen
            // height, and the result is then capped at MaxRect.height.
            float screenHeight = Mathf.Lerp(Screen.height > requireHeight ? Screen.height : MaxRect.height, requireHeight, Jackal);

            Vector3 newPos = new Vector3(0, 0, -10000f);

            screenHeight = Mathf.Min(MaxRect.height, screenHeight);

            if (!GameController.isBigUi)
            {
                // For example, a height of 992 against 1200 gives 0.827, which moves the camera
                // 82.7 pixels left, half the scaled UI width.
                float camScaleMultiplier = screenHeight / MaxRect.height;
                newPos.x = -UIwidth * camScaleMultiplier / 2;
                newPos.y = Mathf.Clamp(((MaxRect.height - screenHeight) / 2f), 0, MinRect.y);
            }

            GetComponent<Camera>().orthographicSize = screenHeight / 200f;

            transform.position = newPos / 100f;
        }
    }
}
