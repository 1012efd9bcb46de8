/*
 * Waits for the ads SDK to finish initializing, then loads a banner for bannerPlacement at the
 * bottom center and shows it through UnityAdsHelper once loading succeeds; load errors are only
 * logged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class BannerAds : MonoBehaviour
{
    public string bannerPlacement = "banner";
    void Start()
    {
        StartCoroutine(DelayAdvertisementInitFinish());
    }
    private IEnumerator DelayAdvertisementInitFinish()
    {
        // A do-while, so it waits at least 0.1 s even if the SDK is already initialized, then
        // polls every 0.1 s.
        do
        {
            yield return new WaitForSeconds(.1f);
        } while (!Advertisement.isInitialized);
        Advertisement.Banner.SetPosition(BannerPosition.BOTTOM_CENTER);
        BannerLoadOptions options = new BannerLoadOptions();
        options.loadCallback = LoadCallback;
        options.errorCallback = ErrorCallback;
        Advertisement.Banner.Load(bannerPlacement, options);
    }

    void LoadCallback()
    {
        Debug.LogError("banner load finish");
        UnityAdsHelper.ShowBannerAd(bannerPlacement);
    }

    void ErrorCallback(string message)
    {
        Debug.LogError("banner load error :"+message);
    }

    IEnumerator ShowBannerWhenReady()
    {
        while (!UnityAdsHelper.IsReady(bannerPlacement))
        {
            yield return new WaitForSeconds(0.5f);
        }
        Debug.Log("Unity Ads Banner is loaded in {0:F1} seconds.   ");
        UnityAdsHelper.ShowBannerAd(bannerPlacement);

    }


}
