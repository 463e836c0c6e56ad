/*
 * Runs the public lobby menu. It reads the current lobby game name from the Firebase Realtime
 * Database, then fetches the start times of that game and of five variants whose names add the
 * suffixes a to e. While the menu is open, Update counts all six timers down on screen and enables
 * each lobby button only while its timer is not negative. Joining charges 10 coins per purchased
 * card through FirebaseManager, stores the chosen game name and win pattern in PlayerPrefs, and
 * loads the gameplay scene.
 */
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;

public class PartyPlayManager : MonoBehaviour
{
    [SerializeField] Button lobby1Button;
    [SerializeField] Button lobby2Button;
    [SerializeField] Button lobby3Button;
    [SerializeField] Button lobby4Button;
    [SerializeField] Button lobby5Button;
    [SerializeField] Button lobby6Button;
    [SerializeField] GameObject gameTypePanel;

    /// <summary>
    /// Seconds left before each lobby's game starts, in button order: index 0 is the base game and
    /// indexes 1 to 5 are suffixes a to e. Until a fetch writes an entry, it counts down from 0 or
    /// from its last value, so that button shows its game as begun.
    /// </summary>
    private float[] lobbyTimes = new float[6];
    private bool isPublicMenuOpen;
    /// <summary>
    /// Base name of the current lobby game, set by FetchPublicLobbies. Each variant's path and the
    /// saved game name are built by adding a one-letter code to it.
    /// </summary>
    private string gameName;

    private FirebaseManager firebaseManager;

    private LevelManager levelManager;

    private PurchaseCardManager purchaseCardManager;

    // Start is called before the first frame update
    void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();
        if (!firebaseManager) { Debug.LogError(gameObject + " couldn't find FirebaseManager"); }

        levelManager = FindObjectOfType<LevelManager>();
        if (!levelManager) { Debug.LogError(gameObject + " couldn't find LeveleManager"); }

