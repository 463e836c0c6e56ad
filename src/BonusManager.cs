/*
 * Runs the daily bonus screen. Start fills each bonus text with a random coin amount times the
 * current streak multiplier, and SetStreakBalance picks that multiplier from the streak. Once the
 * streak is set, Update shows the streak and the multiplier. When a prize is chosen, its base
 * amount is multiplied again and credited through FirebaseManager along with the bonus time, and
 * the summary appears; EndDailyBonusScreen hides the screen and loads the main menu.
 */
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;

public class BonusManager : MonoBehaviour
{
    /// <summary>
    /// Indexed by streakIndex, so streak 0 uses 1x and a streak of 4 or more uses 3x.
    /// </summary>
    float[] streakMultiplier = new float[5] { 1f, 1.5f, 2f, 2.5f, 3f };
    int[] bonusAmounts = new int[6] { 50, 100, 500, 1000, 5000, 10000 }; 

    [SerializeField] GameObject dailyBonusScreen;
    [SerializeField] Text[] dailyBonusTexts;
  
    [SerializeField] GameObject[] dailyBonusMasks;
    [SerializeField] GameObject summaryPanel;
    [SerializeField] Text streakValue;
    [SerializeField] Text multiplierValue;
    [SerializeField] Text selectedBallValue;
    [SerializeField] Text totalWinValue;
    /// <summary>
    /// Base coin amount and multiplied win for each bonus slot, both written by GetDailyBonusWin.
    /// </summary>
    float[] ballAmount = new float[3];
    float[] winAmounts = new float[3];
    int streakBalance;
    int streakIndex;
    bool hasSetStreakBalance;
    LevelManager levelManager;
    FirebaseManager firebaseManager;
    // Start is called before the first frame update.
    void Start()
    {   
        for (int i = 0; i < dailyBonusTexts.Length; i++)
        {
            dailyBonusTexts[i].text = GetDailyBonusWin(i).ToString();
            
        }

        firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
        
        if (!firebaseManager)
            Debug.LogError(gameObject + " couldn't find FirebaseManager");

        levelManager = GameObject.FindObjectOfType<LevelManager>();

        if (!levelManager)
            Debug.LogError(gameObject + " couldn't find LeveleManager");

    }

    void Update()
    {
        if (hasSetStreakBalance)
        {
            streakValue.text = streakBalance.ToString();
            multiplierValue.text = streakMultiplier[streakIndex].ToString();
        }
    }


    float GetDailyBonusWin(int bonusIndex)
    {

        //Random odds for coins amounts in daily bonus
        int coinAmount = 0;
        
        float multiplier = streakMultiplier[streakIndex];
        // Random.Range with ints excludes the upper bound, so oddInt runs from 0 to 1999. The
        // branches below take 1339, 500, 100, 50, 10 and 1 of those 2000 values, so 50 coins comes
        // up about two times in three and 10000 coins once in 2000.
        int oddInt = Random.Range(0,2000);
       
        if (oddInt <= 1338)
        {
            coinAmount = bonusAmounts[0];
        }
        else if (oddInt <= 1838)
        {
            coinAmount = bonusAmounts[1];
        }
        else if (oddInt <= 1938)
        {
            coinAmount = bonusAmounts[2];

        }
        else if (oddInt <= 1988)
        {
            coinAmount = bonusAmounts[3];

        }
        else if (oddInt <= 1998)
        {
            coinAmount = bonusAmounts[4];

        }
        else
        {
            coinAmount = bonusAmounts[5];
        }

        ballAmount[bonusIndex] = coinAmount;
        // With a draw of 1900 and a multiplier of 2, coinAmount is 500 and the slot shows 1000.
        winAmounts[bonusIndex] = (coinAmount * multiplier);
        
        return winAmounts[bonusIndex];

    }

    public void HandleDailyPrizeSelect(int prizeInt)
    {
    for (int i = 0; i < dailyBonusMasks.Length; i++)
    {
        dailyBonusMasks[i].SetActive(false);
    }
        selectedBallValue.text = ballAmount[prizeInt].ToString();

        // The award uses the multiplier current at selection, and the int cast drops any fraction.
        float totalWin = ballAmount[prizeInt] * streakMultiplier[streakIndex];
        totalWinValue.text = totalWin.ToString();

        firebaseManager.UpdateCoinsBalance((int)totalWin);
        firebaseManager.WriteLastDailyBonusTime();
        summaryPanel.SetActive(true);
            
    }

    public void EndDailyBonusScreen()
    {
        dailyBonusScreen.SetActive(false);
        levelManager.LoadLevel("01 Main Menu");
    }

    public void SetStreakBalance(int newStreak)
    {
        streakBalance = newStreak;
        // Streaks at or past the table length use the last multiplier, 3; smaller streaks use
        // their own entry.
        if (streakBalance >= streakMultiplier.Length)
        {
            streakIndex = streakMultiplier.Length-1;
        }
        else
        {
            streakIndex = streakBalance;
        }
        hasSetStreakBalance = true;
    }
}
