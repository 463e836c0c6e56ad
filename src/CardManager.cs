/*
 * Owns the active cards and routes called numbers to them. Start finds FirebaseManager, UnoSound
 * and WinManager, then activates the first numCardsPurchased entries of cardList, a count read
 * from PurchaseCardManager. BlockCardNumber looks for the called number in the matching column of
 * each active card, daubs any hit and hands that card's 5x5 daub grid to WinManager. FlashSpot and
 * RemoveCardFlashes address cards by their position in cardList, which is the same index passed to
 * WinManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardManager : MonoBehaviour
{
    [SerializeField] List<GameObject> cardList; //The card GameObjects that are activated for each purchased card.
    FirebaseManager firebaseManager;
    UnoSound unoSound;
    WinManager winManager;
    bool hitTower;
    /// <summary>
    /// Copied once in Start. cardList must hold at least this many entries, and only these first
    /// cards are activated or searched.
    /// </summary>
    int numCardsPurchased;
    // Start is called before the first frame update.
    void Start()
    {   
        firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
        
        if (!firebaseManager)
            Debug.LogError(gameObject + " couldn't find FirebaseManager");

        unoSound = GameObject.FindObjectOfType<UnoSound>();
 
        if (!unoSound)
            Debug.LogError(gameObject + " couldn't find UnoSound");

        winManager = GameObject.FindObjectOfType<WinManager>();

        if (!winManager)
            Debug.LogError(gameObject + " couldn't find WinManager");

        numCardsPurchased = PurchaseCardManager.numCardsPurchased;

        // Cards beyond the purchased count keep whatever active state the scene gives them.
        for (int i = 0; i < numCardsPurchased; i++)
        {
            cardList[i].SetActive(true);
        }

    }

    public void BlockCardNumber(char ballLetter, string ballNumber)
    {
         
        // ballNumber is compared as a string with each field's text, so "7" matches a field
        // showing "7" and the "Wild" field never matches.
        for (int i = 0; i < numCardsPurchased; i++)
        {
            
            Card cardScript = cardList[i].GetComponent<Card>();

            switch(ballLetter)
            {
                case 'B':
                    for (int j = 0; j < 5; j++)
                    {
                        if (cardScript.bSwapColumn.textFields[j].GetComponent<Text>().text == ballNumber)
                        {
                            // The win check runs right after each daub with card index i, so
                            // WinManager receives a grid that includes the new mark.
                            cardScript.bSwapColumn.DaubSwappableColumn(j);
                            bool[,] cardDaubs = CompileCardDaubs(i);
                            winManager.CheckForWinsAndUnos(i, cardDaubs);
                        }
                    }
                    break;
                case 'I':
                    for (int j = 0; j < 5; j++)
                    {
                        if (cardScript.iSwapColumn.textFields[j].GetComponent<Text>().text == ballNumber)
                        {
                            cardScript.iSwapColumn.DaubSwappableColumn(j);
                            bool[,] cardDaubs = CompileCardDaubs(i);
                            winManager.CheckForWinsAndUnos(i, cardDaubs);
                        }
                    }
                    break;
                case 'N':
                    for (int j = 0; j < 5; j++)
                    {
                        if (cardScript.nSwapColumn.textFields[j].GetComponent<Text>().text == ballNumber)
                        {
                            cardScript.nSwapColumn.DaubSwappableColumn(j);
                            bool[,] cardDaubs = CompileCardDaubs(i);
                            winManager.CheckForWinsAndUnos(i, cardDaubs);
                        }
                    }
                    break;
                case 'G':
                    for (int j = 0; j < 5; j++)
                    {
                        if (cardScript.gSwapColumn.textFields[j].GetComponent<Text>().text == ballNumber)
                        {
                            cardScript.gSwapColumn.DaubSwappableColumn(j);
                            bool[,] cardDaubs = CompileCardDaubs(i);
                            winManager.CheckForWinsAndUnos(i, cardDaubs);
                        }
                    }
                    break;
                case 'O':
                    for (int j = 0; j < 5; j++)
                    {
                        if (cardScript.oSwapColumn.textFields[j].GetComponent<Text>().text == ballNumber)
                        {
                            cardScript.oSwapColumn.DaubSwappableColumn(j);
                            bool[,] cardDaubs = CompileCardDaubs(i);
                            winManager.CheckForWinsAndUnos(i, cardDaubs);
                        }
                    }
                    break;
            }
        }
    }

    public void FlashSpot(int[] currentUno, int cardIndex)
    {

        Card cardScript = cardList[cardIndex].GetComponent<Card>();

        // currentUno is a [letter, position] pair in the same order as the daub grid, so {2, 4}
        // flashes position 4 of the N column. Letter values outside 0 to 4 do nothing.
        int letterIndex = currentUno[0];
        int columnIndex = currentUno[1];
        
        switch (letterIndex)
        {
            case 0:
                cardScript.bSwapColumn.FlashSpot(columnIndex);
                break;
            case 1:
                cardScript.iSwapColumn.FlashSpot(columnIndex);
                break;
            case 2:
                cardScript.nSwapColumn.FlashSpot(columnIndex);
                break;
            case 3:
                cardScript.gSwapColumn.FlashSpot(columnIndex);
                break;
            case 4:
                cardScript.oSwapColumn.FlashSpot(columnIndex);
                break;
        }
    }

    public void RemoveCardFlashes(int firstCardIndex, int secondCardIndex)
    {
        // Both cards are looked up before either is cleared; passing the same index twice clears
        // that card twice.
        Card firstCardScript = cardList[firstCardIndex].GetComponent<Card>();
        Card secondCardScript = cardList[secondCardIndex].GetComponent<Card>();

        firstCardScript.RemoveCardFlashes();
        secondCardScript.RemoveCardFlashes();
    }

    /// <summary>
    /// Runs the same grid build and win check that follows a daub, without daubing anything.
    /// </summary>
    public void CheckCardForWinsAndUnos(int cardIndex)
    {
        bool[,] cardDaubs = CompileCardDaubs(cardIndex);
        winManager.CheckForWinsAndUnos(cardIndex, cardDaubs);
    }

    private bool[,] CompileCardDaubs(int cardIndex)
    {
        // The first index is the letter column, from B = 0 to O = 4, and the second is the
        // position within it, so [2,2] is the N column's middle, the Wild field.
        bool[,] compiledDaubs = new bool[5,5];
                            
        for (int b = 0; b < 5; b ++)
        {
            // Each entry copies the column's daub flag at build time, so later daubs do not change
            // a grid that has already been compiled.
            compiledDaubs[0,b] = cardList[cardIndex].GetComponent <Card>().bSwapColumn.daubs[b];
            compiledDaubs[1,b] = cardList[cardIndex].GetComponent <Card>().iSwapColumn.daubs[b];
            compiledDaubs[2,b] = cardList[cardIndex].GetComponent <Card>().nSwapColumn.daubs[b];
            compiledDaubs[3,b] = cardList[cardIndex].GetComponent <Card>().gSwapColumn.daubs[b];
            compiledDaubs[4,b] = cardList[cardIndex].GetComponent <Card>().oSwapColumn.daubs[b];
        }
        return compiledDaubs;
    }
}
