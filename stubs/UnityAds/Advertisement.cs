// Stand-in for Unity Ads (UnityEngine.Advertisements), plain: an ad is always ready and reports Finished on a
// later frame; a test may set another result, or that no ad is ready.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Set by tests only.</summary>
        public static bool testReady = true;
        /// <summary>Set by tests only.</summary>
        public static ShowResult testResult = ShowResult.Finished;

        public static bool IsReady(string placementId) => testReady;

        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = testResult;
            Debug.Log("Showing ad " + placementId);
            Engine.Schedule(0, () => showOptions?.resultCallback?.Invoke(result));
        }
    }
}
