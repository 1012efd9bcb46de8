/*
 * Made the first time It is read: a new GameObject carries the component, whose Awake keeps it
 * past scene loads and starts Ads initialisation. IsReady, ShowAd and ShowBannerAd are static and
 * call Advertisement directly, so they neither create the helper nor initialise Ads.
 */
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Made on first use of It and kept across scene loads; initialises Unity Ads once.
/// </summary>
public class UnityAdsHelper : MonoBehaviour
{
    static UnityAdsHelper _it;
    public static UnityAdsHelper It
    {
        get
        {
            if (_it == null)
            {
                GameObject go = new GameObject("UnityAdsHelper");
                _it = go.AddComponent<UnityAdsHelper>();
            }

            return _it;
        }
    }

    public string gameId = "0000000";
    public bool testMode = true;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        Advertisement.Initialize(gameId, testMode);
    }

    public static bool IsReady(string placementId)
    {
        return Advertisement.IsReady(placementId);
    }

    public static void ShowAd(string placementId)
    {
        Advertisement.Show(placementId);
    }

    public static void ShowBannerAd(string placementId)
    {
        Advertisement.Banner.Show(placementId);
    }
}
