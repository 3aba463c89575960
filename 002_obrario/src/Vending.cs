/*
 * Bridges the game to the native store and paywall. A static table of native function pointers is
 * read once when the class is first used, and each public method forwards to one entry in it.
 * Callbacks run the other way through static internal methods that native code calls; these turn
 * raw pointers into managed values and forward to whichever managed delegate was last stored.
 * Paywall-closed and product-list callbacks are one-shot and cleared after firing, while the
 * purchase-event and promotion handlers stay until replaced. Only one of each is held, so a new
 * request replaces the previous request's callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;

namespace obrario
{
    /// <summary>
    /// Laid out with no padding so it matches the native product record; the product callback reads
    /// each field at offsets computed from this layout, so field order and the one-byte bools must
    /// stay in step with the native side.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InAppPurchaseProduct
    {
        public string id;
        public string title;
        public string description;
        public double price;
        public string localizedPrice;
        public string currencySymbol;
        public string currencyCode;

        [MarshalAs(UnmanagedType.I1)]
        public bool isPurchased;

        [MarshalAs(UnmanagedType.I1)]
        public bool isSubscription;
    }

    public static class Vending
    {
        public const int kUnavailableNumberFreeLevels = -1;

        public delegate void ClosedCallbackDelegate(bool cancelled);

        public delegate void InAppPurchaseEventHandler(InAppPurchaseEvent evt);

        public delegate void InAppPurchaseProductsRequestCallbackDelegate(InAppPurchaseProduct[] products, bool result);


        /// <summary>
        /// Receives the native payment pointer as-is; the int it returns is not passed on by the
        /// internal forwarder, which returns void.
        /// </summary>
        public delegate int InAppPurchaseShouldAddStorePaymentHandler(IntPtr payment);

        /// <summary>
        /// Set by each showPayWall call and cleared after the first close notification that reaches
        /// it.
        /// </summary>
        private static ClosedCallbackDelegate _externalClosedCallbackDelegate =
            null;

        private static InAppPurchaseEventHandler _externalInAppPurchaseEventHandler =
            null;

        private static InAppPurchaseShouldAddStorePaymentHandler _externalInAppPurchaseShouldAddStorePaymentHandler =
            null;

        /// <summary>
        /// Set by each product request and cleared right after it is invoked once.
        /// </summary>
        private static InAppPurchaseProductsRequestCallbackDelegate _externalInAppPurchaseProductsRequestCallbackDelegate =
            null;

        /// <summary>
        /// Forwards the close result, then clears the stored callback so a later close with no new
        /// paywall call reaches nothing.
        /// </summary>
        [MonoPInvokeCallback(typeof(CClosedCallbackDelegate))]
        static void _internalClosedCallbackDelegate(bool cancelled, IntPtr param)
        {
            if (_externalClosedCallbackDelegate != null)
            {
                _externalClosedCallbackDelegate(cancelled);
                _externalClosedCallbackDelegate = null;
            }
        }

        /// <summary>
        /// The native event is copied into a managed InAppPurchaseEvent only when a handler is set;
        /// otherwise the pointer is never read.
        /// </summary>
        [MonoPInvokeCallback(typeof(CInAppPurchaseEventHandler))]
        static void _internalInAppPurchaseEventHandler(IntPtr evtPtr, IntPtr param)
        {
            if (_externalInAppPurchaseEventHandler != null)
            {
                var evt = (InAppPurchaseEvent) Marshal.PtrToStructure(
                    evtPtr, typeof(InAppPurchaseEvent));
                _externalInAppPurchaseEventHandler(evt);
            }
        }

        [MonoPInvokeCallback(typeof(CInAppPurchaseShouldAddStorePaymentHandler))]
        static void _internalInAppPurchaseShouldAddStorePaymentHandler(IntPtr payment, IntPtr param)
        {
            if (_externalInAppPurchaseShouldAddStorePaymentHandler != null)
            {
                _externalInAppPurchaseShouldAddStorePaymentHandler(payment);
            }
        }

        /// <summary>
        /// Reads the pointer-sized field at the named member's offset inside the record at ptr,
        /// then copies the ANSI string it points to; a zero pointer in that field gives null.
        /// </summary>
        static string _readString(IntPtr ptr, Type type, string fieldName)
        {
            return Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(
                ptr, Marshal.OffsetOf(type, fieldName).ToInt32()));
        }

        /// <summary>
        /// Rebuilds every product field by field from a packed native array of size records,
        /// reading each member at its marshalled offset.
        /// </summary>
        [MonoPInvokeCallback(typeof(CInAppPurchaseProductsRequestCallbackDelegate))]
        static void _internalInAppPurchaseProductsRequestCallbackDelegate(
            IntPtr productsPtr, uint size, bool result, IntPtr param)
        {
            if (_externalInAppPurchaseProductsRequestCallbackDelegate != null)
            {
                var products = new InAppPurchaseProduct[size];
                var t = typeof(InAppPurchaseProduct);
                for (uint i = 0; i < size; ++i)
                {
                    // Records are contiguous, SizeOf bytes apart. With 8-byte pointers the packed
                    // record is six string pointers, one double and two bytes, 58 bytes, so
                    // product 2 starts 116 bytes past productsPtr.
                    var productPtr = new IntPtr(productsPtr.ToInt64() + i * Marshal.SizeOf(t));
                    products[i].id = _readString(productPtr, t, "id");
                    products[i].title = _readString(productPtr, t, "title");
                    products[i].description = _readString(productPtr, t, "description");
                    // price is a plain double, so its eight bytes are unmarshalled directly at its
                    // offset.
                    products[i].price = (double) Marshal.PtrToStructure(
                        new IntPtr(productPtr.ToInt64() + Marshal.OffsetOf(t, "price").ToInt32()),
                        typeof (double));
                    products[i].localizedPrice = _readString(productPtr, t, "localizedPrice");
                    products[i].currencySymbol = _readString(productPtr, t, "currencySymbol");
                    products[i].currencyCode = _readString(productPtr, t, "currencyCode");

                    // The one-byte bools are read as raw bytes; any nonzero value counts as true.
                    products[i].isPurchased = Marshal.ReadByte(
                        productPtr, Marshal.OffsetOf(t, "isPurchased").ToInt32()) != 0;
                    products[i].isSubscription = Marshal.ReadByte(
                        productPtr, Marshal.OffsetOf(t, "isSubscription").ToInt32()) != 0;
                }
                // The whole array goes out in one call; with size 0 the callback gets an empty
                // array.
                _externalInAppPurchaseProductsRequestCallbackDelegate(products, result);
                _externalInAppPurchaseProductsRequestCallbackDelegate = null;
            }
        }

        /// <summary>
        /// Calling into VendingFuncs here also makes sure the static initializer that loads the
        /// native function table has run.
        /// </summary>
        public static void initialize()
        {
            VendingFuncs.initialize();
        }

        /// <summary>
        /// Stays registered until replaced; storing null makes the internal forwarder ignore later
        /// events while native code keeps calling it.
        /// </summary>
        public static void setInAppPurchaseEventHandler(InAppPurchaseEventHandler iapEvtHandler)
        {
            _externalInAppPurchaseEventHandler = iapEvtHandler;
            VendingFuncs.setInAppPurchaseEventHandler(_internalInAppPurchaseEventHandler, IntPtr.Zero);
        }

        public static bool isFullGameUnlocked()
        {
            return VendingFuncs.isFullGameUnlocked();
        }

        public static bool isUserSubscribed()
        {
            return VendingFuncs.isUserSubscribed();
        }

        public static int getNumberOfFreeLevels()
        {
            return VendingFuncs.getNumberOfFreeLevels();
        }

        public static void restorePurchases()
        {
            VendingFuncs.restorePurchases();
        }

        public static bool showPayWall()
        {
            ErrorCode errorCode;
            return showPayWall(null, out errorCode);
        }

        public static bool showPayWall(ClosedCallbackDelegate callback)
        {
            ErrorCode errorCode;
            return showPayWall(callback, out errorCode);
        }

        /// <summary>
        /// err starts at kNotDefine (-1) and keeps that value unless native code writes through the
        /// ref. No extra params are sent (null array, count 0). The callback is stored before the
        /// native call, so a close reported during the call still reaches it.
        /// </summary>
        public static bool showPayWall(ClosedCallbackDelegate callback, out ErrorCode errorCode)
        {
            var err = ErrorCode.kNotDefine;
            _externalClosedCallbackDelegate = callback;
            var ret = VendingFuncs.showPayWall(null, 0,
                _internalClosedCallbackDelegate,
                IntPtr.Zero,
                ref err);
            errorCode = err;
            return ret;
        }

        public static bool showPayWallWithExtraParams(Dictionary<string, string> extraParams)
        {
            ErrorCode errorCode = ErrorCode.kNotDefine;
            return showPayWallWithExtraParams(extraParams, null, ref errorCode);
        }

        public static bool showPayWallWithExtraParams(
            Dictionary<string, string> extraParams, ClosedCallbackDelegate callback)
        {
            ErrorCode errorCode = ErrorCode.kNotDefine;
            return showPayWallWithExtraParams(extraParams, callback, ref errorCode);
        }

        /// <summary>
        /// Copies the dictionary, in its enumeration order, into a native-layout array sized to
        /// Count. A null dictionary throws before any callback is stored; an empty one sends a
        /// zero-length array with count 0. The caller's errorCode goes to native code as passed.
        /// </summary>
        public static bool showPayWallWithExtraParams(
            Dictionary<string, string> extraParams,
            ClosedCallbackDelegate callback,
            ref ErrorCode errorCode)
        {
            var i = 0;
            var numParams = extraParams.Count;
            var extraParams_ = new CPayWallParam[numParams];
            foreach (var param in extraParams)
            {
                extraParams_[i++] = new CPayWallParam(param.Key, param.Value);
            }

            _externalClosedCallbackDelegate = callback;
            return VendingFuncs.showPayWall(extraParams_, numParams,
                _internalClosedCallbackDelegate,
                IntPtr.Zero,
                ref errorCode);
        }

        public static void setAppPurchasedPreviously(string productId)
        {
            VendingFuncs.setAppPurchasedPreviously(productId);
        }

        /// <summary>
        /// errorCode starts at -1, and whatever native code leaves there is discarded.
        /// </summary>
        public static bool getInAppPurchaseProducts(InAppPurchaseProductsRequestCallbackDelegate callback)
        {
            var errorCode = -1;
            return getInAppPurchaseProducts(callback, ref errorCode);
        }

        /// <summary>
        /// Stores the callback before asking native code for products, so the answer, whenever it
        /// arrives, reaches this callback unless a later request has replaced it.
        /// </summary>
        public static bool getInAppPurchaseProducts(
            InAppPurchaseProductsRequestCallbackDelegate callback, ref int errorCode)
        {
            _externalInAppPurchaseProductsRequestCallbackDelegate = callback;
            return VendingFuncs.getInAppPurchaseProducts(
                _internalInAppPurchaseProductsRequestCallbackDelegate, IntPtr.Zero, ref errorCode);
        }

        public static bool startPurchaseRequest(string purchaseId)
        {
            return VendingFuncs.startPurchaseRequest(purchaseId);
        }

        /// <summary>
        /// Unlike the paywall and product callbacks, this handler is never cleared after use; it
        /// stays until the next call replaces it.
        /// </summary>
        public static void setPromotingInAppPurchaseHandler(InAppPurchaseShouldAddStorePaymentHandler handler)
        {
            _externalInAppPurchaseShouldAddStorePaymentHandler = handler;
            VendingFuncs.setPromotingInAppPurchaseHandler(
                _internalInAppPurchaseShouldAddStorePaymentHandler, IntPtr.Zero);
        }

        public static void continuePromotedInAppPurchaseTransaction(IntPtr paymentId)
        {
            VendingFuncs.continuePromotedInAppPurchaseTransaction(paymentId);
        }

        /// <summary>
        /// Set by the type's static initializer: native code returns a pointer to its table of
        /// function pointers, which is unmarshalled once into the delegates below.
        /// </summary>
        static CVendingFuncs VendingFuncs = (CVendingFuncs) Marshal.PtrToStructure(
            Vending_Functions(), typeof (CVendingFuncs));

        [DllImport(SdkLibrary.LibraryName)]
        private static extern IntPtr Vending_Functions();

        /// <summary>
        /// Both strings marshal as pointers, so each array entry is a name pointer followed by a
        /// value pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct CPayWallParam
        {
            public string name;
            public string value;
            public CPayWallParam(string name, string value)
            {
                this.name = name;
                this.value = value;
            }
        }

        /// <summary>
        /// Signatures native code uses to call the internal handlers; each has a trailing param,
        /// which this class always registers as IntPtr.Zero.
        /// </summary>
        delegate void CClosedCallbackDelegate(bool cancelled, IntPtr param);

        delegate void CInAppPurchaseEventHandler(IntPtr evtPtr, IntPtr param);

        delegate void CInAppPurchaseProductsRequestCallbackDelegate(
            IntPtr productsPtr, uint size, bool result, IntPtr param);

        delegate void CInAppPurchaseShouldAddStorePaymentHandler(IntPtr payment, IntPtr param);

        /// <summary>
        /// Entries are matched to the native table by position and pointer size, not by name, so
        /// field order must follow the native table's order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct CVendingFuncs
        {
            public CInitialize initialize;
            public CSetInAppPurchaseEventHandler setInAppPurchaseEventHandler;
            public CSetPromotingInAppPurchaseHandler setPromotingInAppPurchaseHandler;
            public CContinuePromotedInAppPurchaseTransaction continuePromotedInAppPurchaseTransaction;
            public CIsFullGameUnlocked isFullGameUnlocked;
            public CIsUserSubscribed isUserSubscribed;
            public CGetNumberOfFreeLevels getNumberOfFreeLevels;
            public CRestorePurchases restorePurchases;
            public CShowPayWal showPayWall;
            public CSetAppPurchasedPreviously setAppPurchasedPreviously;
            public CGetInAppPurchaseProducts getInAppPurchaseProducts;
            public CStartPurchaseRequest startPurchaseRequest;

            /// <summary>
            /// Every entry is declared with the stdcall convention for calling the native function
            /// it points to.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate bool CContinuePromotedInAppPurchaseTransaction(
                        IntPtr payment);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate bool CGetInAppPurchaseProducts(
                        CInAppPurchaseProductsRequestCallbackDelegate callback,
                        IntPtr callbackParam,
                        ref int errorCode);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate int CGetNumberOfFreeLevels();

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void CInitialize();

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate bool CIsFullGameUnlocked();

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate bool CIsUserSubscribed();

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void CRestorePurchases();

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate bool CSetAppPurchasedPreviously(string purchaseId);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void CSetInAppPurchaseEventHandler(
                        CInAppPurchaseEventHandler handler, IntPtr param);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void CSetPromotingInAppPurchaseHandler(
                        CInAppPurchaseShouldAddStorePaymentHandler handler, IntPtr param);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate bool CShowPayWal(
                        CPayWallParam[] extraParams, int numParams,
                        CClosedCallbackDelegate callback, IntPtr callbackParam,
                        ref ErrorCode errorCode);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate bool CStartPurchaseRequest(string purchaseId);
        };
    }
}
