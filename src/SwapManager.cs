/*
 * Swaps the contents of two card columns that the player picks in turn. A SwappableColumn sets
 * firstSelection and calls ToggleSelected(true) to highlight it, then sets secondSelection and
 * calls ToggleSelected(false). If both picks are on the same card or have different column
 * letters, a failure panel flashes. Otherwise the five text values and the daub arrays are
 * exchanged, CardManager reruns its win and uno checks on both cards, and a success animation
 * plays. Only a successful swap clears the two selections.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SwapManager : MonoBehaviour
{   
    public SwappableColumn firstSelection;
    public SwappableColumn secondSelection;
    public bool rowSelected;
    
    [SerializeField] private GameObject swapFailFlash;

    private string[] tempFields1;
    private string[] tempFields2;
    public bool[] tempDaubs1;
    public bool[] tempDaubs2;
    private int tempCardIndex1;
    private int tempCardIndex2;

    private CardManager cardManager;
    private WinManager winManager;
    
    // Start is called before the first frame update
    void Start()
    {
        cardManager = (CardManager) FindObjectOfType(typeof(CardManager));
        if (!cardManager) {
            Debug.LogError(gameObject + " couldn't find CardManager");
        }
        
        winManager = (WinManager) FindObjectOfType(typeof(WinManager));
        if (!winManager) {
            Debug.LogError(gameObject + " couldn't find WinManager");
        }
    }

    /// <summary>
    /// Success sets the SwapSuccess trigger on both chosen columns, and failure shows swapFailFlash
    /// for a quarter second. The success branch reads firstSelection and secondSelection before its
    /// first yield, and StartCoroutine runs that part at once, so the Animators are fetched before
    /// ToggleSelected sets the selections to null.
    /// </summary>
    IEnumerator FlashNotification(bool isSuccess)
    {
        if (isSuccess) {
            Animator firstSelectionAnimator = firstSelection.GetComponent<Animator>();
            Animator secondSelectionAnimator = secondSelection.GetComponent<Animator>();

            firstSelectionAnimator.SetTrigger("SwapSuccess");
            secondSelectionAnimator.SetTrigger("SwapSuccess");

            yield return new WaitForSeconds(1.5f);
        } else {
            swapFailFlash.SetActive(true);
            yield return new WaitForSeconds(0.25f);
            swapFailFlash.SetActive(false);
        }
    }

    /// <summary>
    /// True marks the first pick; false means the second pick has been made and a swap is
    /// attempted. Either way only firstSelection's image and outline are switched.
    /// </summary>
    public void ToggleSelected(bool isEnabled)
    {
        firstSelection.rowImage.enabled = isEnabled;
        firstSelection.rowOutline.enabled = isEnabled;
        rowSelected = isEnabled;

        // Row has been deselected
        if (!isEnabled)
        {
            // Do nothing if same or invalid row selected
            if (firstSelection.cardIndex == secondSelection.cardIndex ||
                    firstSelection.cardColumnChar != secondSelection.cardColumnChar)
            {
                StartCoroutine(FlashNotification(false));
                return;
            }

            // Make a copy of the first column's spots and index
            tempFields1 = new string[5];
            tempFields2= new string[5];
            // The daub arrays are taken by reference, not copied; handing each column the other's
            // array is enough because UpdateColumnDaubs assigns the array it receives.
            tempDaubs1 = firstSelection.daubs;
            tempDaubs2 = secondSelection.daubs;
            tempCardIndex1 = firstSelection.cardIndex;
            tempCardIndex2 = secondSelection.cardIndex;

            // Remove flashes from the previous cards in case the swapped card isn't marked
            cardManager.RemoveCardFlashes(tempCardIndex1, tempCardIndex2);

            // Save old columns
            for (int i = 0; i < 5; i++) {
                // Both texts are read into the temporary arrays before either column is written,
                // so neither value is lost in the exchange.
                tempFields1[i] = firstSelection.textFields[i].GetComponent<Text>().text;
                tempFields2[i] = secondSelection.textFields[i].GetComponent<Text>().text;

                // Assign new values
                firstSelection.textFields[i].GetComponent<Text>().text = tempFields2[i];
                secondSelection.textFields[i].GetComponent<Text>().text = tempFields1[i];
            }

            // Do the swap for daubs
            firstSelection.UpdateColumnDaubs(tempDaubs2);
            secondSelection.UpdateColumnDaubs(tempDaubs1);
            
            // Update wins/unos for the cards
            cardManager.CheckCardForWinsAndUnos(tempCardIndex1);
            // Both cards are rechecked because each now holds a column that came from the other.
            cardManager.CheckCardForWinsAndUnos(tempCardIndex2);

            // Flash swap success animation
            StartCoroutine(FlashNotification(true));
            
            // The picks are cleared only after StartCoroutine has already read both columns'
            // Animators.
            firstSelection = null;
            secondSelection = null;
        }
    }
}
