/*
 * Manages one lettered five-spot column on a card, holding its daub flags, the cover objects drawn
 * over daubed spots and which spots are flashing. Start finds the swap, lobby, sound and win
 * managers and, for an N column, pre-daubs the middle spot. A press on the column goes to
 * SwapManager as the first or second pick. After a swap, SwapManager hands the column a new daub
 * array, and the column rebuilds its covers from that array. The daub flags also answer
 * win-pattern checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SwappableColumn : MonoBehaviour
{   
    public enum COLUMN_CHAR { B, I, N, G, O };

    public Image rowImage;
    public Outline rowOutline;
    /// <summary>
    /// Identifies the card this column belongs to; SwapManager compares it to reject two picks from
    /// one card.
    /// </summary>
    public int cardIndex;

    [SerializeField]
    public COLUMN_CHAR cardColumnChar;
    [SerializeField] public GameObject[] textFields;
    [SerializeField] private GameObject spotCover;

    /// <summary>
    /// One flag per spot, indexed the same way as textFields.
    /// </summary>
    public bool[] daubs = new bool[5];
    /// <summary>
    /// Covers currently shown over daubed spots, kept so UpdateColumnDaubs can destroy them all
    /// before redrawing.
    /// </summary>
    private List<GameObject> instantiatedSpotsList = new List<GameObject> {};

    private SwapManager swapManager;
    private Switch6LobbyManager switch6LobbyManager;
    private UnoSound unoSound;
    private WinManager winManager;

    /// <summary>
    /// Marks spots already flashing, so FlashSpot plays its sound only on the first flash of a
    /// spot.
    /// </summary>
    private bool[] flashingSpots = new bool[5];
    
    // Start is called before the first frame update
    void Start()
    {
        swapManager = (SwapManager) FindObjectOfType(typeof(SwapManager));
        if (!swapManager) {
            Debug.LogError(gameObject + " couldn't find SwapManager");
        }
        
        switch6LobbyManager = (Switch6LobbyManager) FindObjectOfType(typeof(Switch6LobbyManager));
        if (!switch6LobbyManager) {
            Debug.LogError(gameObject + " couldn't find Switch6LobbyManager");
        }

        unoSound = (UnoSound) FindObjectOfType(typeof(UnoSound));
        if (!unoSound) {
            Debug.LogError(gameObject + " couldn't find UnoSound");
        }

        winManager = (WinManager) FindObjectOfType(typeof(WinManager));
        if (!winManager) {
            Debug.LogError(gameObject + " couldn't find WinManager");
        }

        rowImage = GetComponent<Image>();
        rowOutline = GetComponent<Outline>();
        
        // Toggle spot cover if it's pre=filled
        if (cardColumnChar == COLUMN_CHAR.N) {
            // The middle spot of the N column starts daubed and gets a cover, the same way
            // DaubSwappableColumn marks a spot.
            daubs[2] = true;

            Vector3 p = new Vector3(0, 0, 0);
            Quaternion q = Quaternion.identity;

            GameObject daubInstance = Instantiate(spotCover, p, q);
            daubInstance.transform.SetParent(textFields[2].transform ,false);
            daubInstance.SetActive(true);

            instantiatedSpotsList.Add(daubInstance);
        }
    }

    /// <summary>
    /// spotsToCheck holds spot indexes from 0 to 4; for example, {0, 2, 4} returns true only when
    /// all three of those spots are daubed. An empty array returns true.
    /// </summary>
    public bool CheckForWinPattern(int[] spotsToCheck) {
        // Go through all the spots that need to be filled, return false if any *aren't* daubed
        for(int i = 0; i < spotsToCheck.Length; i++) {
            if(daubs[spotsToCheck[i]] == false) {
                return false;
            }
        }

        return true;
    }

    // Tiny helper function for textField -> spotToDaub added
    public void DaubSwappableColumn(int row) {
        daubs[row] = true;

        Vector3 p = new Vector3(0, 0, 0);
        Quaternion q = Quaternion.identity;

        // The cover is parented with worldPositionStays false, so it is placed by the spot's own
        // transform rather than at the origin where it was created.
        GameObject instance = Instantiate(spotCover, p, q);
        instance.transform.SetParent(textFields[row].transform, false);
        instance.SetActive(true);

        instantiatedSpotsList.Add(instance);
    }

    /// <summary>
    /// The flag is set after the sound check, so repeated calls on a spot that is already flashing
    /// stay silent.
    /// </summary>
    public void FlashSpot(int row) {
        // Only play sound if this spot was not already flashing 
        if (!flashingSpots[row]) {
            unoSound.PlayUnoSound();
        }

        textFields[row].GetComponent<Animator>().SetBool("isFlashing", true);
        flashingSpots[row] = true;
    }

    // Called when any spot in this column is pressed
    public void OnColumnSelected() {
        // Once the lobby reports that the game has ended, presses are ignored.
        if (switch6LobbyManager.gameEnded) {
            return;
        }

        // Called the first time a row is selected
        if (!swapManager.rowSelected) {
            // The first press stores this column and highlights it. The next press on any column
            // becomes the second pick and starts the swap attempt.
            swapManager.firstSelection = this;
            swapManager.ToggleSelected(true);
        }
        // Called the second time a row is selected to swap
        else {
            swapManager.secondSelection = this;
            swapManager.ToggleSelected(false);
        }
    }

    public void UpdateColumnDaubs(bool[] newDaubs) {
        // Covers are rebuilt from scratch: every old cover is destroyed, then one new cover is
        // made for each true flag in the adopted array.
        daubs = newDaubs;

        // Remove and refill in all instantiated spot covers 
        foreach (GameObject item in instantiatedSpotsList) {
            Destroy(item);
        }

        instantiatedSpotsList.Clear();
        
        Vector3 p = new Vector3(0, 0, 0);
        Quaternion q = Quaternion.identity;

        for (int i = 0; i < 5; i++) {
            if (daubs[i]) {
                GameObject instance = Instantiate(spotCover, p, q);
                instance.transform.SetParent(textFields[i].transform, false);
                instance.SetActive(true);

                instantiatedSpotsList.Add(instance);
            }
        }
    }

    /// <summary>
    /// Clears the flash and the flag on every spot, so a later FlashSpot on the same spot plays its
    /// sound again.
    /// </summary>
    public void RemoveColumnFlashes() {
        for (int i = 0; i < 5; i++) {
            Animator spotAnimator = textFields[i].GetComponent<Animator>();
            flashingSpots[i] = false;
            spotAnimator.SetBool("isFlashing", false);
        }
    }
}
