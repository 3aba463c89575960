/*
 * Handles menu button clicks by sending analytics events, starting promotions or opening an
 * external page. It shows the info panel only when the outcome is a missing internet connection.
 */
using obrario;
using UnityEngine;

namespace drateNex
{
    public class ButonsEventHandler : IButonsEventHandler
    {
        public void GhButonClick()
        {
            AppsFlyerEvent.SendEvent(AppsFlyerEvent.GhosAppClicked());
            // error starts at its default value and is filled by Promotion.enforce through ref.
            // Codes other than NO_INTERNET_CONNECTION are not shown.
            ErrorCode error = default;
            // TryStartPellaNo always returns false here, so the not-installed promotion path
            // always runs.
            bool success = GhAppCaller.TryStartPellaNo();
            if (!success)
            {
                Promotion.enforce(PromotionEvent.GhAppNotInstalled(), null, ref error);
                if (error == ErrorCode.NO_INTERNET_CONNECTION)
                {
                    GhController.ShowInfoPanel(error);
                }
            }
        }

        public void HowToPlayClick()
        {
            // Only reports the click; nothing else happens here.
            AppsFlyerEvent.SendEvent(AppsFlyerEvent.HowToPlay());
        }

        public void OpenFacebook()
        {
            // The page opens only after the connectivity check passes; otherwise the no-connection
            // panel is shown.
            if (InternetConnectionChecker.Check())
            {
                Application.OpenURL("https://www.facebook.com/ExampleStoriesPage/");
            }
            else
            {
                GhController.ShowInfoPanel(ErrorCode.NO_INTERNET_CONNECTION);
            }
        }

        public void OpenSupport()
        {
            ErrorCode error = default;
            Promotion.enforce(PromotionEvent.SupportButtonClick(), null, ref error);
            if (error == ErrorCode.NO_INTERNET_CONNECTION)
            {
                GhController.ShowInfoPanel(ErrorCode.NO_INTERNET_CONNECTION);
            }
        }
    }
    internal static class GhAppCaller
    {
        internal static bool TryStartPellaNo()
        {
            return false;
        }
    }
}
