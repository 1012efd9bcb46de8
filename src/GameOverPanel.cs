/*
 * The result popup shown when a level ends: it shows the elapsed time, records it for the level
 * and bounces the panel in. Back and continue first try a rewarded-video ad through
 * UnityAdsHelper. Whether the ad finishes, is skipped or fails, or when none is ready,
 * AdsCallBackFinish then opens the next level or the level list, according to
 * CurrentAdsCallBackType. Replay skips the ad and restarts the current level. The panel registers
 * as a Unity Ads listener in Start and unregisters in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class GameOverPanel : MonoBehaviour, IUnityAdsListener
{
    public Transform AnimTarget;
    public Text OverT;
    public Text TimeT;
    public Button backSelectLevelBtn;
    public Button rePlayBtn;
    public Button continueBtn;
    /// <summary>
    /// Set by OpenAds before the ad shows and read in AdsCallBackFinish, so it carries the pressed
    /// button across the asynchronous ad callback.
    /// </summary>
    AdsTyep CurrentAdsCallBackType;
    void Start()
    {
        backSelectLevelBtn.onClick.AddListener(OnBackSelectLevelClick);
        rePlayBtn.onClick.AddListener(OnRePlayClick);
        continueBtn.onClick.AddListener(OnContinueBtnClick);
        Advertisement.AddListener(this);
    }

    void OnDestroy()
    {
        // Unregisters so Unity Ads stops calling back into a destroyed panel.
        Advertisement.RemoveListener(this);
    }

    /// <summary>
    /// The timer is truncated to whole seconds for both the label and LevelSeccessTimeChange, so
    /// 62.9 s shows and is stored as 62. The panel scales from zero to full size over one second
    /// with a bounce.
    /// </summary>
    public void GameOver(bool seccess)
    {
        gameObject.SetActive(true);
        TimeT.text = "用时：" + GamePanel.IntToTime((int)GamePanel.It.timer);
        LevelSelectPanel.It.LevelSeccessTimeChange(GamePanel.It.currentLevel, (int)GamePanel.It.timer);
        AnimTarget.localScale = Vector3.zero;
        AnimTarget.DOScale(Vector3.one, 1).SetEase(Ease.OutBounce);
    }
    /// <summary>
    /// After two seconds it hides this panel and swaps the game panel for the level list.
    /// </summary>
    IEnumerator GameOverIE()
    {
        yield return new WaitForSeconds(2);
        gameObject.SetActive(false);
        LevelSelectPanel.It.Open();
        GamePanel.It.Close();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void OnBackSelectLevelClick()
    {
        GlobalAudioPlayer.PlaySFX("btn_click");
        OpenAds(AdsTyep.backSelectLevel);
    }

    void OnContinueBtnClick()
    {
        GlobalAudioPlayer.PlaySFX("btn_click");
        OpenAds(AdsTyep.nextLevel);
    }

    void OnRePlayClick()
    {
        GlobalAudioPlayer.PlaySFX("btn_click");
        Close();
        GamePanel.It.Close();
        GamePanel.It.OpenLevel(GamePanel.It.currentLevel);
    }

    /// <summary>
    /// If the ad is not ready, it goes straight to AdsCallBackFinish, so the button still leads
    /// somewhere.
    /// </summary>
    void OpenAds(AdsTyep at)
    {
        CurrentAdsCallBackType = at;
        string placementId = "rewardedVideo";
        if (UnityAdsHelper.IsReady(placementId))
        {
            UnityAdsHelper.ShowAd(placementId);
        }
        else {
            AdsCallBackFinish();
        }
    }

    #region  广告回调
    public void OnUnityAdsReady(string placementId)
    {

    }



    public void OnUnityAdsDidError(string message)
    {

    }

    public void OnUnityAdsDidStart(string placementId)
    {
    }

    /// <summary>
    /// Acts only on its own ad. Reloads the placement so the next show can be ready; finished,
    /// skipped and failed all go on the same way.
    /// </summary>
    public void OnUnityAdsDidFinish(string placementId, ShowResult showResult)
    {
        if (placementId != "rewardedVideo")
        {
            return;
        }
        Advertisement.Load(placementId);
        if (showResult == ShowResult.Finished)
        {

        }
        else if (showResult == ShowResult.Failed)
        {
            Debug.LogWarning("The ad did not finish due to an error.");
        }
        else if (showResult == ShowResult.Skipped)
        {
            Debug.LogWarning("The ad did not finish due to an error.");
        }
        AdsCallBackFinish();
    }

    void AdsCallBackFinish()
    {
        Close();
        Debug.LogError(11111111);
        // On the last level, continue goes back to the list as the back button does.
        if (CurrentAdsCallBackType == AdsTyep.nextLevel && GamePanel.It.currentLevel < AllMapData.It.MapCount())
        {
            // With 10 maps, finishing level 9 opens level 10 here, while finishing level 10 fails
            // the check and falls to the else branch.
            GamePanel.It.Close();
            GamePanel.It.OpenLevel(GamePanel.It.currentLevel + 1);
        }
        else
        {
            GamePanel.It.Close();
            LevelSelectPanel.It.Open();
        }
    }
    #endregion
    /// <summary>
    /// The two destinations an ad can lead to once it is done.
    /// </summary>
    public enum AdsTyep
    {
        nextLevel,
        backSelectLevel
    }
}
