namespace obrario
{
    /// <summary>
    /// Explicit values fix the integers shared across the native boundary.
    /// </summary>
    public enum AdPresentationState
    {
        Dismissed = 0,
        CompletedWithReward = 1,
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
    }
}
