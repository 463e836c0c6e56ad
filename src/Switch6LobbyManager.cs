/*
 * Runs the lobby and match state for a shared multiplayer game stored in Firebase under multigames
 * plus the game name. Start resolves the player's display name, then SubscribeToOpenGame reads the
 * game's start time, starts the countdown and subscribes to playerCount, winnerName and unoCount.
 * FixedUpdate counts down; at zero, StartGame replaces the lobby canvas with the level and looks
 * up WinManager and UnoSound, which the winner and uno handlers use. The first playerCount event
 * adds this player through a transaction. ExitLobby removes the player again; both exit paths
 * detach the handlers and load the main menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Import Firebase stuff
using Firebase.Database;
using UnityEngine.SceneManagement;

public class Switch6LobbyManager : MonoBehaviour
{   
    [SerializeField] private GameObject lobbyCanvas;
    [SerializeField] private GameObject lobbyNameButton;
    [SerializeField] private GameObject levelCanvas;
    [SerializeField] private GameObject levelStatics;
    [SerializeField] private Text countDownText;
    [SerializeField] private Text lobbyNameText;
    [SerializeField] private Text playerCountText;

    private FirebaseManager firebaseManager;
    private LevelManager levelManager;
    private UnoSound unoSound;
    private WinManager winManager;

    public string playerName;
    /// <summary>
    /// Set when any winner is known; SwappableColumn reads it to ignore presses after the match.
    /// </summary>
    public bool gameEnded;

    private string playerUserId;
    private DatabaseReference mDatabaseRef;

    private bool isCountingDown;
    private int gameStartTime;
    /// <summary>
    /// Seconds left until the game starts; the default of 100 is replaced once the stored start
    /// time has been read.
    /// </summary>
    private float remainingTime = 100;
    /// <summary>
    /// These two flags ensure this player is added to playerCount at most once and removed at most
    /// once.
    /// </summary>
    private bool hasIncrementedPlayerCount;
    private bool hasDecrementedPlayerCount;
    private int playerCount;
    private bool playerCountChanged;
    private int unoCount;
    private string gameName;
    private bool isThisPlayerWinner;

    // This is a hack because we do not subscribe uno count until after we've finarmed the uno count as 0
    private bool hasSubscribedToUnoSound;
    
    // Start is called before the first frame update
    void Start()
    {   
        hasIncrementedPlayerCount = false;

        mDatabaseRef = FirebaseDatabase.DefaultInstance.RootReference;

        firebaseManager = (FirebaseManager) FindObjectOfType(typeof(FirebaseManager));
        if (!firebaseManager) {
            Debug.LogError(gameObject + " couldn't find FirebaseManager");
        } else {
            // When the account has no display name, the FacebookManager first and last name are
            // tried, then "Guest " plus the user id, and the result is saved back as the display
            // name.
            playerUserId = firebaseManager.GetUserId();
            playerName = firebaseManager.GetDisplayName();

            // Make the guest users pretty
            if (playerName == null || playerName == "")
            {
                if (FacebookManager.Instance != null)
                {
                    playerName = FacebookManager.Instance.FirstName + " " + FacebookManager.Instance.LastName;
                }

                // Two empty name parts join into a single space, which the Trim check catches and
                // replaces with the guest name.
                if (playerName == null || playerName.Trim().Length == 0)
                {
                    playerName = "Guest " + playerUserId;
                }

                firebaseManager.UpdateDisplayName(playerName);
            }
        }

        levelManager = (LevelManager) FindObjectOfType(typeof(LevelManager));
        if (!levelManager) {
            Debug.LogError(gameObject + " couldn't find LeveleManager");
        }
        
        // Every database path below is built from this name, so it must already be in player prefs
        // when the lobby starts.
        gameName = PlayerPrefsManager.GetGameName();

        SubscribeToOpenGame();
    }

    void FixedUpdate()
    {
        if (!isCountingDown) {
            return;
        }

        // Update UI
        remainingTime -= Time.deltaTime;
        // Time.deltaTime inside FixedUpdate returns the fixed step, so the time drops by one
        // physics step per call; FloorToInt then shows 9 when 9.7 seconds are left.
        countDownText.text = "Game begins in " + Mathf.FloorToInt(remainingTime);
        playerCountText.text = playerCount + " players";
        lobbyNameText.text = gameName;

        // Go to next stage
        if (remainingTime <= 0) {
            // StartGame runs only once, because counting stops right after this call.
            StartGame();
            isCountingDown = false;
        }
    }
    
    private void SubscribeToOpenGame()
    {
        // Fetch the current game's remaining time
        FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "/gameStartTime")
            .GetValueAsync().ContinueWith(startTimeTask => {
                if (startTimeTask.IsFaulted) {
                    countDownText.text = "There was an error finding the next open game. Please try again later.";
                }
                else if (startTimeTask.IsCompleted) {
                    // Get the game's startTime from the database
                    String startTimeString = startTimeTask.Result.Value.ToString();
                    // The stored start time is in Unix seconds. For example, a start time of 1000
                    // read when the clock shows 940 leaves 60 seconds of countdown.
                    gameStartTime = int.Parse(startTimeString);

                    // Find out when it is now and convert that to seconds
                    DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    // Seconds since the Unix epoch, read from this device's UTC clock.
                    int currentServerUnixTimestamp = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
                
                    Debug.LogWarning("current_time: " + currentServerUnixTimestamp);

                    remainingTime = gameStartTime - currentServerUnixTimestamp;

                    // Count down to when the level will begin
                    isCountingDown = true;

                    // Subscribe to playerCount
                    SubscribeToPlayerCountFromDB();
                    // Subscribe to the winnerName
                    FetchWinnerNameFromDB();
                    // Subscribe to the unoCount
                    FetchUnoCountFromDB();
                }
                return;
            });
    }

    private void FetchWinnerNameFromDB() {
        DatabaseReference winnerNameCall = FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "/winnerName");
        // A Firebase ValueChanged handler fires once with the current value and then again on each
        // change.
        winnerNameCall.ValueChanged += HandleWinnerNameValueChanged;
    }

    void HandleWinnerNameValueChanged(object sender, ValueChangedEventArgs args) {
        if (args.DatabaseError != null) {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }

        // If this person won, don't update their screen this time
        if (isThisPlayerWinner) {
            // This player's own write to winnerName fires this handler too; here the handler only
            // marks the game over, so the winner never sees the lose screen.
            gameEnded = true;
            return;
        }

        // No winnerName has been added yet, do nothing
        if (args.Snapshot.Value.ToString().Length == 0) {      
            return;
        }
        else {
            // Any non-empty name ends the match for this player, which also blocks further column
            // presses, and shows the lose screen with that name.
            gameEnded = true;
            Debug.LogError("The name of the winner changed to " + args.Snapshot.Value);
            winManager.DisplayMultiplayerLoseScreen(args.Snapshot.Value.ToString());
        }
    }

    private void FetchUnoCountFromDB() {
        DatabaseReference unoCountCall = FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "/unoCount");
        unoCountCall.ValueChanged += HandleUnoCountValueChanged;
    }

    void HandleUnoCountValueChanged(object sender, ValueChangedEventArgs args) {
        if (args.DatabaseError != null) {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }

        // The first event carries the existing count and is only recorded; later events play the
        // uno sound. The stored count is also what MarkPlayerUno adds one to.
        unoCount = int.Parse(args.Snapshot.Value.ToString());

        // If you haven't subscribed, toggle thi
        if (!hasSubscribedToUnoSound) {
            hasSubscribedToUnoSound = true;
        }
        else {
            Debug.LogWarning("The value of uno changed to " + args.Snapshot.Value);
            unoSound.PlayUnoSound();
        }
    }

    private void SubscribeToPlayerCountFromDB()
    {
        string dbDataLocation = "multigames/" + gameName + "/playerCount";
        DatabaseReference playerCountCall = FirebaseDatabase.DefaultInstance
            .GetReference(dbDataLocation);
        playerCountCall.ValueChanged += HandlePlayerCountValueChanged;
    }
    
    void HandlePlayerCountValueChanged(object sender, ValueChangedEventArgs args)
    {
        if (args.DatabaseError != null) {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }
        
        // The first event triggers this player's own increment; that write fires a later event,
        // which, like any other change, only refreshes the count shown in the lobby.
        playerCount = int.Parse(args.Snapshot.Value.ToString());

        if (!hasIncrementedPlayerCount) {
            hasIncrementedPlayerCount = true;

            // Now that you have the playerCount, add this player to it
            ChangePlayerCount(true);
        }
        else {
            Debug.LogWarning("The value of the playerCount changed to " + playerCount);
        }   
    }

    /// <summary>
    /// A transaction reads and rewrites the server value, so joins and leaves from different
    /// players are applied one after another. For example, a stored 5 becomes 6 on a join and 4 on
    /// a leave. Removal is guarded here; adding relies on the caller's flag.
    /// </summary>
    void ChangePlayerCount(bool addPlayer) {
        string dbDataLocation = "multigames/" + gameName + "/playerCount";

        if (!addPlayer && !hasDecrementedPlayerCount) {
            hasDecrementedPlayerCount = true;

            FirebaseDatabase.DefaultInstance
                .GetReference(dbDataLocation)
                .RunTransaction(mutableData => {
                    // The current node value is parsed as an int, so the node must already hold a
                    // number.
                    int playerCount = int.Parse(mutableData.Value.ToString());
                    
                    // Change playerCount locally
                    playerCount -= 1;

                    // Set value and report transaction success
                    mutableData.Value = playerCount;             
                    return TransactionResult.Success(mutableData);
                });
        }
        // Increment playerCount on server
        else if (addPlayer) {
            FirebaseDatabase.DefaultInstance
                .GetReference(dbDataLocation)
                .RunTransaction(mutableData => {
                    int playerCount = int.Parse(mutableData.Value.ToString());
                    
                    // Change playerCount locally
                    playerCount += 1;

                    // Set value and report transaction success
                    mutableData.Value = playerCount;             
                    return TransactionResult.Success(mutableData);
                });
        }
    }

    /// <summary>
    /// Example: basePrice 10 with 7 players gives a pot of 70, and 70 / 20 is 3 in integer
    /// division, so the payout is 67. A pot under 20 has its cut raised to 1, so a pot of 15 pays
    /// 14.
    /// </summary>
    int CalculatePayout(int basePrice) {
        // Calculate how many multiples of 20 players are in the lobby
        int numHouses = (int) Mathf.Floor((basePrice * playerCount) / 20);
		
		// Set small payouts to $1 for amusement purposes
        numHouses = (numHouses > 0) ? numHouses : 1;
		
        // Calculate the net income based on the basePrice of the card being multiplied, minus the house cut
        int netPayout = (basePrice * playerCount) - numHouses;

        // If the person won, add something to their net worth
        return netPayout;
    }

    /// <summary>
    /// WinManager and UnoSound are looked up only here, after the level objects are switched on,
    /// because FindObjectOfType finds only active objects.
    /// </summary>
    private void StartGame() {
        levelCanvas.SetActive(true);
        levelStatics.SetActive(true);
        lobbyCanvas.SetActive(false);

        winManager = (WinManager) FindObjectOfType(typeof(WinManager));
        if (!winManager) {
            Debug.LogError(gameObject + " couldn't find WinManager");
        }

        unoSound = (UnoSound) FindObjectOfType(typeof(UnoSound));
        if (!unoSound) {
            Debug.LogError(gameObject + " couldn't find UnoSound");
        }
    }

    public void SetThisPlayerAsWinner() {
        // The flag is set before winnerName is written, so the change event caused by this write
        // counts as this player's own win.
        isThisPlayerWinner = true;
        Debug.LogWarning("Winner's playerName: " + playerName);
        mDatabaseRef.Child("multigames").Child(gameName).Child("winnerName").SetValueAsync(playerName);
    }

    public void OnLobbyNameButtonPress() {
        // Raises only the alpha of the button color to 1, keeping its RGB, and gives the lobby
        // name text that same color.
        Image lobbyNameButtonImage = lobbyNameButton.GetComponent<Image>();

        Color buttonAColor = lobbyNameButtonImage.color;
        buttonAColor.a = 1.0f;

        lobbyNameButtonImage.color = buttonAColor;
        lobbyNameText.color = buttonAColor;
    }

    public void MarkPlayerUno() {
        // Writes one more than the last count this client received; the resulting change plays the
        // uno sound for every subscribed player.
        mDatabaseRef.Child("multigames").Child(gameName).Child("unoCount").SetValueAsync(unoCount + 1);
    }

    public int GetPlayerCount() {
        return playerCount;
    }

    /// <summary>
    /// Unlike ExitGame, leaving from the lobby also decrements playerCount. The handlers are then
    /// removed through new references to the same paths before the main menu loads.
    /// </summary>
    public void ExitLobby()
    {
        // Deincrement player count here
        ChangePlayerCount(false);

        // Remove the Uno and Winner listeners
        DatabaseReference winnerNameCall = FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "/winnerName");
        winnerNameCall.ValueChanged -= HandleWinnerNameValueChanged;

        DatabaseReference unoCountCall = FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "/unoCount");
        unoCountCall.ValueChanged -= HandleUnoCountValueChanged;

        // Remove this playerCount
        string dbDataLocation = "multigames/" + gameName + "/playerCount";
        DatabaseReference playerCountRef = FirebaseDatabase.DefaultInstance
            .GetReference(dbDataLocation);
        playerCountRef.ValueChanged -= HandlePlayerCountValueChanged;

        // And load level
        levelManager.LoadLevel("01 Main Menu");
    }

    /// <summary>
    /// Leaves after the match starts: the listeners are detached, but playerCount is left
    /// unchanged.
    /// </summary>
    public void ExitGame() {
        // Remove the Uno and Winner listeners
        DatabaseReference winnerNameCall = FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "/winnerName");
        winnerNameCall.ValueChanged -= HandleWinnerNameValueChanged;

        DatabaseReference unoCountCall = FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "/unoCount");
        unoCountCall.ValueChanged -= HandleUnoCountValueChanged;

        // Remove this playerCount
        string dbDataLocation = "multigames/" + gameName + "/playerCount";
        DatabaseReference playerCountRef = FirebaseDatabase.DefaultInstance
            .GetReference(dbDataLocation);
        playerCountRef.ValueChanged -= HandlePlayerCountValueChanged;
    
        // And load level
        levelManager.LoadLevel("01 Main Menu");
    }
}
