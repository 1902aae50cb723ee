// Stand-in for the Unity engine: the ad service. After Initialize a placement is ready; an ad
// "plays" for five seconds of game time, then reports that it finished.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Monetization
{
    public enum ShowResult { Finished, Skipped, Failed }

    public class PlacementContent
    {
        internal string placementId;
    }

    public class ShowAdPlacementContent : PlacementContent
    {
        public void Show(Action<ShowResult> callback)
        {
            Debug.Log("Ad showing: " + placementId);
            Monetization.playing.Add((Time.time + 5f, callback));
        }
    }

    public static class Monetization
    {
        static bool initialized;
        internal static readonly List<(float end, Action<ShowResult> callback)> playing = new List<(float end, Action<ShowResult> callback)>();

        static Monetization()
        {
            Engine.FrameEnded += () =>
            {
                foreach ((float end, Action<ShowResult> callback) ad in playing.Where(a => Time.time >= a.end).ToList())
                {
                    playing.Remove(ad);
                    try
                    {
                        ad.callback?.Invoke(ShowResult.Finished);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            };
            Engine.Resetting += () =>
            {
                initialized = false;
                playing.Clear();
            };
        }

        public static void Initialize(string gameId, bool testMode) { initialized = true; }
        /// <summary>
        /// Reports ready for any placement id once Initialize has run, unlike the real service,
        /// which reports readiness per placement once its content has loaded.
        /// </summary>
        public static bool IsReady(string placementId) { return initialized; }

        public static PlacementContent GetPlacementContent(string placementId)
        {
            return initialized ? new ShowAdPlacementContent { placementId = placementId } : null;
        }
    }
}
