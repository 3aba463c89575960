/*
 * Collects purchase events from Vending into a bit set. Once a final event arrives, it reports one
 * summarized result to the callback given to RestorePurchases and clears the state. Initialize
 * must run first to register the handler, and events that arrive with no restore pending still
 * accumulate and go to the empty callback.
 */
using System;
using UnityEngine;
using obrario;

namespace drateNex
{
    public static class AppPurchaseEventHandler
    {
        [Flags]
        private enum EventTypeFlag
        {
            None = 0,
            PurchaseSucceeded = 1 << (int)InAppPurchaseEvent.EventType.PurchaseSucceeded,
            PurchaseFailed = 1 << (int)InAppPurchaseEvent.EventType.PurchaseFailed,
            PurchaseStarted = 1 << (int)InAppPurchaseEvent.EventType.PurchaseStarted,
            PurchaseProductRestored = 1 << (int)InAppPurchaseEvent.EventType.PurchaseProductRestored,
            PurchaseRestoreCompleted = 1 << (int)InAppPurchaseEvent.EventType.PurchaseRestoreCompleted,
            PurchaseRestoreFailed = 1 << (int)InAppPurchaseEvent.EventType.PurchaseRestoreFailed,
            /// <summary>
            /// Final holds the events that end a restore. Succeed needs both a restored product and
            /// a completed restore.
            /// </summary>
            Final = PurchaseFailed | PurchaseRestoreCompleted,
            Succeed = PurchaseProductRestored | PurchaseRestoreCompleted,
        }

        private static EventTypeFlag EventsFlag = EventTypeFlag.None;
        private static Action<InAppPurchaseEvent.EventType> _callback = Empty;

        internal static void Initialize()
        {
            Vending.setInAppPurchaseEventHandler(AppPurchaseEvent);
        }

        internal static void RestorePurchases(Action<InAppPurchaseEvent.EventType> callback)
        {
            _callback = callback;
            Vending.restorePurchases();
        }

        private static void AppPurchaseEvent(InAppPurchaseEvent evt)
        {
            Debug.Log($"AppPurchaseEvent { evt.type }");
            AddFlag(evt.type);
            // Non-final events only accumulate; for example, PurchaseStarted and
            // PurchaseProductRestored wait here until PurchaseRestoreCompleted arrives.
            if (!CheckAnyFinalFlags(EventsFlag)) return;

            InAppPurchaseEvent.EventType eventType = ChechSucceed(EventsFlag);
            _callback(eventType);
            Reset();
        }

        private static void Reset()
        {
            _callback = Empty;
            EventsFlag = EventTypeFlag.None;
        }

        private static InAppPurchaseEvent.EventType ChechSucceed(EventTypeFlag eventsFlag)
        {
            // Both Succeed bits must be set. A restored product plus a completed restore yields
            // PurchaseProductRestored, while a completed restore with no product, or a failure,
            // yields PurchaseRestoreFailed.
            if (FlagInFlags(EventTypeFlag.Succeed, eventsFlag))
                return InAppPurchaseEvent.EventType.PurchaseProductRestored;
            else
                return InAppPurchaseEvent.EventType.PurchaseRestoreFailed;
        }

        private static void AddFlag(InAppPurchaseEvent.EventType _event) => AddFlag(EventTypeToFlag(_event));
        private static void AddFlag(EventTypeFlag _flag) => EventsFlag |= _flag;
        private static bool CheckAnyFinalFlags(EventTypeFlag flags)
        {
            Debug.Log(EventTypeFlag.Final | flags);
            return (((int)EventTypeFlag.Final) & ((int)flags)) > 0;
        }
        /// <summary>
        /// True only when every bit of flag is also set in flags.
        /// </summary>
        private static bool FlagInFlags(EventTypeFlag flag, EventTypeFlag flags) => ((int)flag) == (((int)flag) & ((int)flags));

        /// <summary>
        /// Maps each event to the bit at its ordinal, matching the enum declarations above.
        /// </summary>
        private static EventTypeFlag EventTypeToFlag(InAppPurchaseEvent.EventType type) => (EventTypeFlag)(1 << (int)type);
        private static void Empty(InAppPurchaseEvent.EventType eventType)
        {
        }
    }
}
