using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;

/// <summary>
/// Loads the ball order from the database for the current game and spawns a ball every two seconds.
/// </summary>
public class BallManager : MonoBehaviour
{
    private string gameName;
    private string[] ballStrings = new string[75];
    private bool hasGotBallStrings;

    private void Awake()
    {
        gameName = PlayerPrefsManager.GetGameName();

        GetBallStrings();
    }

    void Update()
    {
        // The database callback may not run on the main thread, so it only sets a flag and the
        // spawning starts here.
        if (hasGotBallStrings)
        {
            // Clearing the flag first keeps InvokeRepeating from being registered again on later
            // frames.
            hasGotBallStrings = false;
            // First spawn after 3 seconds, then every 2; each spawn adds a further one-second
            // wait, so balls appear at 4, 6, 8 seconds and so on.
            InvokeRepeating("SpawnNewBalls", 3, 2f);
        }
    }

    private void GetBallStrings()
    {
        FirebaseDatabase.DefaultInstance.GetReference("multigames/" + gameName + "/ballStrings").OrderByKey().GetValueAsync().ContinueWith(ballStringsTask =>
        {
            if (ballStringsTask.IsFaulted)
            {
                Debug.LogError("There was an error getting the ball order. Please try again later.");
                return;
            }

            if (ballStringsTask.IsCompleted)
            {
                DataSnapshot ballOrderDataSnapshot = ballStringsTask.Result;
                string ballOrderJson = ballOrderDataSnapshot.GetRawJsonValue();
                Debug.LogWarning("Ball Order: " + ballOrderJson);

                int ballOrderIndex = 0;
                // Children come in key order because of OrderByKey; more than 75 children would
                // overrun ballStrings.
                foreach (var ballOrder in ballOrderDataSnapshot.Children)
                {
                    ballStrings[ballOrderIndex] = ballOrder.Value.ToString();
                    ballOrderIndex++;
                }

                hasGotBallStrings = true;
            }
        });
    }

    void SpawnNewBalls()
    {
        //Routine to wait then spawn a new ball and start it's roll downa tube.
        StartCoroutine(WaitThenDropBalls());
    }

    IEnumerator WaitThenDropBalls()
    {
        yield return new WaitForSeconds(1f); //Waits one second.
        StartBallRolling(); //Spawn a ball and start it's roll.
    }

    void StartBallRolling()
    {
        //Spawn a new ball GameObject.
        GameObject clonedBall = Instantiate(ballTemplate, new Vector3(0, 0, 0), Quaternion.identity);

        clonedBall.transform.SetParent(ballSpawnPosition.transform, false); //Set the parent object to the ballSpawnPosition.
        clonedBall.SetActive(true); //Set the GameObject to active.
        // A ball lives 13 seconds, so with a new ball every 2 seconds about seven are on screen at
        // once.
        Destroy(clonedBall, 13f); //Destroy the GameObject 13 seconds after spawning it.
    }

    public string getNextBall()
    {
        // The next ball is always the first entry; it only advances because each Balls instance
        // removes the one it read.
        return ballStrings[0];
    }

    public void removeCalledBall(string calledBall)
    {
        List<string> totalBallList = new List<string>(ballStrings);
        // Removes every matching entry, so a duplicated ball string in the data is drawn only
        // once.
        totalBallList.RemoveAll(item => item == calledBall);
        ballStrings = totalBallList.ToArray();
    }

    public void EndGame()
    {
        CancelInvoke("SpawnNewBalls");
    }

    [SerializeField] GameObject ballTemplate; //A template of a ball GameObject so we may spawn new ball GameObject instances.
    [SerializeField] GameObject ballSpawnPosition; //A vector position that designates where the ball should spawn.
}
