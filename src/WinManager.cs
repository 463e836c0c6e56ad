/*
 * Decides, after each change to a card's daubs, whether the local player has completed the active
 * bingo pattern or is one cell short of it, and then drives the win and lose screens that follow.
 * CheckForWinsAndUnos is the entry point: it picks pattern checkers by winPatternInt, and each
 * checker reads daubs[column, row] on a 5×5 grid. A full match goes to ProcessWinCondition and a
 * single missing cell goes to ProcessUno. The win is handled only once, guarded by gameEnded; it
 * pays out coins and experience through FirebaseManager and shows the win screen. A loss arrives
 * through DisplayMultiplayerLoseScreen, which stores the winner's name for Update to turn into the
 * lose screen on the next frame. The Done buttons then lead to a level-up scene, a rewarded ad
 * once at least three games are counted and ads are not removed, or an exit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

// @Description: This class handles all the logic regarding
//               checking if a player has won after each ball is drawn.
public class WinManager : MonoBehaviour
{
	/// <summary>
	/// Starts true and nothing in this class changes it, so Start reads the stored win pattern and
	/// looks up the lobby manager; were it false, winPatternInt would stay 0.
	/// </summary>
	private bool isMultiplayerGame = true;
	/// <summary>
	/// Set once a win or a loss has been handled. ProcessWinCondition and Update both test it, so
	/// the payout and the lose screen each run at most once, and a later loss notice cannot cover
	/// an earlier win.
	/// </summary>
	private bool gameEnded;
	/// <summary>
	/// Null until DisplayMultiplayerLoseScreen stores the other player's name; Update polls for a
	/// non-null value to show the lose screen.
	/// </summary>
	private string gameWinnersName;
	/// <summary>
	/// Both this balance and expRequiredBalance are read once in Start; OnWinScreenDoneButtonPress
	/// adds newExperienceGained to this balance and compares the sum with the required amount to
	/// decide on the level-up scene.
	/// </summary>
	private int experienceBalance;
	private int expRequiredBalance;
	/// <summary>
	/// Experience earned in this game, summed by AddExperience. It is shown on whichever end screen
	/// appears and sent to FirebaseManager on both a win and a loss.
	/// </summary>
	private int newExperienceGained;
	/// <summary>
	/// Game count persisted through PlayerPrefsManager. It is raised by one on each win handled
	/// here and reset to 0 when the ad gate on a Done button fires at three or more.
	/// </summary>
	private int gamesPlayedBetweenAds;
	/// <summary>
	/// Selects both the pattern checkers in CheckForWinsAndUnos and the entry of
	/// winPatternAnimations activated in Start, so the two must use the same numbering.
	/// </summary>
	private int winPatternInt;

	/// <summary>
	/// Found by type in Start. switch6LobbyManager is only looked up when isMultiplayerGame is
	/// true, and ProcessUno and the win-screen exit treat its presence as the sign of a multiplayer
	/// game.
	/// </summary>
	private BallManager ballManager;
	private Switch6LobbyManager switch6LobbyManager;
	private LevelManager levelManager;
	private FirebaseManager firebaseManager;
    private CardManager cardManager;
    
    /// <summary>
    /// Activated by ProcessMultiplayerWin. When Done is pressed, its Animator receives the
    /// isWinScreenDone flag, so the object needs an Animator component.
    /// </summary>
    [SerializeField]
    private GameObject winScreen;

    /// <summary>
    /// Set by ProcessMultiplayerWin to the coins paid after any cut, while experienceEarnedText
    /// shows newExperienceGained.
    /// </summary>
    [SerializeField]
    private Text totalWinAmountText;

    [SerializeField]
    private Text experienceEarnedText;

    /// <summary>
    /// One animation object per pattern value; Start activates only the entry at winPatternInt, so
    /// the array needs an element at every pattern index that can be stored.
    /// </summary>
    [SerializeField]
    private GameObject[] winPatternAnimations;

    /// <summary>
    /// Shown by Update rather than by DisplayMultiplayerLoseScreen; its Animator takes the
    /// isLoseScreenDone flag.
    /// </summary>
    [SerializeField]
    private GameObject loseScreen;

    /// <summary>
    /// Filled in by Update from gameWinnersName, together with loserExperienceEarnedText.
    /// </summary>
    [SerializeField]
    private Text winnerNameText;

    [SerializeField]
    private Text loserExperienceEarnedText;

	// @Description: Entry point for thie class.
    private void Start()
    {
		#region Scene Object Initializations
		// Each lookup only logs when its object is missing and Start carries on, so a missing
		// manager fails later, at the point where it is used, rather than here.
		firebaseManager = FindObjectOfType<FirebaseManager>();
		if (!firebaseManager)
		{
			Debug.LogError(gameObject + " couldn't find FirebaseManager");
		}
		else
		{
			// The balances are read once. Later experience updates sent to FirebaseManager are not
			// read back, which is why the level-up test adds newExperienceGained on top.
			experienceBalance = firebaseManager.GetExperienceBalance();
			expRequiredBalance = firebaseManager.GetExpRequiredBalance();
		}

		ballManager = FindObjectOfType<BallManager>();
		if(!ballManager)
		{
			Debug.LogError(gameObject + " couldn't find BallManager");
		}

		levelManager = FindObjectOfType<LevelManager>();
		if (!levelManager)
        {
            Debug.LogError(gameObject + " couldn't find LeveleManager");
        }

        cardManager = FindObjectOfType<CardManager>();
        if (!cardManager)
        {
            Debug.LogError(gameObject + " couldn't find CardManager");
        }

		if (isMultiplayerGame)
		{
			// Read before the animation lookup at the end of Start, which uses it as an array
			// index.
			winPatternInt = PlayerPrefsManager.GetWinPattern();
			switch6LobbyManager = FindObjectOfType<Switch6LobbyManager>();
			if (!switch6LobbyManager)
			{
				Debug.LogError(gameObject + " couldn't find Switch6LobbyManager");
			}
		}
		#endregion
		// Restores the counter that persists between games; the ad gate on both Done buttons uses
		// it.
		gamesPlayedBetweenAds = PlayerPrefsManager.GetGamesPlayed();
        // Throws if winPatternInt falls outside the array, before any game logic has run.
        winPatternAnimations[winPatternInt].SetActive(true);
    }

	// @Description: Every frame, check if the game has now ended. Lets all affected objects know.
    private void Update()
    {
		// Polled every frame because DisplayMultiplayerLoseScreen only records the name. The
		// gameEnded test makes this block run once, and keeps it from running after this player
		// has already won.
		if (gameWinnersName != null && !gameEnded) // If someone else won this game, knows of it here.
		{
			// Stops the ball draw first, then sets gameEnded so the next frame skips this block,
			// then fills and shows the lose screen with the experience counted so far.
			ballManager.EndGame();
			gameEnded = true;
			winnerNameText.text = "Winner is: " + gameWinnersName;
			loserExperienceEarnedText.text = "Experience gained: " + newExperienceGained;
			loseScreen.SetActive(true);
		}
    }

	// @Description: Checks for various Vertical Win Conditions on the Card.
    private void CheckForVerticalWin(int cardIndex, bool[,] daubs)
    {
		// uno receives the single missing cell as {column, row} and is handed to ProcessUno.
		// unoList collects the missing cells of the current column as "column,row" strings, which
		// are parsed back into uno.
		int[] uno = new int[2];
		List<string> unoList = new List<string>();
        bool foundWin = false;

        // A complete column is only acted on at the start of the next pass or after the loop, so
        // once one is found the remaining columns are not scanned for near misses. Example:
        // columns 0 and 1 each miss one cell and column 2 is full. That gives two ProcessUno
        // calls, and then the pass for column 3 calls ProcessWinCondition and breaks.
        for (int colCounter = 0; colCounter < 5; colCounter++) // Don't check "call" Axis.
        {
			unoList.Clear();
			if (foundWin)
            {
                ProcessWinCondition();
                break;
            }
            // Assumed complete until a missing cell in this column clears it.
            foundWin = true;
            for (int rowCounter = 0; rowCounter < 5; rowCounter++)
            {
                // Example: in column 2 only row 3 is undaubed, so unoList holds "2,3" and foundWin
                // ends false.
                if (daubs[colCounter, rowCounter] == false)
				{
					unoList.Add(colCounter + "," + rowCounter);
					foundWin = false;
                }
            }

			// Exactly one missing cell is a near miss; two or more send nothing, and zero means
			// the column is complete. The loop runs once, parsing "2,3" into uno = {2, 3}.
			if (unoList.Count == 1)
			{
				foreach (string numberPairString in unoList)
				{
					string[] numberPair = numberPairString.Split(',');
					uno[0] = Int32.Parse(numberPair[0]);
					uno[1] = Int32.Parse(numberPair[1]);
				}
				ProcessUno(uno, cardIndex);
			}
		}

        // Covers a complete column 4, which has no following pass to report it.
        if (foundWin)
        {
            ProcessWinCondition();
        }
    }

	// @Description: Checks for various Horizontal Win Conditions on the Card.
	private void CheckForHorizontalWin(int cardIndex, bool[,] daubs)
    {
		// Same scheme as CheckForVerticalWin with the loops swapped, so each pass scans one row
		// across all five columns and uno still holds {column, row}.
		int[] uno = new int[2];
		List<string> unoList = new List<string>();
		bool foundWin = false;

        for (int rowCounter = 0; rowCounter < 5; rowCounter++) // Don't check "call" Axis.
        {
			unoList.Clear();
			// A complete row is reported at the start of the following pass, which then stops, so
			// later rows are not checked for near misses.
			if (foundWin)
            {
                ProcessWinCondition();
                break;
            }
            foundWin = true;
            for (int colCounter = 0; colCounter < 5; colCounter++)
            {
                if (daubs[colCounter, rowCounter] == false)
                {
					unoList.Add(colCounter + "," + rowCounter);
					foundWin = false;
                }
            }

			// Example: if row 1 misses only column 4, the list holds "4,1" and uno = {4, 1}.
			if (unoList.Count == 1)
			{
				foreach (string numberPairString in unoList)
				{
					string[] numberPair = numberPairString.Split(',');
					uno[0] = Int32.Parse(numberPair[0]);
					uno[1] = Int32.Parse(numberPair[1]);
				}
				ProcessUno(uno, cardIndex);
			}
		}

		// Reports a complete row 4, the last pass.
		if (foundWin)
        {
            ProcessWinCondition();
        }
    }

	// @Description: Checks for various Diagonal Win Conditions on the Card.
	private void CheckForDiagonalWin(int cardIndex, bool[,] daubs)
    {
		// Unlike the line checks, foundWin starts true because the loop below tests one fixed
		// line, the cells (i, i) for i from 0 to 4, and any gap clears it.
		int[] uno = new int[2];
		List<string> unoList = new List<string>();
		bool foundWin = true;

		for (int colAndRowCounter = 0; colAndRowCounter < 5; colAndRowCounter++) // left-to-right top-down diagonal line
        {
            if (daubs[colAndRowCounter, colAndRowCounter] == false)
			{
				unoList.Add(colAndRowCounter + "," + colAndRowCounter);
				foundWin = false;
            }
        }

		// One gap on that diagonal is a near miss; for example, only (3, 3) missing gives uno =
		// {3, 3}.
		if (unoList.Count == 1)
		{
			foreach (string numberPairString in unoList)
			{
				string[] numberPair = numberPairString.Split(',');
				uno[0] = Int32.Parse(numberPair[0]);
				uno[1] = Int32.Parse(numberPair[1]);
			}
			ProcessUno(uno, cardIndex);
		}

		unoList.Clear();
		// A complete first diagonal wins and returns, so the other diagonal is not examined in
		// that call.
		if (foundWin)
        {
            ProcessWinCondition();
            return;
        } else if (daubs[0, 4] && daubs[1, 3] && daubs[3, 1] && !daubs[4, 0])
		{
			// The other diagonal runs from (0, 4) to (4, 0). Each near-miss branch tests only its
			// four off-centre cells, with exactly one of them false, and at most one branch of
			// this chain runs.
			uno[0] = 4;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
        }
        else if (daubs[0, 4] && daubs[1, 3] && !daubs[3, 1] && daubs[4, 0])
		{
			uno[0] = 3;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
        }
        else if (daubs[0, 4] && !daubs[1, 3] && daubs[3, 1] && daubs[4, 0])
		{
			uno[0] = 1;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
        }
        else if (!daubs[0, 4] && daubs[1, 3] && daubs[3, 1] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
        }
        else if (daubs[0, 4] && daubs[1, 3] && daubs[2, 2] && daubs[3, 1] && daubs[4, 0]) // right-to-left bottom-up diagonal line
        {
            // Reached only when none of the single-gap branches matched. This branch also needs
            // the centre cell (2, 2), which both diagonals share.
            ProcessWinCondition();
		}
    }

	// @Description: Checks for various T-Shaped Win Conditions on the Card.
	private void CheckForTWin(int cardIndex, bool[,] daubs)
    {
		// The T pattern is all of row 0 plus cells (2, 1), (2, 3) and (2, 4) in column 2; the
		// centre (2, 2) appears in none of the conditions. The first branch is the full match.
		// Each later branch has exactly one of the eight cells false and flashes that cell, so two
		// or more gaps produce nothing.
		int[] uno = new int[2];
		if (daubs[0, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4]) // top row + 3 bottom cells on the middle column
        {
            ProcessWinCondition();
			return;
		} else if (!daubs[0, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			// Example: only (0, 0) is undaubed, so the flashed cell is column 0 of row 0.
			uno[0] = 0;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 0] && !daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 1;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 0] && daubs[1, 0] && !daubs[2, 0] && daubs[3, 0] && daubs[4, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 2;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 0] && daubs[1, 0] && daubs[2, 0] && !daubs[3, 0] && daubs[4, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 3;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && !daubs[4, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 4;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0] && !daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 2;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0] && daubs[2, 1] && !daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 2;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0] && daubs[2, 1] && daubs[2, 3] && !daubs[2, 4])
		{
			uno[0] = 2;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
		}
    }

	/// <summary>
	/// Crazy L with the long side on column 0 and the foot on row 4: nine cells, column 0 rows 0 to
	/// 4 plus row 4 columns 1 to 4. The branches run in order: the full match first, then one
	/// branch per cell in which only that cell is false.
	/// </summary>
	private void CheckForCrazyLWin1(int cardIndex, bool[,] daubs)
	{
		int[] uno = new int[2];
		if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4])
		{
			ProcessWinCondition();
			return;
		} else if (!daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4])
		{
			// (0, 0) is the only gap, so that corner is flashed.
			uno[0] = 0;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && !daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4])
		{
			uno[0] = 0;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && !daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4])
		{
			uno[0] = 0;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && !daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4])
		{
			uno[0] = 0;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && !daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4])
		{
			uno[0] = 0;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && !daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4])
		{
			// From here the gaps lie on row 4; for example, (1, 4) missing while the other eight
			// cells are daubed.
			uno[0] = 1;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && !daubs[2, 4] && daubs[3, 4] && daubs[4, 4])
		{
			uno[0] = 2;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && !daubs[3, 4] && daubs[4, 4])
		{
			uno[0] = 3;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && !daubs[4, 4])
		{
			uno[0] = 4;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
		}
	}

	/// <summary>
	/// Mirror of CheckForCrazyLWin1, using column 4 plus row 4, which share the corner (4, 4). All
	/// four Crazy L checks run on every call, so one daub state can report near misses from more
	/// than one orientation.
	/// </summary>
	private void CheckForCrazyLWin2(int cardIndex, bool[,] daubs)
	{
		int[] uno = new int[2];
		if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[0, 4])
		{
			ProcessWinCondition();
			return;
		}
		else if (!daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[0, 4])
		{
			// uno is {column, row} as everywhere in this class; here that is column 4, row 0.
			uno[0] = 4;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && !daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[0, 4])
		{
			uno[0] = 4;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && !daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[0, 4])
		{
			uno[0] = 4;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && !daubs[4, 3] && daubs[4, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[0, 4])
		{
			uno[0] = 4;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && !daubs[4, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[0, 4])
		{
			uno[0] = 4;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && !daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[0, 4])
		{
			// Row-4 gaps are tested at columns 1, 2, 3 and then 0; (4, 4) was already covered with
			// column 4.
			uno[0] = 1;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 4] && !daubs[2, 4] && daubs[3, 4] && daubs[0, 4])
		{
			uno[0] = 2;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 4] && daubs[2, 4] && !daubs[3, 4] && daubs[0, 4])
		{
			uno[0] = 3;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && !daubs[0, 4])
		{
			uno[0] = 0;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
		}
	}

	/// <summary>
	/// Column 0 plus row 0, meeting at the corner (0, 0).
	/// </summary>
	private void CheckForCrazyLWin3(int cardIndex, bool[,] daubs)
	{
		int[] uno = new int[2];
		if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			ProcessWinCondition();
			return;
		}
		else if (!daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && !daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && !daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && !daubs[0, 3] && daubs[0, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && !daubs[0, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && !daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			// Row-0 gaps skip column 0, which was covered by the column test above.
			uno[0] = 1;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 0] && !daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 2;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 0] && daubs[2, 0] && !daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 3;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && !daubs[4, 0])
		{
			uno[0] = 4;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
		}
	}

	/// <summary>
	/// Column 4 plus row 0, meeting at (4, 0); the last branch covers the far corner (0, 0) of row
	/// 0.
	/// </summary>
	private void CheckForCrazyLWin4(int cardIndex, bool[,] daubs)
	{
		int[] uno = new int[2];
		if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			ProcessWinCondition();
			return;
		}
		else if (!daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 4;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && !daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 4;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && !daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 4;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && !daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 4;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && !daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 4;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && !daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 1;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && !daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 2;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && !daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 3;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && !daubs[0, 0])
		{
			uno[0] = 0;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
		}
	}

	/// <summary>
	/// Crazy C opening toward row 0: column 0, row 4 and column 4, thirteen cells in all. As with
	/// the other pattern checks, the first branch is the full match and each later branch has
	/// exactly one of the thirteen cells false.
	/// </summary>
	private void CheckForCrazyCWin1(int cardIndex, bool[,] daubs)
	{
		int[] uno = new int[2];
		if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			// The four C checks run in sequence, so a daub state can complete more than one; the
			// gameEnded guard in ProcessWinCondition lets only the first count.
			ProcessWinCondition();
			return;
		}
		else if (!daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 0;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && !daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 0;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && !daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 0;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && !daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 0;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && !daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 0;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && !daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 1;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && !daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 2;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && !daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 3;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && !daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 4;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && !daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			// Column 4 is tested from row 0 to row 3 here, since (4, 4) was covered with row 4.
			uno[0] = 4;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && !daubs[4, 1] && daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 4;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && !daubs[4, 2] && daubs[4, 3])
		{
			uno[0] = 4;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 0] && daubs[4, 1] && daubs[4, 2] && !daubs[4, 3])
		{
			uno[0] = 4;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
	}

	/// <summary>
	/// Opening toward column 4: column 0 plus rows 0 and 4.
	/// </summary>
	private void CheckForCrazyCWin2(int cardIndex, bool[,] daubs)
	{
		int[] uno = new int[2];
		if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			ProcessWinCondition();
			return;
		}
		else if (!daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && !daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && !daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && !daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && !daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && !daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 1;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && !daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 2;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && !daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 3;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && !daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 4;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && !daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			// Row-0 gaps begin at column 1 because (0, 0) belongs to the column-0 test.
			uno[0] = 1;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && !daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 2;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && !daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 3;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && !daubs[4, 0])
		{
			uno[0] = 4;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
		}
	}

	/// <summary>
	/// Opening toward row 4: columns 0 and 4 plus row 0, with (4, 0) placed in the row-0 group of
	/// cells.
	/// </summary>
	private void CheckForCrazyCWin3(int cardIndex, bool[,] daubs)
	{
		int[] uno = new int[2];
		if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			ProcessWinCondition();
			return;
		}
		else if (!daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && !daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && !daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && !daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && !daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 0;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && !daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			// Column-4 gaps cover rows 1 to 4; a gap at (4, 0) is handled by the last branch
			// together with the row-0 cells.
			uno[0] = 4;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && !daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 4;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && !daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 4;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && !daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 4;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && !daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 1;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && !daubs[2, 0] && daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 2;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && !daubs[3, 0] && daubs[4, 0])
		{
			uno[0] = 3;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[0, 1] && daubs[0, 2] && daubs[0, 3] && daubs[0, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 4] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && !daubs[4, 0])
		{
			uno[0] = 4;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
		}
	}

	/// <summary>
	/// Opening toward column 0: rows 0 and 4 plus column 4.
	/// </summary>
	private void CheckForCrazyCWin4(int cardIndex, bool[,] daubs)
	{
		int[] uno = new int[2];
		if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			ProcessWinCondition();
			return;
		}
		else if (!daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 0;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && !daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 1;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && !daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 2;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && !daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 3;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && !daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 4;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && !daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 4;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && !daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 4;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && !daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 4;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && !daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 4;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && !daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 1;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && !daubs[2, 0] && daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 2;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && !daubs[3, 0] && daubs[0, 0])
		{
			uno[0] = 3;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 4] && daubs[1, 4] && daubs[2, 4] && daubs[3, 4] && daubs[4, 4] && daubs[4, 1] && daubs[4, 2] && daubs[4, 3] && daubs[4, 0] && daubs[1, 0] && daubs[2, 0] && daubs[3, 0] && !daubs[0, 0])
		{
			// A lone gap at (0, 0), the open end of row 0.
			uno[0] = 0;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
		}
	}

	/// <summary>
	/// Needs all twenty-five cells daubed; it has no near-miss report and takes no card index. The
	/// inner break leaves the row loop at the first gap and the test after it leaves the column
	/// loop, so the scan stops there.
	/// </summary>
	private void CheckForBlackoutWin(bool[,] daubs)
	{
		bool foundWin = true;
		for (int colCounter = 0; colCounter < 5; colCounter++)
		{
			for (int rowCounter = 0; rowCounter < 5; rowCounter++)
            {
                if (!daubs[colCounter, rowCounter])
                {
					foundWin = false;
					break;
                }
            }
			if (!foundWin)
				break;
		}

		// foundWin is still true here only when no cell was missing.
		if (foundWin)
		{
			ProcessWinCondition();
		}
	}

	/// <summary>
	/// Both diagonals without the centre (2, 2), eight cells in all. A full match wins and a single
	/// missing cell is flashed.
	/// </summary>
	private void CheckForXWin(int cardIndex, bool[,] daubs)
    {
		int[] uno = new int[2];
		if (daubs[0, 0] && daubs[1, 1] && daubs[3, 3] && daubs[4, 4] && daubs[4, 0] && daubs[3, 1] && daubs[1, 3] && daubs[0, 4])
		{
			ProcessWinCondition();
			return;
		}
		else if (!daubs[0, 0] && daubs[1, 1] && daubs[3, 3] && daubs[4, 4] && daubs[4, 0] && daubs[3, 1] && daubs[1, 3] && daubs[0, 4])
		{
			uno[0] = 0;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && !daubs[1, 1] && daubs[3, 3] && daubs[4, 4] && daubs[4, 0] && daubs[3, 1] && daubs[1, 3] && daubs[0, 4])
		{
			uno[0] = 1;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[1, 1] && !daubs[3, 3] && daubs[4, 4] && daubs[4, 0] && daubs[3, 1] && daubs[1, 3] && daubs[0, 4])
		{
			uno[0] = 3;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[1, 1] && daubs[3, 3] && !daubs[4, 4] && daubs[4, 0] && daubs[3, 1] && daubs[1, 3] && daubs[0, 4])
		{
			uno[0] = 4;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[1, 1] && daubs[3, 3] && daubs[4, 4] && !daubs[4, 0] && daubs[3, 1] && daubs[1, 3] && daubs[0, 4])
		{
			uno[0] = 4;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[1, 1] && daubs[3, 3] && daubs[4, 4] && daubs[4, 0] && !daubs[3, 1] && daubs[1, 3] && daubs[0, 4])
		{
			uno[0] = 3;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[1, 1] && daubs[3, 3] && daubs[4, 4] && daubs[4, 0] && daubs[3, 1] && !daubs[1, 3] && daubs[0, 4])
		{
			uno[0] = 1;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
		else if (daubs[0, 0] && daubs[1, 1] && daubs[3, 3] && daubs[4, 4] && daubs[4, 0] && daubs[3, 1] && daubs[1, 3] && !daubs[0, 4])
		{
			uno[0] = 0;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
		}
	}

	/// <summary>
	/// Row 2 and column 2 without their shared centre (2, 2), eight cells checked in the same
	/// order: full match first, then each single gap.
	/// </summary>
	private void CheckForPlusWin(int cardIndex, bool[,] daubs)
    {
		int[] uno = new int[2];
		if (daubs[0, 2] && daubs[1, 2] && daubs[3, 2] && daubs[4, 2] && daubs[2, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			ProcessWinCondition();
			return;
		} else if (!daubs[0, 2] && daubs[1, 2] && daubs[3, 2] && daubs[4, 2] && daubs[2, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			// Only the left end of row 2 is missing, so uno = {0, 2}.
			uno[0] = 0;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 2] && !daubs[1, 2] && daubs[3, 2] && daubs[4, 2] && daubs[2, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 1;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 2] && daubs[1, 2] && !daubs[3, 2] && daubs[4, 2] && daubs[2, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 3;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 2] && daubs[1, 2] && daubs[3, 2] && !daubs[4, 2] && daubs[2, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 4;
			uno[1] = 2;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 2] && daubs[1, 2] && daubs[3, 2] && daubs[4, 2] && !daubs[2, 0] && daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 2;
			uno[1] = 0;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 2] && daubs[1, 2] && daubs[3, 2] && daubs[4, 2] && daubs[2, 0] && !daubs[2, 1] && daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 2;
			uno[1] = 1;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 2] && daubs[1, 2] && daubs[3, 2] && daubs[4, 2] && daubs[2, 0] && daubs[2, 1] && !daubs[2, 3] && daubs[2, 4])
		{
			uno[0] = 2;
			uno[1] = 3;
			ProcessUno(uno, cardIndex);
			return;
		}
        else if (daubs[0, 2] && daubs[1, 2] && daubs[3, 2] && daubs[4, 2] && daubs[2, 0] && daubs[2, 1] && daubs[2, 3] && !daubs[2, 4])
		{
			uno[0] = 2;
			uno[1] = 4;
			ProcessUno(uno, cardIndex);
		}
    }

	/// <summary>
	/// Called once for every near miss found, so a card with several near-miss lines triggers the
	/// lobby mark and a flash for each. The lobby is told only when a Switch6LobbyManager was found
	/// in Start. The flash always goes to cardManager, with the card index passed through from
	/// CheckForWinsAndUnos.
	/// </summary>
	private void ProcessUno(int[] currentUno, int cardIndex)
	{
		if (switch6LobbyManager)
		{
			switch6LobbyManager.MarkPlayerUno();
		}
		cardManager.FlashSpot(currentUno, cardIndex);
	}

	private void ProcessWinCondition()
    {
        // The first call in a game sets gameEnded and later calls do nothing, even when several
        // patterns complete in the same check.
        if (!gameEnded)
		{
			gameEnded = true;
			// Only wins pass through here, and the new count is saved at once so it persists
			// across scenes.
			gamesPlayedBetweenAds++;
			PlayerPrefsManager.SetGamesPlayed(gamesPlayedBetweenAds);
			ProcessMultiplayerWin();
		}
    }

	/// <summary>
	/// Has no gameEnded test of its own; ProcessWinCondition provides it. Needs switch6LobbyManager
	/// and firebaseManager, both found in Start.
	/// </summary>
	public void ProcessMultiplayerWin()
	{
		// Stops the draw and marks this player as winner in the lobby before the pot is computed
		// from the lobby's player count.
		ballManager.EndGame();
		switch6LobbyManager.SetThisPlayerAsWinner();
		int playerCount = switch6LobbyManager.GetPlayerCount();
		// Shows the experience gained up to this moment; the same value is sent to FirebaseManager
		// below.
		experienceEarnedText.text = newExperienceGained.ToString();
		// The pot is 10 per player, and above three players a twentieth is taken off.
		// totalWinAmount / 20 is integer division, so the value is already truncated when
		// Mathf.Floor sees it. Example: 5 players give 50, the cut is 50 / 20 = 2, and 48 is paid;
		// 3 players give 30 with no cut.
		int totalWinAmount = 10 * playerCount;
		if (playerCount > 3)
		{
			int houseCut = (int)Mathf.Floor(totalWinAmount / 20);
			totalWinAmount -= houseCut;
		}
		firebaseManager.UpdateCoinsBalance(totalWinAmount);
		totalWinAmountText.text = totalWinAmount.ToString();
		firebaseManager.UpdateExperienceBalance(newExperienceGained);
		// The winner path passes 1, 0, while DisplayMultiplayerLoseScreen passes 0, 1.
		firebaseManager.UpdateLeaderBoardRecord(switch6LobbyManager.playerName, 1, 0);
		winScreen.SetActive(true);		
	}

	/// <summary>
	/// Records the winner's name and sends this player's experience and leaderboard update at once;
	/// the lose screen itself appears on the next Update. The updates are sent even when this
	/// player has already won, though Update then leaves the lose screen hidden.
	/// </summary>
	public void DisplayMultiplayerLoseScreen(string winnersName)
	{
		gameWinnersName = winnersName;
		firebaseManager.UpdateExperienceBalance(newExperienceGained);
		firebaseManager.UpdateLeaderBoardRecord(switch6LobbyManager.playerName, 0, 1);
	}

	/// <summary>
	/// Entry point for each change to a card, with daubs indexed [column, row] on a 5×5 grid. The
	/// chosen pattern decides which checkers run, in the order listed. Any of them may call
	/// ProcessWinCondition and ProcessUno several times in one call.
	/// </summary>
	public void CheckForWinsAndUnos(int cardIndex, bool[,] daubs)
	{
		switch (winPatternInt)
        {
            case (int)BingoBoardManager.WinPattern.Diag5X5UpperRight: // Pick A Pattern
                // Any completed column, row or diagonal wins, and near misses from all three
                // checks are reported.
                CheckForVerticalWin(cardIndex, daubs);
                CheckForHorizontalWin(cardIndex, daubs);
                CheckForDiagonalWin(cardIndex, daubs);
                break;
            case (int)BingoBoardManager.WinPattern.Letter_C: // Crazy C
                CheckForCrazyCWin1(cardIndex, daubs);
                CheckForCrazyCWin2(cardIndex, daubs);
                CheckForCrazyCWin3(cardIndex, daubs);
                CheckForCrazyCWin4(cardIndex, daubs);
                break;
            case (int)BingoBoardManager.WinPattern.Letter_L: // Crazy L
                CheckForCrazyLWin1(cardIndex, daubs);
                CheckForCrazyLWin2(cardIndex, daubs);
                CheckForCrazyLWin3(cardIndex, daubs);
                CheckForCrazyLWin4(cardIndex, daubs);
                break;
            case (int)BingoBoardManager.WinPattern.Letter_T: // T Attack
                CheckForTWin(cardIndex, daubs);
                break;
            case (int)BingoBoardManager.WinPattern.Plus: // Plus Sign
                CheckForPlusWin(cardIndex, daubs);
                break;
            case (int)BingoBoardManager.WinPattern.Blackout: // Blackout
                CheckForBlackoutWin(daubs);
                break;
            // Any other value is logged as an error and no check runs, so the game cannot end
            // through this method.
            default:
                Debug.LogError("Invalid winPattern chosen: " + winPatternInt);
                break;
        }
    }

	public void AddExperience(int amount)
	{
		// Adds to the running total without bounds; this total is what both end screens display
		// and send.
		newExperienceGained += amount;
	}

	public void OnWinScreenDoneButtonPress()
	{
		// Sets the Animator flag on the win screen first; the scene change or exit chosen below
		// follows in the same call.
		winScreen.GetComponent<Animator>().SetBool("isWinScreenDone", true);
		// The level-up test comes first; when it passes, the ad gate is skipped and the game
		// counter is left as it is. Example: balance 80, required 100 and 25 gained give 105,
		// which is at least 100, so the level-up scene loads.
		if (expRequiredBalance <= experienceBalance + newExperienceGained)
		{
			levelManager.LoadLevel("01 Level Up");
		} else if (gamesPlayedBetweenAds >= 3 && firebaseManager.GetRemovedAds() == 0)
		{
			// The ad gate needs at least three counted games and GetRemovedAds() equal to 0. The
			// counter is reset and saved before the ad is attempted, so the gate does not fire
			// again until three more games are counted.
			gamesPlayedBetweenAds = 0;
			PlayerPrefsManager.SetGamesPlayed(gamesPlayedBetweenAds);
			if (Advertisement.IsReady("rewardedVideo"))
			{
			// Leaving the game happens in HandleShowResult once the ad finishes, or below when no
			// ad is ready.
			var options = new ShowOptions { resultCallback = HandleShowResult };
			Advertisement.Show("rewardedVideo", options);
			}
			else
			{
				// With no rewarded video ready, the player exits straight away and the counter
				// stays at 0.
				switch6LobbyManager.ExitGame();
			}
		} else
		{
			// A found lobby manager means a multiplayer game, which is left through the lobby;
			// otherwise the main menu scene is loaded.
			if (switch6LobbyManager) // Multi
			{
				switch6LobbyManager.ExitGame();
			} else // Single
			{
				levelManager.LoadLevel("01 Main Menu");
			}
		}
	}

	public void OnWinScreenCloseButtonPress()
	{
		// Hides the win screen without leaving the game or touching the counters.
		winScreen.SetActive(false);
	}

	public void OnLoseScreenCloseButtonPress()
	{
		// Hides the lose screen only; leaving goes through OnLoseScreenDoneButtonPress.
		loseScreen.SetActive(false);
	}

	public void OnLoseScreenDoneButtonPress()
	{
		// The Animator flag is set before the exit is chosen, whichever path is taken.
		loseScreen.GetComponent<Animator>().SetBool("isLoseScreenDone", true);
		// Same ad gate as the win screen but with no level-up test. Every path leaves through
		// switch6LobbyManager, so it must have been found in Start.
		if (gamesPlayedBetweenAds >= 3 && firebaseManager.GetRemovedAds() == 0)
		{
			gamesPlayedBetweenAds = 0;
			PlayerPrefsManager.SetGamesPlayed(gamesPlayedBetweenAds);
			if (Advertisement.IsReady("rewardedVideo"))
			{
			var options = new ShowOptions { resultCallback = HandleShowResult };
			Advertisement.Show("rewardedVideo", options);
			}
			else
			{
				switch6LobbyManager.ExitGame();
			}
		} else
		{
			switch6LobbyManager.ExitGame();
		}
	}

	private void HandleShowResult(ShowResult result)
	{
		// Passed to Advertisement.Show as the result callback. Each outcome is only logged, and
		// the exit after the switch runs for all of them, a failed ad included.
		switch (result)
		{
			case ShowResult.Finished:
				Debug.Log ("The ad was successfully shown.");
				break;
			case ShowResult.Skipped:
				Debug.Log ("The ad was skipped before reaching the end.");
				break;
			case ShowResult.Failed:
				Debug.LogError ("The ad failed to be shown.");
				break;
		}
		switch6LobbyManager.ExitGame();
	}
}
