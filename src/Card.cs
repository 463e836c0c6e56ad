/*
 * Sets up one bingo card and answers win checks for it. Start first copies cardIndex into all five
 * SwappableColumn components. It then fills each column's five text fields with distinct random
 * numbers from its letter's range (B 1–15, I 16–30, N 31–45, G 46–60, O 61–75), and replaces the N
 * column's middle field with "Wild". CheckForWinPatternOnCard combines per-column
 * CheckForWinPattern results into one of three patterns chosen by patternInt, and
 * RemoveCardFlashes forwards to every column.
 */
using UnityEngine;
using UnityEngine.UI;

public class Card : MonoBehaviour
{
    /// <summary>
    /// Public so CardManager can read each column's text fields and daubs directly.
    /// </summary>
    [SerializeField] public SwappableColumn bSwapColumn;
    [SerializeField] public SwappableColumn iSwapColumn;
    [SerializeField] public SwappableColumn nSwapColumn;
    [SerializeField] public SwappableColumn gSwapColumn;
    [SerializeField] public SwappableColumn oSwapColumn;
    /// <summary>
    /// Each column receives a copy of this value in Start, ahead of the number fill.
    /// </summary>
    [SerializeField] public int cardIndex;


    // Start is called before the first frame update.
    void Start()
    {
        SetColumnCardIndices();
        PopulateBFields();
        PopulateIFields();
        PopulateNFields();
        PopulateGFields();
        PopulateOFields();
    }

    public bool CheckForWinPatternOnCard(int patternInt)
    {
        bool isPatternDaubed = false;

        switch (patternInt)
        {
            // True when any single column passes its check for all five indices, 0 through 4.
            case 0://All rows win
                int[] allRows = new int[5] { 0, 1, 2, 3, 4};
                isPatternDaubed = bSwapColumn.CheckForWinPattern(allRows)||
                                    iSwapColumn.CheckForWinPattern(allRows)||
                                    nSwapColumn.CheckForWinPattern(allRows)||
                                    gSwapColumn.CheckForWinPattern(allRows)||
                                    oSwapColumn.CheckForWinPattern(allRows);

                break;
            case 1:   //All columns win
                // For each index, all five columns must pass at that same index, forming a line
                // from B to O. The first index that passes returns true at once.
                for (int thisInt = 0; thisInt < 5; thisInt++)
                {
                    isPatternDaubed = (bSwapColumn.CheckForWinPattern(new int[] { thisInt }) &&
                                    iSwapColumn.CheckForWinPattern(new int[] { thisInt })
                                    && nSwapColumn.CheckForWinPattern(new int[] { thisInt })
                                    && gSwapColumn.CheckForWinPattern(new int[] { thisInt })
                                    && oSwapColumn.CheckForWinPattern(new int[] { thisInt }));
                    if (isPatternDaubed)
                    {
                        return true;
                    }
                }
                break;
            case 2://Two Diagonals win
                // The two diagonals are B0, I1, N2, G3, O4 and B4, I3, N2, G1, O0; both share the
                // N column's index 2.
                isPatternDaubed = ((bSwapColumn.CheckForWinPattern(new int[] { 0 })&&
                                    iSwapColumn.CheckForWinPattern(new int[] { 1 })&&
                                    nSwapColumn.CheckForWinPattern(new int[] { 2 })&&
                                    gSwapColumn.CheckForWinPattern(new int[] { 3 })&&
                                    oSwapColumn.CheckForWinPattern(new int[] { 4 }))||
                                (bSwapColumn.CheckForWinPattern(new int[] { 4 })&&
                                    iSwapColumn.CheckForWinPattern(new int[] { 3 })&&
                                    nSwapColumn.CheckForWinPattern(new int[] { 2 })&&
                                    gSwapColumn.CheckForWinPattern(new int[] { 1 })&&
                                    oSwapColumn.CheckForWinPattern(new int[] { 0 })));
                break;
            default:
                // Any other patternInt logs an error, and the method returns false.
                Debug.LogError("Invalid patternInt");
                break;
        }

        return isPatternDaubed;
    }

