using UnityEngine;
using UnityEngine.UI;

/**
 * Actions to take when instantiating Level Up scene
 * Award level up prize to player
 */
public class LevelUpManager : MonoBehaviour
{
    [SerializeField] private Text prizeText;

    private LevelManager levelManager;
    private FirebaseManager firebaseManager;

    private int level;

    // Start is called before the first frame update
    void Start()
    {
        levelManager = FindObjectOfType<LevelManager>();
        if (!levelManager) { Debug.LogError(gameObject + " couldn't find LeveleManager"); }

        firebaseManager = FindObjectOfType<FirebaseManager>();
        if (!firebaseManager) { Debug.LogError(gameObject + " couldn't find FirebaseManager"); }

        level = firebaseManager.GetLevelBalance();

        // Levels run in cycles of 9. The position in the cycle picks the bronze (2), silver (5) or
        // gold (7) prize, and each completed cycle adds 100 coins.
        int cycleNumber = level % 9;
        int roundNumber = level / 9;

        // Update coins earned this level if on bronze, silver or gold level
        int prize = 0;
        switch (cycleNumber)
        {
            // bronze
            case 2:
                prize = 1;
                break;
            // silver
            case 5:
                prize = 2;
                break;
            // gold
            case 7:
                prize = 3;
                break;
        }

        // add an extra 100 bonus coins for every time round has completed 
        int prizeValue = (roundNumber * 100) + (prize * 25) + 50;
        // Example: level 23 is position 5 (silver) in round 2, so 200 + 50 + 50 = 300 coins. Other
        // positions give 50 plus the round bonus.
        prizeText.text = "You earned " + prizeValue + " Coins";

        // update firebase balance to add coins
        firebaseManager.UpdateCoinsBalance(prizeValue);
    }
}
