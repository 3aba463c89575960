namespace obrario
{
    /// <summary>
    /// Explicit values fix the integers shared across the native boundary.
    /// </summary>
    public enum AdPresentationState
    {
        Dismissed = 0,
        CompletedWithReward = 1,
        State_RW_USER_REWARDED = CompletedWithReward,
    }

    public enum AdResult
    {
        AdPresented = 0,
        NotLoadedYet = 1,
        NoFill = 2,
        NetWorkError = 3,
        NotInitialized = 4,
        AdsDisabled = 5,
        CapReached = 6,
        AdPlacementUnavailable = 7,
        UnknownError = 8,
        Success = AdPresented,
        Unavailable = NoFill,
        EventFrequency = CapReached,
        NoInternet = NetWorkError,
        /// <summary>
        /// The game's own routing values, never returned by native code: Fallback shows a notice,
        /// NoConfig grants a rewarded video's reward with no ad.
        /// </summary>
        Fallback = 9,
        NoConfig = 10,
    }
}
