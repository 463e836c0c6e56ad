/*
 * Tracks how many bingo cards, from 1 to 6, the player will buy for the next game. It shows that
 * count with its price of 10 coins per card, and shows or hides the can't-afford panel. The count
 * lives in a static field that PartyPlayManager reads when charging, and each change is copied
 * into PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseCardManager : MonoBehaviour
{
    [SerializeField] Text cardsText;

    public static int numCardsPurchased;
    [SerializeField] GameObject cantAffordPanel;

    // Start is called before the first frame update
    void Start()
    {
        // Resets to 1 card every time this component starts, overwriting any saved count.
        PlayerPrefsManager.SetCardsPurchased(1);
        numCardsPurchased = PlayerPrefsManager.GetCardsPurchased();
    }

    public void AddBingoCard()
    {
        if (numCardsPurchased < 6)
        {
            numCardsPurchased += 1;
            // Example: going from 2 to 3 cards shows "3 Card" with 30 coins.
            int numCoins = numCardsPurchased * 10;
            cardsText.text = numCardsPurchased + " Card \n(" + numCoins + " coins)";
            PlayerPrefsManager.SetCardsPurchased(numCardsPurchased);
        }
    }

    public void RemoveBingoCard()
    {
        if (numCardsPurchased > 1)
        {
            numCardsPurchased -= 1;
            int numCoins = numCardsPurchased * 10;
            cardsText.text = numCardsPurchased + " Card \n(" + numCoins + " coins)";
            PlayerPrefsManager.SetCardsPurchased(numCardsPurchased);
        }
    }

    public void DisplayCantAffordMenu()
    {
        cantAffordPanel.SetActive(true);
    }

    public void HideCantAffordMenu()
    {
        cantAffordPanel.SetActive(false);
    }
}
