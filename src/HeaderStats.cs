/*
 * Shows the player's coins, level and experience in header Text fields. Start reads the first
 * values from FirebaseManager, and the public methods apply later changes. Experience is shown as
 * a whole percentage of the current value over the required value. Once the meter is full, Update
 * sets the animator's isExperienceFull flag on every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeaderStats : MonoBehaviour
{
    [SerializeField] Text coinText;
    [SerializeField] Text levelText;
    [SerializeField] Text experienceMeterText;

    private FirebaseManager firebaseManager;

    private int coinBalance;
    private int levelBalance;
    private float experienceMeterCurrentValue;
    private float experienceMeterFullValue;
    [SerializeField] Animator experienceBarAnimator;

    private bool experienceFull;

    // Start is called before the first frame update
    void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();
        if (!firebaseManager) { Debug.LogError(gameObject + " couldn't find FirebaseManager"); return; }
        
        coinBalance = firebaseManager.GetCoinBalance();
        levelBalance = firebaseManager.GetLevelBalance();
        experienceMeterCurrentValue = firebaseManager.GetExperienceBalance();
        experienceMeterFullValue = firebaseManager.GetExpRequiredBalance();
        if (experienceMeterText != null)
        {
            float currentMeterValue = experienceMeterCurrentValue / experienceMeterFullValue;
            // Example: 30 of 120 experience gives 0.25, shown as "25%". Floor keeps 99.9% from
            // being shown as 100%.
            experienceMeterText.text = Mathf.Floor(currentMeterValue * 100) + "%";
        }

        coinText.text = coinBalance.ToString();
        if (levelText != null) { levelText.text = levelBalance.ToString(); }
    }

    private void Update()
    {
        if (experienceFull)
        {
            // Nothing here clears experienceFull, so once it is set the animator stays in its full
            // state.
            experienceBarAnimator.SetBool("isExperienceFull", true);
        }
    }

    public void UpdateCoinBalance(int amount)
    {
        // Takes the new total, not a change. UpdateLevelBalance works differently: it adds its
        // amount to the current level.
        coinBalance = amount;
        coinText.text = coinBalance.ToString();
    }

    public void UpdateLevelBalance(int amount)
    {
        levelBalance += amount;
        if (levelText != null) { levelText.text = levelBalance.ToString(); }
    }
    
    public void UpdateExperienceMeter()
    {
        // Each call adds exactly one point. When the meter reaches or passes the required value,
        // the text is capped at "100%" and experienceFull is latched for Update to pass to the
        // animator.
        experienceMeterCurrentValue += 1;
        float currentMeterValue = experienceMeterCurrentValue / experienceMeterFullValue;
        if (currentMeterValue >= 1.0F)
        {
            experienceMeterText.text = "100%";
            experienceFull = true;
            return;
        }
        experienceMeterText.text = Mathf.Floor(currentMeterValue * 100) + "%";
    }
}
