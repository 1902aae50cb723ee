// Stand-in for the Unity engine: the ad service.
using System;

namespace UnityEngine.Monetization
{
    public enum ShowResult { Finished, Skipped, Failed }

    public class PlacementContent { }

    public class ShowAdPlacementContent : PlacementContent
    {
        public void Show(Action<ShowResult> callback) { }
    }

    public static class Monetization
    {
        public static void Initialize(string gameId, bool testMode) { }
        public static bool IsReady(string placementId) { return false; }
        public static PlacementContent GetPlacementContent(string placementId) { return null; }
    }
}
