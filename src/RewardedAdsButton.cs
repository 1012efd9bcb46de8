using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

[RequireComponent(typeof(Button))]
public class RewardedAdsButton : MonoBehaviour, IUnityAdsListener
{
    Button myButton;

    // Change to the platform-specific string value of your Unity Ads Placement ID.
    public string myPlacementId = "video";

    void Start()
    {
        myButton = GetComponent<Button>();

        // Map the ShowRewardedVideo function to the button’s click listener:
        myButton.onClick.AddListener(ShowRewardedVideo);

        // Set the button to be non-interactable until the ad is ready:
        Advertisement.AddListener(this);
        // Update overwrites interactable every frame with IsReady. The values set in
        // OnUnityAdsReady and OnUnityAdsDidFinish last only until the next frame.
        myButton.interactable = UnityAdsHelper.IsReady(myPlacementId);
        Advertisement.Load(myPlacementId);
    }

    void OnDestroy()
    {
        // Unregisters so Unity Ads stops calling back into a destroyed button.
        Advertisement.RemoveListener(this);
    }

    // Implement a function for showing a rewarded video ad:
    void ShowRewardedVideo()
    {
        Advertisement.Show(myPlacementId);
    }
    public void OnUnityAdsReady(string placementId)
    {
        // If the ready Placement is rewarded, activate the button:
        if (placementId == myPlacementId)
        {
            myButton.interactable = true;
        }
    }
    void Update()
    {
        myButton.interactable = UnityAdsHelper.IsReady(myPlacementId);
    }
    public void OnUnityAdsDidFinish(string placementId, ShowResult showResult)
    {
        // Define conditional logic for each ad completion status:
        myButton.interactable = false;
        // The placement is reloaded after every outcome, so the button can become usable again.
        Advertisement.Load(myPlacementId);
        if (showResult == ShowResult.Finished)
        {
            // Reward the user for watching the ad to completion.
        }
        else if (showResult == ShowResult.Skipped)
        {
            // Do not reward the user for skipping the ad.
        }
        else if (showResult == ShowResult.Failed)
        {
            Debug.LogWarning("The ad did not finish due to an error.");
        }
    }

    public void OnUnityAdsDidError(string message)
    {
    }

    public void OnUnityAdsDidStart(string placementId)
    {
    }
}
