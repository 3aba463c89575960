using System.Runtime.InteropServices;

namespace obrario
{
    /// <summary>
    /// Copied from the native event record, which holds the event type as a 4-byte int.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct InAppPurchaseEvent
    {
        /// <summary>
        /// Explicit values fix the integers sent by native code; each stays below 31, because
        /// AppPurchaseEventHandler makes a flag of it with 1 &lt;&lt; value.
        /// </summary>
        public enum EventType
        {
            PurchaseStarted = 0,
            PurchaseSucceeded = 1,
            PurchaseFailed = 2,
            PurchaseProductRestored = 3,
            PurchaseRestoreCompleted = 4,
            PurchaseRestoreFailed = 5,
            /// <summary>
            /// A restore that found the product: the only success the restore callback delivers.
            /// </summary>
            PurchaseSuccess = PurchaseProductRestored,
        }

        public EventType type;
    }
}
