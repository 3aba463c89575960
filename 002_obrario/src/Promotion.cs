using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;

namespace obrario
{
    public static class Promotion
    {
        private delegate void CClosedCallbackDelegate(IntPtr param);

        /// <summary>
        /// Kept in a static field, so the pointer that native code holds stays valid.
        /// </summary>
        private static readonly CClosedCallbackDelegate _closedCallbackDelegate =
            _internalClosedCallbackDelegate;

        private static Action _externalClosedCallback = null;

        [DllImport(SdkLibrary.LibraryName)]
        static extern void Promotion_initialize();

        [DllImport(SdkLibrary.LibraryName)]
        static extern bool Promotion_enforce(string eventName, SdkLibrary.CParam[] parameters,
                                             int numParams, CClosedCallbackDelegate onClosed,
                                             IntPtr param, ref ErrorCode errorCode);

        /// <summary>
        /// One-shot: cleared before it runs, so it fires once per shown promotion.
        /// </summary>
        [MonoPInvokeCallback(typeof(CClosedCallbackDelegate))]
        static void _internalClosedCallbackDelegate(IntPtr param)
        {
            var callback = _externalClosedCallback;
            _externalClosedCallback = null;
            if (callback != null)
            {
                callback();
            }
        }

        public static void initialize()
        {
            Promotion_initialize();
        }

        public static bool enforce(PromotionEvent promotionEvent)
        {
            return enforce(promotionEvent, null);
        }

        public static bool enforce(PromotionEvent promotionEvent, Action onClosed)
        {
            var errorCode = ErrorCode.kNotDefine;
            return enforce(promotionEvent, onClosed, ref errorCode);
        }

        /// <summary>
        /// True only when a promotion is shown; onClosed then runs once when it closes. With
        /// false, onClosed never runs. errorCode is written by native code.
        /// </summary>
        public static bool enforce(PromotionEvent promotionEvent, Action onClosed, ref ErrorCode errorCode)
        {
            // Stored before the native call, so a close that fires during the call finds it.
            _externalClosedCallback = onClosed;
            var parameters = SdkLibrary.ToParams(promotionEvent.parameters);
            var shown = Promotion_enforce(promotionEvent.name, parameters, parameters.Length,
                _closedCallbackDelegate, IntPtr.Zero, ref errorCode);
            if (!shown)
            {
                _externalClosedCallback = null;
            }

            return shown;
        }
    }

    /// <summary>
    /// A moment at which the SDK may show a promotion: a name and its string parameters. A level
    /// end also keeps its level and status for the game.
    /// </summary>
    public class PromotionEvent
    {
        public enum LevelStatus
        {
            Win,
            Lose,
        }

        internal readonly string name;
        internal readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
        public readonly LevelStatus status;
        public readonly Level level;

        private PromotionEvent(string name)
        {
            this.name = name;
        }

        private PromotionEvent(string name, Level level, LevelStatus status) : this(name)
        {
            this.level = level;
            this.status = status;
            parameters["chapter"] = level.chapter.ToString();
            parameters["number"] = level.number.ToString();
            parameters["type"] = ((int)level.type).ToString();
            parameters["status"] = status.ToString();
        }

        public static PromotionEvent GhAppNotInstalled()
        {
            return new PromotionEvent("gh_app_not_installed");
        }

        public static PromotionEvent SupportButtonClick()
        {
            return new PromotionEvent("support_button_click");
        }

        public static PromotionEvent PayWallCancel()
        {
            return new PromotionEvent("paywall_cancel");
        }

        public static PromotionEvent GameEndPreCredits()
        {
            return new PromotionEvent("game_end_pre_credits");
        }

        public static PromotionEvent MapScene()
        {
            return new PromotionEvent("map_scene");
        }

        public static PromotionEvent MainMenu()
        {
            return new PromotionEvent("main_menu");
        }

        public static PromotionEvent LevelEnd(Level level, bool isWin)
        {
            return new PromotionEvent("level_end", level, isWin ? LevelStatus.Win : LevelStatus.Lose);
        }
    }
}
