/*
 * Plays a rewarded video ad on request and reports the outcome on a panel. WatchAd starts the ad
 * only when the "rewardedVideo" placement is ready. The ad's callback, HandleShowResult, opens
 * adsPanel, sets its message and enables the Animator, and credits coins through the
 * FirebaseManager found in Start only for a finished view. OnCloseNotificationPanel hides the
 * panel again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class AdsManager : MonoBehaviour
{   
    // Start is called before the first frame update.
    void Start()
    {
        firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
        
        if (!firebaseManager)
            Debug.LogError(gameObject + " couldn't find FirebaseManager");
    }

    public void WatchAd()
    {
        // When the placement is not ready, Show is never called, so HandleShowResult does not run
        // and the panel stays closed.
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
    }

    void HandleShowResult(ShowResult result)
    {
        adsPanel.SetActive(true);

        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                adsStatusText.text = "Thanks for watching! Have 10 coins.";
                firebaseManager.UpdateCoinsBalance(10);
                PlayCoinAnimation();
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                adsStatusText.text = "You must watch the full ad for a bonus.";
                PlayCoinAnimation();
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                adsStatusText.text = "The ad failed to be shown. Check your connection and try again.";
                PlayCoinAnimation();
                break;
        }
    }

    private void PlayCoinAnimation()
    {
        // Enabling the Animator starts whatever its controller plays first; nothing in this class
        // disables it again.
        gameObject.GetComponent<Animator>().enabled = true;
    }

    public void OnCloseNotificationPanel()
    {
        adsPanel.SetActive(false);
    }
    [SerializeField] GameObject adsPanel;
    [SerializeField] Text adsStatusText;
    FirebaseManager firebaseManager;
}