        purchaseCardManager = FindObjectOfType<PurchaseCardManager>();
        // This is only a warning because the reference is used only when the player cannot afford
        // to join.
        if (!purchaseCardManager) { Debug.LogWarning(gameObject + " couldn't find PurchaseCardManager"); }
    }

    // Update is called once per frame
    void Update()
    {
        // Timer must be runninng for next open game to display
        if(isPublicMenuOpen)
        {
            gameTypePanel.SetActive(true);

            // Time.deltaTime is the number of seconds since the last frame. Example: 10 seconds
            // left, minus 0.016 on each frame, drops below 0 after 625 frames.
            lobbyTimes[0] -= Time.deltaTime;
            lobbyTimes[1] -= Time.deltaTime;
            lobbyTimes[2] -= Time.deltaTime;
            lobbyTimes[3] -= Time.deltaTime;
            lobbyTimes[4] -= Time.deltaTime;
            lobbyTimes[5] -= Time.deltaTime;

            // A lobby can be joined only while its countdown is at or above 0.
            lobby1Button.interactable = lobbyTimes[0] >= 0;
            lobby2Button.interactable = lobbyTimes[1] >= 0;
            lobby3Button.interactable = lobbyTimes[2] >= 0;
            lobby4Button.interactable = lobbyTimes[3] >= 0;
            lobby5Button.interactable = lobbyTimes[4] >= 0;
            lobby6Button.interactable = lobbyTimes[5] >= 0;

            // FloorToInt shows whole seconds, so 12.7 reads as 12. This text uses the same >= 0
            // test as interactable, so the label and the button state change on the same frame.
            lobby1Button.GetComponentInChildren<Text>().text = lobbyTimes[0] >= 0 ?
                "NORMAL GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[0]) :
                "NORMAL GAME HAS BEGUN";
            lobby2Button.GetComponentInChildren<Text>().text = lobbyTimes[1] >= 0 ?
                 "CRAZY L GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[1]) :
                 "CRAZY L GAME HAS BEGUN";
            lobby3Button.GetComponentInChildren<Text>().text = lobbyTimes[2] >= 0 ?
                 "CRAZY C GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[2]) :
                 "CRAZY C GAME HAS BEGUN";
            lobby4Button.GetComponentInChildren<Text>().text = lobbyTimes[3] >= 0 ?
                 "T GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[3]) :
                 "T GAME GAME HAS BEGUN";
            lobby5Button.GetComponentInChildren<Text>().text = lobbyTimes[4] >= 0 ?
                 "PLUS SIGN GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[4]) :
                 "PLUS SIGN GAME GAME HAS BEGUN";
            lobby6Button.GetComponentInChildren<Text>().text = lobbyTimes[5] >= 0 ?
                  "BLACKOUT GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[5]) :
                  "BLACKOUT GAME GAME HAS BEGUN";
        }
        else
        {
            // Closing does not reset lobbyTimes, so reopening shows the old values until a new
            // fetch replaces them.
            gameTypePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the menu at once, then chains two reads. GetAllStartTimes runs only after the lobby
    /// name arrives, because every start-time path is built from gameName.
    /// </summary>
    public void FetchPublicLobbies()
    {
        // open public game lobby menu
        isPublicMenuOpen = true;

        // get the current open lobby code
        FirebaseDatabase.DefaultInstance
            .GetReference("multigames/currentLobbyGame")
            .GetValueAsync().ContinueWith(task => {
                // ContinueWith runs this callback when the read finishes, and not necessarily on
                // Unity's main thread. A fault is only logged, and gameName and the timers stay as
                // they were.
                if (task.IsFaulted)
                {
                    Debug.LogError("There was an error finding the next open game. Please try again later.");
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    gameName = snapshot.Value.ToString();

                    GetAllStartTimes();

                }
            });
    }

    void GetAllStartTimes()
    {
        // get the current time
        System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Whole seconds since the Unix epoch in UTC. This is taken once, before the six reads, so
        // every countdown is measured from the same moment even though the replies arrive at
        // different times.
        int current_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
        Debug.LogWarning("current_time: " + current_time);

        // grab start of next open game
        FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "/gameStartTime")
            .GetValueAsync().ContinueWith(startTimeTask => {
                // Each reply writes only its own slot in lobbyTimes, so the six reads can finish
                // in any order.
                if (startTimeTask.IsFaulted)
                {
                    Debug.LogError("There was an error finding the next open game. Please try again later.");
                }
                else if (startTimeTask.IsCompleted)
                {
                    DataSnapshot snapshot = startTimeTask.Result;
                    string gameStartTimeAsString = snapshot.Value.ToString();

                    // int.Parse expects the stored start time in whole epoch seconds. Example: a
                    // start of 1000060 minus a current time of 1000000 gives a 60-second
                    // countdown.
                    lobbyTimes[0] = int.Parse(gameStartTimeAsString) - current_time;
                }
            });

        // grab start of next open game
        FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "a" + "/gameStartTime")
            .GetValueAsync().ContinueWith(startTimeTask => {
                // Same read for suffix a, filling slot 1. The reads below repeat this for b to e
                // in slots 2 to 5.
                if (startTimeTask.IsFaulted)
                {
                    Debug.LogError("There was an error finding the next open game. Please try again later.");
                }
                else if (startTimeTask.IsCompleted)
                {
                    DataSnapshot snapshot = startTimeTask.Result;
                    string gameStartTimeAsString = snapshot.Value.ToString();

                    lobbyTimes[1] = int.Parse(gameStartTimeAsString) - current_time;
                }
            });

        // grab start of next open game
        FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "b" + "/gameStartTime")
            .GetValueAsync().ContinueWith(startTimeTask => {
                if (startTimeTask.IsFaulted)
                {
                    Debug.LogError("There was an error finding the next open game. Please try again later.");
                }
                else if (startTimeTask.IsCompleted)
                {
                    DataSnapshot snapshot = startTimeTask.Result;
                    string gameStartTimeAsString = snapshot.Value.ToString();

                    lobbyTimes[2] = int.Parse(gameStartTimeAsString) - current_time;
                }
            });

        // grab start of next open game
        FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "c" + "/gameStartTime")
            .GetValueAsync().ContinueWith(startTimeTask => {
                if (startTimeTask.IsFaulted)
                {
                    Debug.LogError("There was an error finding the next open game. Please try again later.");
                }
                else if (startTimeTask.IsCompleted)
                {
                    DataSnapshot snapshot = startTimeTask.Result;
                    string gameStartTimeAsString = snapshot.Value.ToString();

                    lobbyTimes[3] = int.Parse(gameStartTimeAsString) - current_time;
                }
            });

        // grab start of next open game
        FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "d" + "/gameStartTime")
            .GetValueAsync().ContinueWith(startTimeTask => {
                if (startTimeTask.IsFaulted)
                {
                    Debug.LogError("There was an error finding the next open game. Please try again later.");
                }
                else if (startTimeTask.IsCompleted)
                {
                    DataSnapshot snapshot = startTimeTask.Result;
                    string gameStartTimeAsString = snapshot.Value.ToString();

                    lobbyTimes[4] = int.Parse(gameStartTimeAsString) - current_time;
                }

            });
        // grab start of next open game

        FirebaseDatabase.DefaultInstance
            .GetReference("multigames/" + gameName + "e" + "/gameStartTime")
            .GetValueAsync().ContinueWith(startTimeTask => {
                if (startTimeTask.IsFaulted)
                {
                    Debug.LogError("There was an error finding the next open game. Please try again later.");
                }
                else if (startTimeTask.IsCompleted)
                {
                    DataSnapshot snapshot = startTimeTask.Result;
                    string gameStartTimeAsString = snapshot.Value.ToString();

                    lobbyTimes[5] = int.Parse(gameStartTimeAsString) - current_time;
                }

            });
    }

    public void ClosePublicLobbyMenu()
    {
        // Only clears the flag. On the next frame Update hides the panel and stops the countdowns.
        isPublicMenuOpen = false;
    }

    /// <summary>
    /// lobbyButtonCode is the suffix of the chosen lobby. "a" to "e" select their own patterns, and
    /// any other code selects the default diagonal pattern.
    /// </summary>
    public void OnJoinPublicGamePress(string lobbyButtonCode)
    {
        // The cost is 10 coins per card, read from PurchaseCardManager's static count; for
        // example, 3 cards cost 30. The play count, game name and pattern are saved only when
        // PayForLevel returns true.
        if (firebaseManager.PayForLevel(10 * PurchaseCardManager.numCardsPurchased))
        {
            firebaseManager.UpdateGamesPlayedBalance();
            // The saved name is the base name plus the code, which matches the database path of
            // the lobby the button counts down.
            PlayerPrefsManager.SetGameName(gameName + lobbyButtonCode);

            switch(lobbyButtonCode)
            {
                case "a":
                    PlayerPrefsManager.SetWinPattern((int)BingoBoardManager.WinPattern.Letter_L);
                    break;
                case "b":
                    PlayerPrefsManager.SetWinPattern((int)BingoBoardManager.WinPattern.Letter_C);
                    break;
                case "c":
                    PlayerPrefsManager.SetWinPattern((int)BingoBoardManager.WinPattern.Letter_T);
                    break;
                case "d":
                    PlayerPrefsManager.SetWinPattern((int)BingoBoardManager.WinPattern.Plus);
                    break;
                case "e":
                    PlayerPrefsManager.SetWinPattern((int)BingoBoardManager.WinPattern.Blackout);
                    break;
                default:    // normal
                    PlayerPrefsManager.SetWinPattern((int)BingoBoardManager.WinPattern.Diag5X5UpperRight);
                    break;
            }

            // Loading comes after the PlayerPrefs writes, so both values are already stored when
            // the gameplay scene loads.
            levelManager.LoadLevel("02 Gameplay");
        }
        else
        {
            Debug.LogError("Can't Afford Level");
            purchaseCardManager.DisplayCantAffordMenu();
        }
    }
}
