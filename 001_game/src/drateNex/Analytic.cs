namespace drateNex.analytic
{
    /// <summary>
    /// Marks the namespace drateNex.analytic, which CLoadingScene and Dialog import but use
    /// nothing from; the analytics events themselves are AppsFlyerEvent (drateNex) and AppEvent
    /// (obrario).
    /// </summary>
    internal static class AnalyticNamespace
    {
    }
}
