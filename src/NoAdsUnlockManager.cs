/*
 * Shows either the remove-ads button or the ads-removed button, based on FirebaseManager's
 * removed-ads value: 0 shows the first and any other value shows the second. PurchaseNoAds only
 * swaps which button is visible.
 */
using UnityEngine;

public class NoAdsUnlockManager : MonoBehaviour
{
    private FirebaseManager firebaseManager;

    [SerializeField] GameObject removeAdsButton;
    [SerializeField] GameObject removedAdsButton;

    // Start is called before the first frame update
    void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();
        if (!firebaseManager) { 
            Debug.LogError(gameObject + " couldn't find FirebaseManager"); 
            return;
        }

        if (firebaseManager.GetRemovedAds() == 0)
        {
            removeAdsButton.SetActive(true);
        }
        else
        {
            removedAdsButton.SetActive(true);
        }        
    }

    public void PurchaseNoAds()
    {
        removeAdsButton.SetActive(false);
        removedAdsButton.SetActive(true);
    }
}