    private void SetColumnCardIndices()
    {
        bSwapColumn.cardIndex = cardIndex;
        iSwapColumn.cardIndex = cardIndex;
        nSwapColumn.cardIndex = cardIndex;
        gSwapColumn.cardIndex = cardIndex;
        oSwapColumn.cardIndex = cardIndex;

    }

    private void PopulateBFields()
    {
        // The array starts as all zeros and every drawn value is at least 1, so IndexOf only
        // matches numbers already placed in earlier slots.
        int[] storedIntArray = new int[5];
        for (int i = 0; i < 5; i++)
        {
            // Random.Range with ints excludes its upper bound, so this draws 1 to 15. With 15
            // values for 5 slots, the redraw loop below always has unused values left to find.
            int thisInt = Random.Range(1, 16);
            int thisIndex = System.Array.IndexOf(storedIntArray, thisInt);
            while (thisIndex != -1)
            {
                thisInt = Random.Range(1, 16);
                thisIndex = System.Array.IndexOf(storedIntArray, thisInt);
            }
            storedIntArray[i] = thisInt;
            bSwapColumn.textFields[i].GetComponent<Text>().text = storedIntArray[i].ToString();
        }
    }

    private void PopulateIFields()
    {
        int[] storedIntArray = new int[5];
        for (int i = 0; i < 5; i++)
        {
            // Draws 16 to 30 inclusive; the duplicate check works as in the B column.
            int thisInt = Random.Range(16, 31);
            int thisIndex = System.Array.IndexOf(storedIntArray, thisInt);
            while (thisIndex != -1)
            {
                thisInt = Random.Range(16, 31);
                thisIndex = System.Array.IndexOf(storedIntArray, thisInt);
            }
            storedIntArray[i] = thisInt;
            iSwapColumn.textFields[i].GetComponent<Text>().text = storedIntArray[i].ToString();
        }
    }

    private void PopulateNFields()
    {
        int[] storedIntArray = new int[5];
        for (int i = 0; i < 5; i++)
        {
            // Draws 31 to 45 inclusive.
            int thisInt = Random.Range(31, 46);
            int thisIndex = System.Array.IndexOf(storedIntArray, thisInt);
            while (thisIndex != -1)
            {
                thisInt = Random.Range(31, 46);
                thisIndex = System.Array.IndexOf(storedIntArray, thisInt);
            }
            storedIntArray[i] = thisInt;
            nSwapColumn.textFields[i].GetComponent<Text>().text = storedIntArray[i].ToString();
        }
        // The middle field is overwritten after the draw, so the number drawn for index 2 never
        // appears on the card.
        nSwapColumn.textFields[2].GetComponent<Text>().text = "Wild";

    }

    private void PopulateGFields()
    {
        int[] storedIntArray = new int[5];
        for (int i = 0; i < 5; i++)
        {
            int thisInt = Random.Range(46, 61);
            int thisIndex = System.Array.IndexOf(storedIntArray, thisInt);
            while (thisIndex != -1)
            {
                thisInt = Random.Range(46, 61);
                thisIndex = System.Array.IndexOf(storedIntArray, thisInt);
            }
            storedIntArray[i] = thisInt;
            gSwapColumn.textFields[i].GetComponent<Text>().text = storedIntArray[i].ToString();
        }
    }

    private void PopulateOFields()
    {
        int[] storedIntArray = new int[5];
        for (int i = 0; i < 5; i++)
        {
            // Draws 61 to 75 inclusive, the top of the 75-number range.
            int thisInt = Random.Range(61, 76);
            int thisIndex = System.Array.IndexOf(storedIntArray, thisInt);
            while (thisIndex != -1)
            {
                thisInt = Random.Range(61, 76);
                thisIndex = System.Array.IndexOf(storedIntArray, thisInt);
            }
            storedIntArray[i] = thisInt;
            oSwapColumn.textFields[i].GetComponent<Text>().text = storedIntArray[i].ToString();
        }
    }


    public void RemoveCardFlashes()
    {
        // Each column clears its own flash state; Card holds none of its own.
        bSwapColumn.RemoveColumnFlashes();
        iSwapColumn.RemoveColumnFlashes();
        nSwapColumn.RemoveColumnFlashes();
        gSwapColumn.RemoveColumnFlashes();
        oSwapColumn.RemoveColumnFlashes();
    }
}
