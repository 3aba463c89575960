using UnityEngine;

namespace game
{
    /// <summary>
    /// The persistent screen-mode holder: windowed mode exists only on desktop platforms, so
    /// elsewhere the full-screen setting cannot be switched.
    /// </summary>
    public class CScreenResolutionController : MonoBehaviour
    {
        public static CScreenResolutionController Instance { get; private set; }

        public bool IsFailWindowed { get; private set; }

        private void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            IsFailWindowed = SystemInfo.deviceType != DeviceType.Desktop;
        }
    }
}
