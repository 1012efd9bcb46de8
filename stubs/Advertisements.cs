// Stand-in for Unity Ads: a local ad service with no network. An ad "plays" on the text screen for
// two seconds of game time; the engine calls Advertisement.Tick once a frame.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public enum BannerPosition
    {
        BOTTOM_CENTER
    }

    public interface IUnityAdsListener
    {
        void OnUnityAdsReady(string placementId);
        void OnUnityAdsDidError(string message);
        void OnUnityAdsDidStart(string placementId);
        void OnUnityAdsDidFinish(string placementId, ShowResult showResult);
    }

    public class BannerLoadOptions
    {
        public System.Action loadCallback;
        public System.Action<string> errorCallback;
    }

    public static class Advertisement
    {
        const float AdSeconds = 2f;

        static bool initPending;
        static bool initialized;
        // Placements shown and not loaded since; every other one is ready once initialised.
        static readonly HashSet<string> used = new HashSet<string>();
        static readonly List<IUnityAdsListener> listeners = new List<IUnityAdsListener>();
        static string playing;
        static float playingUntil;
        static readonly List<BannerLoadOptions> bannerLoads = new List<BannerLoadOptions>();
        static BannerPosition bannerPosition = BannerPosition.BOTTOM_CENTER;
        static string bannerShown;

        public static bool isInitialized => initialized;

        /// <summary>
        /// gameId and testMode are ignored, and initialisation completes on the next Tick with no
        /// OnUnityAdsReady call. Unity Ads uses the game ID to reach its service.
        /// </summary>
        public static void Initialize(string gameId, bool testMode)
        {
            if (!initialized)
            {
                initPending = true;
            }
        }

        public static bool IsReady(string placementId)
        {
            return initialized && !used.Contains(placementId);
        }

        public static void Load(string placementId)
        {
            used.Remove(placementId);
            if (initialized)
            {
                Tell(l => l.OnUnityAdsReady(placementId));
            }
        }

        public static void Show(string placementId)
        {
            // One ad at a time: a placement that isn't ready, or a second ad, fails at once.
            if (!IsReady(placementId) || playing != null)
            {
                Tell(l => l.OnUnityAdsDidFinish(placementId, ShowResult.Failed));
                return;
            }
            used.Add(placementId);
            playing = placementId;
            playingUntil = Time.time + AdSeconds;
            Tell(l => l.OnUnityAdsDidStart(placementId));
        }

        public static void AddListener(IUnityAdsListener listener)
        {
            listeners.Add(listener);
        }

        public static void RemoveListener(IUnityAdsListener listener)
        {
            listeners.Remove(listener);
        }

        public static class Banner
        {
            public static void SetPosition(BannerPosition position)
            {
                bannerPosition = position;
            }

            // Answered on the next frame.
            public static void Load(string placementId, BannerLoadOptions options)
            {
                bannerLoads.Add(options);
            }

            /// <summary>
            /// Only records the placement for the text screen, whether or not a banner was loaded.
            /// </summary>
            public static void Show(string placementId)
            {
                bannerShown = placementId;
            }
        }

        // Engine hook, once a frame.
        internal static void Tick()
        {
            if (initPending)
            {
                initPending = false;
                initialized = true;
            }
            BannerLoadOptions[] loads = bannerLoads.ToArray();
            bannerLoads.Clear();
            foreach (BannerLoadOptions options in loads)
            {
                if (options == null)
                {
                    continue;
                }
                if (initialized)
                {
                    Engine.Guard(() => options.loadCallback?.Invoke());
                }
                else
                {
                    Engine.Guard(() => options.errorCallback?.Invoke("Unity Ads is not initialized"));
                }
            }
            // A shown ad always ends as Finished after two seconds of game time; Unity Ads can
            // also report Skipped.
            if (playing != null && Time.time >= playingUntil)
            {
                string id = playing;
                playing = null;
                Tell(l => l.OnUnityAdsDidFinish(id, ShowResult.Finished));
            }
        }

        // Engine hook between tests.
        internal static void Reset()
        {
            initPending = false;
            initialized = false;
            used.Clear();
            listeners.Clear();
            playing = null;
            bannerLoads.Clear();
            bannerPosition = BannerPosition.BOTTOM_CENTER;
            bannerShown = null;
        }

        // Engine hook: what the ads put on the screen now.
        internal static IEnumerable<string> ScreenLines()
        {
            var lines = new List<string>();
            if (playing != null)
            {
                lines.Add("[ad playing: " + playing + "]");
            }
            if (bannerShown != null)
            {
                lines.Add("[banner: " + bannerShown + ", " + bannerPosition + "]");
            }
            return lines;
        }

        // Listeners add and remove themselves in their callbacks, so this walks a copy.
        static void Tell(System.Action<IUnityAdsListener> call)
        {
            foreach (IUnityAdsListener listener in listeners.ToArray())
            {
                Engine.Guard(() => call(listener));
            }
        }
    }
}
